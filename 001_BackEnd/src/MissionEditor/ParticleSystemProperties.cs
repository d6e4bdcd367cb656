/*
 * Stores a particle-system marker's effect name, loop count and playing flag, which start as
 * empty, 0 and true. Each is written as an XML attribute and read back, and missing LoopCount and
 * Playing attributes fall back to those same starting values. Setters report changes through
 * SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace MissionEditor
{
	public class ParticleSystemProperties : BaseProperties
	{
		private string m_effectName;
		private int m_loopCount;
		private bool m_playing;

		public ParticleSystemProperties(Marker marker, string name)
			: base(marker, name)
		{
			m_effectName = System.String.Empty;
			m_loopCount = 0;
			m_playing = true;
		}

		public override void Serialize(System.Xml.XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			string effectName = m_effectName;
			node.SetAttribute("EffectName", effectName.ToString());
			
			bool playing;
			int loopCount = m_loopCount;
			node.SetAttribute("LoopCount", loopCount.ToString());
			playing = m_playing;
			node.SetAttribute("Playing", playing.ToString());
		}

		public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{

			m_effectName = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "EffectName");
			m_loopCount = EntityDatabase.XmlUtils.GetAttributeValue<int>(node, "LoopCount", 0);
			m_playing = EntityDatabase.XmlUtils.GetAttributeValue<bool>(node, "Playing", true);

		}

		public string EffectName
		{
			get
			{
				return m_effectName;
			}
			set
			{
				string oldValue = m_effectName;

				// A null current name always goes through SetProperty, even when the new value is
				// also null.
				if (oldValue == null || value != oldValue)
				{
					SetProperty("EffectName", ref m_effectName, value);
				}
			}
		}

		public int LoopCount
		{
			get 
			{ 
				return m_loopCount; 
			}
			set 
			{
				if (value != m_loopCount)
				{
					// The negative check runs only for a changed value and throws before anything
					// is stored, so the count stays as it was; zero is accepted.
					if (value < 0)
					{
						throw new Exception("LoopCount must not be negative.");
					}
					SetProperty("LoopCount", ref m_loopCount, value);
				}
			}
		}

		public bool Playing
		{
			get 
			{ 
				return m_playing; 
			}
			set
			{
				if (value != m_playing)
				{
					SetProperty("Playing", ref m_playing, value);
				}
			}
		}

	}
}
