/*
 * Exercises the mission's command history through MissionFixture, which builds a mission on the
 * sample database and places markers by running an add command. Each test runs commands, then
 * undoes and redoes them, checking the marker list, positions, properties and the Modified flag
 * after each step. Undo reverses only the latest recorded command, so steps come back in reverse
 * order. A new command after an undo discards the redo entries, and a command that throws leaves
 * no undo entry. The last test checks that an offboard support setter rejects a negative howitzer
 * count.
 */
using System;
using System.Drawing;
using DataTypes;
using Xunit;

namespace MissionEditor.Tests
{
	public class CommandHistoryTests
	{
		[Fact]
		public void AddingAMarkerCanBeUndoneAndRedone()
		{
			Mission mission = MissionFixture.NewMission();
			int before = mission.MarkerManager.Markers.Count;

			Marker rifleman = MissionFixture.Place(mission, "Rifleman", 100, -200)[0];
			Assert.Contains(rifleman, mission.MarkerManager.Markers);
			Assert.True(mission.Modified);

			mission.CommandsManager.Undo();
			Assert.Equal(before, mission.MarkerManager.Markers.Count);
			// Undoing the only command returns the mission to its loaded state, so Modified goes
			// back to false as well as the marker count.
			Assert.False(mission.Modified);

			mission.CommandsManager.Redo();
			Assert.Contains(rifleman, mission.MarkerManager.Markers);
			Assert.Equal(new PointF(100, -200), rifleman.Position);
			// Redo restores the same marker object at its placed position and leaves it selected.
			Assert.True(rifleman.Selected);
		}

		[Fact]
		public void PropertyChangeAndMoveAreUndoneInReverseOrder()
		{
			Mission mission = MissionFixture.NewMission();
			Marker rifleman = MissionFixture.Place(mission, "Rifleman", 100, -200)[0];

			mission.CommandsManager.Do(new CommandChangeMarkerProperty(mission, rifleman.GetProperties<EntityProperties>(), "Description", "point man"));
			mission.CommandsManager.Do(new CommandMoveMarkers(mission, rifleman, new SizeF(10, -20)));
			// Moving (100, -200) by (10, -20) gives (110, -220).
			Assert.Equal(new PointF(110, -220), rifleman.Position);

			mission.CommandsManager.Undo();
			Assert.Equal(new PointF(100, -200), rifleman.Position);
			Assert.Equal("point man", rifleman.Description);
			mission.CommandsManager.Undo();
			// The second undo reverses the property change, which started from an empty
			// description.
			Assert.Equal("", rifleman.Description);

			mission.CommandsManager.Redo();
			mission.CommandsManager.Redo();
			Assert.Equal("point man", rifleman.Description);
			Assert.Equal(new PointF(110, -220), rifleman.Position);
		}

		[Fact]
		public void ANewCommandDropsTheRedoneOnesAndAFailingCommandIsNotRecorded()
		{
			Mission mission = MissionFixture.NewMission();
			Marker rifleman = MissionFixture.Place(mission, "Rifleman", 100, -200)[0];
			mission.CommandsManager.Undo();
			MissionFixture.Place(mission, "Waypoint", 50, 50);
			// Placing the waypoint after undoing the rifleman drops the rifleman's redo entry.
			Assert.False(mission.CommandsManager.CanRedo);
			Assert.DoesNotContain(rifleman, mission.MarkerManager.Markers);

			Marker waypoint = MissionFixture.MarkerNamed(mission, "Waypoint");
			Assert.Throws<Exception>(() => mission.CommandsManager.Do(
				new CommandChangeMarkerProperty(mission, waypoint.GetProperties<EntityProperties>(), "Name", new ShortName("bad_name"))));
			Assert.Equal("Waypoint", waypoint.Name.Text);
			// The rejected name left no entry, so this undo removes the waypoint, and nothing
			// older remains to undo.
			mission.CommandsManager.Undo();
			Assert.DoesNotContain(waypoint, mission.MarkerManager.Markers);
			Assert.False(mission.CommandsManager.CanUndo);
		}

		[Fact]
		public void AnOffboardSupportCountOutsideItsRangeIsRefused()
		{
			Mission mission = MissionFixture.NewMission();
			var support = new OffboardSupportProperties(MissionFixture.Place(mission, "Rifleman", 100, -200)[0], "");

			Assert.Throws<Exception>(() => support.Support = new OffboardSupport { Howitzer = -1 });
			// The refused value leaves the count at zero, its value before the failed set.
			Assert.Equal(0, support.Support.Howitzer);
			support.Support = new OffboardSupport { Howitzer = 3 };
			Assert.Equal(3, support.Support.Howitzer);
		}
	}
}
