/*
 * Keeps a marker reference and a display name, and gives subclasses one shared path for property
 * access, XML persistence and change notification. Callers read or write any public property by
 * name through reflection, so the setter's own checks and events still run. Subclasses write their
 * state into a marker's XML element and read it back. Marker references are stored as integer ids,
 * and PostDeserialize runs once all markers exist. Subclass setters store new values through the
 * SetProperty overloads. These raise PropertyChanging, where handlers may replace the value. They
 * then store the result and raise PropertyChanged with the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTypes;

using System.Xml;
namespace MissionEditor
{
	// Base class for all marker properties objects.
	public abstract class BaseProperties
	{
		/// <summary>
		/// The marker and name are fixed at construction; nothing in this class changes them later.
		/// </summary>
		public BaseProperties(Marker marker, string name)
		{
			m_marker = marker;
			m_name = name;
		}

		public Marker GetMarker()
		{
			return m_marker;
		}

		public string GetName()
		{
			return m_name;
		}
		
		// Serialize the marker property state to the given marker node
		// in the given xml document object.
		public abstract void Serialize(XmlElement node, Dictionary<Marker, int> markerIdsMap);

		// Get the marker property state from the given marker node, or from 
		// nodes connected to it.
		public abstract void Deserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap);

		// Do any deserialization that needs to happen after markers are constructed.
		public virtual void PostDeserialize(XmlElement node, Dictionary<int, Marker> markerIdsMap) { }

		// Returns the value of the named property.
		// Throws an exception if the named property is not found.
		public object GetPropertyValue(string name)
		{
			// Scans the runtime type's public properties in order and returns the first whose name
			// matches exactly (case-sensitive), so a subclass property is found through a base
			// reference. For example, "Description" on an EntityProperties returns its description
			// string.
			foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
			{
				if (prop.Name == name)
				{
					return prop.GetValue(this, null);
				}
			}
			// Reached only when no public property has exactly this name.
			throw new Exception("Property with name " + name + " not found in object.");
		}

		// Sets the value of the named property.
		// Throws an exception if the named property is not found or is readonly.
		public void SetPropertyValue(string name, object value)
		{
			// Assigns through the property's own setter, so subclass validation, clamping and
			// change events all apply, just as for a direct assignment.
			foreach (System.Reflection.PropertyInfo prop in GetType().GetProperties())
			{
				if (prop.Name == name)
				{
					// Reflection wraps an exception thrown inside the setter in
					// TargetInvocationException. Unwrapping it means a caller sees, for example,
					// the "Invalid entity name" exception from EntityProperties.Name as it was
					// thrown.
					try
					{
						prop.SetValue(this, value, null);
					}
					catch (System.Reflection.TargetInvocationException e)
					{
						throw e.InnerException; // Expose the inner exception for diagnostics.
					}
					// Stops at the first match so the "not found" exception below is reached only
					// when no name matched.
					return;
				}
			}
			throw new Exception("Property with name " + name + " not found in object.");
		}

		// All changing and changed events are split into two generic events.
		public delegate void PropertyChangingEventHandler(BaseProperties properties, string propertyName, ref object newValue);
		/// <summary>
		/// Handlers get the proposed value by ref and may replace it. With several handlers, each
		/// sees the value left by the one before. The final value must cast to the field's type, or
		/// the cast in SetProperty throws and the field stays unchanged.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

		public delegate void PropertyChangedEventHandler(BaseProperties properties, string propertyName, object previousValue);
		/// <summary>
		/// The third argument is the value held before the change. An empty name with a null
		/// previous value means a change that isn't tied to one field.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// For subclasses whose state changed without going through SetProperty. Only
		/// PropertyChanged is raised, so no handler can veto or alter such a change.
		/// </summary>
		protected void RaiseEventsAfterNonVariableModification()
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, "", null);
			}
		}

		/// <summary>
		/// Every overload follows the same order: keep the old value, box the new one so Changing
		/// handlers can replace it, cast back and store, then raise Changed with the old value. No
		/// equality check is made here, so the public setters compare first to avoid events for
		/// no-op writes.
		/// </summary>
		protected void SetProperty(string propertyName, ref WaypointProperties variable, WaypointProperties newValue) { WaypointProperties prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (WaypointProperties)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// For value types the boxed copy is what handlers see. Assigning a different type to v
		/// makes the unboxing cast throw before the field is written.
		/// </summary>
		protected void SetProperty(string propertyName, ref bool variable, bool newValue) { bool prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (bool)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref ScriptManager.ScriptSourceInfo variable, ScriptManager.ScriptSourceInfo newValue) { ScriptManager.ScriptSourceInfo prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (ScriptManager.ScriptSourceInfo)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref WaypointBlockerLogic variable, WaypointBlockerLogic newValue) { WaypointBlockerLogic prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (WaypointBlockerLogic)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref float variable, float newValue) { float prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (float)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref string variable, string newValue) { string prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (string)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// The old contents are copied into a fresh list before the field is replaced. Changed
		/// handlers get a snapshot that later edits to the stored list can't alter. The copy needs
		/// a non-null current list, or the List constructor throws ArgumentNullException.
		/// </summary>
		protected void SetProperty(string propertyName, ref List<WaypointProperties> variable, List<WaypointProperties> newValue) { object v = null; List<WaypointProperties> prevValue = new List<WaypointProperties>(variable); v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (List<WaypointProperties>)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref ObjectiveType variable, ObjectiveType newValue) { ObjectiveType prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (ObjectiveType)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref Marker variable, Marker newValue) { Marker prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (Marker)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref UnitsAspectManager.Army variable, UnitsAspectManager.Army newValue) { UnitsAspectManager.Army prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (UnitsAspectManager.Army)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref ShortName variable, ShortName newValue) { ShortName prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (ShortName)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref CharacterControlMode variable, CharacterControlMode newValue) { CharacterControlMode prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (CharacterControlMode)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref CharacterSeating variable, CharacterSeating newValue) { CharacterSeating prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (CharacterSeating)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref CharacterExperience variable, CharacterExperience newValue) { CharacterExperience prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (CharacterExperience)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref EntitySetProperties variable, EntitySetProperties newValue) { EntitySetProperties prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (EntitySetProperties)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// Same snapshot rule as the other list overloads: the field must already hold a list
		/// before this is called.
		/// </summary>
		protected void SetProperty(string propertyName, ref List<string> variable, List<string> newValue) { object v = null; List<string> prevValue = new List<string>(variable); v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (List<string>)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref HierarchyProperties variable, HierarchyProperties newValue) { HierarchyProperties prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (HierarchyProperties)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref int variable, int newValue) { int prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (int)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref UnitsAspectManager.Level variable, UnitsAspectManager.Level newValue) { UnitsAspectManager.Level prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (UnitsAspectManager.Level)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref List<SequenceVariable> variable, List<SequenceVariable> newValue) { object v = null; List<SequenceVariable> prevValue = new List<SequenceVariable>(variable); v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (List<SequenceVariable>)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// Matrix is a value type, so the previous value passed to Changed is an independent copy
		/// of every element.
		/// </summary>
		protected void SetProperty(string propertyName, ref Matrix variable, Matrix newValue) { Matrix prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (Matrix)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref AltitudeMode variable, AltitudeMode newValue) { AltitudeMode prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (AltitudeMode)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref List<EntityDatabase.EntityTemplate> variable, List<EntityDatabase.EntityTemplate> newValue) { object v = null; List<EntityDatabase.EntityTemplate> prevValue = new List<EntityDatabase.EntityTemplate>(variable); v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (List<EntityDatabase.EntityTemplate>)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// Holds point lists. The previous value is again a copy of the list, so its points are not
		/// shared with the new one.
		/// </summary>
		protected void SetProperty(string propertyName, ref List<System.Drawing.PointF> variable, List<System.Drawing.PointF> newValue) { object v = null; List<System.Drawing.PointF> prevValue = new List<System.Drawing.PointF>(variable); v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (List<System.Drawing.PointF>)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref OffboardSupport variable, OffboardSupport newValue) { OffboardSupport prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (OffboardSupport)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		protected void SetProperty(string propertyName, ref CheckpointDifficulty variable, CheckpointDifficulty newValue) { CheckpointDifficulty prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (CheckpointDifficulty)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }
		/// <summary>
		/// Reference-type overloads such as this one pass the same previous object that was stored,
		/// not a copy.
		/// </summary>
		protected void SetProperty(string propertyName, ref RVPointProperties variable, RVPointProperties newValue) { RVPointProperties prevValue = variable; object v = newValue; if (PropertyChanging != null) { PropertyChanging(this, propertyName, ref v); } variable = (RVPointProperties)v; if (PropertyChanged != null) { PropertyChanged(this, propertyName, prevValue); } }

		/// <summary>
		/// Null until the constructor runs; GetMarker returns whatever marker was passed in.
		/// </summary>
		Marker m_marker = null;
		string m_name;
	};

}
