/*
 * Builds the export description of a single mission marker as a tree of ParameterSetExportData
 * nodes, each holding ParameterExportData values, and records validation messages as it goes. The
 * Export* methods share one signature: a root set, the marker, the template component being
 * exported, and the id of that component's effective parameter set. Each method reads one kind of
 * marker property and attaches a set named after the component ID under the root set. Some methods
 * add nested child sets, and find the ids of those sets with FindEffectiveNestedParameterSetId.
 * All methods share ved, which gives the mission, the problems list and the group and
 * auto-instance counters, and several of them set doNotExport.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using SlimDX;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	public partial class EntityExportData
	{
		/// <summary>
		/// Export context for the current variant. The methods reach the mission and the problems
		/// list through ved.med, and pass ved to each ParameterSetExportData and
		/// ParameterExportData they create.
		/// </summary>
		public VariantExportData ved;
		public string markerName;
		/// <summary>
		/// The Export* methods take a parameter with the same name, which hides this field inside
		/// them. They attach their output to the root that is passed in.
		/// </summary>
		public ParameterSetExportData rootPsed;
		public EntityTemplateExportData eted;
		/// <summary>
		/// Set by several exporters (platoons, TooOnly hierarchy, unknown objectives) to keep the
		/// entity out of the export, while its parameter sets are still built.
		/// </summary>
		public bool doNotExport;

		
		/// <summary>
		/// Turns an editor matrix into a game position and orientation. The position comes from the
		/// matrix's fourth row (M41, M42, M43), and Y is always raised by 40. In GroundLevel mode
		/// the terrain height at (X, Z) is added as well, and a result below zero is clamped to 0.
		/// The return value is true only when that clamp happened. Example with ground level: M42 =
		/// -60 and terrain height 10 gives -60 + 10 + 40 = -10, so Y becomes 0 and the method
		/// returns true. With M42 = -5 and height 3, Y becomes 38 and it returns false.
		/// </summary>
		static public bool GetQuaternionAndTranslationForGame(DatabaseManager databaseManager, Matrix matrix, AltitudeMode altitudeMode, ref Quaternion quaternion, ref Vector3 translation)
		{
			bool problemBelowSeaLevel = false;
		
			translation = new Vector3(matrix.M41, matrix.M42, matrix.M43);
			if (altitudeMode == AltitudeMode.GroundLevel) {
				// The horizontal plane is X/Z, so the world Z coordinate is passed as the PointF's
				// Y when sampling the heightmap.
				float height = databaseManager.HeightmapManager.GetHeight(new PointF(matrix.M41, matrix.M43));
				translation.Y += height + 40.0f;
				// Only ground-relative placement can be clamped and flagged. Other modes may give
				// a negative Y, which is later caught only by the bounds check in ExportTransform.
				if (translation.Y < 0.0f) {
					translation.Y = 0.0f;
					problemBelowSeaLevel = true;
				}
			}
			else {
				// In every mode other than GroundLevel, Y is treated as absolute and only gets the
				// constant 40 offset. The terrain is not consulted.
				translation.Y = translation.Y + 40.0f;
			}

			// The rotation comes from the same matrix. Normalizing keeps the exported orientation
			// at unit length.
			quaternion = Quaternion.RotationMatrix(matrix);

			quaternion.Normalize();
			return problemBelowSeaLevel;
		}
		
		
		
		/// <summary>
		/// Writes m_position and m_orientation for the marker. The source is the marker's
		/// TransformProperties or, if it has none, its PolygonProperties. With neither, nothing is
		/// added. A mounted character takes its pose from its vehicle. Both branches check the
		/// game-space bounds: X in [0, 32000], Y in [0, 2000] and Z in [-16000, 0].
		/// </summary>
		private void ExportTransform(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			TransformProperties transformProperties = marker.GetProperties<TransformProperties>();
			if (transformProperties != null) {
				Quaternion myQuaternion = new Quaternion();
				Vector3 translation = new Vector3();
				
				// The first pass uses the marker's own matrix. For a mounted character it is
				// completely replaced below.
				bool problemBelowSeaLevel = GetQuaternionAndTranslationForGame(marker.Mission.DatabaseManager, transformProperties.Matrix, transformProperties.AltitudeMode, ref myQuaternion, ref translation);
				
				CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
				// Both a vehicle reference and Mounted == true are required. A character that has
				// a vehicle assigned but is not mounted keeps its own transform.
				if (characterProperties != null) {
					VehicleMountProperties vehicleMountProperties = characterProperties.Seating.Vehicle;
					if (vehicleMountProperties != null && characterProperties.Seating.Mounted == true) {
						TransformProperties vehicleTransformProperties = vehicleMountProperties.GetMarker().GetProperties<TransformProperties>();
						if (vehicleTransformProperties != null) {
							Matrix tmpMatrix = vehicleTransformProperties.Matrix;
							// This overwrites the rotation, the position and the sea-level flag. A
							// mounted character is therefore checked and exported at the vehicle's
							// position, not its own.
							problemBelowSeaLevel = GetQuaternionAndTranslationForGame(marker.Mission.DatabaseManager, tmpMatrix, vehicleTransformProperties.AltitudeMode, ref myQuaternion, ref translation);
						}
					}
				}
				
				// Only the transform branch reports the sea-level clamp. The polygon branch below
				// ignores that result.
				if (problemBelowSeaLevel == true) {
					DataTypes.ShortName markerId = marker.GetProperties<EntityProperties>().Name;
					ved.med.problems.Add(new MissionExportProblem("Entity \"" + markerId.Text + "\" is below sea level. Use \"from sea level\" setting to suppress this warning.", marker, false));
				}
				
				// Position and orientation are written as comma-separated component lists. The
				// orientation is in X, Y, Z, W order.
				string translationString = string.Format("{0}, {1}, {2}", translation.X, translation.Y, translation.Z);
				string quaternionString = string.Format("{0}, {1}, {2}, {3}", myQuaternion.X, myQuaternion.Y, myQuaternion.Z, myQuaternion.W);


				// The checks apply to the values after the +40 offset and any clamping. Example:
				// (100, 45, -200) passes, while (100, 45, 50) is reported because Z is above 0.
				if (translation.X < 0 || translation.X > 32000
					|| translation.Y < 0 || translation.Y > 2000
					|| translation.Z < -16000 || translation.Z > 0)
				{
					DataTypes.ShortName markerId = marker.GetProperties<EntityProperties>().Name;
					ved.med.problems.Add(new MissionExportProblem("Marker \"" + markerId.Text + "\" position is out of bounds.", marker, false));
				}

				// The child set is named by the component ID and linked to the effective parameter
				// set id. It is attached to the root before its values are added, and those later
				// additions still appear in the tree.
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				psed.peds.Add(new ParameterExportData("m_position", "Transform", translationString, 8, false, ved));
				psed.peds.Add(new ParameterExportData("m_orientation", "Transform", quaternionString, 6, false, ved));
			}
			else {
				// Fallback for markers without a transform, such as polygons. The 2D center
				// supplies X and Z (its Y is world Z). Height is the midpoint of Top and Bottom,
				// so Top = 20 and Bottom = 10 give 15 before the game offset.
				PolygonProperties polygonProperties = marker.GetProperties<PolygonProperties>();
				if (polygonProperties != null) {
					PointF center = polygonProperties.Center;
					Matrix matrix = Matrix.Translation(center.X, (polygonProperties.Top+polygonProperties.Bottom)*0.5f, center.Y);
					Quaternion myQuaternion = new Quaternion();
					Vector3 translation = new Vector3();

					// The translation-only matrix gives an identity rotation. The below-sea-level
					// result is not used here, so only the bounds check below can report this
					// marker.
					GetQuaternionAndTranslationForGame(marker.Mission.DatabaseManager, matrix, polygonProperties.AltitudeMode, ref myQuaternion, ref translation);

					string translationString = string.Format("{0}, {1}, {2}", translation.X, translation.Y, translation.Z);
					string quaternionString = string.Format("{0}, {1}, {2}, {3}", myQuaternion.X, myQuaternion.Y, myQuaternion.Z, myQuaternion.W);

					if (translation.X < 0 || translation.X > 32000
						|| translation.Y < 0 || translation.Y > 2000
						|| translation.Z < -16000 || translation.Z > 0)
					{
						DataTypes.ShortName markerId = marker.GetProperties<EntityProperties>().Name;
						ved.med.problems.Add(new MissionExportProblem("Marker \"" + markerId.Text + "\" position is out of bounds.", marker, false));
					}

					ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
					rootPsed.pseds.Add(psed);
					psed.peds.Add(new ParameterExportData("m_position", "Transform", translationString, 8, false, ved));
					psed.peds.Add(new ParameterExportData("m_orientation", "Transform", quaternionString, 6, false, ved));
				}
			}
		}



		/// <summary>
		/// Links the Player component to the player-controlled character. The ID check ignores
		/// case, so "PLAYER1" passes. The plugged socket is not taken from this marker. It comes
		/// from a scan over all mission markers.
		/// </summary>
		private void ExportPlayerPlug(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			if (marker.GetProperties<EntityProperties>().Name.Text.ToLower() != "player1") {
				ved.med.problems.Add(new MissionExportProblem("Player marker must have ID \"player1\".", marker, true));
			}

			CharacterProperties playerProperties = null;

			// The first character with Player control mode wins. If several exist, the order of
			// MarkerManager.Markers decides which one is used. If none exists, no set is added for
			// this component.
			foreach (Marker m in ved.med.mission.MarkerManager.Markers) {
				CharacterProperties p = m.GetProperties<CharacterProperties>();
				if (p != null && p.ControlMode == CharacterControlMode.Player) {
					playerProperties = p;
					break;
				}
			}

			if (playerProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				DataTypes.ShortName markerId = playerProperties.GetMarker().GetProperties<EntityProperties>().Name;
				psed.peds.Add(new ParameterExportData("pluggedSocket", "Player", markerId.Text, 7, false, ved));
			}
		} 
		
		
		
		/// <summary>
		/// Adds isPlayer and controlMode only when the marker has CharacterProperties.
		/// </summary>
		private void ExportUnitInfo(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
			if (characterProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				// Any control mode other than the enum's default value counts as a player here,
				// not only CharacterControlMode.Player.
				psed.peds.Add(new ParameterExportData("isPlayer", "", characterProperties.ControlMode != default(CharacterControlMode) ? "1" : "0", 1, false, ved));
				
				int controlMode = (int)characterProperties.ControlMode;
				// The control mode is exported as the underlying integer of the enum.
				psed.peds.Add(new ParameterExportData("controlMode", "", controlMode.ToString(), 1, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Lists the groups the marker belongs to as groupName0, groupName1 and so on, and always
		/// adds the component set, even when there are no groups. A waypoint path group takes slot
		/// 0, and explicit group memberships follow. Example: a path group plus groups ["A", "B"]
		/// gives groupName0 = path, groupName1 = A, groupName2 = B, and groupNumber ends at 3.
		/// Without a path, "A" becomes groupName0.
		/// </summary>
		private void ExportGroupMember(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
			rootPsed.pseds.Add(psed);
		
			// This counts the slots used so far and gives the index of the next free slot.
			int groupNumber = 0;
			
			WaypointProperties waypointProperties = marker.GetProperties<WaypointProperties>();
			if (waypointProperties != null) {
				// Path information exists only when the waypoint belongs to a path that the
				// waypoints manager can resolve. Without it, no orderNumber or path group is
				// written.
				WaypointsAspectManager.PathInformation pathInformation = ved.med.mission.MarkerManager.WaypointsAspectManager.GeneratePathInformation(waypointProperties);
				if (pathInformation != null) {
					psed.peds.Add(new ParameterExportData("orderNumber", "GroupMember", pathInformation.order.ToString(), 1, false, ved));
					// The path group always takes slot 0. groupNumber is bumped so that explicit
					// groups start at slot 1.
					int i = 0;
					++groupNumber;
					
					psed.peds.Add(new ParameterExportData("groupName" + i.ToString(), "GroupMember", pathInformation.group.Text, 7, false, ved));
					// Group names share a namespace with marker names. A collision is reported,
					// but the group is still exported.
					if (ved.med.mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName(pathInformation.group.Text) != null) {
						ved.med.problems.Add(new MissionExportProblem("A group and a marker have the same name \"" + pathInformation.group.Text + "\".", marker, true));
					}
					// The dictionary is used as a set of every group name seen during the export.
					// Duplicate names collapse into one entry.
					ved.counters.groups[pathInformation.group.Text] = true;
				}
			}
			
			GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
			if (groupMemberProperties != null) {
				foreach (string group in groupMemberProperties.Groups) {
					// Post-increment: the group gets the current slot, and the counter moves on
					// for the next one.
					int i = groupNumber++;
					
					psed.peds.Add(new ParameterExportData("groupName" + i.ToString(), "GroupMember", group, 7, false, ved));
					if (ved.med.mission.MarkerManager.EntityNamesAspectManager.FindMarkerByName(group) != null) {
						ved.med.problems.Add(new MissionExportProblem("A group and a marker have the same name \"" + group + "\".", marker, true));
					}
					ved.counters.groups[group] = true;
				}
			}
			
			// The limit counts the path group too, so a path plus four explicit groups (5 slots)
			// is reported.
			if (groupNumber > 4) {
				DataTypes.ShortName markerId = marker.GetProperties<EntityProperties>().Name;
				ved.med.problems.Add(new MissionExportProblem("More than 4 groups (including waypoints path group) specified for marker \"" + markerId + "\".", marker, true));
			}
		}
		
		
		
		/// <summary>
		/// Writes the area size as the dimensions value and places every phantom in the fixed group
		/// "common".
		/// </summary>
		private void ExportPhantom(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			AreaProperties areaProperties = marker.GetProperties<AreaProperties>();
			if (areaProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				psed.peds.Add(new ParameterExportData("dimensions", "Phantom", areaProperties.Size.ToString(), 8, false, ved));
				psed.peds.Add(new ParameterExportData("group", "Phantom", "common", 7, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// The script name is exported even when it is empty. An empty name is reported only for
		/// scripts in the Library category.
		/// </summary>
		private void ExportLuaScript(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			LuaScriptProperties luaScriptProperties = marker.GetProperties<LuaScriptProperties>();
			if (luaScriptProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				psed.peds.Add(new ParameterExportData("scriptName", "", luaScriptProperties.ScriptName, 2, false, ved));
				
				if (string.IsNullOrEmpty(luaScriptProperties.ScriptName) == true && luaScriptProperties.Category == ScriptCategory.Library) {
					ved.med.problems.Add(new MissionExportProblem("Library script filename is not selected.", marker, true));					
				}
			}
		}

		
		/// <summary>
		/// Exports echelon hierarchy data. Platoon-level echelons and TooOnly echelons are
		/// flagged not to be exported.
		/// </summary>
		private void ExportEchelon(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			string echelonType = null;
			
			HierarchyProperties properties = marker.GetProperties<HierarchyProperties>();
			if (properties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				// The component set above is still built and kept. This flag only keeps the whole
				// entity out of the export.
				if (properties.TooOnly == true) {
					doNotExport = true;
				}

				// A Platoon parent is replaced by no parent, so the echelon exports an empty
				// parentEchelon. Platoon echelons are themselves flagged not to be exported,
				// further down.
				HierarchyProperties parentEchelon = properties.ParentEchelon;
				if (properties.ParentEchelon != null && marker.MarkerManager.UnitsAspectManager.DetermineLevel(properties.ParentEchelon) == UnitsAspectManager.Level.Platoon) {
					parentEchelon = null;
				}
				
				// An Undefined level is reported but does not stop the export. A non-unit echelon
				// then falls back to the "FireTeam" type below.
				UnitsAspectManager.Level level = marker.MarkerManager.UnitsAspectManager.DetermineLevel(properties);
				if (level == UnitsAspectManager.Level.Undefined) {
					ved.med.problems.Add(new MissionExportProblem("Hierarchy of echelons is invalid.", marker, true));
				}
				
				{
					// Checks that the subordinates returned by FindSubordinates(properties, true)
					// have distinct leadership values. The problem is attached to the later
					// duplicate marker m, not to this echelon. Example: leaderships 1, 2, 2 give
					// one report, on the third marker.
					Dictionary<int, bool> bases = new Dictionary<int, bool>();
					foreach (Marker m in marker.MarkerManager.UnitsAspectManager.FindSubordinates(properties, true)) {
						HierarchyProperties hp = m.GetProperties<HierarchyProperties>();
						if (hp != null) {
							int leadership = hp.GetLeadership();
							if (bases.ContainsKey(leadership) == true) {
								ved.med.problems.Add(new MissionExportProblem("Marker \"" + m.Name.Text + "\" has the same leadership as one of its siblings in the parent echelon. Please change its base leadership value.", m, false));
							}
							bases[leadership] = true; // Dictionary<> doesn't support Set<>
						}
					}
				}
				
				
				// Only non-unit echelons get an echelonType. A level that is not Platoon, Squad or
				// Fireteam writes "FireTeam".
				if (properties.IsUnit() == false) {
					if (level == UnitsAspectManager.Level.Platoon) {
						doNotExport = true;
						echelonType = "Platoon";
					} else if (level == UnitsAspectManager.Level.Squad) {
						echelonType = "Squad";
					} else if (level == UnitsAspectManager.Level.Fireteam) {
						echelonType = "FireTeam";
					}
					psed.peds.Add(new ParameterExportData("echelonType", "", echelonType != null ? echelonType : "FireTeam", 7, false, ved));
				}

				// The AI child set is linked to the nearest "AI" nesting found by walking up from
				// the component's effective set, or to 0 if there is none.
				long effectiveAiPsetId = FindEffectiveNestedParameterSetId(ved.med.mission.DatabaseManager.Database.TableParameterSet.Find(effectiveEtcPsetId), new ShortName("AI"));
				ParameterSetExportData aiPsed = new ParameterSetExportData("AI", 0, effectiveAiPsetId, ved);
				psed.pseds.Add(aiPsed);
				
				// The value is empty when there is no parent or when the parent was a platoon
				// dropped above.
				string parentEchelonName = parentEchelon != null ? parentEchelon.GetMarker().GetProperties<EntityProperties>().Name.Text : "";
				aiPsed.peds.Add(new ParameterExportData("parentEchelon", "", parentEchelonName, 10, false, ved));
				
				int leadershipExport = properties.GetLeadership();
				aiPsed.peds.Add(new ParameterExportData("leadership", "", leadershipExport.ToString(), 1, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Writes unit AI data. extraMarkers is an output list: markers this method creates are
		/// appended there for the caller. The component set is always added, even when the marker
		/// has no hierarchy data.
		/// </summary>
		private void ExportUnit(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId, List<Marker> extraMarkers)
		{
			ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
			rootPsed.pseds.Add(psed);
			// An experience override is exported only for the aisoldier component (compared
			// without case). It goes into a UnitAI child set linked to the nearest inherited
			// "UnitAI" nesting.
			if ((etc.Component.Name.ToString().ToLower() == "aisoldier")) {
				CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
				if (characterProperties != null && characterProperties.ExperienceOverridden) {
					long effectiveUnitAiPsetId = FindEffectiveNestedParameterSetId(ved.med.mission.DatabaseManager.Database.TableParameterSet.Find(effectiveEtcPsetId), new ShortName("UnitAI"));
					ParameterSetExportData varpsed = new ParameterSetExportData("UnitAI", 0, effectiveUnitAiPsetId, ved);
					psed.pseds.Add(varpsed);
					// Experience is exported as the enum's integer value.
					int experience = (int)characterProperties.Experience;
					varpsed.peds.Add(new ParameterExportData("experience", "", experience.ToString(), 1, false, ved));
				}
			}
			HierarchyProperties properties = marker.GetProperties<HierarchyProperties>();
			if (properties != null) {
				if (properties.TooOnly == true) {
					doNotExport = true;
				}
				HierarchyProperties parent = properties.ParentEchelon;
				// if parent is null and we are a player, automatically add a hidden parent
				if (parent == null) {
					CharacterProperties characterProperties = marker.GetProperties<CharacterProperties>();
					if (characterProperties != null && characterProperties.ControlMode == CharacterControlMode.Player) {
						EntityTemplate template = ved.med.mission.DatabaseManager.Database.TableEntityTemplate.Find(new ShortName("Echelon"));
						if (template != null) {
							// The counter lives in ved, so names such as autoinstance0 and
							// autoinstance1 are distinct for every player handled with the same
							// variant data. Post-increment gives the first one the current value.
							int id = ved.autoInstanceCounter++;
							string autoName = $"autoinstance{id}";
							Marker m = new Marker(ved.med.mission.MarkerManager, new ShortName(autoName), template);

							// The new marker is handed back through extraMarkers before its
							// hierarchy properties are checked.
							extraMarkers.Add(m);
							parent = m.GetProperties<HierarchyProperties>();
							if (parent != null) {
								// The level is forced because a freshly created echelon has no
								// subordinates from which a level could be derived.
								parent.ManualLevel = UnitsAspectManager.Level.Fireteam;
							}
							else {
								ved.med.problems.Add(new MissionExportProblem("Echelon template is not an echelon, automatic fireteam for the player will not be exported.", marker, false));
							}
						}
						else {
							ved.med.problems.Add(new MissionExportProblem("Cannot find Echelon template, automatic fireteam for the player will not be exported.", marker, false));
						}
					}
				}

				// This resolves the AI set the same way as ExportEchelon, so units and echelons
				// export parentEchelon and leadership in the same shape.
				long effectiveAiPsetId = FindEffectiveNestedParameterSetId(ved.med.mission.DatabaseManager.Database.TableParameterSet.Find(effectiveEtcPsetId), new ShortName("AI"));

				ParameterSetExportData aiPsed = new ParameterSetExportData("AI", 0, effectiveAiPsetId, ved);
				psed.pseds.Add(aiPsed);

				string parentName = parent != null ? parent.GetMarker().GetProperties<EntityProperties>().Name.Text : "";
				aiPsed.peds.Add(new ParameterExportData("parentEchelon", "", parentName, 10, false, ved));

				int leadershipExport = properties.GetLeadership();
				aiPsed.peds.Add(new ParameterExportData("leadership", "", leadershipExport.ToString(), 1, false, ved));
			}
		}
		
		

		
		/// <summary>
		/// Writes the hint radius and the affected army. The army's text is lower-cased.
		/// </summary>
		private void ExportDangerHint(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			DangerHintProperties dangerHintProperties = marker.GetProperties<DangerHintProperties>();
			if (dangerHintProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				float radius = dangerHintProperties.Radius;
				psed.peds.Add(new ParameterExportData("radius", "DangerHint", radius.ToString(), 5, false, ved));
				psed.peds.Add(new ParameterExportData("affectedArmy", "DangerHint", dangerHintProperties.AffectedArmy.Text.ToLower(), 7, false, ved));
			}
		}
		
		
		
		private void ExportAudioTriggered(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			// The lookup uses the component ID as well as the type, so each audio component on a
			// marker reads its own properties.
			AudioTriggeredProperties audioTriggeredProperties = (AudioTriggeredProperties)marker.GetProperties(typeof(AudioTriggeredProperties), etc.ID.Text);
			if (audioTriggeredProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				psed.peds.Add(new ParameterExportData("AE_Name", "AudioTriggered", audioTriggeredProperties.Name.ToString(), 7, false, ved));
				
				psed.peds.Add(new ParameterExportData("AE_Group", "AudioTriggered", audioTriggeredProperties.Group.ToString(), 7, false, ved));
				float range = audioTriggeredProperties.Range;
				psed.peds.Add(new ParameterExportData("Range", "AudioTriggered", range.ToString(), 5, false, ved));
				bool keyoffOnExit = audioTriggeredProperties.KeyoffOnExit;
				// bool.ToString gives "True" or "False", the same text the other methods write by
				// hand for boolean values.
				psed.peds.Add(new ParameterExportData("KeyoffOnExit", "AudioTriggered", keyoffOnExit.ToString(), 4, false, ved));
				bool triggerOnce = audioTriggeredProperties.TriggerOnce;
				psed.peds.Add(new ParameterExportData("TriggerOnce", "AudioTriggered", triggerOnce.ToString(), 4, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Describes the vehicle's seats. Crew and Passengers child sets (id 0) each get one entry
		/// per seat, named after the seat and holding the occupant's marker name.
		/// </summary>
		private void ExportVehicleMount(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			VehicleMountProperties vehicleMountProperties = marker.GetProperties<VehicleMountProperties>();
			if (vehicleMountProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				ParameterSetExportData psedCrew = new ParameterSetExportData("Crew", 0, 0, ved);
				psed.pseds.Add(psedCrew);
				ParameterSetExportData psedPassengers = new ParameterSetExportData("Passengers", 0, 0, ved);
				psed.pseds.Add(psedPassengers);

				foreach (VehicleSeatInfo seatInfo in vehicleMountProperties.Seats) {
					string markerNameString;
					{
						CharacterProperties occupantProperties = ved.med.mission.MarkerManager.VehiclesAspectManager.GetOccupant(vehicleMountProperties, seatInfo.SeatName);
						if (occupantProperties != null) {
							// An occupant that is assigned but not mounted leaves the seat empty
							// in the export.
							markerNameString = occupantProperties.Seating.Mounted ? occupantProperties.GetMarker().Name.Text : "";
						}
						else {
							markerNameString = "";
						}
					}

					if (seatInfo.Crew == true) {
						psedCrew.peds.Add(new ParameterExportData(seatInfo.SeatName, "Crew", markerNameString, 10, false, ved));
					}
					else {
						psedPassengers.peds.Add(new ParameterExportData(seatInfo.SeatName, "Passengers", markerNameString, 10, false, ved));
					}
				}
				
				psed.peds.Add(new ParameterExportData("hasVirtualCrew", "", vehicleMountProperties.VirtualCrew ? "True" : "False", 4, false, ved));

				// The ofpentity set is attached to the root, beside this component's set rather
				// than inside it. It reuses the same effective parameter set id.
				ParameterSetExportData psedOfp = new ParameterSetExportData("ofpentity", 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psedOfp);
				psedOfp.peds.Add(new ParameterExportData("MovingAtStart", "", vehicleMountProperties.MovingAtStart ? "True" : "False", 4, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Copies the structure of the sequence's nested parameter sets into the export: the
		/// sequence's own nesting, then Tracks, then each track and each event under a track.
		/// Parameter values are resolved against the marker's sequence variables. If the sequence
		/// nesting or its Tracks nesting is missing, only the empty component set remains.
		/// </summary>
		private void ExportSequence(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			SequenceProperties sequenceProperties = marker.GetProperties<SequenceProperties>();
			if (sequenceProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				// The nesting is looked up from the entity template that the marker uses in the
				// variant being exported.
				ParameterSetNesting psetNesting = ved.med.mission.MarkerManager.SequencesAspectManager.GetSequenceNesting(VariantExportData.GetEntityTemplateForVariant(marker, ved.variant));
				if (psetNesting != null) {
					ParameterSetExportData psedAs = new ParameterSetExportData(psetNesting.NestedAs.Text, 0, psetNesting.NestedID, ved);
					psed.pseds.Add(psedAs);
					
					// Tracks is looked up on the parameter set that owns the nested set's
					// parameter block, not on the nested set itself.
					ParameterSetNesting psetNestingTracks = psetNesting.NestedParameterSet.ParameterBlock.ParameterSet.GetParameterSetNesting(new ShortName("Tracks"));
					if (psetNestingTracks != null) {
						ParameterSetExportData psedTracks = new ParameterSetExportData("Tracks", 0, psetNestingTracks.NestedID, ved);
						psedAs.pseds.Add(psedTracks);
						foreach (ParameterSetNesting psetNestingTrackX in psetNestingTracks.NestedParameterSet.NestedParameterSets) {
							ParameterSetExportData psedTrackX = new ParameterSetExportData(psetNestingTrackX.NestedAs.Text, 0, psetNestingTrackX.NestedID, ved);
							psedTracks.pseds.Add(psedTrackX);

							foreach (Parameter param in psetNestingTrackX.NestedParameterSet.Parameters) {
								// Track-level parameters are written before the track's event
								// sets, so values come before nested sets inside each track node.
								ExportSequenceParameter(psedTrackX, sequenceProperties, param);
							}
														
							foreach (ParameterSetNesting psetNestingEvent in psetNestingTrackX.NestedParameterSet.NestedParameterSets) {
								ParameterSetExportData psedEvent = new ParameterSetExportData(psetNestingEvent.NestedAs.Text, 0, psetNestingEvent.NestedID, ved);
								psedTrackX.pseds.Add(psedEvent);
								foreach (Parameter param in psetNestingEvent.NestedParameterSet.Parameters) {
									ExportSequenceParameter(psedEvent, sequenceProperties, param);
								}
							}
						}
					}
				}
			}
		}

		
		/// <summary>
		/// Writes the spawn point's entity set, probability and optional waypoint. A missing
		/// EntitySet is reported and exported as an empty string.
		/// </summary>
		private void ExportSmartSpawnPoint(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			SmartSpawnpointProperties smartSpawnpointProperties = marker.GetProperties<SmartSpawnpointProperties>();
			if (smartSpawnpointProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);

				if (smartSpawnpointProperties.EntitySet == null) {
					ved.med.problems.Add(new MissionExportProblem("SmartSpawnpoint does not have an EntitySet assigned.", marker, true));
				}

				string entitySet = smartSpawnpointProperties.EntitySet != null ? smartSpawnpointProperties.EntitySet.GetMarker().GetProperties<EntityProperties>().Name.Text : string.Empty;
				psed.peds.Add(new ParameterExportData("entitySet", "SmartSpawnpoint", entitySet, 7, false, ved));

				float probability = smartSpawnpointProperties.Probability;
				psed.peds.Add(new ParameterExportData("probability", "SmartSpawnpoint", probability.ToString(), 5, false, ved));

				AssignedWaypointProperties assignedProperties = marker.GetProperties<AssignedWaypointProperties>();
				// The waypoint value is added only when an assigned waypoint exists. Otherwise the
				// parameter is left out.
				if (assignedProperties != null) {
					WaypointProperties properties = assignedProperties.AssignedWaypoint;
					if (properties != null) {
						ShortName markerName = properties.GetMarker().GetProperties<EntityProperties>().Name;
						psed.peds.Add(new ParameterExportData("waypoint", "SmartSpawnpoint", markerName.Text, 10, false, ved));
					}
				}
			}
		}
		
		
		
		/// <summary>
		/// The effect name is exported even when empty, and an empty name is also reported.
		/// loopCount and playing are always written.
		/// </summary>
		private void ExportParticleSystem(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			ParticleSystemProperties particleSystemProperties = marker.GetProperties<ParticleSystemProperties>();
			if (particleSystemProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				psed.peds.Add(new ParameterExportData("effectName", "ParticleSystem", particleSystemProperties.EffectName, 2, false, ved));
				
				int loopCount = particleSystemProperties.LoopCount;
				psed.peds.Add(new ParameterExportData("loopCount", "ParticleSystem", loopCount.ToString(), 1, false, ved));
				psed.peds.Add(new ParameterExportData("playing", "ParticleSystem", particleSystemProperties.Playing ? "True" : "False", 4, false, ved));
				
				if (string.IsNullOrEmpty(particleSystemProperties.EffectName) == true) {
					ved.med.problems.Add(new MissionExportProblem("Particle system does not have an effect assigned", marker, true));					
				}
			}
		}

		
		private void ExportObjective(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			ObjectiveProperties objectiveProperties = marker.GetProperties<ObjectiveProperties>();
			if (objectiveProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				bool visible = objectiveProperties.Visible;
				psed.peds.Add(new ParameterExportData("visible", "Objective", visible.ToString(), 4, false, ved));
				
				// An unlinked objective exports an empty linkedTo.
				string linkedObjectiveName = objectiveProperties.LinkedTo != null ? objectiveProperties.LinkedTo.GetProperties<EntityProperties>().Name.Text : "";
				psed.peds.Add(new ParameterExportData("linkedTo", "Objective", linkedObjectiveName, 10, false, ved));
				
				// The army and the objective type are exported as their enum integers.
				int army = (int)objectiveProperties.Army;
				psed.peds.Add(new ParameterExportData("armyIdx", "Objective", army.ToString(), 1, false, ved));
				
				int type = (int)objectiveProperties.Type;
				psed.peds.Add(new ParameterExportData("type", "Objective", type.ToString(), 1, false, ved));
				// A Disabled objective still gets its full set, but the flag keeps the entity out
				// of the export.
				if (objectiveProperties.Type == ObjectiveType.Disabled) {
					doNotExport = true;
				}
			}
		}

		
		/// <summary>
		/// Writes a Persona child set (id 0) and checks the persona against the database and the
		/// template. The name, skin texture, head model and voice entries are added only when the
		/// value is non-empty. Rank is always written. None of the checks below removes an entry
		/// that was already written.
		/// </summary>
		private void ExportCharacter(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			PersonaProperties personaProperties = marker.GetProperties<PersonaProperties>();
			if (personaProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				ParameterSetExportData psedPersona = new ParameterSetExportData("Persona", 0, 0, ved);
				psed.pseds.Add(psedPersona);

				if (string.IsNullOrEmpty(personaProperties.Surname) == false) {
					psedPersona.peds.Add(new ParameterExportData("name", "", personaProperties.Surname, 2, false, ved));
				}
				
				int rank = personaProperties.Rank;
				psedPersona.peds.Add(new ParameterExportData("rank", "", rank.ToString(), 1, false, ved));
				
				if (string.IsNullOrEmpty(personaProperties.HeadTexture) == false) {
					psedPersona.peds.Add(new ParameterExportData("skinTexture", "", personaProperties.HeadTexture, 2, false, ved));
				}
				
				if (string.IsNullOrEmpty(personaProperties.HeadModel) == false) {
					psedPersona.peds.Add(new ParameterExportData("headModel", "", personaProperties.HeadModel, 2, false, ved));
				}
				
				if (string.IsNullOrEmpty(personaProperties.Voice) == false) {
					psedPersona.peds.Add(new ParameterExportData("voice", "", personaProperties.Voice, 2, false, ved));
				}
				
				// Each lookup result is also reused later for the army comparison.
				PersonaManager.Surname surname = marker.MarkerManager.Mission.DatabaseManager.PersonaManager.FindSurnameByName(personaProperties.Surname);
				if (string.IsNullOrEmpty(personaProperties.Surname) == false) {
					if (surname == null) {
						ved.med.problems.Add(new MissionExportProblem("Character persona surname \"" + personaProperties.Surname + "\" does not exist in the database.", marker, false));
					}
				}
				else {
					ved.med.problems.Add(new MissionExportProblem("Character does not have a persona surname assigned.", marker, false));
				}
				
				// Appearance is looked up by the model and texture pair. If either half is empty,
				// the whole appearance counts as unassigned.
				PersonaManager.Appearance appearance = marker.MarkerManager.Mission.DatabaseManager.PersonaManager.FindAppearanceByModelAndTexture(personaProperties.HeadModel, personaProperties.HeadTexture);
				if (string.IsNullOrEmpty(personaProperties.HeadModel) == false && string.IsNullOrEmpty(personaProperties.HeadTexture) == false) {
					if (appearance == null) {
						ved.med.problems.Add(new MissionExportProblem("Character persona appearance does not exist in the database.", marker, false));
					}
				}
				else {
					ved.med.problems.Add(new MissionExportProblem("Character does not have a persona appearance assigned.", marker, false));
				}
				
				PersonaManager.Voice voice = marker.MarkerManager.Mission.DatabaseManager.PersonaManager.FindVoiceByName(personaProperties.Voice);
				if (string.IsNullOrEmpty(personaProperties.Voice) == false) {
					if (voice == null) {
						ved.med.problems.Add(new MissionExportProblem("Character persona voice does not exist in the database.", marker, false));
					}
				}
				else {
					ved.med.problems.Add(new MissionExportProblem("Character does not have a persona voice assigned.", marker, false));
				}
				
				PersonaManager personaManager = marker.MarkerManager.Mission.DatabaseManager.PersonaManager;
				// Ranks index the database list. With Ranks.Count = 5, only ranks 0 to 4 are
				// valid.
				if (personaProperties.Rank < 0 || personaProperties.Rank >= personaManager.Ranks.Count) {
					ved.med.problems.Add(new MissionExportProblem("Invalid persona rank.", marker, true));
				}
				

				
				// A value of -1 stands for a surname, appearance or voice that was not found, and
				// skips the comparisons for that item.
				int markerArmy = (int)marker.MarkerManager.UnitsAspectManager.DetermineArmy(marker);
				int appearanceArmy = appearance != null ? appearance.Army : -1;
				int voiceArmy = voice != null ? voice.Army : -1;
				int surnameArmy = surname != null ? surname.Army : -1;
				if (surnameArmy >= 0) {
					if (markerArmy != surnameArmy) {
						ved.med.problems.Add(new MissionExportProblem("Armies of character and his surname do not match (" + markerArmy + " and " + (UnitsAspectManager.Army)surnameArmy + ").", marker, true));
					}
				}
				
				if (markerArmy >= 0) {
					if (appearanceArmy >= 0 && appearanceArmy != markerArmy) {
						ved.med.problems.Add(new MissionExportProblem("Army of persona appearance is different than army of the marker.", marker, false));
					}
					if (voiceArmy >= 0 && voiceArmy != markerArmy) {
						ved.med.problems.Add(new MissionExportProblem("Army of persona voice is different than army of the marker.", marker, false));
					}
					if (surnameArmy >= 0 && surnameArmy != markerArmy) {
						ved.med.problems.Add(new MissionExportProblem("Army of persona surname is different than army of the marker.", marker, false));
					}
				}
				
				// When the template's metadata names a persona surname, the marker must match that
				// surname and the appearance, voice and rank derived from it.
				EntityTemplate template = marker.GetProperties<EntityProperties>().EntityTemplate;
				Metadata templateMetadata = marker.MarkerManager.Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(template);
				PersonaMetadata persona = templateMetadata.persona;
				if (persona != null && string.IsNullOrEmpty(persona.surname) == false) {
					if (personaProperties.Surname != templateMetadata.persona.surname) {
						ved.med.problems.Add(new MissionExportProblem("Surname of persona should be \"" + templateMetadata.persona.surname + "\" for template \"" + marker.EntityTemplate.Name.Text + "\".", marker, false));
					}
					
					PersonaManager.Appearance av = personaManager.GetAppearanceForSurname(templateMetadata.persona.surname);
					// Both the head model and the texture must equal the appearance linked to the
					// surname.
					if (personaProperties.HeadModel != av.HeadModel || personaProperties.HeadTexture != av.HeadTexture) {
						ved.med.problems.Add(new MissionExportProblem("Appearance of persona must be \"" + av.Name + "\" for template \"" + marker.EntityTemplate.Name.Text + "\", otherwise character will be corrupt in the game.", marker, true));
					}
					
					// The expected voice depends on the marker's army as well as the surname.
					PersonaManager.Voice vv = personaManager.GetVoiceForSurname(templateMetadata.persona.surname, markerArmy);
					if (personaProperties.Voice != vv.Name) {
						ved.med.problems.Add(new MissionExportProblem("Voice of persona should be \"" + vv.Name + "\" for template \"" + marker.EntityTemplate.Name.Text + "\".", marker, false));
					}
					
					PersonaManager.Rank r = personaManager.GetRankForSurname(templateMetadata.persona.surname);
					if (personaProperties.Rank != r.Id) {
						EntityTemplate t = marker.GetProperties<EntityProperties>().EntityTemplate;
						ved.med.problems.Add(new MissionExportProblem("Rank of persona should be \"" + r.Name + "\" for template \"" + t.Name.Text + "\".", marker, false));
					}
				}
				
				// These two head models are tied to specific templates. The template name is
				// compared in lower case.
				if (personaProperties.HeadModel == "c_head_cut_han" && marker.GetProperties<EntityProperties>().EntityTemplate.Name.Text.ToLower() != "han") {
					ved.med.problems.Add(new MissionExportProblem("\"Han\" appearance can only be used with \"han\" template.", marker, true));
				}
				if (personaProperties.HeadModel == "c_head_cut_zheng01" && marker.GetProperties<EntityProperties>().EntityTemplate.Name.Text.ToLower() != "zheng") {
					ved.med.problems.Add(new MissionExportProblem("\"Zheng\" appearance can only be used with \"zheng\" template.", marker, true));
				}
			}
		}
		
		
		
		/// <summary>
		/// Exports a polygon as dimensions plus its convex-hull points only. Points are relative to
		/// the center in X/Z. Y is the absolute terrain height at the original point. Example:
		/// center (100, 50) and hull point (110, 40) give Float3(10, h, -10), where h is the height
		/// sampled at (110, 40).
		/// </summary>
		private void ExportPolygon(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			PolygonProperties polygonProperties = marker.GetProperties<PolygonProperties>();
			if (polygonProperties != null) {
				List<PointF> points = polygonProperties.Points;
				List<int> convexHullIndices = polygonProperties.ConvexHull;
				
				RectangleF boundingRect = polygonProperties.BoundingRect;
				PointF center = polygonProperties.Center;
				// The dimensions are the bounding width, the vertical extent Top minus Bottom, and
				// the bounding depth (the rectangle's Height maps to world Z).
				Float3 dimensions = new Float3(boundingRect.Width, polygonProperties.Top - polygonProperties.Bottom, boundingRect.Height);
				
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				psed.peds.Add(new ParameterExportData("dimensions", "", dimensions.ToString(), 8, false, ved));
				
				// numPoints counts the hull points, not all the points, so it matches the pointN
				// entries written below.
				int numPoints = convexHullIndices.Count;
				psed.peds.Add(new ParameterExportData("numPoints", "", numPoints.ToString(), 1, false, ved));
				
				for (int i = 0; i < convexHullIndices.Count; ++i) {
					PointF origPoint = points[convexHullIndices[i]];
					PointF relativePoint = MathUtils.Subtract(origPoint, center);
					
					float height = ved.med.mission.DatabaseManager.HeightmapManager.GetHeight(origPoint);
					Float3 p = new Float3(relativePoint.X, height, relativePoint.Y);
					
					int iCopy = i;
					psed.peds.Add(new ParameterExportData("point" + iCopy.ToString(), "", p.ToString(), 8, false, ved));
				}
				
				// Any point that is not on the hull is skipped. Only a warning tells the user.
				if (convexHullIndices.Count < points.Count) {
					ShortName markerId = marker.GetProperties<EntityProperties>().Name;
					ved.med.problems.Add(new MissionExportProblem("Polygon " + markerId.Text + " has some points, which were ignored because they would cause the polygon to become concave.", marker, false));
				}
			}
		}
		
		
		
		/// <summary>
		/// Writes one count per support type. Three exported names differ from the source
		/// properties: LargeMissile comes from LargeAirToGround, Mortar from MediumMortar and
		/// SmallMissile from SmallAirToGround. The local variable names do not follow the values
		/// they hold, so read the property on the right of each assignment.
		/// </summary>
		private void ExportOffboardSupport(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			OffboardSupportProperties offboardSupportProperties = marker.GetProperties<OffboardSupportProperties>();
			if (offboardSupportProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				int smallMissile = offboardSupportProperties.Support.HeavyMortar;
				psed.peds.Add(new ParameterExportData("HeavyMortar", "", smallMissile.ToString(), 1, false, ved));

				int largeMissile = offboardSupportProperties.Support.Howitzer;
				psed.peds.Add(new ParameterExportData("Howitzer", "", largeMissile.ToString(), 1, false, ved));

				int mortar = offboardSupportProperties.Support.JDAM;
				psed.peds.Add(new ParameterExportData("JDAM", "", mortar.ToString(), 1, false, ved));

				int artillery = offboardSupportProperties.Support.LargeAirToGround;
				psed.peds.Add(new ParameterExportData("LargeMissile", "", artillery.ToString(), 1, false, ved));

				int jdam = offboardSupportProperties.Support.MediumMortar;
				psed.peds.Add(new ParameterExportData("Mortar", "", jdam.ToString(), 1, false, ved));

				int heavyMortar = offboardSupportProperties.Support.SmallAirToGround;
				psed.peds.Add(new ParameterExportData("SmallMissile", "", heavyMortar.ToString(), 1, false, ved));
			}
		}

		
		private void ExportCheckpoint(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			CheckpointProperties checkpointProperties = marker.GetProperties<CheckpointProperties>();
			if (checkpointProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				// Difficulty is exported as the enum's integer, and Range is exported as
				// TriggerSize.
				int difficultyLevel = (int)checkpointProperties.Difficulty;
				psed.peds.Add(new ParameterExportData("DifficultyLevel", "", difficultyLevel.ToString(), 1, false, ved));

				float triggerSize = checkpointProperties.Range;
				psed.peds.Add(new ParameterExportData("TriggerSize", "", triggerSize.ToString(), 5, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Exports the army owner and checks the spawn point against the multiplayer arena
		/// rectangle. d is how far the point lies outside the arena's box: max(|dx| - width/2, |dy|
		/// - height/2), negative when inside.
		/// </summary>
		private void ExportSpawnPoint(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			SpawnPointProperties spawnPointProperties = marker.GetProperties<SpawnPointProperties>();
			if (spawnPointProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				int armyOwner = (int)spawnPointProperties.Army;
				psed.peds.Add(new ParameterExportData("ArmyOwner", "", armyOwner.ToString(), 1, false, ved));
				
				var missionProperties = marker.MarkerManager.Mission.MissionProperties;
				PointF center = marker.Position;
				PointF calc = MathUtils.Subtract(marker.Mission.MissionProperties.MultiplayerArenaCenter, center);
				PointF arenaSize = marker.Mission.MissionProperties.MultiplayerArenaSize;
				PointF arenaMinSize = marker.Mission.MissionProperties.MultiplayerArenaSize;

				double y = Math.Abs(calc.Y);
				double x = Math.Abs(calc.X);
				// Example: arena size (200, 100), warning size 20, and a spawn point offset (110,
				// 0) from the center give max(10, -50) = 10. That is a warning-zone message. An
				// offset of (130, 0) gives 30 and is reported as outside.
				float d = Math.Max((float)(x - arenaMinSize.X*0.5f), (float)(y - arenaSize.Y*0.5f));
				if (d >= marker.Mission.MissionProperties.MultiplayerArenaWarningSize) {
					ShortName markerId = marker.GetProperties<EntityProperties>().Name;
					ved.med.problems.Add(new MissionExportProblem("Spawn point " + markerId.Text + " is outside multiplayer arena.", marker, true));
				}
				else if (d >= 0f) {
					ShortName markerId = marker.GetProperties<EntityProperties>().Name;
					ved.med.problems.Add(new MissionExportProblem("Spawn point " + markerId.Text + " is inside multiplayer arena warning zone.", marker, false));
				}
			}
		}
		
		
		
		private void ExportMultiplayerBase(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			MultiplayerBaseProperties multiplayerBaseProperties = marker.GetProperties<MultiplayerBaseProperties>();
			if (multiplayerBaseProperties != null) {
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				int armyId = (int)multiplayerBaseProperties.Army;
				// The army is exported as the enum's integer under the BaseMarker group.
				psed.peds.Add(new ParameterExportData("m_armyId", "BaseMarker", armyId.ToString(), 1, false, ved));
			}
		}
		
		
		
		/// <summary>
		/// Exports the RV point's name and position within its path, plus three radii.
		/// </summary>
		private void ExportRVPoint(ParameterSetExportData rootPsed, Marker marker, EntityDatabase.EntityTemplateComponent etc, long effectiveEtcPsetId)
		{
			RVPointProperties rvPointProperties = marker.GetProperties<RVPointProperties>();
			if (rvPointProperties != null) {
				string pathName = marker.MarkerManager.RVAspectManager.GetPathName(rvPointProperties);
				// This is the point's zero-based index within its path. IndexOf gives -1 if the
				// point is not in the list.
				int pathIndex = marker.MarkerManager.RVAspectManager.GetAllPointsInPath(rvPointProperties).IndexOf(rvPointProperties);
				
				ParameterSetExportData psed = new ParameterSetExportData(etc.ID.Text, 0, effectiveEtcPsetId, ved);
				rootPsed.pseds.Add(psed);
				
				int pathIndexCopy = pathIndex;
				psed.peds.Add(new ParameterExportData("pathIndex", "", pathIndexCopy.ToString(), 1, false, ved));
				psed.peds.Add(new ParameterExportData("pathName", "", pathName, 7, false, ved));
				
				float radius1 = rvPointProperties.Radius;
				psed.peds.Add(new ParameterExportData("radius1", "", radius1.ToString(), 5, false, ved));
				float radius2 = rvPointProperties.VisibilityRadius;
				psed.peds.Add(new ParameterExportData("radius2", "", radius2.ToString(), 5, false, ved));
				// The third radius is always the visibility radius plus 10. Example: 50 gives
				// radius3 = 60.
				float radius3 = rvPointProperties.VisibilityRadius + 10;
				psed.peds.Add(new ParameterExportData("radius3", "", radius3.ToString(), 5, false, ved));
			}
		}

		
		
		/// <summary>
		/// Resolves one sequence parameter. The parameter's ValueString names a sequence variable.
		/// If no such variable exists, the parameter is not written at all. Data type 10 expects a
		/// Marker and writes its name, or an empty string. Data type 7 writes the value's
		/// ToString(). Any other type throws InternalError, which ends the export.
		/// </summary>
		private void ExportSequenceParameter(ParameterSetExportData psed, SequenceProperties sequenceProperties, Parameter param)
		{
			SequenceVariable var = sequenceProperties.FindVariable(param.ValueString);
			if (var != null) {
				if (var.Parameter.DataTypeID == 10) {
					Marker marker = var.Value as Marker;
					string value = marker != null ? marker.GetProperties<EntityProperties>().Name.Text : "";
					psed.peds.Add(new ParameterExportData(param.Name.Text, param.Group.Text, value, 10, param.NonExportable, ved));
				}
				else if (var.Parameter.DataTypeID == 7) {
					string value = var.Value != null ? var.Value.ToString() : "";
					psed.peds.Add(new ParameterExportData(param.Name.Text, param.Group.Text, value, 7, param.NonExportable, ved));
				}
				else {
					throw new InternalError("Unsupported sequence variable type.");
				}
			}
		}
		
		/// <summary>
		/// Walks from pset up its ParentParameterSet chain and returns the NestedID of the first
		/// nesting called nestedAs. Returns 0 when pset is null or no ancestor has that nesting.
		/// Example: the component's own set has no "AI" nesting but its parent's does, with
		/// NestedID 42, so the result is 42.
		/// </summary>
		private static long FindEffectiveNestedParameterSetId(ParameterSet pset, ShortName nestedAs)
		{
			ParameterSetNesting psetNesting = null;
			if (pset != null) {
				do {
					psetNesting = pset.GetParameterSetNesting(nestedAs);
					if (psetNesting != null) {
						break;
					}
					else {
						pset = pset.ParentParameterSet;
					}
				} while (pset != null);
			}
			return psetNesting != null ? psetNesting.NestedID : 0;
		}
	}
}
