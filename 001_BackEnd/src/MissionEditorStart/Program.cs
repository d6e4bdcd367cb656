using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DataTypes;

namespace MissionEditor
{
	/// <summary>
	/// The shortest start of the mission editor: loads a database folder, then reads editing
	/// commands, one a line, from its input (see README).
	/// </summary>
	public static class Program
	{
		class ConsoleLog : ILogSink
		{
			public void Log(LogType type, string message) { Console.WriteLine("[" + type + "] " + message); }
		}

		[STAThread]
		public static int Main(string[] args)
		{
			// Exit code 2 means a wrong argument count. A normal end of input returns 0.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: mono MissionEditorStart.exe DATABASE_FOLDER < commands");
				return 2;
			}
			Logger.AddSink(new ConsoleLog());
			DatabaseManager databaseManager = new DatabaseManager();
			databaseManager.ReloadDatabase(args[0], null, null);
			Mission mission = new Mission(databaseManager);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				// Only spaces separate words, and runs of spaces collapse. A tab is part of a
				// word, and marker names cannot contain spaces.
				string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// Blank lines and lines whose first word starts with # are skipped without being
				// echoed.
				if (w.Length == 0 || w[0].StartsWith("#"))
					continue;
				// The command is echoed so each output block can be matched to its line.
				Console.WriteLine("> " + line);
				// Any failure is printed and reading goes on: a missing word, a bad number or an
				// unknown command. The current mission is replaced only when Run returns.
				try
				{
					// Run returns a new Mission for new and open. Every other command returns the
					// one passed in.
					mission = Run(mission, databaseManager, w);
					// As the editor's message loop does once an input is handled.
					Application.RaiseIdle(EventArgs.Empty);
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
			return 0;
		}

		static Mission Run(Mission mission, DatabaseManager databaseManager, string[] w)
		{
			// Numbers are parsed with the invariant culture, so "1.5" means the same in every
			// locale.
			CultureInfo inv = CultureInfo.InvariantCulture;
			switch (w[0])
			{
				case "new":
					return new Mission(databaseManager);
				case "open":
					Mission opened = new Mission(databaseManager);
					List<MarkerDeserializationProblem> problems = new List<MarkerDeserializationProblem>();
					// Per-marker load problems are collected and listed. If Load throws, the
					// previous mission stays current.
					opened.Load(w[1], false, null, problems);
					foreach (MarkerDeserializationProblem problem in problems)
						Console.WriteLine("problem: " + problem.MarkerName + ": " + problem.Exception.Message);
					return opened;
				case "save":
					mission.Save(w[1], null);
					// This prints the mission's file name as it stands after Save, not the raw
					// argument.
					Console.WriteLine("saved " + mission.FileName);
					break;
				case "add":
					var et = databaseManager.Database.TableEntityTemplate.Find(new ShortName(w[1]));
					if (et == null)
						throw new Exception("No template " + w[1] + ".");
					// The markers are created here but added through a command, so undo can take
					// them back.
					ICollection<Marker> markers = mission.MarkerManager.CreateMarkersFromEntityTemplate(et, new PointF(float.Parse(w[2], inv), float.Parse(w[3], inv)));
					Do(mission, new CommandAddMarkers(mission, markers));
					break;
				case "move":
					// The two numbers are an offset added to the position, not a target point.
					Do(mission, new CommandMoveMarkers(mission, Find(mission, w[1]), new SizeF(float.Parse(w[2], inv), float.Parse(w[3], inv))));
					break;
				case "rotate":
					Marker turned = Find(mission, w[1]);
					// The angle is given in degrees and turned about the marker's own position; 90
					// becomes about 1.5708 radians.
					Do(mission, new CommandRotateMarkers(mission, turned, turned.Position, (float)(float.Parse(w[2], inv) * Math.PI / 180)));
					break;
				case "delete":
					Do(mission, new CommandRemoveMarkers(mission, Find(mission, w[1])));
					break;
				case "set":
					Marker marker = Find(mission, w[1]);
					// The class name must match exactly, and the first matching properties object
					// is used.
					BaseProperties properties = marker.GetPropertiesList().FirstOrDefault(p => p.GetType().Name == w[2]);
					if (properties == null)
						throw new Exception("Marker " + w[1] + " has no " + w[2] + ".");
					object current = properties.GetPropertyValue(w[3]);
					// The value is every remaining word rejoined with single spaces. It is empty
					// when none are given.
					string text = string.Join(" ", w.Skip(4));
					Type type = properties.GetType().GetProperty(w[3]).PropertyType;
					// The value is converted in this order: ShortName, then an enum by name
					// ignoring case, then a marker name whose matching properties become the value
					// (empty text sets null), then Convert.ChangeType.
					object value = type == typeof(ShortName) ? new ShortName(text)
						: type.IsEnum ? Enum.Parse(type, text, true)
						: typeof(BaseProperties).IsAssignableFrom(type) ? (object)(text.Length == 0 ? null : Find(mission, text).GetPropertiesList().First(p => type.IsInstanceOfType(p)))
						: Convert.ChangeType(text, type, inv);
					Do(mission, new CommandChangeMarkerProperty(mission, properties, w[3], value));
					break;
				case "undo":
					mission.CommandsManager.Undo();
					break;
				case "redo":
					mission.CommandsManager.Redo();
					break;
				case "cut":
					// Any number of marker names may follow, and all of them are cut in one
					// command.
					Do(mission, new CommandCut(mission, w.Skip(1).Select(n => Find(mission, n)).ToList()));
					break;
				case "paste":
					// Pasted markers go into the active entity set at x,y.
					Do(mission, new CommandPaste(mission, new PointF(float.Parse(w[1], inv), float.Parse(w[2], inv)), mission.MarkerManager.EntitySetsAspectManager.ActiveEntitySet, false));
					break;
				case "list":
					foreach (Marker m in mission.MarkerManager.Markers)
						Console.WriteLine(string.Format(inv, "  {0} ({1}) at {2:0.##},{3:0.##} heading {4}{5}", m.Name.Text, m.EntityTemplate.Name.Text, m.Position.X, m.Position.Y, m.Heading,
							mission.MarkerManager.HidingAspectManager.IsMarkerVisible(m) ? "" : " hidden"));
					break;
				case "show":
					// BaseProperties' own members and indexers are left out; an indexer could not
					// be read without arguments.
					foreach (BaseProperties p in Find(mission, w[1]).GetPropertiesList())
						foreach (var info in p.GetType().GetProperties().Where(i => i.DeclaringType != typeof(BaseProperties) && i.GetIndexParameters().Length == 0))
							Console.WriteLine("  " + p.GetType().Name + "." + info.Name + " = " + Describe(info.GetValue(p, null)));
					break;
				case "check":
					MissionExportData med = new MissionExportData(mission);
					foreach (MissionExportProblem problem in med.problems)
						Console.WriteLine((problem.blocker ? "  blocker: " : "  warning: ") + problem.message);
					Console.WriteLine(med.problems.Count + " problem(s)");
					break;
				case "export":
					// export FOLDER NAME GROUP [Win|Xbox360|PS3...] [binary] [compile] [compilewaypoints] [preview]
					ExportPlatform platforms = 0;
					// Platform names from the fifth word on are matched ignoring case and OR'd
					// together; "win xbox360" gives Win|Xbox360. With no platform named, Win is
					// used.
					foreach (string word in w.Skip(4).Where(x => Enum.GetNames(typeof(ExportPlatform)).Contains(x, StringComparer.OrdinalIgnoreCase)))
						platforms |= (ExportPlatform)Enum.Parse(typeof(ExportPlatform), word, true);
					List<MissionExportProblem> exportProblems = new List<MissionExportProblem>();
					// The option words must be lower case and may appear anywhere on the line, so
					// a folder or name spelled "binary" also sets that option.
					bool exported = ExporterV2.Export(mission, w[1], w[2], w[3], platforms == 0 ? ExportPlatform.Win : platforms, w.Contains("binary"),
						w.Contains("compile"), w.Contains("compilewaypoints"), w.Contains("preview"), null, exportProblems);
					foreach (MissionExportProblem problem in exportProblems)
						Console.WriteLine((problem.blocker ? "  blocker: " : "  warning: ") + problem.message);
					Console.WriteLine(exported ? "exported " + w[2] : "export blocked");
					break;
				case "run":
					// run FOLDER EXE NAME [live] [binary] [compile] [compilewaypoints]: exports the mission to the
					// game in FOLDER and starts it, with the live link when asked
					List<MissionExportProblem> runProblems = new List<MissionExportProblem>();
					// This always exports for Win with preview on. The group is fixed and NAME is
					// the third argument.
					bool runnable = ExporterV2.Export(mission, w[1], w[3], "Mission Editor", ExportPlatform.Win, w.Contains("binary"), w.Contains("compile"), w.Contains("compilewaypoints"), true, null, runProblems);
					foreach (MissionExportProblem problem in runProblems)
						Console.WriteLine((problem.blocker ? "  blocker: " : "  warning: ") + problem.message);
					// When the export reports failure, the game is not started.
					if (!runnable)
						throw new Exception("The mission cannot be run.");
					mission.MarkerManager.LiveConnectionAspectManager.RunGame(w[1], w[2], w[3], "Mission Editor", w.Contains("binary"), w.Contains("compile"), w.Contains("compilewaypoints"), w.Contains("live"));
					Console.WriteLine("started " + w[2]);
					break;
				case "pack":
					// pack FOLDER: the game's UI packer over the missions of the game in FOLDER
					List<MissionExportProblem> packProblems = new List<MissionExportProblem>();
					ExporterV2.GenerateUIPacked(w[1], progress => { }, packProblems);
					foreach (MissionExportProblem problem in packProblems)
						Console.WriteLine("  warning: " + problem.message);
					// Any reported problem counts as failure, even though problems are printed
					// only as warnings.
					Console.WriteLine(packProblems.Count == 0 ? "packed" : "packing failed");
					break;
				case "deploy":
					// deploy KIT KITFOLDER FOLDER NAME GROUP: copies the Xbox 360 export of the mission to a dev kit
					List<MissionExportProblem> deployProblems = new List<MissionExportProblem>();
					ExporterV2.DeployMissionToX360(w[1], w[2], w[3], w[4], w[5], progress => { }, deployProblems);
					foreach (MissionExportProblem problem in deployProblems)
						Console.WriteLine("  warning: " + problem.message);
					Console.WriteLine(deployProblems.Count == 0 ? "deployed " + w[4] + " to " + w[1] : "deploy failed");
					break;
				case "quit":
					mission.MarkerManager.LiveConnectionAspectManager.QuitGame();
					break;
				case "image":
					MissionProperties missionProperties = mission.MissionProperties;
					missionProperties.MissionImagePath = w[1];
					// The edited copy is written back through the MissionProperties setter so the
					// mission sees the change.
					missionProperties.MissionImage = new Bitmap(w[1]);
					mission.MissionProperties = missionProperties;
					break;
				case "reload":
					// The database is reloaded from the same folder, then the markers are matched
					// again against the new templates.
					databaseManager.ReloadDatabase(databaseManager.DatabasePath, null, null);
					List<MarkerDeserializationProblem> resyncProblems = new List<MarkerDeserializationProblem>();
					mission.ResyncWithDatabase(null, resyncProblems);
					foreach (MarkerDeserializationProblem problem in resyncProblems)
						Console.WriteLine("problem: " + problem.MarkerName + ": " + problem.Exception.Message);
					Console.WriteLine("resynced " + mission.MarkerManager.Markers.Count + " marker(s)");
					break;
				case "hide":
					mission.MarkerManager.HidingAspectManager.SetEntitySetVisibility(Find(mission, w[1]).GetProperties<EntitySetProperties>(), false, true);
					break;
				case "unhide":
					mission.MarkerManager.HidingAspectManager.UnhideAll();
					break;
				case "path":
					foreach (WaypointProperties waypoint in mission.MarkerManager.WaypointsAspectManager.GetAllWaypointsInPath(Find(mission, w[1]).GetProperties<WaypointProperties>()))
						Console.WriteLine("  " + waypoint.GetMarker().Name.Text);
					break;
				case "subordinates":
					foreach (Marker subordinate in mission.MarkerManager.UnitsAspectManager.FindSubordinates(Find(mission, w[1]).GetProperties<HierarchyProperties>(), false))
						Console.WriteLine("  " + subordinate.Name.Text + " (" + mission.MarkerManager.UnitsAspectManager.DetermineRole(subordinate.GetProperties<HierarchyProperties>()) + ")");
					break;
				case "script":
					Console.WriteLine(mission.MarkerManager.LuaScriptAspectManager.WaypointsScript);
					break;
				case "metrics":
					MetricsAspectManager.Metrics metrics = mission.MarkerManager.MetricsAspectManager.CalculateMetrics();
					foreach (var field in typeof(MetricsAspectManager.Metrics).GetFields())
						Console.WriteLine("  " + field.Name + " = " + field.GetValue(metrics));
					break;
				case "events":
					mission.GameEventsManager.Folder = w[1];
					// Without a third word the filter is cleared.
					mission.GameEventsManager.EntityNameFilter = w.Length > 2 ? w[2] : null;
					foreach (GameRun run in mission.GameEventsManager.GameRuns)
					{
						Console.WriteLine(string.Format(inv, "  run {0:yyyy-MM-dd HH:mm:ss} of {1} ({2} bytes)", run.Time, run.Mission, run.Size));
						foreach (GameEvent e in run.GameEvents)
							Console.WriteLine(string.Format(inv, "    {0}s {1} {2} at {3},{4}", e.Time, e.EventType, e.EntityName, e.WorldPosition.X, e.WorldPosition.Y));
					}
					break;
				default:
					throw new Exception("Unknown command " + w[0] + ".");
			}
			return mission;
		}

		static void Do(Mission mission, CommandsSystem.Command command)
		{
			mission.CommandsManager.Do(command);
			// A command that throws prints no "done" line.
			Console.WriteLine("done: " + command.Name);
		}

		static Marker Find(Mission mission, string name)
		{
			Marker marker = mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName(name);
			// Throwing here turns a wrong name into an "error:" line for the caller.
			if (marker == null)
				throw new Exception("No marker " + name + ".");
			return marker;
		}

		static string Describe(object value)
		{
			// Values that are another marker's properties are shown by that marker's name.
			BaseProperties properties = value as BaseProperties;
			if (properties != null)
				return properties.GetMarker().Name.Text;
			return value == null ? "(none)" : value.ToString();
		}
	}
}
