/*
 * Handles vehicles and the characters seated in them. A per-vehicle cache maps seat names to
 * occupant character properties and is kept in step with marker add, remove and "Seating" property
 * notifications. Seat layouts are read per entity template from VehicleMount or EmplacedMount
 * database parameters, cached until OnDatabaseChanged clears them, and returned as VehicleSeatInfo
 * records. Creating a vehicle from a template also creates a marker for each default occupant,
 * seats it virtually and places it at a dismounted offset around the vehicle. When a vehicle is
 * removed, commands reset each occupant's seating. When a vehicle is selected, its mounted
 * occupants can be selected along with it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CommandsSystem;
using EntityDatabase;
using DataTypes;
using System.Collections.ObjectModel;

namespace MissionEditor
{
  /// <summary>
  /// Represents info about a seat in the vehicle.
  /// </summary>
  public class VehicleSeatInfo
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public VehicleSeatInfo(string seatName, EntityTemplate occupant, bool crew)
    {
      // A seat record is fixed at construction; a null occupant means the seat starts empty.
      m_seatName = seatName;
      m_occupant = occupant;
      m_crew = crew;
    }

    /// <summary>
    /// Name of the seat.
    /// </summary>
    public string SeatName
    {
      get { return m_seatName; }
    }

    /// <summary>
    /// Default occupant of the seat. Null if seat is empty by default.
    /// </summary>
    public EntityTemplate Occupant
    {
      get { return m_occupant; }
    }

    /// <summary>
    /// Is the seat a crew seat (part of the $(&lt;vehicle_type&gt;.VehicleMount).Crew param) or a passenger seat.
    /// </summary>
    public bool Crew
    {
      get { return m_crew; }
    }

    private string m_seatName;
    private EntityTemplate m_occupant;
    private bool m_crew;
  }

  /// <summary>
  /// Maintains a cache of occupants of virtual vehicles and provides commands for property changes.
  /// </summary>
  public class VehiclesAspectManager : MarkerAspectManager
  {
    /// <summary>
    /// Initializes an instance of the <see cref="VehiclesAspectManager"/> class.
    /// </summary>
    /// <param name="markerManager">Parent marker manager.</param>
    public VehiclesAspectManager(MarkerManager markerManager)
      : base(markerManager)
    {
    }

    public override void OnMarkerAdded(Marker markers)
    {
      // Only character markers whose seating points at a vehicle enter the occupant cache.
      CharacterProperties characterProperties = markers.GetProperties<CharacterProperties>();
      if(characterProperties != null)
      {
        VehicleMountProperties vehicleMountProperties = characterProperties.Seating.Vehicle;
        if(vehicleMountProperties != null)
        {
          // Seat names are unique keys per vehicle, so adding a second character to an occupied
          // seat makes the cache's Add throw.
          this.AddToCache(vehicleMountProperties, characterProperties.Seating.SeatName, characterProperties);
        }
      }
    }

    public override void OnMarkerRemoved(Marker marker)
    {
      CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
      if (characterProperties != null)
      {
        VehicleMountProperties vehicle = characterProperties.Seating.Vehicle;
        if (vehicle != null)
        {
          string seat = characterProperties.Seating.SeatName;
          Dictionary<string, CharacterProperties> cache;
          if (m_charactersInVehicleCache.TryGetValue(vehicle, out cache))
          {
            // Only this character's seat entry is dropped; the vehicle's own cache entry stays.
            cache.Remove(seat);
          }
        }
      }

      VehicleMountProperties vehicleMountProperties = marker.GetProperties<VehicleMountProperties>();
      if(vehicleMountProperties != null)
      {
        // If the removed marker is itself a vehicle, its whole seat-to-occupant map is discarded.
        m_charactersInVehicleCache.Remove(vehicleMountProperties);
      }
    }

    public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
    {
      CharacterProperties characterProperties = properties as CharacterProperties;
      if (characterProperties != null)
      {
        if (propertyName == "Seating")
        {
          CharacterSeating old = (CharacterSeating)previousValue;
          CharacterSeating current = characterProperties.Seating;

          // The old seat is removed before the new one is added, so moving a character within the
          // same vehicle never collides with its own previous entry.
          VehicleMountProperties oldVehicle = old.Vehicle;
          if(oldVehicle != null)
            this.RemoveFromCache(oldVehicle, old.SeatName);

          VehicleMountProperties newVehicle = current.Vehicle;
          if(newVehicle != null)
            this.AddToCache(newVehicle, current.SeatName, characterProperties);
        }
      }
    }

    /// <summary>
    /// Generates the commands necessary to remove itself as dependency.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<CommandsSystem.Command> GenerateCommandsOnRemoveMarker(Marker marker)
    {
      List<Command> commands = new List<Command>();
      VehicleMountProperties vehicleMountProperties = marker.GetProperties<VehicleMountProperties>();
      if(vehicleMountProperties != null)
      {
        // Each occupant's seating is reset to a default CharacterSeating, so no character keeps
        // pointing at the removed vehicle.
        foreach(CharacterProperties characterProperties in this.GetOccupants(vehicleMountProperties).Values)
        {
          commands.Add(new CommandChangeMarkerProperty(
            this.Mission, characterProperties, "Seating", new CharacterSeating()));
        }
      }
      return commands;
    }

    /// <summary>
    /// Creates markers from an entity template with a set of children.
    /// </summary>
    /// <param name="et">The entity template.</param>
    /// <param name="position">The position of the markers.</param>
    /// <returns>A collection of <see cref="Marker"/>s.</returns>
    /// <exception cref="Exception">Thrown when an error occurs.</exception>
    public override System.Collections.Generic.ICollection<Marker> CreateMarkersFromEntityTemplate(EntityDatabase.EntityTemplate et, System.Drawing.PointF position)
    {
      // Seat layout comes from the cached template parameters; a template without any seat
      // parameters returns null below, and no markers are created.
      ReadOnlyCollection<VehicleSeatInfo> seats = this.GetSeats(et);

      if (seats.Count > 0)
      {
        List<Marker> markers = new List<Marker>();
        //generate unique names for any new entities that are added
        UniqueNameGeneration.UniqueNameGenerator m_idGenerator = new UniqueNameGeneration.UniqueNameGenerator(
          15, 'I');

        //create vehicle marker
        Marker vehicle = new Marker(Mission.MarkerManager, new ShortName(
          m_idGenerator.MakeNameUnique(et.Name.Text)), et);
        vehicle.Position = position;
        markers.Add(vehicle);

        VehicleMountProperties vehicleMountProperties = vehicle.GetProperties<VehicleMountProperties>();
        if (vehicleMountProperties == null)
        {
          // The template lists seats but its marker lacks VehicleMountProperties, so occupants
          // would have nothing to reference.
          throw new Exception("Vehicle " + et.Name.Text + " does not have VehicleMount component.");// Vehicle template does not have VehicleMount component.
        }

        int i = 0;
        foreach (VehicleSeatInfo seatInfo in seats)
        {
          EntityTemplate oet = seatInfo.Occupant;
          // Seats without a default occupant create no marker.
          if (oet != null)
          {
            Marker mounted = new Marker(Mission.MarkerManager, new ShortName(
              m_idGenerator.MakeNameUnique(oet.Name.Text)), oet);
            CharacterProperties characterProperties = mounted.GetProperties<CharacterProperties>();
            if (characterProperties != null)
            {
              //for characters marked active, set default seating to virtual.
              characterProperties.Seating = new CharacterSeating(vehicleMountProperties, seatInfo.SeatName, true);
              // The offset is relative to the vehicle and already rotated by its heading, so
              // adding it to the vehicle's position gives the occupant's map position.
              PointF dismountedPos = GetDismountedPosition(vehicleMountProperties, seatInfo.SeatName);

              PointF mountedMarkerPos = new PointF(
                (float)(position.X + (double)dismountedPos.X),
                (float)(position.Y + (double)dismountedPos.Y));

              //set default position
              mounted.Position = mountedMarkerPos;
              markers.Add(mounted);
              ++i;
            }
            else
            {
              //mounted occupant template body is of a wrong type
              throw new Exception("Occupant " + seatInfo.Occupant.Name.Text + " of vehicle " + et.Name.Text + 
                " is not of proper type to mount the vehicle.");
            }
          }
        }
        // The vehicle marker is always first in the list, followed by the occupants in seat order,
        // crew before passengers.
        return markers;
      }
      return null;
    }

    /// <summary>
    /// Determines additional markers to select.
    /// </summary>
    /// <param name="marker">The marker to check.</param>
    /// <returns>Additional markers to select, <c>null</c> if none are needed.</returns>
    public override ICollection<Marker> DetermineMarkersToSelect(Marker marker)
    {
      List<Marker> markersToSelect = new List<Marker>();

      VehicleMountProperties vehicleMountProperties = marker.GetProperties<VehicleMountProperties>();
      if (vehicleMountProperties != null)
      {
        foreach (CharacterProperties characterProperties in this.GetOccupants(vehicleMountProperties).Values)
        {
          // Dismounted occupants stay in the cache but are not pulled into the selection.
          if (characterProperties.Seating.Mounted)
            markersToSelect.Add(characterProperties.GetMarker());
        }
      }

      // Stays true only when every mounted occupant is already selected.
      bool softSelection = true;
      foreach (Marker markerToSelect in markersToSelect)
      {
        if (markerToSelect.Selected == false)
        {
          softSelection = false;
          break;
        }
      }
      if (markersToSelect.Count > 0)
      {
        //add the vehicle marker that was selected
        List<Marker> returnList = new List<Marker>();
        returnList.Add(marker);
        // if the markers were not selected previously, select it and the virtual
        // occupant markers. else select the virtual markers only. (example, for
        // move, by holding down shift it should be possible to select or deselect
        // the virtual markers)
        if (softSelection == false || MarkerManager.SelectedMarkers.Count != markersToSelect.Count + 1)
        {
          returnList.AddRange(markersToSelect);
        }
        return returnList;
      }

      // A vehicle with no mounted occupants, or a marker that is not a vehicle, needs no extra
      // selection.
      return null;
    }

    /// <summary>
    /// Checks whether the passed Entity Template can be virtual.
    /// </summary>
    /// <param Name="et">Entity template to check.</param>
    /// <returns>True if the Entity Template can be virtual, false otherwise.</returns>
    public bool CanBeVirtual(EntityTemplate et)
    {
      ShortName entityRef = new ShortName("VehicleMount");
      ShortName canBeVirtual = new ShortName("canBeVirtual");
      ShortName seat = new ShortName("");

      // Reads the VehicleMount component's canBeVirtual parameter; a template without it is
      // treated as not virtual.
      Parameter canBeVirtualParam = Mission.DatabaseManager.GetParameter(et, entityRef, canBeVirtual, seat, null);
      if (canBeVirtualParam != null)
        return (bool)canBeVirtualParam.Value;
      return false;
    }

    /// <summary>
    /// Looking up an unknown vehicle also creates an empty seat map for it, and an empty seat
    /// returns null.
    /// </summary>
    public CharacterProperties GetOccupant(VehicleMountProperties properties, string seatName)
    {
      Dictionary<string, CharacterProperties> cache = null;
      CharacterProperties occ = null;
      if (!m_charactersInVehicleCache.TryGetValue(properties, out cache))
      {
        cache = new Dictionary<string, CharacterProperties>();
        m_charactersInVehicleCache.Add(properties, cache);
      }
      cache.TryGetValue(seatName, out occ);
      return occ;
    }

    /// <summary>
    /// Returns the live cached map, so callers see later seat changes and must not modify it; an
    /// unknown vehicle gets an empty map registered.
    /// </summary>
    public Dictionary<string, CharacterProperties> GetOccupants(VehicleMountProperties properties)
    {
      Dictionary<string, CharacterProperties> cache = null;
      if (!m_charactersInVehicleCache.TryGetValue(properties, out cache))
      {
        cache = new Dictionary<string, CharacterProperties>();
        m_charactersInVehicleCache.Add(properties, cache);
      }
      return cache;
    }

    public ReadOnlyCollection<VehicleSeatInfo> GetSeats(EntityTemplate et)
    {
      List<VehicleSeatInfo> seats = null;

      // all possible crew seats
      string[] crewSeatsArray = {
          "Commander", "Gunner", "Gunner1", "Gunner2", "Gunner3", "Gunner4", "Gunner_QJC88", 
          "Gunner_HJ9A", "DoorGunner", "Driver", "Pilot", "Copilot"};

      // all possible passenger seats
      string[] passengerSeatsArray = {
          "Troop01",   "Troop02",  "Troop03",  "Troop04",  "Troop05",  "Troop06",  "Troop07",  "Troop08",  
          "Troop09",   "Troop10",  "Troop11",  "Troop12",  "Troop13",  "Troop14",  "Troop15",  "Troop16", 
          "Troop17",   "Troop18",  "Troop19",  "Troop20",  "Troop21",  "Troop22",  "Troop23",  "Troop24",  
          "Troop25"};

      // A template's seat list is built once and reused; when building throws, nothing is cached
      // and the next call retries.
      if (!m_seatsCache.TryGetValue(et, out seats))
      {
        seats = new List<VehicleSeatInfo>();
        foreach (string currSeat in crewSeatsArray)
        {
          Parameter crewParam = Mission.DatabaseManager.GetParameter(et,
            new ShortName("VehicleMount"), new ShortName(currSeat), new ShortName("Crew"), new ShortName("Crew"));
          // Seats are looked up under VehicleMount first, then under EmplacedMount; a seat found
          // under neither is skipped.
          if (crewParam == null)//try EmplacedMount
          {
            crewParam = Mission.DatabaseManager.GetParameter(et,
              new ShortName("EmplacedMount"), new ShortName(currSeat), new ShortName("Crew"), new ShortName("Crew"));
            if (crewParam == null)
            {
              continue;
            }
          }

          if (crewParam.DataTypeID != 10)//current is not an EntityRef
          {
            throw new Exception("Error creating vehicle from template \"" + et.Name + "\". Seat parameter datatype is not EntityRef for seat \"" + currSeat + "\".");
          }

          ShortName occName = (ShortName)crewParam.Value;
          EntityTemplate occET = null;
          // An empty occupant name gives a seat with no default occupant, while a name that cannot
          // be found in the entity template table throws.
          if (occName.Text.Length > 0)
          {
            occET = Mission.DatabaseManager.Database.TableEntityTemplate.Find(occName);
            if (occET == null)
              throw new Exception("Error creating vehicle. Occupant template " + occName + " of seat " + currSeat + " not found in the database, seat will be empty.");
          }

          seats.Add(new VehicleSeatInfo(currSeat, occET, true));
        }

        // Passenger seats follow the same lookup rules as crew seats but are recorded with crew
        // set to false.
        foreach (string currSeat in passengerSeatsArray)
        {
          Parameter passengersParam = Mission.DatabaseManager.GetParameter(et,
            new ShortName("VehicleMount"), new ShortName(currSeat), new ShortName("Passengers"), new ShortName("Passengers"));
          if (passengersParam == null)//try EmplacedMount
          {
            passengersParam = Mission.DatabaseManager.GetParameter(et,
              new ShortName("EmplacedMount"), new ShortName(currSeat), new ShortName("Passengers"), new ShortName("Passengers"));
            if (passengersParam == null)
            {
              continue;
            }
          }

          if (passengersParam.DataTypeID != 10)//current is not an EntityRef
          {
            throw new Exception("Error creating vehicle from template \"" + et.Name + "\". Seat parameter datatype is not EntityRef for seat \"" + currSeat + "\".");
          }

          ShortName occName = (ShortName)passengersParam.Value;
          EntityTemplate occET = null;
          if (occName.Text.Length > 0)
          {
            occET = Mission.DatabaseManager.Database.TableEntityTemplate.Find(occName);
            if (occET == null)
              throw new Exception("Error creating vehicle. Occupant template " + occName + " of seat " + currSeat + " not found in the database, seat will be empty.");
          }

          seats.Add(new VehicleSeatInfo(currSeat, occET, false));
        }
        m_seatsCache.Add(et, seats);
      }

      // Callers get a read-only wrapper over the cached list, so they cannot alter the stored
      // layout.
      return seats.AsReadOnly();
    }

    /// <summary>
    /// Returns null when the template has no seat with that name.
    /// </summary>
    public VehicleSeatInfo FindSeat(EntityTemplate et, string seatName)
    {
      foreach (VehicleSeatInfo seat in this.GetSeats(et))
      {
        if (seat.SeatName == seatName)
          return seat;
      }

      return null;
    }

    public PointF GetDismountedPosition(VehicleMountProperties vehicle, 
      string seatName)
    {
      int index = 0;
      // Uses the vehicle's own seat list order; an unknown seat name falls back to index 0.
      for(int i = 0; i < vehicle.Seats.Count; ++i)
      {
        if(vehicle.Seats[i].SeatName == seatName)
        {
          index = i;
          break;
        }
      }
      
      // Seats are laid out three per row in local space, at x equal to row minus 5 and y equal to
      // column minus 1; for example, index 4 gives row 1 and column 1, so the offset is (-4, 0),
      // and index 0 gives (-5, -1).
      int num_rows = index / 3;

      PointF posInLocalSpace = new PointF(num_rows - 5f, 
        (float)index - 1.0f - num_rows * 3);

      PointF origin = new PointF(0, 0);
      TransformProperties transform = vehicle.GetMarker().GetProperties<TransformProperties>();
      float angle;
      if(transform != null)
      {
        // Heading is taken in degrees and converted to radians below; without a transform the grid
        // is not rotated.
        angle = transform.Heading;
      }
      else
      {
        angle = 0.0f;
      }

      // The offset is rotated around the local origin, not around the vehicle's map position, so
      // callers must add it to that position themselves.
      return MathUtils.Rotate(posInLocalSpace, origin, 
        (float)((angle / 180.0) * Math.PI));
    }

    private void OnDatabaseChanged(object sender)
    {
      // Clearing the seat cache makes the next GetSeats rebuild its lists from the current
      // database.
      m_seatsCache.Clear();
    }

    private void AddToCache(VehicleMountProperties vehicleMountProperties, string seatName, CharacterProperties characterProperties)
    {
      Dictionary<string, CharacterProperties> cache = null;
      if (!m_charactersInVehicleCache.TryGetValue(vehicleMountProperties, out cache))
      {
        cache = new Dictionary<string, CharacterProperties>();
        m_charactersInVehicleCache.Add(vehicleMountProperties, cache);
      }
      // Dictionary.Add throws if the seat already has a cached occupant, which catches two
      // characters claiming one seat.
      cache.Add(seatName, characterProperties);
    }

    private void RemoveFromCache(VehicleMountProperties vehicleMountProperties)
    {
      // Drops the whole seat map of a vehicle.
      m_charactersInVehicleCache.Remove(vehicleMountProperties);
    }

    private void RemoveFromCache(VehicleMountProperties vehicleMountProperties, string seatName)
    {
      Dictionary<string, CharacterProperties> cache = null;
      if (m_charactersInVehicleCache.TryGetValue(vehicleMountProperties, out cache))
      {
        // An unknown vehicle or seat is silently ignored.
        cache.Remove(seatName);
      }
    }
    /// <summary>
    /// Maps from vehicle seat name to occupant character marker properties.
    /// </summary>
    private readonly Dictionary<VehicleMountProperties, Dictionary<string, CharacterProperties>> m_charactersInVehicleCache = 
      new Dictionary<VehicleMountProperties, Dictionary<string, CharacterProperties>>();

    /// <summary>
    /// Keyed by entity template; entries hold the seat lists built by GetSeats.
    /// </summary>
    private readonly Dictionary<EntityTemplate, List<VehicleSeatInfo>> m_seatsCache = new Dictionary<EntityTemplate, List<VehicleSeatInfo>>();
  }
}
