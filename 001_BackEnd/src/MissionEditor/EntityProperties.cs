/*
 * Holds a marker's entity identity: a validated name, a free-text description, the template it was
 * created from, and an optional parent entity set. Serialize stores the parent as its marker id
 * and Deserialize maps it back; the name is not written. The setters validate first and skip
 * unchanged values, then store through SetProperty so the change events fire.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
	// Represents a given in-game Entity.
	public class EntityProperties : BaseProperties
	{
		ShortName m_name;
		string m_description;
		EntitySetProperties m_parentEntitySetProperties;
		EntityTemplate m_et;

		/// <summary>
		/// Passes an empty name to the base class; this class keeps its own ShortName name.
		/// </summary>
		public EntityProperties(Marker marker, ShortName name, EntityTemplate et) : base(marker, "")
		{
			m_name = name;
			m_description = string.Empty;
			m_et = et;
		}

		public override void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap)
		{
			// Zero is written when there is no parent. TryGetValue also sets the id to 0 on a
			// miss, so a parent missing from the map is written as 0 too.
			int parentEntitySetId = 0;
			if (m_parentEntitySetProperties != null)
			{
				markerIdsMap.TryGetValue(m_parentEntitySetProperties.GetMarker(), out parentEntitySetId);
			}
			node.SetAttribute("ParentEntitySetID", parentEntitySetId.ToString());
			node.SetAttribute("Description", m_description);
		}

		public override void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap)
		{
			// A missing attribute yields id 0. Any id not found in markerIdsMap leaves the parent
			// null, so the parent's marker must already be in the map.
			int parentEntitySetId = XmlUtils.GetAttributeValue<int>(node, "ParentEntitySetID", 0);
			m_description = XmlUtils.GetAttributeValue<string>(node, "Description", "");

			Marker parentEntitySetMarker = null;
			if (markerIdsMap.TryGetValue(parentEntitySetId, out parentEntitySetMarker))
			{
				m_parentEntitySetProperties = parentEntitySetMarker.GetProperties<EntitySetProperties>();
			}
			else
			{
				m_parentEntitySetProperties = null;
			}
		}

		public ShortName Name
		{
			get { return m_name; }
			set
			{
				ShortName prevValue = m_name;
				// The object cast forces a reference null check, so the first assignment skips the
				// text comparison and always validates. Names with the same text change nothing
				// and raise no events.
				if (((object)prevValue == null) || (value.Text != prevValue.Text))
				{
					// Validation runs before SetProperty, so a rejected name never reaches the
					// field or any handler.
					if (EntityNamesAspectManager.VerifyEntityName(value.Text) == false)
					{
						throw (new Exception("Invalid entity name. Entity name must be a valid Lua identifier and must not contain underscores."));
					}

					SetProperty("Name", ref m_name, value);
				}
			}
		}
		public string Description
		{
			get { return m_description; }
			set
			{
				if (value != m_description)
				{
					SetProperty("Description", ref m_description, value);
				}
			}
		}

		public EntitySetProperties ParentEntitySet
		{
			get { return m_parentEntitySetProperties; }
			set
			{
				if (value != m_parentEntitySetProperties)
				{
					// Only markers that are EntitySets themselves may have no parent entity set.
					if (value == null)
					{
						// Clearing the parent is allowed only when this marker is itself an entity
						// set; any other marker must keep one.
						if (GetMarker().GetProperties<EntitySetProperties>() == null)
						{
							throw new Exception("Cannot move marker to null entity set.");						
						}
					}
					else
					{
						// Check for recursive nesting of EntitySets objects.
						EntitySetProperties thisMarkerEntitySetProperties = GetMarker().GetProperties<EntitySetProperties>();
						if (thisMarkerEntitySetProperties != null)
						{
							// Rejects making a set its own parent, or choosing a parent whose
							// marker IsParentOf places under this set. For example, if set A
							// contains set B, then assigning B as A's parent throws.
							if ((thisMarkerEntitySetProperties == value)
								|| GetMarker().MarkerManager.EntitySetsAspectManager.IsParentOf(thisMarkerEntitySetProperties, value.GetMarker()))
							{
								throw new Exception("Recursive EntitySets nesting.");
							}
						}
					}

					SetProperty("ParentEntitySet", ref m_parentEntitySetProperties, value);
				}
			}
		}

		/// <summary>
		/// Read-only: set once by the constructor.
		/// </summary>
		public EntityTemplate EntityTemplate
		{
			get { return m_et; }
		}
	};
}
