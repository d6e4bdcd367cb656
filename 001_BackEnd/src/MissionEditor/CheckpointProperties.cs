/*
 * Holds a checkpoint marker's range and difficulty, writes them to XML attributes and reads them
 * back, and sends each editor change through the base class's SetProperty. Range starts at 20 and
 * difficulty at AssistedAndNormal.
 */
using System.Collections.Generic;
using System.Xml;

namespace MissionEditor
{
	public class CheckpointProperties : BaseProperties
	{
		public CheckpointProperties(Marker marker, string name)
			: base(marker, name)
		{
		}

		#region Overridden member functions

		public override void Serialize(System.Xml.XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			System.Single range = m_range;
			node.SetAttribute("Range", range.ToString());
			// Difficulty is stored as its integer enum value, so Deserialize casts the integer
			// back to the enum.
			int difficulty = (int)m_difficulty;
			node.SetAttribute("Difficulty", difficulty.ToString());
		}

		public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{
			m_range = EntityDatabase.XmlUtils.GetAttributeValue<float>(node, "Range");
			m_difficulty = (CheckpointDifficulty)EntityDatabase.XmlUtils.GetAttributeValue<int>(node, "Difficulty");
		}
	
		#endregion

		#region Properties

		public float Range
		{
			get
			{
				return m_range;
			}
			set
			{
				// Clamps to 1..10000 before the comparison, so 0 becomes 1 and 20000 becomes
				// 10000; a value that clamps to the current range changes nothing.
				value = System.Math.Min(System.Math.Max(value, 1f), 10000.0f);

				if (value != m_range)
				{				
					SetProperty("Range", ref m_range, value);
				}
			}
		}

		public CheckpointDifficulty Difficulty 
		{
			get
			{
				return m_difficulty;
			}
			set
			{
				if (m_difficulty != value)
				{
					SetProperty("Difficulty", ref m_difficulty, value);
				}
			}
		}

		#endregion

		#region Member variables

		float m_range = 20f;
		CheckpointDifficulty m_difficulty = CheckpointDifficulty.AssistedAndNormal;

		#endregion
	}
}
