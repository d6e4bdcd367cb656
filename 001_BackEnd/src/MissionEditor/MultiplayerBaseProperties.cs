/*
 * Holds the army chosen for a multiplayer base marker, and writes it to and reads it from an XML
 * element as an integer "Army" attribute.
 */
using System.Collections.Generic;
using System.Xml;
using EntityDatabase;

namespace MissionEditor
{
	public class MultiplayerBaseProperties : BaseProperties
	{
		private UnitsAspectManager.Army	m_army;

		public MultiplayerBaseProperties( Marker marker, string name )
			:base( marker, name )
		{
		}

		public override void	Serialize( XmlElement node, Dictionary<Marker, int> markerIdsMap )
		{
			// The enum is stored as its integer value, so Deserialize can cast that number
			// straight back.
			node.SetAttribute( "Army", ((int)m_army).ToString() );
		}

		public override void	Deserialize( XmlElement node, Dictionary<int, Marker> markerIdsMap )
		{
			m_army = (UnitsAspectManager.Army)XmlUtils.GetAttributeValue<int>( node, "Army", 0 );
		}

		public UnitsAspectManager.Army	Army
		{
			get { return m_army; }
			set
			{
				// Assigning the army already held returns without calling SetProperty.
				if (value != m_army)
				{
					this.SetProperty("Army", ref m_army, value);
				}
			}
		}
	}
}
