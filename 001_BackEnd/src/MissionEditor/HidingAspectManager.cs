/*
 * Tracks which markers are hidden in the editor by entity set, by group name and by folder-derived
 * category, and answers visibility queries against those three hidden sets. The add, remove and
 * property-change callbacks keep a per-group member count, so only groups that still have members
 * report as visible. A group's hidden flag is dropped when its last member leaves. Each setter
 * changes state and raises VisibilityChanged only when the value actually flips. A database change
 * clears the category cache and the hidden categories.
 */
using DataTypes;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EntityDatabase;

namespace MissionEditor
{
	public class HidingAspectManager : MarkerAspectManager
	{
		/// <summary>
		/// The three hidden dictionaries work as sets: only the presence of a key matters, and the
		/// stored value is always true.
		/// </summary>
		readonly Dictionary<EntitySetProperties, bool> m_hiddenEntitySetsDict;
		readonly Dictionary<string, bool> m_hiddenGroupsDict;
		readonly Dictionary<string, bool> m_hiddenCategoriesDict;
		/// <summary>
		/// Counts how many markers list each group name. A name is present only while at least one
		/// marker carries it.
		/// </summary>
		readonly Dictionary<string, int> m_groupCountByNameDict;
		/// <summary>
		/// Holds a category list per template. GetEntityTemplateCategories fills it lazily, and
		/// each database change empties it.
		/// </summary>
		readonly Dictionary<EntityTemplate, List<string>> m_categoriesCache;
		public event EventHandler VisibilityChanged;
		
		public HidingAspectManager(MarkerManager markerManager) : base(markerManager)
        {
	        m_hiddenEntitySetsDict = new Dictionary<EntitySetProperties, bool>();
	        m_hiddenGroupsDict = new Dictionary<string, bool>();
			m_hiddenCategoriesDict = new Dictionary<string, bool>();
			m_groupCountByNameDict = new Dictionary<string, int>();
			m_categoriesCache = new Dictionary<EntityTemplate, List<string>>();
			Mission.DatabaseManager.DatabaseChanged += OnDatabaseChanged;
        }

		public override void OnMarkerAdded(Marker marker)
		{
			GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
			if (groupMemberProperties != null)
			{
				foreach (string group in groupMemberProperties.Groups)
				{
					if (m_groupCountByNameDict.ContainsKey(group))
					{
						int count = m_groupCountByNameDict[group];
						m_groupCountByNameDict[group] = count + 1;
					}
					else
					{
						m_groupCountByNameDict[group] = 1;
					}
				}
			}
		}

		public override void OnMarkerRemoved(Marker marker)
		{
			GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
			if (groupMemberProperties != null)
			{
				foreach (string group in groupMemberProperties.Groups)
				{
					// Relies on each group having been counted when the marker was added. At zero
					// the group disappears and its hidden flag goes with it, so a later group with
					// the same name starts visible.
					int count = m_groupCountByNameDict[group] - 1;
					if (count == 0)
					{
						m_groupCountByNameDict.Remove(group);
						m_hiddenGroupsDict.Remove(group);
					}
					else
					{
						m_groupCountByNameDict[group] = count;
					}
				}
			}
		}

		public override void OnMarkerPropertyChanged(Marker marker, BaseProperties properties, string propertyName, object previousValue)
		{
			GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
			// Old groups are uncounted before new ones are counted; a group kept in both lists may
			// briefly reach zero, so its hidden flag is kept.
			if (groupMemberProperties != null && propertyName == "Groups")
			{
				// previousValue holds the marker's old Groups list.
				foreach (string group in (IList<string>)previousValue)
				{
					int count = m_groupCountByNameDict[group] - 1;
					if (count == 0)
					{
						m_groupCountByNameDict.Remove(group);
						if (groupMemberProperties.Groups.IndexOf(group) == -1)
						{
							m_hiddenGroupsDict.Remove(group);
						}
					}
					else
					{
						m_groupCountByNameDict[group] = count;
					}
				}
				foreach (string group in groupMemberProperties.Groups)
				{
					if (m_groupCountByNameDict.ContainsKey(group))
					{
						int count = m_groupCountByNameDict[group];
						m_groupCountByNameDict[group] = count + 1;
					}
					else
					{
						m_groupCountByNameDict[group] = 1;
					}
				}
			}
		}
		
		/// <summary>
		/// Checks the entity set first (the marker's own, or else its entity's parent set), then
		/// each group, then each category. The first hidden match returns false.
		/// </summary>
		public bool IsMarkerVisible(Marker marker)
		{
			EntitySetProperties entitySetProperties = marker.GetProperties<EntitySetProperties>();
			if (entitySetProperties != null)
			{
				if (m_hiddenEntitySetsDict.ContainsKey(entitySetProperties))
				{
					return false;
				}
			}
			else
			{
				EntityProperties entityProperties = marker.GetProperties<EntityProperties>();
				if (entityProperties != null && entityProperties.ParentEntitySet != null && m_hiddenEntitySetsDict.ContainsKey(entityProperties.ParentEntitySet))
				{
					return false;
				}
			}

			GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
			
			if (groupMemberProperties != null)
			{
				foreach (string group in groupMemberProperties.Groups)
				{
					if (m_hiddenGroupsDict.ContainsKey(group))
					{
						return false;
					}
				}
			}

			EntityTemplate entityTemplate = marker.GetProperties<EntityProperties>().EntityTemplate;
			foreach (string category in GetEntityTemplateCategories(entityTemplate))
			{
				if (m_hiddenCategoriesDict.ContainsKey(category))
				{
					return false;
				}
			}
			
			return true;
		}
		
		public bool IsGroupVisible(string name)
		{
			// A group that no marker belongs to reports as not visible, even if it was never
			// hidden.
			if (m_hiddenGroupsDict.ContainsKey(name))
			{
				return false;
			}
			return m_groupCountByNameDict.ContainsKey(name);
		}
		
		public bool IsCategoryVisible(string name)
		{
			return !m_hiddenCategoriesDict.ContainsKey(name);
		}

		/// <summary>
		/// Categories are the folder names from just below the root down to the template's own
		/// folder. For example, a template in root/Vehicles/Cars gives ["Vehicles", "Cars"].
		/// Templates whose metadata is not visible in the mission editor get an empty list, so no
		/// category can hide them. The cached list instance is returned on every later call.
		/// </summary>
		public IList<string> GetEntityTemplateCategories(EntityTemplate entityTemplate)
		{
			List<string> categories = null;
			if (!m_categoriesCache.TryGetValue(entityTemplate, out categories))
			{
				categories = new List<string>();
				Metadata templateMetadata = Mission.DatabaseManager.TemplateMetadataManager.GetTemplateMetadata(entityTemplate);
				if (templateMetadata.missionEditor.visible)
				{
					Folder folder = entityTemplate.Folder;
					// The loop stops before the root folder, so the root's name never becomes a
					// category. Inserting at index 0 keeps outer folders first.
					while (folder.ParentFolder != null)
					{
						categories.Insert(0, folder.Name.Text);
						folder = folder.ParentFolder;
					}
				}
				m_categoriesCache.Add(entityTemplate, categories);
			}
			return categories;
		}

		public IList<Marker> GetAllMarkersInCategory(string name)
		{
			List<Marker> markers = new List<Marker>();
			foreach (Marker marker in Mission.MarkerManager.Markers)
			{
				if (GetEntityTemplateCategories(marker.EntityTemplate).IndexOf(name) != -1)
				{
					markers.Add(marker);
				}
			}
			return markers;
		}
		
		public IList<Marker> GetAllMarkersInGroup(string name)
		{
			List<Marker> markers = new List<Marker>();
			
			foreach (Marker marker in Mission.MarkerManager.Markers)
			{
				GroupMemberProperties groupMemberProperties = marker.GetProperties<GroupMemberProperties>();
				if (groupMemberProperties != null && groupMemberProperties.Groups.IndexOf(name) != -1)
				{
					markers.Add(marker);
				}
			}
			
			return markers;
		}

		/// <summary>
		/// Booleans are marshalled as one byte. With recursive set, the same visibility is applied
		/// to every marker in the set. Members without EntitySetProperties are passed on as null
		/// and ignored, so only nested sets change, and each set that flips raises its own
		/// VisibilityChanged.
		/// </summary>
		public void SetEntitySetVisibility(EntitySetProperties marker, [MarshalAs(UnmanagedType.U1)] bool visible, [MarshalAs(UnmanagedType.U1)] bool recursive)
		{
			if (marker != null)
			{
				bool isVisible = !m_hiddenEntitySetsDict.ContainsKey(marker);
				if (isVisible != visible)
				{
					if (visible)
					{
						m_hiddenEntitySetsDict.Remove(marker);
					}
					else
					{
						m_hiddenEntitySetsDict[marker] = true;
					}
					EventArgs eventArgs = EventArgs.Empty;
					if (VisibilityChanged != null)
					{
						VisibilityChanged(this, eventArgs);
					}
				}
				if (recursive)
				{
					foreach (Marker subMarker in marker.GetMarker().MarkerManager.EntitySetsAspectManager.GetAllMarkersInEntitySet(marker))
					{
						SetEntitySetVisibility(subMarker.GetProperties<EntitySetProperties>(), visible, recursive);
					}
				}
			}
		}
		
		public void SetGroupVisibility(string group, [MarshalAs(UnmanagedType.U1)] bool visible)
		{
			// A group can be hidden before any marker joins it. The flag stays until the group is
			// shown again or its last member is removed.
			bool isVisible = !m_hiddenGroupsDict.ContainsKey(group);
			if (isVisible != visible)
			{
				if (visible)
				{
					m_hiddenGroupsDict.Remove(group);
				}
				else
				{
					m_hiddenGroupsDict[group] = true;
				}
				EventArgs eventArgs = EventArgs.Empty;
				if (VisibilityChanged != null)
				{
					VisibilityChanged(this, eventArgs);
				}
			}
		}

		public void SetCategoryVisibility(string category, [MarshalAs(UnmanagedType.U1)] bool visible)
		{
			bool isVisible = !m_hiddenCategoriesDict.ContainsKey(category);
			if (isVisible != visible)
			{
				if (visible)
				{
					m_hiddenCategoriesDict.Remove(category);
				}
				else
				{
					m_hiddenCategoriesDict[category] = true;
				}
				EventArgs eventArgs = EventArgs.Empty;
				if (VisibilityChanged != null)
				{
					VisibilityChanged(this, eventArgs);
				}
			}
		}
		
		public void UnhideAll()
		{
			// Clears all three sets and raises a single VisibilityChanged, but only if something
			// was hidden.
			if (m_hiddenEntitySetsDict.Count > 0 || m_hiddenGroupsDict.Count > 0 || m_hiddenCategoriesDict.Count > 0)
			{
				m_hiddenEntitySetsDict.Clear();
				m_hiddenGroupsDict.Clear();
				m_hiddenCategoriesDict.Clear();
				EventArgs eventArgs = EventArgs.Empty;
				if (VisibilityChanged != null)
				{
					VisibilityChanged(this, eventArgs);
				}
			}
		}

		public bool IsAllVisible()
		{
			return m_hiddenEntitySetsDict.Count == 0 && m_hiddenGroupsDict.Count == 0 && m_hiddenCategoriesDict.Count == 0;
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			// Hidden categories are dropped along with the cache because category names are
			// rebuilt from the template folders of the changed database.
			m_hiddenCategoriesDict.Clear();
			m_categoriesCache.Clear();
		}
	}
}
