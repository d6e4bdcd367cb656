/*
 * Holds a persona marker's surname, rank index, head texture, head model and voice. Loading from
 * XML reads all five, then checks the names against the database's persona manager and blanks any
 * it cannot find. GetSurnameWithRankPrefix turns the rank index and surname into a display string.
 * Setters report changes through SetProperty.
 */
using System.Collections.Generic;
using EntityDatabase;

namespace MissionEditor
{
	public class PersonaProperties : BaseProperties
	{
		private string m_surname;
		private string m_headTexture;
		private string m_headModel;
		private string m_voice;
		/// <summary>
		/// Used directly as an index into the persona manager's Ranks; starts at 0.
		/// </summary>
		private int m_rank;

		/// <summary>
		/// Starts with the surname the template's persona metadata names, if any, and no face or
		/// voice; the persona aspect manager fills them in when the marker is added.
		/// </summary>
		public PersonaProperties(Marker marker, string name)
			: base(marker, name)
		{
			PersonaMetadata persona = marker.MarkerManager.Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(marker.EntityTemplate).persona;
			m_surname = persona != null && persona.surname != null ? persona.surname : "";
			m_headTexture = "";
			m_headModel = "";
			m_voice = "";
		}

		public override void Serialize(System.Xml.XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			node.SetAttribute("Surname", m_surname);
			node.SetAttribute("Rank", m_rank.ToString());
			node.SetAttribute("HeadTexture", m_headTexture);
			node.SetAttribute("HeadModel", m_headModel);
			node.SetAttribute("Voice", m_voice);
		}

		public override void Deserialize(System.Xml.XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{
			m_surname = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "Surname");
			m_rank = EntityDatabase.XmlUtils.GetAttributeValue<int>(node, "Rank");
			m_headTexture = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "HeadTexture");
			m_headModel = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "HeadModel");
			m_voice = EntityDatabase.XmlUtils.GetAttributeValue<string>(node, "Voice");
			
			// A loaded surname is kept only if the persona manager finds it; otherwise it becomes
			// empty.
			if (GetMarker().MarkerManager.Mission.DatabaseManager.PersonaManager.FindSurnameByName(m_surname) == null)
			{
				m_surname = "";
			}

			// Model and texture are checked together in a single lookup, and a failed lookup
			// clears both of them.
			if (GetMarker().MarkerManager.Mission.DatabaseManager.PersonaManager.FindAppearanceByModelAndTexture(m_headModel, m_headTexture) == null)
			{
				m_headModel = "";
				m_headTexture = "";
			}

			if (GetMarker().MarkerManager.Mission.DatabaseManager.PersonaManager.FindVoiceByName(m_voice) == null)
			{
				m_voice = "";
			}
		}

		public string Surname
		{
			get
			{
				return m_surname;
			}
			set
			{
				if (value != m_surname)
				{
					SetProperty("Surname", ref m_surname, value);
				}
			}
		}

		public int Rank
		{
			get
			{
				return m_rank;
			}
			set
			{
				if (value != m_rank)
				{
					SetProperty("Rank", ref m_rank, value);
				}
			}
		}

		public string HeadTexture
		{
			get
			{
				return m_headTexture;
			}
			set
			{
				if (value != m_headTexture)
				{
					SetProperty("HeadTexture", ref m_headTexture, value);
				}
			}
		}

		public string HeadModel
		{
			get
			{
				return m_headModel;
			}
			set
			{
				if (value != m_headModel)
				{
					SetProperty("HeadModel", ref m_headModel, value);
				}
			}
		}

		public string Voice
		{
			get
			{
				return m_voice;
			}
			set
			{
				if (value != m_voice)
				{
					SetProperty("Voice", ref m_voice, value);
				}
			}
		}

		/// <summary>
		/// Returns empty when no surname is set. Otherwise a rank abbreviation "Cpl" and surname
		/// "Kane" give "Cpl Kane".
		/// </summary>
		public string GetSurnameWithRankPrefix()
		{
			if (string.IsNullOrEmpty(m_surname))
			{
				return "";
			}

			// Ranks is indexed only when a surname exists, so an empty surname never reads the
			// list.
			PersonaManager.Rank rank = GetMarker().MarkerManager.Mission.DatabaseManager.PersonaManager.Ranks[m_rank];
			return string.Format("{0} {1}", rank.Abbreviation, m_surname);
		}
	}
}
