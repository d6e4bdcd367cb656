using System;
using System.Collections.Generic;
using CommandsSystem;
using BaseType = System.UInt32;

namespace MissionEditor
{
	public class SmartSpawnpointAspectManager : MarkerAspectManager
	{
		public SmartSpawnpointAspectManager(MarkerManager markerManager)
			: base(markerManager)
		{
		}

		/// <summary>
		/// When an entity set marker is removed, every smart spawn point in the mission gets a
		/// command setting its EntitySet property to that set's properties; markers without
		/// EntitySetProperties yield no commands.
		/// </summary>
		public override IEnumerable<Command> GenerateCommandsOnRemoveMarker(Marker marker)
		{
			List<Command> commands = new List<Command>();

			EntitySetProperties entitySetProperties = marker.GetProperties<EntitySetProperties>();
			if (entitySetProperties != null)
			{
				foreach (Marker smartSpawnpointMarker in marker.MarkerManager.Markers)
				{
					SmartSpawnpointProperties smartSpawnpointProperties =
						smartSpawnpointMarker.GetProperties<SmartSpawnpointProperties>();

					if (smartSpawnpointProperties != null)
					{
						CommandChangeMarkerProperty changePropertyCommand =
							new CommandChangeMarkerProperty(
							marker.Mission,
							smartSpawnpointProperties,
							"EntitySet",
							entitySetProperties);

						commands.Add(changePropertyCommand);
					}
				}
			}

			return commands;
		}
	}
}
