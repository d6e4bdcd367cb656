using System;
using DataTypes;
using EntityDatabase;

namespace MissionEditor
{
    public partial class UnitsAspectManager
    {
        /// <summary>
        /// The army of a marker: the "Army" parameter of its template (a name such as "US" or
        /// "PLA", or its number); a marker whose template names none belongs to the army of its
        /// parent echelon, and is Undefined without one.
        /// </summary>
        public Army DetermineArmy(Marker marker)
        {
            for (Marker current = marker; current != null; )
            {
                foreach (Parameter parameter in current.EntityTemplate.GetFlatListOfAllParameters())
                {
                    if (parameter.Name.Text.Equals("Army", StringComparison.OrdinalIgnoreCase) && parameter.ValueString.Length > 0)
                        return (Army)Enum.Parse(typeof(Army), parameter.ValueString, true);
                }
                HierarchyProperties hierarchyProperties = current.GetProperties<HierarchyProperties>();
                current = hierarchyProperties != null && hierarchyProperties.ParentEchelon != null ? hierarchyProperties.ParentEchelon.GetMarker() : null;
            }
            return Army.Undefined;
        }

        /// <summary>
        /// The leadership points the template's "Leadership" parameter gives, 0 without one.
        /// </summary>
        public int GetDatabaseLeadership(EntityTemplate entityTemplate)
        {
            foreach (Parameter parameter in entityTemplate.GetFlatListOfAllParameters())
            {
                if (parameter.Name.Text.Equals("Leadership", StringComparison.OrdinalIgnoreCase) && parameter.DataTypeID == (int)DataTypeExportNames.Int)
                    return (int)parameter.Value;
            }
            return 0;
        }
    }
}
