/*
 * Holds one parameter's export fields (name, group, value string, data type id, non-exportable
 * flag) plus the owning VariantExportData. A record can be built from a Parameter, from explicit
 * values, or as a field-by-field copy of another record.
 */
using EntityDatabase;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MissionEditor
{
	public class ParameterExportData
	{
		public VariantExportData ved;
		public string name;
		public string group;
		public string value;
		public int type;
		public bool nonExportable;

		public ParameterExportData(ParameterExportData ped)
		{
			this.ved = ped.ved;
			this.name = ped.name;
			this.group = ped.group;
			this.value = ped.value;
			this.type = ped.type;
			this.nonExportable = ped.nonExportable;
		}

		public ParameterExportData(Parameter param, VariantExportData ved)
		{
			this.ved = ved;

			this.name = param.Name.Text;
			this.group = param.Group.Text;
			this.value = param.ValueString;
			this.type = param.DataTypeID;
			this.nonExportable = param.NonExportable;

			// For data type 16, the stored value is replaced with the ValueString of the parameter
			// that ResolveParameterReference(true) returns, instead of this parameter's own value.
			if( param.DataTypeID == 16 )
				this.value = param.ResolveParameterReference(true).ValueString;
		}

		public ParameterExportData(string name, string group, string value, int type, [MarshalAs(UnmanagedType.U1)] bool nonExportable, VariantExportData ved)
		{
			this.ved = ved;
			this.name = name;
			this.group = group;
			this.value = value;
			this.type = type;
			this.nonExportable = nonExportable;
		}
	}
}
