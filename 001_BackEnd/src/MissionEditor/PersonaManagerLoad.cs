using System.Collections.Generic;
using System.Xml;
using EntityDatabase;

namespace MissionEditor
{
	public partial class PersonaManager
	{
		/// <summary>
		/// Loads the persona database:
		///   &lt;Persona&gt;
		///     &lt;Surnames&gt;&lt;Surname Name="" Army="0" Race="" Random="true"/&gt;...&lt;/Surnames&gt;
		///     &lt;Appearances&gt;&lt;Appearance Name="" HeadModel="" HeadTexture="" Army="0" Race="" Random="true"/&gt;...&lt;/Appearances&gt;
		///     &lt;Voices&gt;&lt;Voice Name="" Army="0" Random="true"/&gt;...&lt;/Voices&gt;
		///     &lt;Ranks&gt;&lt;Rank Name="" Abbreviation="" Id="0"/&gt;...&lt;/Ranks&gt;
		///     &lt;Presets&gt;&lt;Preset Name="" Surname="" Appearance="" Voice="" Rank="0"/&gt;...&lt;/Presets&gt;
		///   &lt;/Persona&gt;
		/// Throws when the file is missing or malformed; the previous data then stays.
		/// </summary>
		public void Load(string fileName)
		{
			XmlElement root = XmlUtils.LoadXmlFromFile(fileName, true).DocumentElement;
			// Every section is read into locals first.
			List<Surname> surnames = new List<Surname>();
			foreach (XmlElement e in Children(root, "Surnames"))
			{
				Surname surname = new Surname();
				surname.Name = XmlUtils.GetAttributeValue<string>(e, "Name");
				surname.Army = XmlUtils.GetAttributeValue<int>(e, "Army", 0);
				surname.Race = XmlUtils.GetAttributeValue<string>(e, "Race", "");
				surname.Random = XmlUtils.GetAttributeValue<bool>(e, "Random", true);
				surnames.Add(surname);
			}
			List<Appearance> appearances = new List<Appearance>();
			foreach (XmlElement e in Children(root, "Appearances"))
			{
				Appearance appearance = new Appearance();
				appearance.Name = XmlUtils.GetAttributeValue<string>(e, "Name");
				appearance.HeadModel = XmlUtils.GetAttributeValue<string>(e, "HeadModel");
				appearance.HeadTexture = XmlUtils.GetAttributeValue<string>(e, "HeadTexture");
				appearance.Army = XmlUtils.GetAttributeValue<int>(e, "Army", 0);
				appearance.Race = XmlUtils.GetAttributeValue<string>(e, "Race", "");
				appearance.Random = XmlUtils.GetAttributeValue<bool>(e, "Random", true);
				appearances.Add(appearance);
			}
			List<Voice> voices = new List<Voice>();
			foreach (XmlElement e in Children(root, "Voices"))
			{
				Voice voice = new Voice();
				voice.Name = XmlUtils.GetAttributeValue<string>(e, "Name");
				voice.Army = XmlUtils.GetAttributeValue<int>(e, "Army", 0);
				voice.Random = XmlUtils.GetAttributeValue<bool>(e, "Random", true);
				voices.Add(voice);
			}
			List<Rank> ranks = new List<Rank>();
			foreach (XmlElement e in Children(root, "Ranks"))
			{
				Rank rank = new Rank();
				rank.Name = XmlUtils.GetAttributeValue<string>(e, "Name");
				rank.Abbreviation = XmlUtils.GetAttributeValue<string>(e, "Abbreviation", "");
				rank.Id = XmlUtils.GetAttributeValue<int>(e, "Id");
				ranks.Add(rank);
			}
			List<Preset> presets = new List<Preset>();
			foreach (XmlElement e in Children(root, "Presets"))
			{
				Preset preset = new Preset();
				preset.Name = XmlUtils.GetAttributeValue<string>(e, "Name");
				preset.Surname = XmlUtils.GetAttributeValue<string>(e, "Surname", "");
				preset.Appearance = XmlUtils.GetAttributeValue<string>(e, "Appearance", "");
				preset.Voice = XmlUtils.GetAttributeValue<string>(e, "Voice", "");
				preset.Rank = XmlUtils.GetAttributeValue<int>(e, "Rank", 0);
				presets.Add(preset);
			}

			// The fields are swapped only after all five lists have parsed. A throw in any section
			// therefore leaves the old lists and m_loadingSucceeded untouched.
			m_surnames = surnames;
			m_appearances = appearances;
			m_voices = voices;
			m_ranks = ranks;
			m_presets = presets;
			m_loadingSucceeded = true;
		}

		private static IEnumerable<XmlElement> Children(XmlElement root, string listName)
		{
			// Only the first child with this name is read. A missing section yields no entries
			// instead of an error.
			XmlElement list = root[listName];
			// Comments, text and whitespace nodes are skipped. Element names are not checked, so
			// any child element counts as an entry.
			if (list != null)
				foreach (XmlNode node in list.ChildNodes)
					if (node is XmlElement)
						yield return (XmlElement)node;
		}
	}
}
