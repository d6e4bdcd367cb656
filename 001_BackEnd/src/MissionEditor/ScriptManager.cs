/*
 * Exposes descriptions of script sources, each a named group of code snippets tied to fields,
 * along with Lua library scripts in a LibraryScripts folder under a database folder.
 * LoadScriptSource turns one XML element into a ScriptSourceInfo and passes each snippet through
 * TrimCode, which swaps the common leading indentation for a fixed indent. The properties return
 * the stored fields as they stand, and the Get…ScriptSourceInfo methods search the lists by name.
 * LoadingSucceeded is false from construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;

using EntityDatabase;

namespace MissionEditor {

public partial class ScriptManager {
	public class ScriptSourceInfo {
		public string name;
		public string uiName;
		public int lineStyle;
		public readonly List<ScriptInfo> scriptInfos = new List<ScriptInfo>();
	}

	public class ScriptInfo {
		public string field;
		public string code;
	}

	public bool LoadingSucceeded {
		get { return m_loadingSucceeded; }
	}

	public string RootCode {
		get { return m_rootCode; }
	}

	public ScriptSourceInfo WaypointScriptSourceInfo {
		get { 
			return m_waypointScriptSourceInfo; 
		}
	}

	public ScriptSourceInfo AssignmentScriptSourceInfo {
		get { 
			return m_assignmentScriptSourceInfo; 
		}
	}

	public ReadOnlyCollection<ScriptSourceInfo> StanceScriptSourceInfos {
		get { 
			return m_stanceScriptSourceInfos.AsReadOnly(); 
		}
	}

	public ReadOnlyCollection<ScriptSourceInfo> DoctrineScriptSourceInfos {
		get { 
			return m_doctrineScriptSourceInfos.AsReadOnly(); 
		}
	}

	public ReadOnlyCollection<ScriptSourceInfo> FormationScriptSourceInfos {
		get { 
			return m_formationScriptSourceInfos.AsReadOnly(); 
		}
	}

	public ScriptSourceInfo MoveScriptSourceInfo {
		get 
		{
			return m_moveScriptSourceInfo;
		}
	}

	public ScriptSourceInfo SignalScriptSourceInfo {
		get 
		{
			return m_signalScriptSourceInfo;
		}
	}

	public ScriptSourceInfo DelayScriptSourceInfo {
		get 
		{
			return m_delayScriptSourceInfo;
		}
	}

	public ScriptSourceInfo UserScriptSourceInfo {
		get 
		{
			return m_userScriptSourceInfo;
		}
	}
	
	public ScriptSourceInfo BlockerScriptSourceInfo {
		get {
			return m_blockerScriptSourceInfo;
		}
	}

	public ReadOnlyCollection<ScriptSourceInfo> ActionScriptSourceInfos {
		get {
			return m_actionScriptSourceInfos.AsReadOnly();
		}
	}

	/// <summary>
	/// Linear search returning the first source whose name matches exactly, or null when none does;
	/// the doctrine and formation lookups below work the same way.
	/// </summary>
	public ScriptSourceInfo GetStanceScriptSourceInfo(string name) {
		foreach(ScriptSourceInfo info in m_stanceScriptSourceInfos.AsReadOnly()) {
			if(info.name == name) {
				return info;
			}
		}
		return null;
	}

	public ScriptSourceInfo GetDoctrineScriptSourceInfo(string name) {
		foreach(ScriptSourceInfo info in m_doctrineScriptSourceInfos.AsReadOnly()) {
			if(info.name == name) {
				return info;
			}
		}
		return null;
	}

	public ScriptSourceInfo GetFormationScriptSourceInfo(string name) {
		foreach(ScriptSourceInfo info in m_formationScriptSourceInfos.AsReadOnly()) {
			if(info.name == name) {
				return info;
			}
		}
		return null;
	}

	public ReadOnlyCollection<string> GetLibraryScriptNames(string databaseFolder) {
		List<string> names = new List<string>();
		// Only .lua files directly inside databaseFolder/LibraryScripts are listed, by file name
		// without extension, which is the form GetLibraryScript takes.
		string[] files = Directory.GetFiles(
			Path.Combine(new string[] { databaseFolder, "LibraryScripts" }), 
			"*.lua",
			SearchOption.TopDirectoryOnly
			);
		for(int index = 0; index < files.Length; ++index) {
			string file = files[index];
			names.Add(Path.GetFileNameWithoutExtension(file));
		}

		return names.AsReadOnly();
	}

	public string GetLibraryScript(string databaseFolder, string scriptName) {
		// A null or empty name gives empty text without touching the disk; otherwise a missing
		// file makes File.ReadAllText throw.
		if(string.IsNullOrEmpty(scriptName)) { return string.Empty; }
		string libraryScriptFile = Path.Combine(Path.Combine(databaseFolder, "LibraryScripts"), scriptName) + ".lua";
		return File.ReadAllText(libraryScriptFile);
	}

	private ScriptSourceInfo LoadScriptSource(XmlElement node) {
		ScriptSourceInfo scriptSourceInfo = new ScriptSourceInfo();

		// Missing attributes default to an empty name and label and to line style 1.
		scriptSourceInfo.name = XmlUtils.GetAttributeValue<string>(node, "name", "");
		scriptSourceInfo.uiName = XmlUtils.GetAttributeValue<string>(node, "uiName", "");
		scriptSourceInfo.lineStyle = XmlUtils.GetAttributeValue<int>(node, "lineStyle", 1);
		foreach(XmlNode childNode in XmlUtils.FindChildElement(node, "Scripts").ChildNodes) {
			XmlElement scriptElement = childNode as XmlElement;
			// Skips text, whitespace and comment nodes between the script elements.
			if(scriptElement == null) { continue; }
			ScriptInfo scriptInfo = new ScriptInfo();

			scriptInfo.field = XmlUtils.GetAttributeValue<string>(scriptElement, "field");
			int indent = XmlUtils.GetAttributeValue<int>(scriptElement, "indent", 0);
			scriptInfo.code = TrimCode(scriptElement.InnerText, indent);
			scriptSourceInfo.scriptInfos.Add(scriptInfo);
		}
		return scriptSourceInfo;
	}

	/// <summary>
	/// Worked example with indent 2: "\n    a = 1\n      b = 2" has four spaces before its first
	/// text, so each line loses up to four leading spaces and gains two, giving "  a = 1\n    b =
	/// 2".
	/// </summary>
	private string TrimCode(string code, int indent) {
		// Tabs become four spaces first, so tab and space indentation are counted alike.
		code = code.Replace("\t", "    ");

		string line;
		int prefixSpacesToIgnore = 0;
		// Counts the spaces before the first non-blank character; a newline resets the count, so
		// blank leading lines don't add to it.
		for(int charIndex = 0; charIndex < code.Length; ++charIndex) {
			if(code[charIndex] == ' ') {
				prefixSpacesToIgnore++;
				continue;
			}
			if(code[charIndex] == '\n' || code[charIndex] == '\r') {
				prefixSpacesToIgnore = 0;
				continue;
			}
			break;
		}

		// The first line's own leading spaces are removed here, so the stripping loop below finds
		// none on it.
		code = code.TrimStart(new char[] { ' ', '\n' });
		code = code.TrimEnd(new char[] { ' ' });

		string[] lines = code.Split(new char[] { '\n' });
		string trimmedCode = "";
		for(int lineCount = 0; lineCount < lines.Length; ++lineCount) {

			line = lines[lineCount];
			int spacesCount = 0;
			if(prefixSpacesToIgnore > 0) {
				while(line.Length > 0 && line[0] == ' ') {
					line = line.Substring(1, line.Length - 1);
					spacesCount++;
					// Lines indented less than the first one lose only the spaces they have and
					// keep their text.
					if(spacesCount >= prefixSpacesToIgnore) {
						break;
					}
				}
			}
			// Every line, blank ones included, gets the requested indent.
			line = new String(' ', indent) + line;
			// Split yields at least one line, so the result always ends in a newline and removing
			// the last character below can't go out of range.
			trimmedCode += line + "\n";
		}

		// Remove last new line
		trimmedCode = trimmedCode.Substring(0, trimmedCode.Length - 1);

		return trimmedCode;
	}

	public ScriptManager() {		
		m_loadingSucceeded = false;
	}

	private bool m_loadingSucceeded;
	private string m_rootCode;
	private ScriptSourceInfo m_waypointScriptSourceInfo;
	private ScriptSourceInfo m_assignmentScriptSourceInfo;
	private List<ScriptSourceInfo> m_stanceScriptSourceInfos;
	private List<ScriptSourceInfo> m_doctrineScriptSourceInfos;
	private List<ScriptSourceInfo> m_formationScriptSourceInfos;
	private ScriptSourceInfo m_moveScriptSourceInfo;
	private ScriptSourceInfo m_signalScriptSourceInfo;
	private ScriptSourceInfo m_delayScriptSourceInfo;
	private ScriptSourceInfo m_userScriptSourceInfo;
	private ScriptSourceInfo m_blockerScriptSourceInfo;
	private List<ScriptSourceInfo> m_actionScriptSourceInfos;
	private List<string> m_libraryScriptNames;

} // end of class ScriptManager
} // end of namespace
