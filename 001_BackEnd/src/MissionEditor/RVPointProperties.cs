/*
 * Properties of an RV point marker: the path it belongs to, a link to the next RV point, and two
 * radii kept within bounds. Setters clamp their values and go through SetProperty only when the
 * value differs. Serialize writes the next point as a marker id, and Deserialize resolves that id
 * back through the map. Deserialize also reclamps both radii so the radius never exceeds the
 * visibility radius. PathName is not written or read by these two methods.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SlimDX;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
  public class RVPointProperties : BaseProperties
  {
    private ShortName m_pathName;
    private RVPointProperties m_nextPoint;
    private float m_radius;
    private float m_visibilityRadius;

    /// <summary>
    /// A new point starts on no path with no next point, at the narrowest ranges the setters allow.
    /// </summary>
    public RVPointProperties( Marker marker, string name )
      : base( marker, name )
    {
      m_pathName = new ShortName( "" );
      m_radius = 10.0f;
      m_visibilityRadius = 20.0f;
    }

    public override void Serialize( XmlElement node, Dictionary<Marker, int> markerIdsMap )
    {
      // The link is written only when the next point's marker is in the map being saved; otherwise
      // NextPoint is omitted and reads back as no link.
      if( m_nextPoint != null && markerIdsMap.ContainsKey( m_nextPoint.GetMarker() ) )
      {
        int nextPointMarkerId = markerIdsMap[ m_nextPoint.GetMarker() ];
        node.SetAttribute( "NextPoint", nextPointMarkerId.ToString() );
      }
      node.SetAttribute( "Radius", m_radius.ToString() );
      node.SetAttribute( "VisibilityRadius", m_visibilityRadius.ToString() );
    }

    public override void Deserialize( XmlElement node, Dictionary<int, Marker> markerIdsMap )
    {
      // A missing NextPoint attribute gives 0, which leaves the link unset unless some marker has
      // id 0 in the map.
      int nextPointId = XmlUtils.GetAttributeValue<int>( node, "NextPoint", 0 );
      Marker nextPointMarker = null;
      if( markerIdsMap.TryGetValue( nextPointId, out nextPointMarker ) )
      {
        m_nextPoint = nextPointMarker.GetProperties<RVPointProperties>();
      }
      // Example: Radius 8 with VisibilityRadius 600 gives a visibility of 500 and a radius of 10.
      // Radius 50 with VisibilityRadius 30 gives 30, because the final step caps the radius at the
      // visibility radius.
      m_radius = Math.Max( 10, XmlUtils.GetAttributeValue<float>( node, "Radius" ) );
      float visibilityRadius = XmlUtils.GetAttributeValue<float>( node, "VisibilityRadius", m_visibilityRadius ); // Has default param to fix old files
      m_visibilityRadius = Math.Min( Math.Max( visibilityRadius, 20.0f ), 500.0f );
      m_radius = Math.Max( 0, Math.Min( m_radius, m_visibilityRadius ) );
    }

    // All the below appear in the editor so they need properties with notification
    [PropertyOrder( -3 ), DataTypeFilter( new DataType[] { DataType.Path } ), NoDesignerLink]
    public ShortName PathName
    {
      get
      {
        return m_pathName;
      }
      // Assigns only on change, so setting the same name raises no notification.
      set
      {
        if( value != m_pathName )
          SetProperty( "PathName", ref m_pathName, value );
      }
    }

    [PropertyOrder( -1 ), Description( "The RV point that comes after this one in the sequence in which RV points are seen." ),
    DataTypeFilter( new DataType[] { DataType.RVPoint } ), NoDesignerLink]
    public RVPointProperties NextPoint
    {
      get
      {
        return m_nextPoint;
      }
      set
      {
        if( value != m_nextPoint )
          SetProperty( "NextPoint", ref m_nextPoint, value );
      }
    }
    
    [PropertyOrder( 100 ), Category( "Visibility Parameters" ),
    Description( "RV point preferred visibility radius." )]
    public float Radius
    {
      get
      {
        return m_radius;
      }
      set
      {
        // The setter allows 5 to 500, while Deserialize floors at 10; setting 2 stores 5, and the
        // setter does not cap Radius at VisibilityRadius.
        value = Math.Min( Math.Max( 5, value ), 500.0f );
        if( value != m_radius )
          SetProperty( "Radius", ref m_radius, value );
      }
    }

    [PropertyOrder( 200 ), Category( "Visibility Parameters" ),
    Description( "Range at which RV point is no longer visiable to players ships." )]
    public float VisibilityRadius
    {
      get
      {
        return m_visibilityRadius;
      }
      set
      {
        // Clamped to 20..500, so setting 1000 stores 500; lowering it does not shrink Radius.
        value = Math.Min( Math.Max( 20.0f, value ), 500.0f );
        if( value != m_visibilityRadius )
          SetProperty( "VisibilityRadius", ref m_visibilityRadius, value );
      }
    }
  }
}
