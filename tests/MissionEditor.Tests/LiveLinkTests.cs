using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MissionEditor.Tests
{
	public class LiveLinkTests
	{
		/// <summary>The start runs as its own program, so that the game it starts prints into the same output.</summary>
		[Fact]
		public void TheGameStartedWithTheLiveLinkReceivesMovesAndTheReload()
		{
			string deploy = Path.Combine(Path.GetTempPath(), "me-live-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(deploy);
			try
			{
				// Game.exe is copied into a folder the test owns and deletes afterwards.
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game.exe"), Path.Combine(deploy, "Game.exe"));
				ProcessStartInfo start = new ProcessStartInfo("mono", "MissionEditorStart.exe SampleDatabase")
				{
					WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
				};
				string output;
				using (Process editor = Process.Start(start))
				{
					editor.StandardInput.Write("add Rifleman 800 -800\nset Rifleman CharacterProperties ControlMode Player\nrun " + deploy + " Game.exe Live live\n" +
						"move Rifleman 10 -20\nrotate Rifleman 90\nadd Waypoint 300 -300\nquit\n");
					// Closing input ends the commands. Output is read to the end before
					// WaitForExit, so a full pipe cannot stall the child.
					editor.StandardInput.Close();
					output = editor.StandardOutput.ReadToEnd();
					editor.WaitForExit();
				}
				Assert.Contains("game: running mission Mission Editor/Live", output);
				// Moving by (10, -20) from (800, -800) gives (810, -820). The middle coordinate is
				// left out of both checks.
				Assert.Contains("game: move Rifleman to 810 ", output);
				// A 90 degree turn about Y gives the quaternion 0 0.707 0 0.707.
				Assert.Contains("-820 rotation 0 0.707 0 0.707", output);
				// Adding a waypoint while the game runs makes it reload the mission.
				Assert.Contains("game: reload mission Live", output);
				Assert.DoesNotContain("error:", output);
			}
			finally
			{
				Directory.Delete(deploy, true);
			}
		}
	}
}
