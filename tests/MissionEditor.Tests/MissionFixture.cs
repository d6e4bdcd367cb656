using System;
using System.IO;
using System.Linq;
using DataTypes;
using MissionEditor;

// The editor shares Windows Forms, GDI+ and the clipboard process-wide: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MissionEditor.Tests
{
	/// <summary>A new mission on the sample database that ships with the editor.</summary>
	static class MissionFixture
	{
		public static string DatabasePath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleDatabase"); }
		}

		public static Mission NewMission()
		{
			DatabaseManager databaseManager = new DatabaseManager();
			databaseManager.ReloadDatabase(DatabasePath, null, null);
			return new Mission(databaseManager);
		}

		public static Marker MarkerNamed(Mission mission, string name)
		{
			return mission.MarkerManager.Markers.Single(m => m.Name.Text == name);
		}

		public static Marker[] Place(Mission mission, string template, float x, float y)
		{
			var et = mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName(template));
			Marker[] markers = mission.MarkerManager.CreateMarkersFromEntityTemplate(et, new System.Drawing.PointF(x, y)).ToArray();
			mission.CommandsManager.Do(new CommandAddMarkers(mission, markers));
			return markers;
		}
	}
}
