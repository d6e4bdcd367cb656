/*
 * Writes multiplayer_data.xml for AI controllers. The file holds an Arena element with the
 * multiplayer arena's centre, size, subdivisions and warning zone, plus one NumPlayers element per
 * army with its count of playable and AI characters. Arena size limits are checked first. A
 * violation is added to med.problems and the export still goes on, so the file is written even
 * when problems are reported. The character counts come from one pass over all markers that have
 * CharacterProperties, using the units aspect manager to find each marker's army.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SlimDX;

using EntityDatabase;
using MemoryMappedFile;

namespace MissionEditor
{
	public class ExporterMultiplayerData
	{
		/// <summary>
		/// Export multiplayer_data.xml which is used by Game Logic for AI controllers
		/// </summary>
		/// <param name="directoryName">destination directory to export whole level</param>
		/// <param name="med">Mission Export Data</param>
		/// <param name="binary">true if xml will be saved as binary</param>
		/// <param name="endianness">endianness of xml binary data</param>
		public static void ExportMultiplayerData (string directoryName, MissionExportData med, bool binary, XmlCompiler.Endianness endianness)
		{
			MissionProperties missionProperties = med.mission.MissionProperties;

			XmlDocument xmlDocument = new XmlDocument ();
			XmlElement mission = xmlDocument.CreateElement ("Mission");

			xmlDocument.AppendChild (mission);

			// for all arena and players properties
			XmlElement arena = xmlDocument.CreateElement("Arena");

			mission.AppendChild(arena);

			// Any arena side under 500 is reported. For example, 400x800 fails because X is under
			// 500.
			if (missionProperties.MultiplayerArenaSize.X < 500 || missionProperties.MultiplayerArenaSize.Y < 500)
				med.problems.Add(new MissionExportProblem("Multiplayer arena is too small, minimum allowed size is 500x500 meters.", null, true));
			// When bit 0 or bit 1 of MultiplayerModes is set, the 2000 maximum also applies. With
			// only higher bits set, there is no upper limit.
			if (((missionProperties.MultiplayerModes & 1) != 0) || ((missionProperties.MultiplayerModes & 2) != 0))
			{
				if (missionProperties.MultiplayerArenaSize.X > 2000 || missionProperties.MultiplayerArenaSize.Y > 2000)
					med.problems.Add(new MissionExportProblem("Multiplayer arena is too large for non-cooperative game, maximum allowed size is 2000x2000 meters.", null, true));
			}
			// The centre, size and subdivisions are written as given, even when one of the checks
			// above has reported a problem.
			arena.SetAttribute("X", missionProperties.MultiplayerArenaCenter.X.ToString());
			arena.SetAttribute("Y", missionProperties.MultiplayerArenaCenter.Y.ToString());
			arena.SetAttribute("Width", missionProperties.MultiplayerArenaSize.X.ToString());
			arena.SetAttribute("Height", missionProperties.MultiplayerArenaSize.Y.ToString());
			arena.SetAttribute("HSubdivisions", missionProperties.MultiplayerArenaSubdivisions.X.ToString());
			arena.SetAttribute("VSubdivisions", missionProperties.MultiplayerArenaSubdivisions.Y.ToString());
			arena.SetAttribute("WarningZoneSize", missionProperties.MultiplayerArenaWarningSize.ToString());

			//
			// Count playable and AI characters per army
			Dictionary<UnitsAspectManager.Army, int> numPlayableUnitsPerArmy = new Dictionary<UnitsAspectManager.Army, int>();
			Dictionary<UnitsAspectManager.Army, int> numAIUnitsPerArmy = new Dictionary<UnitsAspectManager.Army, int>();

			// Every army starts at zero, so armies with no characters still get a NumPlayers
			// entry, and the increments below never hit a missing key.
			foreach (UnitsAspectManager.Army army in Enum.GetValues(typeof(UnitsAspectManager.Army)))
			{
				numAIUnitsPerArmy[army] = 0;
				numPlayableUnitsPerArmy[army] = 0;
			}

			foreach (Marker marker in med.mission.MarkerManager.Markers)
			{
				CharacterProperties characterProp = marker.GetProperties<CharacterProperties>();
				if (characterProp != null)
				{
					// Any control mode other than AI counts as playable, including Player and
					// MultiplayerPlayable.
					UnitsAspectManager.Army army = med.mission.MarkerManager.UnitsAspectManager.DetermineArmy(marker);
					if (characterProp.ControlMode == CharacterControlMode.AI)
						numAIUnitsPerArmy[army]++;
					else
						numPlayableUnitsPerArmy[army]++;
				}
			}

			// export number of units per each army used in mission setup
			foreach (UnitsAspectManager.Army army in Enum.GetValues(typeof(UnitsAspectManager.Army)))
			{
				// Neutral is counted but never written out.
				if (army == UnitsAspectManager.Army.Neutral)
					continue;

				XmlElement numNode = xmlDocument.CreateElement("NumPlayers");


				mission.AppendChild(numNode);
				// The army is written as its numeric enum value, not its name.
				numNode.SetAttribute("Army", ((int)army).ToString());
				numNode.SetAttribute("Playable", numPlayableUnitsPerArmy[army].ToString());
				numNode.SetAttribute("AI", numAIUnitsPerArmy[army].ToString());
			}

			// save
			if (binary)
				XmlUtils.SaveBinaryXmlToFile (xmlDocument, directoryName + "\\multiplayer_data.xml", endianness);
			else
				XmlUtils.SaveXmlToFile (xmlDocument, directoryName + "\\multiplayer_data.xml");
		}
	}
}
