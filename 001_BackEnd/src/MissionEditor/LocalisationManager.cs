/*
 * Holds localised strings read from an XML file and serves them by string id and language, with
 * one current language. Load rebuilds the language list, the per-language id lists and the
 * id-to-text table together, then picks English, American or the first language found. Setting
 * Language raises LanguageChanged, but Load does not. The static helpers mark a string id with a
 * leading '#'.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EntityDatabase;

namespace MissionEditor {
public partial class LocalisationManager {
	
	public event LanguageChangedEventHandler LanguageChanged;
	public delegate void LanguageChangedEventHandler(LocalisationManager sender);

	public ReadOnlyCollection<string> Languages {		
		get { return m_languages.AsReadOnly(); }
	}

	public ReadOnlyCollection<string> StringIds {
		get { 
			string language = m_language;
			List<string> strings = null;
			// Gives an empty list rather than null when the current language has no ids, as with
			// the default English before any Load.
			if(!m_stringIds.TryGetValue(language, out strings)) {
				return (new List<string>().AsReadOnly());
			}
			return strings.AsReadOnly();
		}
	}

	public string Language {
		get { return m_language; }
		set {
			// An unknown value falls back to the first language, or to the empty string when there
			// is none, and the event still fires even if that fallback equals the old value.
			if(m_language != value) {
				LanguageChangedEventHandler handler;
				if(m_languages.AsReadOnly().Contains(value)) {
					m_language = value;
				} else if(m_languages.AsReadOnly().Count > 0) {
					m_language = m_languages.AsReadOnly()[0];
				} else {
					m_language = "";
				}
				// Copying the delegate first stops a handler removed between the null check and
				// the call from causing a null invocation.
				handler = LanguageChanged;
				if(handler != null) handler(this);
			}
		}
	}

	public LocalisationManager() {
		m_languages.Add("English");
		m_language = "English";
	}

	public void Load(string filename) {
		string language;
		List<string> languages = new List<string>();
		Dictionary<string, List<string>> stringIds = new Dictionary<string, List<string>>();
		List<string> strings = null;
		Dictionary<string, Dictionary<string, string>> stringsForId = new Dictionary<string, Dictionary<string, string>>();

		var doc = XmlUtils.LoadXmlFromFile(filename, true);
		foreach(System.Xml.XmlElement identifierNode in doc.DocumentElement.ChildNodes) {
			string identifier = XmlUtils.GetAttributeValue<string>(XmlUtils.FindChildElement(identifierNode, "StringId"), "name");
			// Only the first node for a given id is kept; later ones are skipped whole.
			if(stringsForId.ContainsKey(identifier)) {
				continue;
			}
			var localisedStrings = new Dictionary<string, string>();
			
			foreach(System.Xml.XmlElement childNode in identifierNode.ChildNodes) {
				// The element name is compared case-insensitively, and other children such as
				// StringId are ignored here.
				if(childNode.Name.ToLower() == "language") {
					language = XmlUtils.GetAttributeValue<string>(childNode, "name");
					localisedStrings[language] = childNode.InnerText;

					// Insert/update language in list
					if(!languages.Contains(language)) {
						languages.Add(language);
					}

					// Insert/update string id in list for current language
					if(!stringIds.TryGetValue(language, out strings)) {
						strings = new List<string>();
						stringIds.Add(language, strings);
					}
					strings.Add(identifier);
				}
			}
			stringsForId[identifier] = localisedStrings;
		}

		// The fields are replaced only after the whole file has been parsed, so an exception while
		// parsing leaves the previous tables in place.
		m_languages = languages;
		m_stringIds = stringIds;
		m_strings = stringsForId;

		if(languages.Count > 0) {
			if(m_languages.IndexOf("English") >= 0) {
				m_language = "English";
			}
			else if(m_languages.IndexOf("American") >= 0) {
				m_language = "American";
			}
			else {
				m_language = m_languages[0];
			}
		}
		else {
			// An empty file still leaves English as the single language, as the constructor does.
			m_languages.Add("English");
			m_language = m_languages[0];
		}
	}

	public string GetString(string id, string language) {
		string retVal = null;
		Dictionary<string, string> localisedStrings = null;

		if(m_strings.TryGetValue(id, out localisedStrings)) {
			if(localisedStrings.TryGetValue(language, out retVal)) {
				return retVal;
			}
		}
		// A missing id or language yields this error text, never null.
		return "ERROR: <" + id + "> not found in language <" + language + ">.";
	}

	public string GetString(string id) {
		return GetString(id, m_language);
	}

	public static string DecodeStringId(string @string) {
		// Because of Trim, " #abc " decodes to "abc"; text without a leading '#' gives null, and a
		// null argument throws on Trim.
		string s = @string.Trim();
		if(s.StartsWith("#")) {
			return s.Substring(1);
		}
		return null;
	}

	public static string EncodeStringId(string stringId) {
		return ("#" + stringId);
	}
	
	private string m_language;
	private List<string> m_languages = new List<string>();
	private Dictionary<string, List<string>> m_stringIds = new Dictionary<string, List<string>>();  // Key is language, value is list of all string ids
	private Dictionary<string, Dictionary<string, string>> m_strings = new Dictionary<string, Dictionary<string, string>>();  // Key is string id, value is dictionary of strings keyed to language	
} // end of class LocalisationManager

} // end of namespace
