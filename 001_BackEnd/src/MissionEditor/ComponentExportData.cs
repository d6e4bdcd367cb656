/*
 * Builds export records for components, scripts and entity template components, each tied to a
 * VariantExportData whose shared state they read and update. Component and template-component
 * records wrap their parameter sets in ParameterSetExportData. Template-component records reuse
 * one ComponentExportData per component name through the variant's ceds table. Script records
 * validate each distinct Lua text once and report failures to the problems list reached through
 * ved.med.
 */
using System;
using System.Collections.Generic;
using EntityDatabase;
using Microsoft.Win32;
using System.Windows.Forms;
using Lua;
using System.Runtime.InteropServices;

namespace MissionEditor
{
	public class ComponentExportData
	{
		public VariantExportData ved;
		public string componentName;
		public ParameterSetExportData psed;

		public ComponentExportData(Component comp, VariantExportData ved)
		{
			this.ved = ved;
			this.componentName = comp.Name.Text;
			this.psed = new ParameterSetExportData(comp.ParameterSet, ved);
		}
	}

	public class ScriptExportData
	{
		public VariantExportData ved;
		public string scriptName;
		public string script;
		public bool waypointsScript;

		public ScriptExportData(string scriptName, string script, [MarshalAs(UnmanagedType.U1)] bool waypointsScript, VariantExportData ved)
		{
			this.ved = ved;
			this.scriptName = scriptName;
			this.script = script;
			this.waypointsScript = waypointsScript;

			// A script that is empty or lacks a trailing newline gets '\n' appended, so "x = 1"
			// becomes "x = 1\n". This normalized text is also the key used in the verified set.
			if( this.script.Length == 0 || this.script[this.script.Length-1] != '\n' )
				this.script = this.script + '\n';

			if (ved.med.verifiedScripts.Contains(this.script))
				return;

			List<LineInfo> errors = new List<LineInfo>();

			if( LuaCompiler.Validate(this.script, errors) == false )
			{
				if( errors.Count > 0 )
				{
					ved.med.problems.Add(new MissionExportProblem("Error in \"" + scriptName + ".lua\" in line " + errors[0].LineNumber + ": " + errors[0].Text, null, true));
				}
				else
				{
					ved.med.problems.Add(new MissionExportProblem("Error in \"" + scriptName + ".lua\".", null, true));
				}
			}

			// The text is recorded even when validation failed, so identical script text under any
			// name is validated and reported at most once.
			ved.med.verifiedScripts.Add(this.script);
		}
	}

	public class EntityTemplateComponentExportData
	{
		public VariantExportData ved;
		public string id;
		public ParameterSetExportData psed;
		public ComponentExportData ced;
		public string url;
		public ComponentAttributeList componentAttributes;

		public EntityTemplateComponentExportData(string id, ParameterSetExportData psed, ComponentExportData ced, string url, ComponentAttributeList componentAttributes, VariantExportData ved)
		{
			this.ved = ved;
			this.id = id;
			this.psed = psed;
			this.ced = ced;
			this.url = url;
			this.componentAttributes = componentAttributes;
		}

		public EntityTemplateComponentExportData(EntityTemplateComponent etc, VariantExportData ved)
		{
			this.ved = ved;
			this.id = etc.ID.Text;
			this.url = etc.URL_Resource;
			this.componentAttributes = etc.ComponentAttributes;

			this.psed = new ParameterSetExportData(etc.ParameterSet, ved);

			// Lookup is by component name. On a miss the new record is registered under
			// ced.componentName, which the ComponentExportData constructor copies from the same
			// Name.Text, so later template components of that component share this instance.
			if (ved.ceds.TryGetValue(etc.Component.Name.Text, out this.ced) == false)
			{
				ComponentExportData ced = new ComponentExportData(etc.Component, ved);
				this.ced = ced;

				ved.ceds.Add(ced.componentName, ced);
			}
		}
	}
}
