// Stand-in for the maker's CodeGenerator library (not to be had): fills script templates.
// In a template, $(Name) stands for the value of the constant Name, and a line holding only
// @(field) stands for the fragments generated for that field, one after the other.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CodeGenerator
{
	/// <summary>A named constant of a template.</summary>
	public class Variable
	{
		public Variable(string name, string value) { Name = name; Value = value; }
		public string Name { get; }
		public string Value { get; }
	}

	/// <summary>A template with its constants, meant for the given field of an enclosing template.</summary>
	public class Code
	{
		static readonly Regex ConstantRef = new Regex(@"\$\((\w+)\)");
		static readonly Regex FieldRef = new Regex(@"^[ \t]*@\((\w+)\)[ \t]*\r?$", RegexOptions.Multiline);

		public Code(string id, string template, string field, IList<Variable> constants)
		{
			Id = id;
			Template = template ?? "";
			Field = field ?? "";
			Constants = new List<Variable>(constants);
		}

		public string Id { get; }
		public string Template { get; }
		public string Field { get; }
		public IList<Variable> Constants { get; }

		/// <summary>This template with its constants filled in and each field holding the fragments of that field.</summary>
		public string Generate(IEnumerable<Code> codes)
		{
			return Generate(codes.ToList(), 0);
		}

		string Generate(List<Code> codes, int depth)
		{
			if (depth > 16)
				throw new InvalidOperationException("Script fragment " + Id + " is nested too deep.");
			string text = ConstantRef.Replace(Template, m =>
			{
				Variable v = Constants.LastOrDefault(c => c.Name == m.Groups[1].Value);
				if (v == null)
					throw new InvalidOperationException("Script fragment " + Id + " uses unknown constant " + m.Groups[1].Value + ".");
				return v.Value;
			});
			return FieldRef.Replace(text, m =>
			{
				StringBuilder sb = new StringBuilder();
				foreach (Code code in codes.Where(c => c != this && c.Field == m.Groups[1].Value))
					sb.Append(code.Generate(codes, depth + 1)).Append('\n');
				return sb.ToString().TrimEnd('\n');
			});
		}
	}
}
