/*
 * Applies character rules when markers are added and before character properties change. When a
 * character is added, it is demoted to AI if another player character already exists, and it is
 * unseated if its seat is a crew seat in a vehicle that uses virtual crew. Before a property
 * change, GenerateCommandsOnChangeMarkerProperty returns extra commands: other players are
 * demoted, the character's position follows it into or out of a vehicle, and VirtualCrew is
 * switched off when a crew seat is taken. GetPlayer finds the player character by scanning the
 * markers.
 */
using System.Collections.Generic;
using System.Drawing;
using CommandsSystem;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
    public class CharactersAspectManager : MarkerAspectManager
    {
        public CharactersAspectManager(MarkerManager markerManager)
            : base(markerManager)
        {
        }

        public override void OnMarkerAdding(Marker marker)
        {
            CharacterProperties cp = marker.GetProperties<CharacterProperties>();
            if (cp != null)
            {

                // Only a character added as Player is checked. Inside the loop cp.ControlMode is
                // still Player, so the first marker whose character is also Player causes the
                // demotion, and the scan stops there.
                if (cp.ControlMode == CharacterControlMode.Player)
                {
                    // Set other player (if any) as AI
                    foreach (Marker mark in this.MarkerManager.Markers)
                    {
                        CharacterProperties otherPlayer = mark.GetProperties<CharacterProperties>();
                        if (otherPlayer != null)
                        {
                            if (otherPlayer.ControlMode == cp.ControlMode)
                            {
                                cp.ControlMode = CharacterControlMode.AI;
                                break;
                            }
                        }
                    }
                }

                // Seating itself is dereferenced without a check, so every character is expected
                // to carry a seating value; only its Vehicle may be null.
                VehicleMountProperties vmp = cp.Seating.Vehicle;
                if (vmp != null)
                {
                    if (vmp.VirtualCrew)
                    {
                        // The vehicle's template is reached through the mount's own marker, which
                        // is expected to have EntityProperties. The template is needed because
                        // seat data is looked up per template.
                        EntityTemplate vehicleEt = vmp.GetMarker().GetProperties<EntityProperties>().EntityTemplate;
                        VehicleSeatInfo seatInfo = this.MarkerManager.VehiclesAspectManager.FindSeat(vehicleEt, 
                            cp.Seating.SeatName);
                        if (seatInfo != null)
                        {
                            // The new character is given seating with no vehicle and an empty seat
                            // name, so it starts disembarked. Elsewhere, when a crew seat is taken
                            // by a property change, VirtualCrew is turned off on the vehicle
                            // instead.
                            if (seatInfo.Crew)
                            {
                                // Make NPC disembarked so it doesn't
                                // get in the crew seat.
                                cp.Seating = new CharacterSeating(null, "", false);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Generates the extra commands needed before a character property is changed.
        /// </summary>
        public override IEnumerable<Command> GenerateCommandsOnChangeMarkerProperty(
            BaseProperties properties, string propertyName, object newValue)
       {
           // Non-character properties get an empty list rather than null.
           CharacterProperties cp = properties as CharacterProperties;
           if (cp != null)
           {
               List<Command> commands = new List<Command>();

               // Demotions are added for every other Player character found, not only the first.
               // Setting a character to AI produces no commands.
               if (propertyName == "ControlMode")
               {
                   // Set other player (if any) as AI
                   if ((CharacterControlMode)newValue == CharacterControlMode.Player)
                   {
                       foreach (Marker mark in this.MarkerManager.Markers)
                       {
                           CharacterProperties otherPlayer = mark.GetProperties<CharacterProperties>();
                           if (otherPlayer != null)
                           {
                               if (otherPlayer != cp)
                               {
                                   if (otherPlayer.ControlMode == CharacterControlMode.Player)
                                   {
                                       commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                           otherPlayer, "ControlMode", CharacterControlMode.AI));
                                   }
                               }
                           }
                       }
                   }

               }
               else if (propertyName == "Seating")
               {
                    // If the marker has no TransformProperties, no position command is made. The
                    // VirtualCrew check further down still runs.
                    TransformProperties tp = (TransformProperties)properties.GetMarker().GetProperties<TransformProperties>();
                    if (tp != null)
                    {
                        CharacterSeating newSeating = (CharacterSeating)newValue;

                        // If seating was true, and is now false, then move the character to the same position as the vehicle.
                        bool oldSeating = cp.Seating.Vehicle != null && cp.Seating.Mounted;
                        // A seating counts as embarked only when it has a vehicle and Mounted is
                        // set. Example: old seating {vehicle V, Mounted true} and new seating {no
                        // vehicle} give true and false, which selects the dismount branch.
                        bool currSeating = newSeating.Vehicle != null && newSeating.Mounted;

                        // Was not disembarked and is now disembarked.
                        if (oldSeating && !currSeating)
                        {
                            // cp.Seating still holds the old value, because these commands are
                            // generated before the change. The dismount point is an offset from
                            // the vehicle. For example, a vehicle at (100, 50) with offset (2, -3)
                            // puts the character at (102, 47).
                            PointF position = this.MarkerManager.VehiclesAspectManager.GetDismountedPosition(cp.Seating.Vehicle, cp.Seating.SeatName);
                            PointF vehiclePosition = cp.Seating.Vehicle.GetMarker().Position;

                            PointF finalPosition = new PointF(
                            (float)(vehiclePosition.X + position.X),
                            (float)(vehiclePosition.Y + position.Y));

                            commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                tp, "Position", finalPosition));
                        }
                        // Is now embarked.
                        else if (currSeating)
                        {
                            // Set to vehicle position.
                            commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                tp, "Position", newSeating.Vehicle.GetMarker().Position));
                        }
                    }
               }

               // This check is separate from the branch above, so one Seating change can produce
               // both a position command and a VirtualCrew command in the same list.
               if (propertyName == "Seating")
               {
                   CharacterSeating newSeating = (CharacterSeating)newValue;

                   VehicleMountProperties vmp = newSeating.Vehicle;
                   if (vmp != null)
                   {
                       if (vmp.VirtualCrew)
                       {
                           EntityTemplate vehicleEt = vmp.GetMarker().GetProperties<EntityProperties>().EntityTemplate;
                           VehicleSeatInfo seatInfo = this.MarkerManager.VehiclesAspectManager.FindSeat(vehicleEt,
                               newSeating.SeatName);
                           if (seatInfo != null)
                           {
                               if (seatInfo.Crew)
                               {
                                   // Taking a crew seat turns virtual crew off on the target
                                   // vehicle, so the vehicle stops supplying its own crew for that
                                   // seat.
                                   commands.Add(new CommandChangeMarkerProperty(this.Mission,
                                       vmp, "VirtualCrew", false));
                               }
                           }
                       }
                   }
               }

               return commands;

           }

           return new List<Command>();
       }

        /// <summary>
        /// Returns the player character or null if character doesn't exist.
        /// </summary>
        /// <returns></returns>
        public CharacterProperties GetPlayer()
        {
            // The first Player character in the manager's marker order is returned.
            foreach (Marker marker in this.MarkerManager.Markers)
            {
                CharacterProperties character = marker.GetProperties<CharacterProperties>();

                if (character != null)
                {
                    if (character.ControlMode == CharacterControlMode.Player)
                    {
                        return character;
                    }
                }
            }

            return null;
        }
    }
}
