// Stand-in for the maker's EntityDatabase library (not to be had): parameters and parameter sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataTypes;

namespace EntityDatabase
{
	/// <summary>
	/// A set of parameters with the sets nested in it. A set inherits what it does not hold from
	/// its ParentParameterSet: a template's set from the parent template's, a nested set from the
	/// same nesting further up, else from its parameter block or the component it overrides.
	/// </summary>
	public class ParameterSet
	{
		internal readonly List<Parameter> m_parameters = new List<Parameter>();
		internal readonly List<ParameterSetNesting> m_nestings = new List<ParameterSetNesting>();

		public long ID { get; internal set; }
		/// <summary>What holds the set: an EntityTemplate, EntityTemplateComponent, Component, ParameterBlock or ParameterSetNesting.</summary>
		public object Owner { get; internal set; }
		public ParameterSet ParentParameterSet { get; internal set; }
		/// <summary>The parameter block the set is of, or null.</summary>
		public ParameterBlock ParameterBlock { get; internal set; }

		public IEnumerable<Parameter> Parameters { get { return m_parameters.AsReadOnly(); } }
		public IEnumerable<ParameterSetNesting> NestedParameterSets { get { return m_nestings.AsReadOnly(); } }

		/// <summary>The nestings of the parent sets that this set does not hold itself.</summary>
		public IEnumerable<InheritedParameterSetNesting> InheritedNestedParameterSets
		{
			get
			{
				HashSet<ShortName> names = new HashSet<ShortName>(m_nestings.Select(n => n.NestedAs));
				List<InheritedParameterSetNesting> list = new List<InheritedParameterSetNesting>();
				for (ParameterSet set = ParentParameterSet; set != null; set = set.ParentParameterSet)
					foreach (ParameterSetNesting nesting in set.m_nestings)
						if (names.Add(nesting.NestedAs))
							list.Add(new InheritedParameterSetNesting(nesting));
				return list;
			}
		}

		/// <summary>The set's own parameter of that name in any group, or null.</summary>
		public Parameter GetParameter(ShortName name)
		{
			return m_parameters.FirstOrDefault(p => p.Name == name);
		}

		/// <summary>The set's own parameter of that name and group, or null.</summary>
		public Parameter GetParameter(ShortName name, ShortName group)
		{
			return m_parameters.FirstOrDefault(p => p.Name == name && p.Group == group);
		}

		/// <summary>The set's own nesting of that name, or null.</summary>
		public ParameterSetNesting GetParameterSetNesting(ShortName nestedAs)
		{
			return m_nestings.FirstOrDefault(n => n.NestedAs == nestedAs);
		}

		/// <summary>
		/// The parameters in force on the set (its own, then the inherited ones it does not
		/// override), followed by those of its own and inherited nested sets.
		/// </summary>
		public List<Parameter> GetFlatListOfAllParameters()
		{
			List<Parameter> list = new List<Parameter>();
			HashSet<string> seen = new HashSet<string>();
			for (ParameterSet set = this; set != null; set = set.ParentParameterSet)
				foreach (Parameter p in set.m_parameters)
					if (seen.Add(p.Group.Text.ToLowerInvariant() + "\n" + p.Name.Text.ToLowerInvariant()))
						list.Add(p);
			foreach (ParameterSetNesting nesting in NestedParameterSets.Concat(InheritedNestedParameterSets))
				list.AddRange(nesting.NestedParameterSet.GetFlatListOfAllParameters());
			return list;
		}
	}

	/// <summary>A parameter set nested in another one under a name.</summary>
	public class ParameterSetNesting
	{
		public ShortName NestedAs { get; internal set; }
		public ParameterSet NestedParameterSet { get; internal set; }
		public long NestedID { get { return NestedParameterSet.ID; } }
		/// <summary>The set that holds the nesting.</summary>
		public ParameterSet ParentParameterSet { get; internal set; }
	}

	/// <summary>A nesting that a set has from one of its parent sets.</summary>
	public class InheritedParameterSetNesting : ParameterSetNesting
	{
		internal InheritedParameterSetNesting(ParameterSetNesting inherited)
		{
			NestedAs = inherited.NestedAs;
			NestedParameterSet = inherited.NestedParameterSet;
			ParentParameterSet = inherited.ParentParameterSet;
		}
	}

	/// <summary>A named, typed value in a parameter set.</summary>
	public class Parameter
	{
		internal Database m_database;

		public ShortName Name { get; internal set; }
		public ShortName Group { get; internal set; } = new ShortName("");
		/// <summary>The data type, as the numbers of <see cref="DataType"/>.</summary>
		public int DataTypeID { get; internal set; }
		public string ValueString { get; internal set; } = "";
		public bool NonExportable { get; internal set; }
		public ParameterSet ParameterSet { get; internal set; }
		public long ParameterSetID { get { return ParameterSet.ID; } }

		/// <summary>The value as its data type: int, bool, float, string, ShortName, Float2 or Float3.</summary>
		public object Value
		{
			get { return ParseValue(DataTypeID, ValueString); }
		}

		/// <summary>
		/// For a parameter reference ("Template.Parameter"), the parameter it names; with
		/// <paramref name="recursive"/> a reference to a reference is followed to its end.
		/// Any other parameter is its own answer.
		/// </summary>
		public Parameter ResolveParameterReference(bool recursive)
		{
			Parameter current = this;
			for (int depth = 0; current.DataTypeID == (int)DataType.ParameterReference; ++depth)
			{
				if (depth > 32)
					throw new InvalidOperationException("Parameter reference \"" + ValueString + "\" refers to itself.");
				string[] parts = current.ValueString.Split('.');
				EntityTemplate template = parts.Length == 2 ? m_database.TableEntityTemplate.Find(new ShortName(parts[0])) : null;
				Parameter target = template == null ? null : template.GetFlatListOfAllParameters().FirstOrDefault(p => p.Name == new ShortName(parts[1]));
				if (target == null)
					throw new InvalidOperationException("Parameter reference \"" + current.ValueString + "\" of parameter " + Name.Text + " names no parameter.");
				current = target;
				if (!recursive)
					break;
			}
			return current;
		}

		internal static object ParseValue(int dataTypeID, string text)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			switch ((DataType)dataTypeID)
			{
				case DataType.Int: return text.Length == 0 ? 0 : int.Parse(text, inv);
				case DataType.Boolean: return text.Length != 0 && (text == "1" || bool.Parse(text));
				case DataType.Float: return text.Length == 0 ? 0f : float.Parse(text, inv);
				case DataType.Vector: return text.Length == 0 ? new Float3(0, 0, 0) : Float3.Parse(text);
				case DataType.Float2: return text.Length == 0 ? new Float2(0, 0) : Float2.Parse(text);
				case DataType.Shortname:
				case DataType.EntityRef:
				case DataType.EntityRefRefresh:
				case DataType.Attachment:
				case DataType.Path:
				case DataType.RVPoint:
					return new ShortName(text);
				default: return text;
			}
		}

		public override string ToString() { return Name.Text + "=" + ValueString; }
	}
}
