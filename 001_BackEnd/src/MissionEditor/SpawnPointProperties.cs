/*
 * Keeps the army a spawn point marker belongs to, saving it to and restoring it from an integer
 * "Army" attribute on an XML element.
 */
using System.Collections.Generic;
using System.Xml;
using EntityDatabase;

namespace MissionEditor
{
	public class SpawnPointProperties : BaseProperties
	{
		private UnitsAspectManager.Army	m_army;

		public SpawnPointProperties( Marker marker, string name )
			:base( marker, name )
		{
		}

		public override void	Serialize( XmlElement node, Dictionary<Marker, int> markerIdsMap )
		{
			node.SetAttribute( "Army", ((int)m_army).ToString() );
		}

		public override void	Deserialize( XmlElement node, Dictionary<int, Marker> markerIdsMap )
		{
			// Passes 0 as the default argument to GetAttributeValue, then casts the integer back
			// to the Army enum.
			m_army		= (UnitsAspectManager.Army)XmlUtils.GetAttributeValue<int>( node, "Army", 0 );
		}

		public UnitsAspectManager.Army	Army
		{
			get { return m_army; }
			set
			{
				// Assigning the current army skips SetProperty entirely.
				if(value != m_army)
				{
					this.SetProperty( "Army", ref m_army, value );
				}
			}
		}
	}
}
