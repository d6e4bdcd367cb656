// Stand-in for the maker's EntityDatabase library (not to be had): the template database that the
// mission editor reads. Templates, their components, parameters, parameter sets and the nestings
// of sets in sets, each with the inheritance the editor walks (ParentParameterSet and friends).
using System;
using System.Collections.Generic;
using System.Linq;
using DataTypes;

namespace EntityDatabase
{
	/// <summary>How the database works with source control; only Default is known here.</summary>
	public enum P4IntegrationMode { Default, Disabled }

	/// <summary>A loaded template database.</summary>
	public class Database
	{
		/// <summary>
		/// An empty database; SingleFileSerialization fills it. The folder, read-only flag, source
		/// control mode and progress callback are the caller's wishes: this stand-in reads one
		/// file, checks nothing out and loads at once.
		/// </summary>
		public Database(string path, bool readOnly, P4IntegrationMode p4IntegrationMode, Action<float> progress)
		{
			foreach (DataType type in Enum.GetValues(typeof(DataType)))
				TableDataType.Add(new DataTypeInfo((int)type, type.ToString()));
		}

		public EntityTemplateTable TableEntityTemplate { get; } = new EntityTemplateTable();
		public ParameterTable TableParameter { get; } = new ParameterTable();
		public ParameterSetTable TableParameterSet { get; } = new ParameterSetTable();
		public ParameterSetNestingTable TableParameterSetNesting { get; } = new ParameterSetNestingTable();
		public DataTypeTable TableDataType { get; } = new DataTypeTable();
		public Table<Component> TableComponent { get; } = new Table<Component>();
		public Table<ParameterBlock> TableParameterBlock { get; } = new Table<ParameterBlock>();
		public Table<Folder> TableFolder { get; } = new Table<Folder>();
	}

	/// <summary>The rows of one kind.</summary>
	public class Table<T>
	{
		internal readonly List<T> Rows = new List<T>();
		public IEnumerable<T> Wrappers { get { return Rows.AsReadOnly(); } }
		internal void Add(T row) { Rows.Add(row); }
	}

	public class EntityTemplateTable : Table<EntityTemplate>
	{
		/// <summary>The template of that name (any case), or null.</summary>
		public EntityTemplate Find(ShortName name) { return Rows.FirstOrDefault(t => t.Name == name); }
		/// <summary>The template with that id, or null.</summary>
		public EntityTemplate Find(long id) { return Rows.FirstOrDefault(t => t.ID == id); }
	}

	public class ParameterTable : Table<Parameter>
	{
		/// <summary>The parameter of that name and group held by that parameter set, or null.</summary>
		public Parameter Find(ShortName name, ShortName group, long parameterSetID)
		{
			return Rows.FirstOrDefault(p => p.ParameterSetID == parameterSetID && p.Name == name && p.Group == group);
		}
	}

	public class ParameterSetTable : Table<ParameterSet>
	{
		public ParameterSet Find(long id) { return Rows.FirstOrDefault(s => s.ID == id); }
	}

	public class ParameterSetNestingTable : Table<ParameterSetNesting>
	{
		/// <summary>The nestings held directly by the parameter set with that id.</summary>
		public IEnumerable<ParameterSetNesting> FindWhereParentIs(long parameterSetID)
		{
			return Rows.Where(n => n.ParentParameterSet.ID == parameterSetID).ToList();
		}
	}

	public class DataTypeTable : Table<DataTypeInfo>
	{
		public DataTypeInfo Find(int id) { return Rows.FirstOrDefault(t => t.ID == id); }
	}

	/// <summary>A row of the data types table.</summary>
	public class DataTypeInfo
	{
		public DataTypeInfo(int id, string name) { ID = id; Name = name; }
		public int ID { get; }
		public string Name { get; }
	}

	/// <summary>A folder of the database tree; the root folders have no parent.</summary>
	public class Folder
	{
		public Folder(ShortName name, Folder parentFolder) { Name = name; ParentFolder = parentFolder; }
		public ShortName Name { get; }
		public Folder ParentFolder { get; }
	}

	/// <summary>A reusable block of parameters that parameter sets nest.</summary>
	public class ParameterBlock
	{
		public ShortName Name { get; internal set; }
		public Folder Folder { get; internal set; }
		public ParameterSet ParameterSet { get; internal set; }
	}

	/// <summary>A component type with its default parameters.</summary>
	public class Component
	{
		public ShortName Name { get; internal set; }
		public ParameterSet ParameterSet { get; internal set; }
	}

	/// <summary>Free-form attributes of a component on a template.</summary>
	public class ComponentAttributeList : List<string>
	{
	}

	/// <summary>A component placed on a template under an id.</summary>
	public class EntityTemplateComponent
	{
		public ShortName ID { get; internal set; }
		public Component Component { get; internal set; }
		public ParameterSet ParameterSet { get; internal set; }
		public string URL_Resource { get; internal set; } = "";
		public ComponentAttributeList ComponentAttributes { get; } = new ComponentAttributeList();
	}

	/// <summary>A component that a template has from one of its parents.</summary>
	public class InheritedEntityTemplateComponent : EntityTemplateComponent
	{
		internal InheritedEntityTemplateComponent(EntityTemplateComponent inherited)
		{
			ID = inherited.ID;
			Component = inherited.Component;
			ParameterSet = inherited.ParameterSet;
			URL_Resource = inherited.URL_Resource;
			ComponentAttributes.AddRange(inherited.ComponentAttributes);
		}
	}

	/// <summary>An entity template: its components and parameters, and its parent template.</summary>
	public class EntityTemplate
	{
		internal readonly List<EntityTemplateComponent> m_components = new List<EntityTemplateComponent>();

		public long ID { get; internal set; }
		public ShortName Name { get; internal set; }
		public EntityTemplate ParentTemplate { get; internal set; }
		public Folder Folder { get; internal set; }
		public string FlagMask { get; internal set; } = "";
		public ParameterSet ParameterSet { get; internal set; }

		public IEnumerable<EntityTemplateComponent> EntityTemplateComponents { get { return m_components.AsReadOnly(); } }

		/// <summary>The parents' components, nearest parent first, less those whose id the template or a nearer parent uses.</summary>
		public IEnumerable<InheritedEntityTemplateComponent> InheritedEntityTemplateComponents
		{
			get
			{
				HashSet<ShortName> ids = new HashSet<ShortName>(m_components.Select(c => c.ID));
				List<InheritedEntityTemplateComponent> list = new List<InheritedEntityTemplateComponent>();
				for (EntityTemplate parent = ParentTemplate; parent != null; parent = parent.ParentTemplate)
					foreach (EntityTemplateComponent component in parent.m_components)
						if (ids.Add(component.ID))
							list.Add(new InheritedEntityTemplateComponent(component));
				return list;
			}
		}

		/// <summary>
		/// Every parameter in force on the template: those of its own parameter set with its nested
		/// sets, then those of each component that no nesting of the template overrides.
		/// </summary>
		public List<Parameter> GetFlatListOfAllParameters()
		{
			List<Parameter> list = ParameterSet.GetFlatListOfAllParameters();
			foreach (EntityTemplateComponent component in EntityTemplateComponents.Concat(InheritedEntityTemplateComponents))
			{
				bool overridden = false;
				for (ParameterSet set = ParameterSet; set != null && !overridden; set = set.ParentParameterSet)
					overridden = set.GetParameterSetNesting(component.ID) != null;
				if (!overridden)
					list.AddRange(component.ParameterSet.GetFlatListOfAllParameters());
			}
			return list;
		}

		public override string ToString() { return Name.Text; }
	}
}
