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
		/// When an entity set marker is removed, every smart spawn point referencing that set gets a
		/// command clearing its EntitySet property; markers without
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

					if (smartSpawnpointProperties != null && smartSpawnpointProperties.EntitySet == entitySetProperties)
					{
						CommandChangeMarkerProperty changePropertyCommand =
							new CommandChangeMarkerProperty(
							marker.Mission,
							smartSpawnpointProperties,
							"EntitySet",
							null);

						commands.Add(changePropertyCommand);
					}
				}
			}

			return commands;
		}
	}
}
