using System.Linq;
using DataTypes;
using Xunit;

namespace MissionEditor.Tests
{
	public class UniqueNameTests
	{
		[Fact]
		public void MarkersOfOneTemplateGetDistinctNamesAndARemovedNameIsFreed()
		{
			Mission mission = MissionFixture.NewMission();
			Marker first = MissionFixture.Place(mission, "Rifleman", 10, 10)[0];
			Marker second = MissionFixture.Place(mission, "Rifleman", 20, 10)[0];
			Assert.Equal("Rifleman", first.Name.Text);
			// A clash appends "I" and a counter to the requested name, and the lookup finds the
			// marker by that generated name.
			Assert.Equal("RiflemanI1", second.Name.Text);
			Assert.Same(second, mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName("RiflemanI1"));

			mission.CommandsManager.Do(new CommandRemoveMarkers(mission, first));
			Assert.Null(mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName("Rifleman"));
			// Removing the first marker freed "Rifleman", so the next marker of the template takes
			// the plain name again.
			Marker third = MissionFixture.Place(mission, "Rifleman", 30, 10)[0];
			Assert.Equal("Rifleman", third.Name.Text);
		}

		[Fact]
		public void RenamingToATakenNameGivesAUniqueOneAndUndoRestoresTheOld()
		{
			Mission mission = MissionFixture.NewMission();
			Marker alpha = MissionFixture.Place(mission, "Rifleman", 10, 10)[0];
			Marker bravo = MissionFixture.Place(mission, "Crewman", 20, 10)[0];

			mission.CommandsManager.Do(new CommandChangeMarkerProperty(mission, bravo.GetProperties<EntityProperties>(), "Name", new ShortName("Rifleman")));
			Assert.Equal("RiflemanI1", bravo.Name.Text);
			Assert.Same(bravo, mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName("RiflemanI1"));

			// Undo puts back the previous name and releases the generated one. The other marker
			// keeps its name.
			mission.CommandsManager.Undo();
			Assert.Equal("Crewman", bravo.Name.Text);
			Assert.Null(mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName("RiflemanI1"));
			Assert.Equal("Rifleman", alpha.Name.Text);
		}

		/// <summary>
		/// Valid names start with an ASCII letter, hold only ASCII letters and digits, and are 1 to
		/// 15 characters long; the 16-character case fails.
		/// </summary>
		[Theory]
		[InlineData("Alpha1", true)]
		[InlineData("1Alpha", false)]
		[InlineData("Alpha_1", false)]
		[InlineData("", false)]
		[InlineData("Abcdefghijklmnop", false)]
		[InlineData("Ärger", false)]
		public void EntityNamesAreShortLuaIdentifiersWithoutUnderscores(string name, bool valid)
		{
			Assert.Equal(valid, EntityNamesAspectManager.VerifyEntityName(name));
		}

		[Fact]
		public void LongNamesAreCutToFitTheirNumber()
		{
			Mission mission = MissionFixture.NewMission();
			Marker[] markers = Enumerable.Range(0, 3).Select(i => MissionFixture.Place(mission, "Rifleman", i, 0)[0]).ToArray();
			foreach (Marker marker in markers)
				mission.CommandsManager.Do(new CommandChangeMarkerProperty(mission, marker.GetProperties<EntityProperties>(), "Name", new ShortName("Abcdefghijklmno")));
			// The suffix must fit within 15 characters: "I1" is two long, so the base is cut to
			// 13, giving "Abcdefghijklm" + "I1".
			Assert.Equal(new[] { "Abcdefghijklmno", "AbcdefghijklmI1", "AbcdefghijklmI2" }, markers.Select(m => m.Name.Text));
		}
	}
}
