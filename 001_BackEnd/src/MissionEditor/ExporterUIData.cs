/*
 * Builds ui_data.xml for the game UI. It contains mission header attributes, visible objectives, a
 * list of named MissionParam entries, the map image area, and a Setups section that describes the
 * playable unit hierarchies and their soldiers' loadouts. ExportUIData fills the header and
 * MissionData parts, then calls ExportSetup. ExportSetup gathers the top-most echelons that
 * contain playable characters. ExportPlatoon wraps each one in placeholder Platoon/Squad/Fireteam
 * elements as needed, and ExportUnitTableOfOrganisation recurses through its subordinates.
 * ExportLoadout then lists each soldier's weapons, equipment and mounted vehicle. Validation
 * failures go into med.problems and do not stop the export.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using EntityDatabase;
using DataTypes;
using MemoryMappedFile;

namespace MissionEditor
{
	public class ExporterUIData
	{
		/// <summary>
		/// Export ui_data.xml which is used by Game Logic to get info for game UI
		/// </summary>
		/// <param name="directoryName">destination directory to export whole level</param>
		/// <param name="med">Mission Export Data</param>
		/// <param name="binary">true if xml will be saved as binary</param>
		/// <param name="endianness">endianness of xml binary data</param>
		public static void ExportUIData (string directoryName, MissionExportData med, bool binary, XmlCompiler.Endianness endianness)
		{
			MissionProperties missionProperties = med.mission.MissionProperties;

			// --------------------------------------------------------------
			// MISSION DATA

			XmlDocument xmlDocument = new XmlDocument ();
			// The player can be null. Every later use of it is guarded, and with no player the
			// player-specific attributes and parameters are skipped or left empty.
			CharacterProperties player = med.mission.MarkerManager.CharactersAspectManager.GetPlayer ();
			XmlElement mission = xmlDocument.CreateElement ("Mission");

			xmlDocument.AppendChild (mission);

			mission.SetAttribute ("name", missionProperties.Name);
			mission.SetAttribute ("desc", missionProperties.Description);
			mission.SetAttribute ("img", missionProperties.MissionImagePath);
			mission.SetAttribute ("mapImg", missionProperties.MissionImagePath);
			// Formats the time as zero-padded year/month/day hour:minute:second. For example,
			// 2001-03-07 09:05:00 becomes "2001/03/07 09:05:00".
			string timeString = string.Format ("{0:D4}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
				missionProperties.Time.Year, missionProperties.Time.Month, missionProperties.Time.Day,
				missionProperties.Time.Hour, missionProperties.Time.Minute, missionProperties.Time.Second);
			mission.SetAttribute ("dateTime", timeString);

			// Maps the low three bits of MultiplayerModes to mpMode0..mpMode2. For example,
			// MultiplayerModes 5 (binary 101) gives mpMode0 true, mpMode1 false and mpMode2 true.
			for (int i = 0; i < 3; ++i)
			{
				string boolean = "false";

				if ((missionProperties.MultiplayerModes & (1 << i)) != 0)
					boolean = "true";
				mission.SetAttribute ("mpMode" + i, boolean);
			}
			mission.SetAttribute ("mpDesc", missionProperties.MultiplayerDescription);

			// playerName and playerRank are written only when the player's marker also has
			// PersonaProperties.
			if (player != null)
			{
				PersonaProperties playerPersona = player.GetMarker ().GetProperties<PersonaProperties> ();

				if (playerPersona != null)
				{
					mission.SetAttribute ("playerName", playerPersona.Surname);
					mission.SetAttribute ("playerRank", playerPersona.Rank.ToString());
				}
			}


			XmlElement missionData = xmlDocument.CreateElement ("MissionData");

			mission.AppendChild (missionData);

			// --------------------------------------------------------------
			// OBJECTIVES

			foreach (ObjectiveType oType in Enum.GetValues (typeof (ObjectiveType)))
			{
				// Objective types with no objective assigned are skipped, so MissionObj elements
				// appear only for objectives that exist, in enum order.
				if (oType == ObjectiveType.Disabled)
					continue;

				ObjectiveProperties objective = med.mission.MarkerManager.ObjectivesAspectManager.GetObjective (oType);

				if (objective != null)
				{
					XmlElement missionObj = xmlDocument.CreateElement ("MissionObj");

					missionData.AppendChild (missionObj);

					missionObj.SetAttribute ("id", objective.GetMarker ().Name.Text);
					missionObj.SetAttribute ("value", objective.Text);
					missionObj.SetAttribute ("gameValue", objective.GameText);
					missionObj.SetAttribute ("xPos", objective.GetMarker ().Position.X.ToString ());
					missionObj.SetAttribute ("yPos", objective.GetMarker ().Position.Y.ToString ());
					// Visible is a bool, and lowering its ToString output gives "true" or "false".
					missionObj.SetAttribute ("visibility", objective.Visible.ToString ().ToLower ());
				}
			}

			// --------------------------------------------------------------
			// MISSION_PARAMS

			for (int i = (int)ObjectiveType.Primary1; i <= (int)ObjectiveType.Bonus; ++i)
			{
				// types[i - 1] requires ObjectiveType.Primary1 to equal 1 and Primary1..Bonus to
				// be seven consecutive values, matching the seven names here. Unlike the loop
				// above, every slot is written, with an empty value when no objective fills it.
				string[] types = {"priObj1", "priObj2", "priObj3", "secObj1", "secObj2", "secObj3", "bonusObj"};
				ObjectiveProperties objective;

				objective = med.mission.MarkerManager.ObjectivesAspectManager.GetObjective ((ObjectiveType)i);

				string name;

				if (objective != null)
					name = objective.GetMarker ().Name.Text;
				else
					name = "";
				ExportMissionParam (missionData, types[i - 1], name);
			}

			ExportMissionParam (missionData, "friIntel", missionProperties.FriendlyIntel);
			ExportMissionParam (missionData, "enemIntel", missionProperties.EnemyIntel);
			ExportMissionParam (missionData, "postDbr", missionProperties.Debriefing);
			ExportMissionParam (missionData, "detailBr", missionProperties.DetailedBriefing);

			string playerID;

			if (player != null)
				playerID = player.GetMarker ().Name.Text;
			else
				playerID = "";
			// playerID is always written. It is empty when there is no player.
			ExportMissionParam (missionData, "playerID", playerID);

			// The vehicle parameter appears only when the player has a vehicle seat and is
			// actually mounted.
			if (player != null && player.Seating.Vehicle != null && player.Seating.Mounted == true)
			{
				VehicleMountProperties vehicleMount = player.Seating.Vehicle;

				ExportMissionParam (missionData, "vehicle", vehicleMount.GetMarker ().Name.Text);
			}

			// Only the first marker with OffboardSupportProperties is used. The break stops the
			// search, so later support markers are ignored.
			foreach (Marker marker in med.mission.MarkerManager.Markers)
			{
				OffboardSupportProperties osp = marker.GetProperties<OffboardSupportProperties> ();

				if (osp != null)
				{
					ExportMissionParam (missionData, "mediumMortar", osp.Support.MediumMortar.ToString ());
					ExportMissionParam (missionData, "heavyMortar", osp.Support.HeavyMortar.ToString ());
					ExportMissionParam (missionData, "howitzer", osp.Support.Howitzer.ToString ());
					ExportMissionParam (missionData, "smallATG", osp.Support.SmallAirToGround.ToString ());
					ExportMissionParam (missionData, "largeATG", osp.Support.LargeAirToGround.ToString ());
					ExportMissionParam (missionData, "JDAM", osp.Support.JDAM.ToString ());
					break;
				}
			}

			ExportMissionParam (missionData, "weather", missionProperties.InitialWeather.ToString ());
			ExportMissionParam (missionData, "multiplayerMaxPlayers", missionProperties.MultiplayerMaxPlayers.ToString ());

			// See CalculateDLCBitMask. The mask is written as a decimal integer.
			int dlcsUsed = CalculateDLCBitMask (med.mission);

			ExportMissionParam (missionData, "dlcBitMask", dlcsUsed.ToString ());

            if (player != null)
            {
                var transformProp = player.GetMarker().GetProperties<TransformProperties>();
                if (transformProp != null)
                {
                    Quaternion orientation = new Quaternion();
                    Vector3 position = new Vector3();
                    // Converts the player's editor transform into game-space orientation and
                    // position. Only the position is exported, formatted as "x, y, z".
                    EntityExportData.GetQuaternionAndTranslationForGame(med.mission.DatabaseManager, transformProp.Matrix, transformProp.AltitudeMode, ref orientation, ref position);
                    ExportMissionParam(missionData, "playerPosition", String.Format("{0}, {1}, {2}", position.X, position.Y, position.Z));
                }
            }

			// --------------------------------------------------------------
			// MISSION AREA

			XmlElement missionArea = xmlDocument.CreateElement ("MissionArea");

			missionData.AppendChild (missionArea);

			// The area is a square of side MapImageSize centred on MapImageCenter. For example,
			// centre (1000, 2000) and size 400 give x1=800, y1=1800, x2=1200, y2=2200.
			float x1 = (float)(missionProperties.MapImageCenter.X - missionProperties.MapImageSize * 0.5);
			float y1 = (float)(missionProperties.MapImageCenter.Y - missionProperties.MapImageSize * 0.5);
			float x2 = (float)(missionProperties.MapImageCenter.X + missionProperties.MapImageSize * 0.5);
			float y2 = (float)(missionProperties.MapImageCenter.Y + missionProperties.MapImageSize * 0.5);

			missionArea.SetAttribute ("x1", x1.ToString ());
			missionArea.SetAttribute ("y1", y1.ToString ());
			missionArea.SetAttribute ("x2", x2.ToString ());
			missionArea.SetAttribute ("y2", y2.ToString ());

			// --------------------------------------------------------------
			// SETUP
			XmlElement setups = xmlDocument.CreateElement("Setups");
			mission.AppendChild(setups);
			// Only variant 0 is exported here. That variant takes the base templates and always
			// produces a Setup element.
			ExportSetup(setups, med, 0);

			// --------------------------------------------------------------
			// SAVE XML

			if (binary)
				XmlUtils.SaveBinaryXmlToFile (xmlDocument, directoryName + "\\ui_data.xml", endianness);
			else
				XmlUtils.SaveXmlToFile (xmlDocument, directoryName + "\\ui_data.xml");
		}

		/// <summary>
		/// Compute mask with DLC used in mission
		/// </summary>
		/// <param name="mission">Mission</param>
		public static int CalculateDLCBitMask(Mission mission)
		{
			// Starts from the mission's own DLC bits, then ORs in the bits from each marker's
			// template metadata. For example, a mission mask of 1 plus one template with 4 gives
			// 5. Duplicate bits across templates have no further effect.
			int mask = mission.MissionProperties.DLCBitMask;
			foreach (Marker marker in mission.MarkerManager.Markers)
			{
				var metadata = mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(marker.EntityTemplate);
				mask |= metadata.missionEditor.dlcBitMask;
			}
			return mask;
		}


		/// <summary>
		/// Sort characters from users hierarchy
		/// </summary>
		private class LeadershipComparer : IComparer<HierarchyProperties>
		{
			/// <summary>
			/// Sorts in descending leadership order. For leaderships 1 (h1) and 3 (h2), the result
			/// is 3 - 1 = 2, which is positive, so h1 sorts after h2 and the leadership-3 unit
			/// comes first.
			/// </summary>
			public int Compare(HierarchyProperties h1, HierarchyProperties h2)
			{
				return h2.GetLeadership() - h1.GetLeadership();
			}
		}


		/// <summary>
		/// Variants 0 to 2 pick the matching alternative setup name and description. Any other
		/// variant leaves both null.
		/// </summary>
		private static void ExportSetup(XmlElement node, MissionExportData med, int variant)
		{
			string setupName=null;
			string setupDescription=null;
			if (variant == 0)
			{
				setupName = med.mission.MissionProperties.AlternativeSetup0Name;
				setupDescription = med.mission.MissionProperties.AlternativeSetup0Description;
			}
			else if (variant == 1)
			{
				setupName = med.mission.MissionProperties.AlternativeSetup1Name;
				setupDescription = med.mission.MissionProperties.AlternativeSetup1Description;
			}
			else if (variant == 2)
			{
				setupName = med.mission.MissionProperties.AlternativeSetup2Name;
				setupDescription = med.mission.MissionProperties.AlternativeSetup2Description;
			}
			// Variants of 0 or less always produce a Setup, even with an empty name. Higher
			// variants are exported only when their setup name is non-empty.
			if (!String.IsNullOrEmpty(setupName) || variant <= 0)
			{
				XmlElement setup = node.OwnerDocument.CreateElement("Setup");
				node.AppendChild(setup);
				setup.SetAttribute("name", setupName);
				setup.SetAttribute("desc", setupDescription);

				Dictionary<UnitsAspectManager.Army, HierarchyProperties> echelonsPerArmy = new Dictionary<UnitsAspectManager.Army, HierarchyProperties>();
				List<HierarchyProperties> playableEchelons = new List<HierarchyProperties>();
				foreach (Marker marker in med.mission.MarkerManager.Markers)
				{
					CharacterProperties characterProp = marker.GetProperties<CharacterProperties>();
					if (characterProp != null)
					{
						if (characterProp.ControlMode == CharacterControlMode.Player || characterProp.ControlMode == CharacterControlMode.MultiplayerPlayable)
						{
							// Climbs ParentEchelon to the top of the hierarchy, so several
							// playable characters under one commander collapse into the same top
							// echelon.
							HierarchyProperties echelon = marker.GetProperties<HierarchyProperties>();
							while (echelon.ParentEchelon != null) echelon = echelon.ParentEchelon;
							// Each top echelon is recorded once. A second, different top echelon
							// for an army that already has one is reported as a problem, but it
							// replaces the earlier one in echelonsPerArmy and is still added to
							// the list.
							if (!playableEchelons.Contains(echelon))
							{
								UnitsAspectManager.Army army = med.mission.MarkerManager.UnitsAspectManager.DetermineArmy(marker);
								if (echelonsPerArmy.ContainsKey(army) && echelonsPerArmy[army] != echelon)
									med.problems.Add(new MissionExportProblem("At most one echelons hierarchy per army can contain playable characters.", echelon.GetMarker(), true));
								echelonsPerArmy[army] = echelon;
								playableEchelons.Add(echelon);
							}
							// The echelon holding the Player-controlled character is moved to the
							// front of the list. It is therefore exported first within its army
							// group and passed first to ExportLoadout.
							if (characterProp.ControlMode == CharacterControlMode.Player)
							{
								playableEchelons.Remove(echelon);
								playableEchelons.Insert(0, echelon);
							}
						}
					}
				}

				// Groups the platoon output by army, in the order US, PLA, Neutral. Within a
				// group, echelons keep their list order. Echelons of any other army value produce
				// no Setup element, but they still reach ExportLoadout.
				UnitsAspectManager.Army[] factions = new[] { UnitsAspectManager.Army.US, UnitsAspectManager.Army.PLA, UnitsAspectManager.Army.Neutral };
				foreach (UnitsAspectManager.Army army in factions)
				{
					foreach (HierarchyProperties hierarchyProperties in playableEchelons)
					{
						if (med.mission.MarkerManager.UnitsAspectManager.DetermineArmy(hierarchyProperties.GetMarker()) == army)
						{
							ExportPlatoon(setup, med, hierarchyProperties, variant);
						}
					}
				}
				ExportLoadout(setup, med, playableEchelons, variant);
			}
		}
		/// <summary>
		/// Pads a top echelon smaller than a platoon with placeholder parent elements so every tree
		/// starts from a Platoon. This relies on smaller levels comparing lower. For example, a
		/// top-level Squad gets only a Platoon wrapper. A lone Soldier gets Platoon, Squad and
		/// Fireteam wrappers, and only the Platoon is marked dummy.
		/// </summary>
		private static void ExportPlatoon(XmlElement node, MissionExportData med, HierarchyProperties topMostHierarchyProperties, int variant)
		{
			UnitsAspectManager.Level level = med.mission.MarkerManager.UnitsAspectManager.DetermineLevel(topMostHierarchyProperties);
			XmlElement innerNode = node;
			if (level < UnitsAspectManager.Level.Platoon)
			{
				XmlElement platoon = node.OwnerDocument.CreateElement("Platoon");
				platoon.SetAttribute("id", "echelon");
				platoon.SetAttribute("name", "");
				platoon.SetAttribute("uiName", "#ofp_unitname_a_custom");
				platoon.SetAttribute("uiArtName", "blank");
				platoon.SetAttribute("uiEchelonName", "#ofp_unitname_fireteam");
				platoon.SetAttribute("dummy", "true");
				node.AppendChild(platoon);
				innerNode = platoon;
			}
			if (level < UnitsAspectManager.Level.Squad)
			{
				XmlElement squad = node.OwnerDocument.CreateElement("Squad");
				squad.SetAttribute("id", "echelon");
				squad.SetAttribute("name", "");
				squad.SetAttribute("uiName", "#ofp_unitname_a_custom");
				squad.SetAttribute("uiArtName", "blank");
				squad.SetAttribute("uiEchelonName", "#ofp_unitname_fireteam");
				innerNode.AppendChild(squad);
				innerNode = squad;
			}
			if (level < UnitsAspectManager.Level.Fireteam)
			{
				XmlElement fireTeam = node.OwnerDocument.CreateElement("Fireteam");
				fireTeam.SetAttribute("id", "echelon");
				fireTeam.SetAttribute("name", "");
				fireTeam.SetAttribute("uiName", "#ofp_unitname_a_custom");
				fireTeam.SetAttribute("uiArtName", "blank");
				fireTeam.SetAttribute("uiEchelonName", "#ofp_unitname_fireteam");
				innerNode.AppendChild(fireTeam);
				innerNode = fireTeam;
			}
			ExportUnitTableOfOrganisation(innerNode, med, topMostHierarchyProperties, variant);
		}
		private static void ExportLoadout(XmlElement node, MissionExportData med, IList<HierarchyProperties> playableUnits, int variant)
		{
			XmlElement characterLoadouts = node.OwnerDocument.CreateElement("CharacterLoadout");
			node.AppendChild(characterLoadouts);

			UnitsAspectManager unitsAspectManager = med.mission.MarkerManager.UnitsAspectManager;
			// The dictionary is used as a set, so a character reached from more than one top
			// echelon is listed once.
			Dictionary<HierarchyProperties, bool> characters = new Dictionary<HierarchyProperties, bool>();
			foreach (HierarchyProperties hierarchyProperties in playableUnits)
			{
				characters[hierarchyProperties] = true;
				// Takes each playable top echelon together with every subordinate that has
				// HierarchyProperties. Only those at Soldier level become Soldier elements below.
				foreach (Marker subordinate in unitsAspectManager.FindSubordinates(hierarchyProperties, false))
				{
					HierarchyProperties subHierarchyProperties = subordinate.GetProperties<HierarchyProperties>();
					if (subHierarchyProperties != null)
						characters[subHierarchyProperties] = true;
				}
			}

			int totalUSFTsoldiers = 0;
			int totalPLASsoldiers = 0;
			foreach (HierarchyProperties hierarchyProperties in characters.Keys)
			{
				Marker marker = hierarchyProperties.GetMarker();
				if (unitsAspectManager.DetermineLevel(hierarchyProperties) == UnitsAspectManager.Level.Soldier)
				{
					UnitsAspectManager.Army faction = unitsAspectManager.DetermineArmy(marker);
					if (faction == UnitsAspectManager.Army.US) totalUSFTsoldiers++;
					else if (faction == UnitsAspectManager.Army.PLA) totalPLASsoldiers++;

					XmlElement soldier = node.OwnerDocument.CreateElement("Soldier");
					characterLoadouts.AppendChild(soldier);
					ShortName templateName = marker.GetProperties<EntityProperties>().Name;
					soldier.SetAttribute("id", templateName.Text);

					// The four Weapon elements are always created in this fixed order (forward
					// primary, secondary, backward primary, knife) with empty ids. Slots found
					// below only fill in the id, so the element count and positions never change.
					XmlElement primaryWeaponForward = node.OwnerDocument.CreateElement("Weapon");
					primaryWeaponForward.SetAttribute("id", "");
					soldier.AppendChild(primaryWeaponForward);

					XmlElement secondaryWeapon = node.OwnerDocument.CreateElement("Weapon");
					secondaryWeapon.SetAttribute("id", "");
					soldier.AppendChild(secondaryWeapon);

					XmlElement primaryWeaponBackward = node.OwnerDocument.CreateElement("Weapon");
					primaryWeaponBackward.SetAttribute("id", "");
					soldier.AppendChild(primaryWeaponBackward);

					XmlElement knifeWeapon = node.OwnerDocument.CreateElement("Weapon");
					knifeWeapon.SetAttribute("id", "");
					soldier.AppendChild(knifeWeapon);

					AttachmentsProperties attachmentsProperties = marker.GetProperties<AttachmentsProperties>();
					if (attachmentsProperties != null)
					{
						foreach (EntityDatabase.Parameter parameter in attachmentsProperties.Attachments.Keys)
						{
							AttachmentData attachmentData = attachmentsProperties.GetAttachmentForSlot(parameter);
							// Slots with no template or a zero count are skipped, which leaves the
							// matching weapon id empty.
							if (attachmentData.et != null && attachmentData.count > 0)
							{
								if (parameter.Name.Text == "SlotPrimaryF")
								{
									primaryWeaponForward.SetAttribute("id", attachmentData.et.Name.Text);
								}
								else if (parameter.Name.Text == "SlotSecondary")
								{
									secondaryWeapon.SetAttribute("id", attachmentData.et.Name.Text);
								}
								else if (parameter.Name.Text == "SlotPrimaryB")
								{
									primaryWeaponBackward.SetAttribute("id", attachmentData.et.Name.Text);
								}
								else if (parameter.Name.Text == "SlotKnife")
								{
									knifeWeapon.SetAttribute("id", attachmentData.et.Name.Text);
								}
								else
								{
									// Any slot not named as one of the four weapon slots becomes
									// an Equipment entry carrying its count.
									XmlElement equipment = node.OwnerDocument.CreateElement("Equipment");
									equipment.SetAttribute("id", attachmentData.et.Name.Text);
									equipment.SetAttribute("amount", attachmentData.count.ToString());
									soldier.AppendChild(equipment);
								}
							}
						}

						CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();

						// A Vehicle element is added only for a mounted character, and this check
						// runs only inside the branch where the soldier has AttachmentsProperties.
						if (characterProperties != null && characterProperties.Seating.Vehicle != null && characterProperties.Seating.Mounted == true)
						{
							XmlElement vehicle = node.OwnerDocument.CreateElement("Vehicle");

							vehicle.SetAttribute("id", characterProperties.Seating.Vehicle.GetMarker().EntityTemplate.Name.Text);
							soldier.AppendChild(vehicle);
						}
					}
				}
			}

			// The counts are checked after every soldier has been written, so the XML still
			// contains all of them when a problem is reported.
			if (totalUSFTsoldiers > 128)
				med.problems.Add(new MissionExportProblem("Too many US soldiers in the mission.", null, true));
			if (totalPLASsoldiers > 128)
				med.problems.Add(new MissionExportProblem("Too many PLA soldiers in the mission.", null, true));
		}
		/// <summary>
		/// Emits one element for this hierarchy node and then recurses into its subordinates,
		/// building the nested Platoon/Squad/Fireteam/Soldier tree. A level outside those four is
		/// reported, gets no element and stops recursion on that branch.
		/// </summary>
		private static void ExportUnitTableOfOrganisation(XmlElement node, MissionExportData med, HierarchyProperties hierarchyProperties, int variant)
		{
			UnitsAspectManager unitsAspectManager = med.mission.MarkerManager.UnitsAspectManager;
			XmlElement elementNode=null;
			UnitsAspectManager.Level level = unitsAspectManager.DetermineLevel(hierarchyProperties);

			if (level == UnitsAspectManager.Level.Soldier)
				elementNode = node.OwnerDocument.CreateElement("Soldier");
			else if (level == UnitsAspectManager.Level.Fireteam)
				elementNode = node.OwnerDocument.CreateElement("Fireteam");
			else if (level == UnitsAspectManager.Level.Squad)
				elementNode = node.OwnerDocument.CreateElement("Squad");
			else if (level == UnitsAspectManager.Level.Platoon)
				elementNode = node.OwnerDocument.CreateElement("Platoon");
			else
				med.problems.Add(new MissionExportProblem("Invalid hierarchy level.", hierarchyProperties.GetMarker(), true));

			if (elementNode != null)
			{
				node.AppendChild(elementNode);
				ShortName entityName = hierarchyProperties.GetMarker().GetProperties<EntityProperties>().Name;
				elementNode.SetAttribute("id", entityName.Text);
				PersonaProperties persona = hierarchyProperties.GetMarker().GetProperties<PersonaProperties>();
				// The name is the persona surname when present and non-empty. Otherwise the entity
				// name is used.
				if (persona != null)
				{
					if (!String.IsNullOrEmpty(persona.Surname))
						elementNode.SetAttribute("name", persona.Surname);
					else
						elementNode.SetAttribute("name", hierarchyProperties.GetMarker().GetProperties<EntityProperties>().Name.Text);
				}
				else
					elementNode.SetAttribute("name", hierarchyProperties.GetMarker().GetProperties<EntityProperties>().Name.Text);

				// Variant 0 uses the marker's own template. Variant n uses AlternateTemplates[n -
				// 1]. If there are no alternates, or the slot is null, it falls back to the
				// marker's own template, so templateID is always set.
				EntityTemplate et = null;
				if (variant == 0) et = hierarchyProperties.GetMarker().GetProperties<EntityProperties>().EntityTemplate;
				else
				{
					var alt = hierarchyProperties.GetMarker().GetProperties<AlternateTemplateProperties>();
					if (alt != null) et = alt.AlternateTemplates[variant - 1];
				}

				if (et == null) et = hierarchyProperties.GetMarker().GetProperties<EntityProperties>().EntityTemplate;
				elementNode.SetAttribute("templateID", et.Name.Text);

				string dummy;

				if (hierarchyProperties.TooOnly)
					dummy = "true";
				else
					dummy = "false";
				elementNode.SetAttribute("dummy", dummy);

				GameObjectProperties gameObjectProperties = hierarchyProperties.GetMarker().GetProperties<GameObjectProperties>();
				if (gameObjectProperties != null)
				{
					elementNode.SetAttribute("uiName", gameObjectProperties.UIName);
					elementNode.SetAttribute("uiArtName", gameObjectProperties.UIArtName);
					elementNode.SetAttribute("uiEchelonName", gameObjectProperties.UIEchelonName);
				}

				if (level == UnitsAspectManager.Level.Soldier)
				{
					UnitsAspectManager.Role role = unitsAspectManager.DetermineRole(hierarchyProperties);

					// The index is the role plus 1, so the five entries cover role values from -1
					// to 3. For example, -1 and 0 both map to "soldier", and 3 maps to
					// "squadLeader".
					string[] roles = new string[] {"soldier", "soldier", "fireteamLeader", "squadLeader", "squadLeader"};
					string roleName = roles[(int)role + 1];
					elementNode.SetAttribute("role", roleName);

					CharacterProperties characterProperties = hierarchyProperties.GetMarker().GetProperties<CharacterProperties>();
					if (characterProperties != null)
					{
						// Control modes other than Player and MultiplayerPlayable are written as
						// "ai". Without CharacterProperties, no controlMode is written.
						if (characterProperties.ControlMode == CharacterControlMode.Player)
							elementNode.SetAttribute("controlMode", "player");
						else if (characterProperties.ControlMode == CharacterControlMode.MultiplayerPlayable)
							elementNode.SetAttribute("controlMode", "mpplayable");
						else
							elementNode.SetAttribute("controlMode", "ai");
					}
					PersonaProperties personaProperties = hierarchyProperties.GetMarker().GetProperties<PersonaProperties>();
					if (personaProperties != null)
					{
						elementNode.SetAttribute("rank", personaProperties.Rank.ToString());
					}
				}

				List<HierarchyProperties> subordinates = new List<HierarchyProperties>();
				foreach (Marker marker in unitsAspectManager.FindSubordinates(hierarchyProperties, true))
				{
					HierarchyProperties hp = marker.GetProperties<HierarchyProperties>();
					if (hp != null) subordinates.Add(hp);
				}
				// Children are emitted highest leadership first, so leaders precede the members of
				// their element.
				subordinates.Sort(new LeadershipComparer());

				foreach (HierarchyProperties subordinate in subordinates)
					ExportUnitTableOfOrganisation(elementNode, med, subordinate, variant);
			}
		}

		/// <summary>
		/// Appends a MissionParam child holding the given name and value to the MissionData node.
		/// Repeated names are added again, not merged.
		/// </summary>
		private static void ExportMissionParam (XmlElement node, string name, string value)
		{
			XmlElement missionParam = node.OwnerDocument.CreateElement ("MissionParam");

			node.AppendChild (missionParam);
			missionParam.SetAttribute ("name", name);
			missionParam.SetAttribute ("value", value);
		}
	}
}
