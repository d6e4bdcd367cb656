using System;
using System.Collections.Generic;
using SlimDX.Direct3D9;
using System.IO;
using EntityDatabase;

namespace MissionEditor {
	/// <summary>
	/// Owns the loaded database and every content manager, and replaces them as one set on each
	/// reload. It also caches parameter lookups against the currently loaded database.
	/// </summary>
	public class DatabaseManager : IDisposable {
		/// <summary>
		/// Report the current progress of loading the database
		/// </summary>
		/// <param name="message">The messaeg to display, or null to keep displaying the current message</param>
		/// <param name="progress">The progress as a value from 0-1</param>
		public delegate void ProgressReport(string message, float progress);

		/// <summary>
		/// Occurs when the database handled by this manager have changed
		/// </summary>
		public event EventHandler DatabaseChanged;

		/// <summary>
		/// The entity database which had been loaded
		/// </summary>
		public Database Database {
			get { return m_database; }
		}

		/// <summary>
		/// Gets the manager for localisation data
		/// </summary>
		public LocalisationManager LocalisationManager {
			get { return m_localisationManager; }
		}

		/// <summary>
		/// Get the manager for maps
		/// </summary>
		public MapManager MapManager {
			get { return m_mapManager; }
		}

		/// <summary>
		/// Gets the manager for heightmaps
		/// </summary>
		public HeightmapManager HeightmapManager {
			get { return m_heightmapManager; }
		}

		/// <summary>
		/// Gets the manager for icons
		/// </summary>
		public IconsManager IconsManager {
			get { return m_iconsManager; }
		}

		/// <summary>
		/// Gets the script manager for the mission editor.
		/// </summary>
		public ScriptManager ScriptManager {
			get { return m_scriptManager; }
		}

		/// <summary>
		/// Gets the manager for the persona database
		/// </summary>
		public PersonaManager PersonaManager {
			get { return m_personaManager; }
		}

		/// <summary>
		/// Gets the manager for template metadata
		/// </summary>
		public TemplateMetadataManager TemplateMetadataManager {
			get {
				return m_templateMetadataManager;
			}
		}

		/// <summary>
		/// Returns the path which was last loaded,
		/// </summary>
		public string DatabasePath {
			get { return m_databasePath; }
		}

		/// <summary>
		/// Reloads the entire database, launching a background thread to load the data
		/// while calling the supplied delegate periodically to report progress.
		/// </summary>
		/// <param name="databasePath">The path to the mission editor database.</param>
		/// <param name="device">The current device, which is used by the icons manager.</param>
		/// <param name="progressReportDelegate">The delegate used to report progress.  This will be called
		/// on a thread other than the one which called <see cref="ReloadDatabase"/>.</param>
		/// <exception cref="Exception">If the delegate encounters any exceptions, which include path
		/// not found and integrity checks on the database failing.</exception>
		public void ReloadDatabase(string databasePath, Device device, ProgressReport progressReportDelegate) {
			// Kept in a field so that OnDatabaseLoadingProgress can report through the same
			// delegate.
			m_progressDelegate = progressReportDelegate;
			// This is checked before any manager is built, so a bad path fails before any other
			// load is attempted.
			if (!Directory.Exists(databasePath))
				throw new Exception(String.Format("Path \"{0}\" does not exist.", databasePath));

			// Load the map information
			if (m_progressDelegate != null)
				m_progressDelegate("Loading map data", 0.00f);

			MapManager mapManager = new MapManager();
			mapManager.Load(databasePath + @"\NewMap2\Map.xml");

			// Load the heightmap information
			if (m_progressDelegate != null)
				m_progressDelegate("Loading heightmaps", 0.10f);
			HeightmapManager heightmapManager = new HeightmapManager();
			heightmapManager.Load(databasePath + @"\Heightmap\Heightmap.xml");

			if (m_progressDelegate != null)
				m_progressDelegate("Loading icons", 0.30f);
			IconsManager iconsManager = new IconsManager(databasePath, device);

			if (m_progressDelegate != null)
				m_progressDelegate("Loading localisation data", 0.40f);
			LocalisationManager localisationManager = new LocalisationManager();
			localisationManager.Load(databasePath + @"\Localisation\win.xml");

			if (m_progressDelegate != null)
				m_progressDelegate("Loading script data", 0.50f);
			ScriptManager scriptManager = new ScriptManager();
			scriptManager.Load(databasePath + @"\ScriptGeneration2");

			if (m_progressDelegate != null)
				m_progressDelegate("Loading persona data", 0.60f);
			PersonaManager personaManager = new PersonaManager();
			personaManager.Load(databasePath + @"\Persona\Persona.xml");

			TemplateMetadataManager templateMetadataManager = new TemplateMetadataManager(this);

			if (m_progressDelegate != null)
				m_progressDelegate("Loading database", 0.70f);
			Database database = new Database(databasePath, true, P4IntegrationMode.Default, null);
			SingleFileSerialization.LoadSingleFile(database, databasePath + @"\EntityDatabase.xml");

			// Load the components order
			if (m_progressDelegate != null)
				m_progressDelegate("Loading components order", 0.90f);
			Dictionary<string, int> componentsOrder = new Dictionary<string, int>();

			try {
				string[] lines = File.ReadAllLines(databasePath + @"\ComponentsOrder.txt");

				int lineCounter = 0;
				for (int i = 0; i < lines.Length; i++) {
					if (!lines[i].Trim().StartsWith("//")) {
						// The order counts only non-comment lines, and a line that is repeated
						// keeps the index of its last occurrence. Example: "// header", "Render",
						// "Physics" gives Render=0, Physics=1.
						componentsOrder[lines[i].Trim()] = lineCounter;
						lineCounter++;
					}
				}
			}
			catch (Exception e) {
				// Any failure here, including a missing file, is wrapped, so callers see a single
				// message for the ordering step.
				throw new Exception("Error loading components ordering information.", e);
			}
			
			// Fields are assigned only after every load above has succeeded, so an exception
			// anywhere leaves the previously loaded database and managers in place and consistent
			// with each other.
			m_databasePath = databasePath;
			m_database = database;
			m_iconsManager = iconsManager;
			m_localisationManager = localisationManager;
			m_mapManager = mapManager;
			m_heightmapManager = heightmapManager;
			m_scriptManager = scriptManager;
			m_personaManager = personaManager;
			m_templateMetadataManager = templateMetadataManager;
			m_componentsOrder = componentsOrder;
			// Both caches hold results that point into the old templates. They are only ever
			// cleared here, so they must be emptied together with the swap or lookups would return
			// parameters from the previous database.
			m_paramsCache.Clear();
			m_paramSetsCache.Clear();

			if (m_progressDelegate != null)
				m_progressDelegate(null, 1);
			EventArgs e1 = EventArgs.Empty;
			// Raised only after all fields and caches are replaced, so handlers see the complete
			// new database.
			if (DatabaseChanged != null)
				DatabaseChanged(this, e1);
		}

		/// <summary>
		/// Gets the value for a parameter on a template based on the supplied component, parameter, group
		/// and nesting.  Will find the inherited or immediate value for the entity.
		/// </summary>
		/// <param name="et">The entity template to find the parameter for</param>
		/// <param name="compName">The name of the component containing the parameter</param>
		/// <param name="paramName">The name of the parameter to find</param>
		/// <param name="paramGroup">The parameter group</param>
		/// <param name="nestingName">Nesting name.</param>
		/// <returns>The value of the parameter, or null if the nesting doesn't exist.</returns>
		public Parameter GetParameter(EntityTemplate et, DataTypes.ShortName compName,
			DataTypes.ShortName paramName, DataTypes.ShortName paramGroup, DataTypes.ShortName nestingName) {
			Parameter ret = null;
			// A null nesting or component name and one whose text is empty produce the same key,
			// so they share one cache entry.
			string nestingNameStr = nestingName == null ? "" : nestingName.Text;
			string compNameStr = compName == null ? "" : compName.Text;
			string seperator = "\n";
			string key = et.Name.Text + seperator + compNameStr + seperator + nestingNameStr + paramName.Text
				+ seperator + paramGroup.Text + seperator;
			// A null result is cached as well, because TryGetValue reports a stored null as found.
			// A missing parameter is therefore not searched for again until the next reload.
			if (!m_paramsCache.TryGetValue(key, out ret)) {
				ret = FindParameter(et, compName, paramName, paramGroup, nestingName);
				m_paramsCache.Add(key, ret);
			}
			return ret;
		}

		/// <summary>
		/// Gets the value for a parameter on a template based on the supplied component, parameter and group.
		/// Will get the inherited value for the template.
		/// </summary>
		/// <param name="et">The entity template to find the parameter for</param>
		/// <param name="compName">The name of the component containing the parameter</param>
		/// <param name="paramName">The name of the parameter to find</param>
		/// <param name="paramGroup">The parameter group</param>
		/// <returns></returns>
		public Parameter GetParameter(EntityTemplate et, DataTypes.ShortName compName, DataTypes.ShortName paramName, DataTypes.ShortName paramGroup) {
			return GetParameter(et, compName, paramName, paramGroup, null);
		}

		/// <summary>
		/// Gets the parameter set for the component on the supplied sub entity/template nesting.  Finds the inherited
		/// parameters.
		/// </summary>
		/// <param name="et">The top level entity template, which contains the component</param>
		/// <param name="compName">The name of the component to find</param>
		/// <param name="nestingName">The name of the nesting to find the component under</param>
		/// <returns>The parameter set, or null if no component with that name is found along that nesting</returns>
		public ParameterSet GetParameterSet(EntityTemplate et, DataTypes.ShortName compName, DataTypes.ShortName nestingName) {
			ParameterSet ret = null;
			string nestingNameStr = nestingName == null ? "" : nestingName.Text;
			string compNameStr = compName == null ? "" : compName.Text;
			string seperator = "\n";

			string key = et.Name.Text + seperator + compNameStr + seperator + nestingNameStr;
			if (!m_paramSetsCache.TryGetValue(key, out ret)) {
				ret = FindParameterSet(et, compName, nestingName);
				m_paramSetsCache.Add(key, ret);
			}
			return ret;
		}

		/// <summary>
		/// Gets the parameter set for the component on the supplied template
		/// </summary>
		/// <param name="et">The top level entity template, which contains the component</param>
		/// <param name="compName">The name of the component to find</param>
		/// <returns>The parameter set, or null if the component doesn't exist on that template</returns>
		public ParameterSet GetParameterSet(EntityTemplate et, DataTypes.ShortName compName) {
			return GetParameterSet(et, compName, null);
		}

		/// <summary>
		/// Gets the export order for components of the supplied name.  Will return a very large number when the component
		/// isn't defined, putting the undefined components at the end of the export ordering.
		/// </summary>
		/// <param name="componentName"></param>
		/// <returns></returns>
		public int GetComponentExportOrder(string componentName) {
			int ret;
			if (m_componentsOrder.TryGetValue(componentName, out ret))
				return ret;
			else
				return 1000000;
		}

		/// <summary>
		/// Gets the parameter value for a template from the supplied component name, parameter name, parameter group
		/// and the level of nesting where it was found.
		/// </summary>
		/// <param name="et">The entity template object</param>
		/// <param name="compName">The name of the component containing the parameter</param>
		/// <param name="paramName">The name of the parameter inside the component</param>
		/// <param name="paramGroup">The group that holds this parameter</param>
		/// <param name="nestingName">The name of the nesting</param>
		/// <returns>Null if the parameter is not found, or including the name, type and value</returns>
		private Parameter FindParameter(EntityTemplate et, DataTypes.ShortName compName,
			DataTypes.ShortName paramName, DataTypes.ShortName paramGroup, DataTypes.ShortName nestingName) {
			ParameterSet ps = GetParameterSet(et, compName, nestingName);
			if (ps != null) {
				// The parent chain is walked from the most derived set outwards, so a template's
				// own value overrides an inherited one.
				do {
					Parameter param = ps.GetParameter(paramName, paramGroup);
					if (param != null)
						return param;

					ps = ps.ParentParameterSet;
				} while (ps != null);
			}
			return null;
		}

		/// <summary>
		/// Finds a component's parameter set in an entity template.  Checks the parents to get the inherited
		/// parameter set.
		/// </summary>
		/// <param name="et">The entity template to find the component within</param>
		/// <param name="compName">The name of the component, or null for the first parameter set on the template</param>
		/// <returns>A <see cref="ParameterSet"/>, or null if the component is not found</returns>
		private ParameterSet FindParameterSet(EntityTemplate et, DataTypes.ShortName compName) {
			if (compName == null) {
				// If we're not looking for a component, then return the nesting as the entity's base parameters
				return et.ParameterSet;
			}

			// Search for the component in the set of all components (present component templates and inherited component templates
			EntityTemplateComponent etc = null;
			// The template's own components come before the inherited ones, so when both match the
			// name, the first match is the template's own component.
			List<EntityTemplateComponent> allComponents = new List<EntityTemplateComponent>(et.EntityTemplateComponents);
			foreach (EntityTemplateComponent i in et.InheritedEntityTemplateComponents) {
				allComponents.Add(i);
			}

			foreach (EntityTemplateComponent i in allComponents) {
				// Component names are compared without regard to case.
				if (i.Component.Name.Text.ToLower() == compName.Text.ToLower()) {
					etc = i;
					break;
				}
			}

			if (etc == null) {
				return null;
			}

			// A per-template override for the component is stored as a nesting keyed by the
			// component's ID. The nearest one along the parent chain wins, and without one the
			// component's own parameter set is used.
			ParameterSet ps = et.ParameterSet;
			ParameterSetNesting psn = null;
			if (ps != null) {
				do {
					psn = ps.GetParameterSetNesting(etc.ID);
					if (psn != null)
						break;

					ps = ps.ParentParameterSet;
				} while (ps != null);
			}

			return psn == null ? etc.ParameterSet : psn.NestedParameterSet;
		}

		/// <summary>
		/// Obtains the parameter set for the supplied component on the specific nesting name.
		/// </summary>
		/// <param name="et">The entity template object</param>
		/// <param name="compName">The name of the component</param>
		/// <param name="nestingName">The name of the nesting</param>
		/// <returns>The parameter set, or null if not found</returns>
		private ParameterSet FindParameterSet(EntityTemplate et, DataTypes.ShortName compName, DataTypes.ShortName nestingName) {
			ParameterSet ret = FindParameterSet(et, compName);
			if (nestingName != null) {
				
				// If the editor is trying to find a nesting and the component was not found, then return null
				if (ret != null) {
					// A nesting name is resolved only beneath the component found above. The
					// nearest parameter set in its parent chain that has the nesting wins.
					do {
						ParameterSetNesting psn = ret.GetParameterSetNesting(nestingName);
						if (psn != null)
							return psn.NestedParameterSet;
						ret = ret.ParentParameterSet;
					} while (ret != null);
				}
				return null;
			} else {
				// Otherwise return the component found
				return ret;
			}
		}

		/// <summary>
		/// Reports progress of the database being loaded, mapping from component-local <paramref name="progress"/>-space
		/// to global (0-1) <see cref="progress"/>
		/// </summary>
		/// <param name="progress"></param>
		private void OnDatabaseLoadingProgress(float progress) {
			if (m_progressDelegate != null) {
				// Maps the database step's local 0-1 progress into the 0.70-0.90 band, which lies
				// between the "Loading database" and "Loading components order" reports. Example:
				// 0.5 becomes 0.7 + 0.5 * 0.2 = 0.8.
				m_progressDelegate(null, 0.7f + (progress * 0.20f));
			}
		}

		#region Private member data

		private string m_databasePath;
		private Database m_database;
		private LocalisationManager m_localisationManager;
		private MapManager m_mapManager;
		private HeightmapManager m_heightmapManager;
		private IconsManager m_iconsManager;
		private ScriptManager m_scriptManager;
		private PersonaManager m_personaManager;
		private TemplateMetadataManager m_templateMetadataManager;
		private readonly Dictionary<string, ParameterSet> m_paramSetsCache = new Dictionary<string, ParameterSet>();
		private readonly Dictionary<string, Parameter> m_paramsCache = new Dictionary<string, Parameter>();
		private Dictionary<string, int> m_componentsOrder;

		private ProgressReport m_progressDelegate;

		#endregion
		#region Constructor

		/// <summary>
		/// Empty managers make the manager properties non-null before the first reload. Database,
		/// PersonaManager and TemplateMetadataManager stay null until then, and the empty order
		/// makes every component export last.
		/// </summary>
		public DatabaseManager() {
			m_iconsManager = new IconsManager("", null);
			m_localisationManager = new LocalisationManager();
			m_mapManager = new MapManager();
			m_heightmapManager = new HeightmapManager();
			m_scriptManager = new ScriptManager();
			m_componentsOrder = new Dictionary<string, int>();
		}

		#endregion
		#region Dispose

		/// <summary>
		/// Each field is set to null after disposal, so a second Dispose call skips it.
		/// </summary>
		protected virtual void Dispose(bool isDisposing) {
			if (isDisposing) {
				// Free managed objects
				if (m_iconsManager != null) {
					m_iconsManager.Dispose();
					m_iconsManager = null;
				}
				if (m_localisationManager != null) {
					((IDisposable)m_localisationManager).Dispose();
					m_localisationManager = null;
				}
				if (m_mapManager != null) {
					((IDisposable)m_mapManager).Dispose();
					m_mapManager = null;
				}
				if (m_heightmapManager != null) {
					m_heightmapManager.Dispose();
					m_heightmapManager = null;
				}
				if (m_scriptManager != null) {
					((IDisposable)m_scriptManager).Dispose();
					m_scriptManager = null;
				}
			}
		}

		/// <summary>
		/// Disposes of the resources
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
