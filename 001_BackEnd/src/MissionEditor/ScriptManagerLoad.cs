using System.Collections.Generic;
using System.IO;
using System.Xml;
using EntityDatabase;

namespace MissionEditor {

public partial class ScriptManager {
	/// <summary>
	/// Loads the script generation templates from ScriptGeneration.xml in the folder:
	///   &lt;ScriptGeneration&gt;
	///     &lt;Root indent="0"&gt;code&lt;/Root&gt;
	///     &lt;Waypoint&gt;, &lt;Assignment&gt;, &lt;Move&gt;, &lt;Signal&gt;, &lt;Delay&gt;, &lt;UserScript&gt;, &lt;Blocker&gt;
	///     &lt;Stances&gt;, &lt;Doctrines&gt;, &lt;Formations&gt;, &lt;Actions&gt; holding one element per choice
	///   &lt;/ScriptGeneration&gt;
	/// each template element holding name, uiName, lineStyle and Scripts/Script field="" indent=""
	/// as LoadScriptSource reads them. The library script names come from the LibraryScripts
	/// folder beside the ScriptGeneration2 folder, when there is one. Throws when the file is
	/// missing or malformed; the previous templates then stay.
	/// </summary>
	public void Load(string folder) {
		XmlDocument doc = XmlUtils.LoadXmlFromFile(Path.Combine(folder, "ScriptGeneration.xml"), false);
		XmlElement root = doc.DocumentElement;

		XmlElement rootCode = XmlUtils.FindChildElement(root, "Root");
		string code = TrimCode(rootCode.InnerText, XmlUtils.GetAttributeValue<int>(rootCode, "indent", 0));
		ScriptSourceInfo waypoint = LoadScriptSource(XmlUtils.FindChildElement(root, "Waypoint"));
		ScriptSourceInfo assignment = LoadScriptSource(XmlUtils.FindChildElement(root, "Assignment"));
		ScriptSourceInfo move = LoadScriptSource(XmlUtils.FindChildElement(root, "Move"));
		ScriptSourceInfo signal = LoadScriptSource(XmlUtils.FindChildElement(root, "Signal"));
		ScriptSourceInfo delay = LoadScriptSource(XmlUtils.FindChildElement(root, "Delay"));
		ScriptSourceInfo userScript = LoadScriptSource(XmlUtils.FindChildElement(root, "UserScript"));
		ScriptSourceInfo blocker = LoadScriptSource(XmlUtils.FindChildElement(root, "Blocker"));
		List<ScriptSourceInfo> stances = LoadScriptSources(root, "Stances");
		List<ScriptSourceInfo> doctrines = LoadScriptSources(root, "Doctrines");
		List<ScriptSourceInfo> formations = LoadScriptSources(root, "Formations");
		List<ScriptSourceInfo> actions = LoadScriptSources(root, "Actions");

		List<string> libraryScriptNames = new List<string>();
		string databaseFolder = Path.GetDirectoryName(folder.TrimEnd('\\', '/'));
		if(Directory.Exists(Path.Combine(databaseFolder, "LibraryScripts"))) {
			libraryScriptNames.AddRange(GetLibraryScriptNames(databaseFolder));
		}

		m_rootCode = code;
		m_waypointScriptSourceInfo = waypoint;
		m_assignmentScriptSourceInfo = assignment;
		m_moveScriptSourceInfo = move;
		m_signalScriptSourceInfo = signal;
		m_delayScriptSourceInfo = delay;
		m_userScriptSourceInfo = userScript;
		m_blockerScriptSourceInfo = blocker;
		m_stanceScriptSourceInfos = stances;
		m_doctrineScriptSourceInfos = doctrines;
		m_formationScriptSourceInfos = formations;
		m_actionScriptSourceInfos = actions;
		m_libraryScriptNames = libraryScriptNames;
		m_loadingSucceeded = true;
	}

	private List<ScriptSourceInfo> LoadScriptSources(XmlElement root, string listName) {
		List<ScriptSourceInfo> infos = new List<ScriptSourceInfo>();
		foreach(XmlNode node in XmlUtils.FindChildElement(root, listName).ChildNodes) {
			if(node is XmlElement) {
				infos.Add(LoadScriptSource((XmlElement)node));
			}
		}
		return infos;
	}
}
}
