using System;
using System.Collections.Generic;
using CommandsSystem;

namespace MissionEditor
{
  /// <summary>
  /// Calculates and caches additional information about the waypoints in the mission.
  /// </summary>
  public class WaypointsAspectManager : MarkerAspectManager
  {
    /// <summary>
    /// Holds the calculate, cached, information about a waypoint path.
    /// </summary>
    public class PathInformation
    {
      /// <summary>
      /// Group name when generated from a path.
      /// </summary>
      public DataTypes.ShortName group;
      /// <summary>
      /// The linear distance from the beginning of the waypoint path.
      /// </summary>
      public int order;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WaypointsAspectManager"/> class.
    /// </summary>
    public WaypointsAspectManager( MarkerManager markerManager )
      : base( markerManager )
    {
    }

    /// <summary>
    /// Notification that <see cref="MarkerManager"/> is adding the <see cref="Marker"/> to itself.
    /// The <see cref="Marker"/> is now a child of this <see cref="MarkerManager"/>
    /// but is not in the <see cref="MarkerManager.Markers"/> collection yet.
    /// </summary>
    public override void OnMarkerAdded( Marker marker )
    {
      // Only waypoint markers take part in the caches.
      WaypointProperties waypointProperties = marker.GetProperties<WaypointProperties>();
      if(waypointProperties != null)
      {
          //referred to as a 'previous waypoint' by another waypoint
        this.AddToPrevWaypointsCache( waypointProperties, waypointProperties.NextWaypoint );
        // Any path change can shift the group and order of every waypoint after it, so the whole
        // path cache is dropped rather than patched.
        m_pathInformationCache.Clear();
      }
    }

    /// <summary>
    /// Notification that <see cref="MarkerManager"/> is removing the <see cref="Marker"/> from itself.
    /// The <see cref="Marker"/> is still a child of this <see cref="MarkerManager"/>
    /// and is still in the <see cref="MarkerManager.Markers"/> collection.
    /// </summary>
    public override void OnMarkerRemoved( Marker marker )
    {
      WaypointProperties waypointProperties = marker.GetProperties<WaypointProperties>();
      if( waypointProperties != null )
      {
          // Must undo exactly the link added in OnMarkerAdded, otherwise the helper throws.
          this.RemoveFromPrevWaypointsCache( waypointProperties, waypointProperties.NextWaypoint );
          m_pathInformationCache.Clear();
      }
    }

    /// <summary>
    /// Notification that a property of a marker has changed.
    /// </summary>
    /// <param name="marker">The <see cref="Marker"/>.</param>
    /// <param name="properties">The <see cref="BaseProperties"/> instance where the property was changed.</param>
    /// <param name="propertyName">The name of the property.</param>
    /// <param name="previousValue">Previous value of the property.</param>
    public override void OnMarkerPropertyChanged( Marker marker, BaseProperties properties, string propertyName, object previousValue )
    {
      WaypointProperties waypointProperties = properties as WaypointProperties;
      if( waypointProperties != null )
      {
        if( propertyName == "NextWaypoint" )
        {
          WaypointProperties oldNextWaypoint = (WaypointProperties)previousValue;
          // The old link comes from previousValue because the property already holds the new
          // value.
          this.RemoveFromPrevWaypointsCache( waypointProperties, oldNextWaypoint );
          this.AddToPrevWaypointsCache( waypointProperties, waypointProperties.NextWaypoint );
          m_pathInformationCache.Clear();
        }
      }
      // name changed
      if(properties is EntityProperties && propertyName == "Name")
      {
        // Path group names are built from the first waypoint's entity name, so a rename can make
        // them stale.
        m_pathInformationCache.Clear();
      }
    }

    /// <summary>
    /// Generates the commands necessary to remove itself as dependency.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<CommandsSystem.Command> GenerateCommandsOnRemoveMarker(Marker marker)
    {
      // Commands are returned, not run, so clearing references can be executed and undone with the
      // removal.
      List<Command> commands = new List<Command>();
      WaypointProperties waypointProperties = marker.GetProperties<WaypointProperties>();
      if(waypointProperties != null)
      {
        foreach(Marker currMarker in this.MarkerManager.Markers)
        {
          AssignedWaypointProperties assignedWaypointProperties = currMarker.GetProperties<AssignedWaypointProperties>();
          if(assignedWaypointProperties != null)
          {
            if(assignedWaypointProperties.AssignedWaypoint == waypointProperties)
            {
              
              //set assigned waypoint to null
              commands.Add(new CommandChangeMarkerProperty(this.Mission, assignedWaypointProperties, "AssignedWaypoint", null));
            }
          }

          WaypointProperties currWaypointProperties = currMarker.GetProperties<WaypointProperties>();
          if(currWaypointProperties != null)
          {
            if(currWaypointProperties.NextWaypoint == waypointProperties)
            {
              //set next waypoint to null
              commands.Add(new CommandChangeMarkerProperty(this.Mission, currWaypointProperties, "NextWaypoint", null));
            }
            // Signals returns a copy of the property's list, so Remove changes only the copy that
            // the command then sets; undo restores the list the property held.
            List<WaypointProperties> signals = currWaypointProperties.Signals;
            //if the removed waypoint is in the signal list , remove:
            if(signals.Remove(waypointProperties) == true)
            {
              commands.Add(new CommandChangeMarkerProperty(this.Mission, currWaypointProperties, "Signals", signals));
            } 
          }  
        }
      }
      return commands;
    }


    /// <summary>
    /// Returns all previous <see cref="WaypointProperties"/> for a given <see cref="WaypointProperties"/>.
    /// </summary>
    public List<WaypointProperties> GetPreviousWaypoints(WaypointProperties waypointProperties)
    {
      List<WaypointProperties> previousWaypoints = null;
      // Creates and stores an empty list for an unknown waypoint, so the result is never null and
      // callers may keep it.
      if(!m_previousWaypointsCache.TryGetValue(waypointProperties, out previousWaypoints))
      {
        previousWaypoints = new List<WaypointProperties>();
        m_previousWaypointsCache.Add(waypointProperties, previousWaypoints);
      }

      return previousWaypoints;
    }

    /// <summary>
    /// Returns a <see cref="List{WaypointProperties}"/> of all waypoints that signal a given a
    /// given <see cref="WaypointProperties"/> to start moving.
    /// </summary>
    public List<WaypointProperties> GetSignallingWaypoints(WaypointProperties waypointProperties)
    {
      List<WaypointProperties> signallingWaypoints = new List<WaypointProperties>();
      foreach(Marker marker in MarkerManager.Markers)
      {
        // Get all nodes that have the waypoint in their signal list  
        WaypointProperties currentWaypointProperties = marker.GetProperties<WaypointProperties>();
        if(currentWaypointProperties != null)
        {
          foreach(WaypointProperties properties in currentWaypointProperties.Signals)
          {
            // The Contains check keeps a waypoint listed once even if it signals the same target
            // several times.
            if(properties == waypointProperties && signallingWaypoints.Contains(currentWaypointProperties) == false)
            {
             signallingWaypoints.Add(currentWaypointProperties);
            }
          }
        }
      }

      return signallingWaypoints;
    }

    /// <summary>
    /// Returns all <see cref="WaypointProperties"/> in a path.
    /// </summary>
    public List<WaypointProperties> GetAllWaypointsInPath(WaypointProperties waypointProperties)
    {
      // The starting waypoint is added before traversal so the Contains checks treat it as already
      // visited.
      List<WaypointProperties> waypoints = new List<WaypointProperties>();
      waypoints.Add(waypointProperties);
      this.Traverse(waypointProperties, waypoints);
      return waypoints;
    }

    public PathInformation GeneratePathInformation(WaypointProperties waypointProperties)
    {
      Dictionary<WaypointProperties, bool> visited = new Dictionary<WaypointProperties, bool>();
      // A new visited set per call stops recursion at cycles in the previous-waypoint links.
      return GeneratePathInformationRecursive(waypointProperties, visited);
    }

    private PathInformation GeneratePathInformationRecursive(WaypointProperties waypointProperties, Dictionary<WaypointProperties, bool> visited)
    {
      PathInformation pathInformation = null;
      // A null result is cached too, so a waypoint that cannot be placed is not recomputed until
      // the cache is cleared.
      if(!m_pathInformationCache.TryGetValue(waypointProperties, out pathInformation))
      {
        //prevent corrupt waypoint paths (O(n^2))
        if(visited.ContainsKey(waypointProperties))
        {
          // A cycle gives null for this waypoint, and the null then passes back to every caller in
          // the recursion.
          return null;
        }
        visited.Add(waypointProperties, true);

        List<WaypointProperties> prev = GetPreviousWaypoints(waypointProperties);

        // A path start has no previous waypoint and does have a next one; a lone waypoint gets no
        // path information.
        if(prev.Count == 0 && waypointProperties.NextWaypoint != null)
        {
          pathInformation = new PathInformation();
          pathInformation.order = 0;
          string markerName = waypointProperties.GetMarker().GetProperties<EntityProperties>().Name.Text;
          // The name is cut to 14 characters so that adding "p" stays within 15; for example, a
          // 16-character name keeps its first 14 characters plus "p".
          if(markerName.Length > 14)
          {
            markerName = markerName.Substring(0, 14);
          }
          string pathName = markerName + "p";
          pathInformation.group = new DataTypes.ShortName(pathName);
        }
        else if(prev.Count == 1)
        {
          PathInformation prevPathInformation = GeneratePathInformationRecursive(prev[0], visited);
          if(prevPathInformation != null)
          {
            pathInformation = new PathInformation();
            // Order counts steps from the start: the start is 0 and each next waypoint adds 1.
            pathInformation.order = prevPathInformation.order + 1;
            pathInformation.group = prevPathInformation.group;
          }
        }
        m_pathInformationCache.Add(waypointProperties, pathInformation);
      }
      return pathInformation;
    }

    /// <summary>
    /// Recurses through all waypoints from the beginning of the path to the end.
    /// </summary>
    private void Traverse(WaypointProperties waypointProperties, List<WaypointProperties> path)
    {
      //for all waypoints that may lead into this waypoint
      List<WaypointProperties> prevWaypoints = null;
      if (!m_previousWaypointsCache.TryGetValue(waypointProperties, out prevWaypoints))
      {
        prevWaypoints = new List<WaypointProperties>();
        m_previousWaypointsCache.Add(waypointProperties, prevWaypoints);
      }

      foreach (WaypointProperties prevWaypoint in prevWaypoints)
      {
        if (!path.Contains(prevWaypoint))
        {
          // Inserting at index 0 puts waypoints further back earlier in the list.
          path.Insert(0, prevWaypoint);
          this.Traverse(prevWaypoint, path);
        }
      }
      //for next waypoint
      while (true)
      {
        WaypointProperties nextWaypoint = waypointProperties.NextWaypoint;
        
        if (nextWaypoint != null && !path.Contains(nextWaypoint))
        {
          path.Add(nextWaypoint);
          waypointProperties = nextWaypoint;
          continue;
        }
        break;
      }
    }

    /// <summary>
    /// Adds <see cref="WaypointProperties"/> that refer to a
    /// <paramref name="waypointProperties"/> to the m_previousWaypoints dictionary.
    /// </summary>
    private void AddToPrevWaypointsCache(WaypointProperties waypointProperties, WaypointProperties nextWaypointProperties)
    {
      // Registers waypointProperties as a predecessor of nextWaypointProperties; a null next
      // waypoint means no link.
      List<WaypointProperties> prevWaypoints = null;
      if(nextWaypointProperties != null)
      {
        if(!m_previousWaypointsCache.TryGetValue(nextWaypointProperties, out prevWaypoints))
        {
          prevWaypoints = new List<WaypointProperties>();
          m_previousWaypointsCache.Add(nextWaypointProperties, prevWaypoints);
        }
        if(!prevWaypoints.Contains(waypointProperties))
        {
          prevWaypoints.Add(waypointProperties);
        }
        else
        {
          // A waypoint has only one NextWaypoint, so finding it listed twice means adds and
          // removes did not match.
          throw new InternalError("WaypointsAspectManager m_previouswaypoints dictionary was found corrupt when adding marker.");
        }
      }
    }

    /// <summary>
    /// Removes <see cref="WaypointProperties"/> that refer to a
    /// <paramref name="waypointProperties"/> to the m_previousWaypoints dictionary.
    /// </summary>
    private void RemoveFromPrevWaypointsCache(WaypointProperties waypointProperties, WaypointProperties nextWaypointProperties)
    {
      List<WaypointProperties> prevWaypoints = null;
      if(nextWaypointProperties != null)
      {
        bool removed = false;
        if(m_previousWaypointsCache.TryGetValue(nextWaypointProperties, out prevWaypoints))
        {
          removed = prevWaypoints.Remove(waypointProperties);
        }
        // Failing to find the link means the cache no longer reflects the NextWaypoint values, so
        // this throws rather than carry on silently.
        if(removed == false)
        {
          throw new InternalError("WaypointsAspectManager m_previouswaypoints dictionary was found corrupt when removing marker.");
        }
      }
    }

    /// <summary>
    /// Maps each waypoint to the waypoints whose NextWaypoint points at it.
    /// </summary>
    private readonly Dictionary<WaypointProperties, List<WaypointProperties>> m_previousWaypointsCache = new Dictionary<WaypointProperties, List<WaypointProperties>>();
    private readonly Dictionary<WaypointProperties, PathInformation> m_pathInformationCache = new Dictionary<WaypointProperties, PathInformation>();
  }
}
