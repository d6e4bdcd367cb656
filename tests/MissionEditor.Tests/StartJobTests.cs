using System;
using System.IO;
using Xunit;

namespace MissionEditor.Tests
{
	/// <summary>Each job as a user runs it: commands fed to the start, its printout read back.</summary>
	public class StartJobTests
	{
		/// <summary>
		/// Swaps Console input and output for the run and restores them even when Main throws.
		/// Commands end when input runs out.
		/// </summary>
		internal static string Run(string commands)
		{
			TextReader input = Console.In;
			TextWriter output = Console.Out;
			StringWriter printed = new StringWriter();
			try
			{
				Console.SetIn(new StringReader(commands));
				Console.SetOut(printed);
				// Main returns 0 even when commands fail; errors only show up in the printout.
				Assert.Equal(0, Program.Main(new[] { MissionFixture.DatabasePath }));
			}
			finally
			{
				Console.SetIn(input);
				Console.SetOut(output);
			}
			return printed.ToString();
		}

		[Fact]
		public void AFireteamGetsItsLeaderAndAVehicleItsCrewButNoSixthSubordinate()
		{
			// The fireteam brings its own markers, so only one more rifleman fits under the limit
			// of five and RiflemanI4 is refused.
			string output = Run("add USFireteam 800 -800\nadd Humvee 500 -500\nadd Rifleman 810 -810\nadd Rifleman 820 -810\n" +
				"set RiflemanI3 HierarchyProperties ParentEchelon Echelon\nset RiflemanI4 HierarchyProperties ParentEchelon Echelon\nsubordinates Echelon\nlist\n");
			Assert.Contains("done: Add 5 markers", output);
			Assert.Contains("TeamLeader (FireteamLeader)", output);
			Assert.Contains("CrewmanI1 (Crewman)", output);
			Assert.Contains("error: An echelon cannot have more than 5 subordinates.", output);
			Assert.DoesNotContain("RiflemanI4 (Soldier)", output);
		}

		[Fact]
		public void ChecksReportAnEchelonWhoseSoldiersTieForLeadership()
		{
			string output = Run("add Echelon 600 -600\nadd Rifleman 600 -610\nadd Rifleman 605 -610\n" +
				"set Rifleman HierarchyProperties ParentEchelon Echelon\nset RiflemanI1 HierarchyProperties ParentEchelon Echelon\ncheck\n" +
				"set RiflemanI1 HierarchyProperties BaseLeadership 2\nsubordinates Echelon\ncheck\n");
			// Part 1 holds the first check and the subordinates list; part 2 holds the second
			// check.
			string[] checks = output.Split(new[] { "> check" }, StringSplitOptions.None);
			Assert.DoesNotContain("has no leader", checks[1]);
			Assert.Contains("Fireteam \"Echelon\" has no leader.", checks[2]);
			Assert.Contains("RiflemanI1 (Soldier)", checks[1]);
		}

		[Fact]
		public void WaypointsFormAPathThatTheGeneratedScriptFollows()
		{
			string output = Run("add Waypoint 300 -300\nadd Waypoint 400 -300\nadd Rifleman 10 -10\n" +
				"set Waypoint WaypointProperties NextWaypoint WaypointI1\nset Rifleman AssignedWaypointProperties AssignedWaypoint Waypoint\npath Waypoint\nscript\n");
			// \r is removed so the check holds for either line ending.
			Assert.Contains("  Waypoint\n  WaypointI1\n", output.Replace("\r", ""));
			Assert.Contains("Waypoints[\"waypoint\"] = { next = \"waypointi1\" }", output);
			Assert.Contains("  assign(\"rifleman\", \"waypoint\")", output);
		}

		[Fact]
		public void ObjectivesKeepOneMarkerPerTypeAndChecksReportTheMissingPlayer()
		{
			string output = Run("add Objective 10 -10\nadd Objective 20 -10\nset Objective ObjectiveProperties Type Primary1\n" +
				"set ObjectiveI1 ObjectiveProperties Type Primary1\nshow Objective\ncheck\n");
			// Giving the second objective Primary1 sets the first back to Disabled, so one marker
			// keeps each type.
			Assert.Contains("ObjectiveProperties.Type = Disabled", output);
			Assert.Contains("blocker: There are no playable characters in the mission.", output);
		}

		[Fact]
		public void ChangingASurnameBringsItsFaceAndVoiceAndFreesIt()
		{
			string output = Run("add Captain 10 -10\nadd Rifleman 20 -10\nset Rifleman PersonaProperties Surname Miller\nshow Captain\nshow Rifleman\n");
			// Part 0 holds the Captain's show, part 1 the Rifleman's.
			string[] shows = output.Split(new[] { "> show Rifleman" }, StringSplitOptions.None);
			Assert.DoesNotContain("PersonaProperties.Surname = Miller", shows[0]);
			Assert.Contains("PersonaProperties.Surname = Miller", shows[1]);
			Assert.Contains("PersonaProperties.HeadModel = c_head_white01", shows[1]);
		}

		[Fact]
		public void AHiddenEntitySetHidesItsMarkersAndMetricsCountWhatIsThere()
		{
			string output = Run("add EntitySet 0 0\nset EntitySet EntitySetProperties Active true\nadd Rifleman 50 -50\nadd Humvee 60 -60\nhide EntitySet\nlist\nmetrics\n");
			Assert.Contains("Rifleman (Rifleman) at 50,-50 heading 0 hidden", output);
			Assert.Contains("Startup (EntitySet) at 0,0 heading 0\n", output.Replace("\r", ""));
			// Hidden markers are still counted.
			Assert.Contains("charactersCount = 3", output);
			Assert.Contains("vehiclesCount = 1", output);
		}

		[Fact]
		public void CutPasteAndUndoRedoWorkThroughTheClipboardAndHistory()
		{
			string output = Run("add Waypoint 300 -300\ncut Waypoint\nlist\nundo\nlist\nredo\npaste 20 -20\nlist\n").Replace("\r", "");
			// Part 1 follows the cut, part 2 the undo, and part 3 the paste at (20, -20).
			string[] lists = output.Split(new[] { "> list\n" }, StringSplitOptions.None);
			Assert.DoesNotContain("Waypoint (Waypoint)", lists[1]);
			Assert.Contains("Waypoint (Waypoint) at 300,-300", lists[2]);
			Assert.Contains("Waypoint (Waypoint) at 20,-20", lists[3]);
		}

		[Fact]
		public void AnOlderFileIsUpgradedByItsStyleSheetAndSurvivesADatabaseReload()
		{
			string dir = Path.Combine(Path.GetTempPath(), "me-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// The style sheets are looked for beside the program and in the current folder.
				Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
				string saved = Path.Combine(dir, "m1.mission"), old = Path.Combine(dir, "old.mission");
				Run("add Humvee 500 -500\nrotate Humvee 90\nsave " + saved + "\n");
				// Lowering the version attribute makes open run the upgrade style sheet.
				File.WriteAllText(old, File.ReadAllText(saved).Replace("Version=\"0.59\"", "Version=\"0.58\""));
				string output = Run("open " + old + "\nreload\nlist\nopen " + Path.Combine(dir, "none.mission") + "\n");
				Assert.Contains("resynced 4 marker(s)", output);
				Assert.Contains("Humvee (Humvee) at 500,-500 heading 90", output);
				// Opening a missing file prints an error instead of ending the run.
				Assert.Contains("error: Error loading mission from file", output);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void TheEventBrowserShowsTheMissionsRunsFilteredByEntity()
		{
			string dir = Path.Combine(Path.GetTempPath(), "me-events-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string mission = Path.Combine(dir, "raid.mission");
				// Each line is #LOG#Entity#seconds#event#entity#x#y#z, and the place is printed as
				// x,z. Lines without the prefix are skipped.
				File.WriteAllText(Path.Combine(dir, "raid_20261213_101500.txt"), "#LOG#Entity#12#Killed#rifleman#798.5#0#-804\n#LOG#Entity#30#Hit#teamleader#795.5#0#-804\nnoise\n");
				// Only logs named after the open mission are read, so this file never shows.
				File.WriteAllText(Path.Combine(dir, "other_20261213_101500.txt"), "#LOG#Entity#1#Hit#x#0#0#0\n");
				string output = Run("save " + mission + "\nopen " + mission + "\nevents " + dir + " teamleader\n");
				Assert.Contains("run 2026-12-13 10:15:00 of raid", output);
				Assert.Contains("30s Hit teamleader at 795.5,-804", output);
				Assert.DoesNotContain("Killed", output);
				Assert.DoesNotContain("of other", output);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
