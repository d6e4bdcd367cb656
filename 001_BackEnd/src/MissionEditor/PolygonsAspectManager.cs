/*
 * Adds nothing to MarkerAspectManager; its constructor only passes the marker manager on.
 */
using System;
using CommandsSystem;
using BaseType = System.UInt32;

namespace MissionEditor
{
	public class PolygonsAspectManager : MarkerAspectManager
	{
		public PolygonsAspectManager(MarkerManager markerManager)
			: base(markerManager)
		{
		}
	}
}
