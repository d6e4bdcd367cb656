using Dapper;
using Repository.BackendRepository.Interface;
using Repository.Helper;
using Repository.Models;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.BackendRepository.Implement
{
    /// <summary>
    /// Takes the points read from the Niagara station into the tables: their tags
    /// (building_system_floor_name_serial) into import_niagara_tag, their point names into
    /// device_item, then the devices, building menus and menu floors that the tags name. Each step
    /// adds only what is not there yet.
    /// </summary>
    public class NiagaraDataSynchronizeRepository : BackendRepository, INiagaraDataSynchronizeRepository
    {
        public NiagaraDataSynchronizeRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        /// <summary>
        /// Splits at every underscore. A name part that holds "_" therefore shifts the parts after
        /// it, which is why the front parts are read from [0] to [3] and the last two are read from
        /// the end.
        /// </summary>
        private static string[] TagParts(Device_value point) => point.tag_name.Split('_');

        /// <summary>
        /// Only tags with at least five parts pass, so every index read below ([3] and Length - 2)
        /// exists. Points with a null or empty tag_name are dropped.
        /// </summary>
        private static IEnumerable<Device_value> Tagged(List<Device_value> ds) =>
            ds.Where(p => !string.IsNullOrEmpty(p.tag_name) && p.tag_name.Split('_').Length >= 5);

        public async Task InsertNiagaraTagList(List<Device_value> ds, string building)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Distinct gives one insert per tag within a call, and NOT EXISTS skips tags stored by
            // earlier runs.
            foreach (var tag in Tagged(ds).Select(p => p.tag_name).Distinct())
            {
                var parts = tag.Split('_');
                // A non-null building replaces the first tag part. With five parts, name and last
                // name are the same part: "B1_SYS_F2_AHU_01" gives name AHU, last name AHU, serial
                // 01. With "B1_SYS_F2_AHU_X_01" the last name is X.
                await conn.ExecuteAsync(@"INSERT INTO import_niagara_tag
                        (niagara_tags, device_building_tag, device_system_tag, device_floor_tag, device_name_tag, device_last_name_tag, device_serial_tag)
                    SELECT @tag, @building_tag, @system_tag, @floor_tag, @name_tag, @last_name_tag, @serial_tag FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM import_niagara_tag WHERE niagara_tags = @tag)",
                    new
                    {
                        tag,
                        building_tag = building ?? parts[0],
                        system_tag = parts[1],
                        floor_tag = parts[2],
                        name_tag = parts[3],
                        last_name_tag = parts[parts.Length - 2],
                        serial_tag = parts[parts.Length - 1]
                    });
            }
        }

        public async Task InsertItemFromNiagara(List<Device_value> ds, string building)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Tuples compare by value, so each system, name and point name is handled once per
            // call. Building is constant within the call and is not part of the key.
            var items = Tagged(ds).Where(p => !string.IsNullOrEmpty(p.point_name))
                .Select(p => (system_tag: TagParts(p)[1], name_tag: TagParts(p)[3], points: p.point_name)).Distinct();
            foreach (var item in items)
            {
                // The existence check ignores building and looks only at live rows, so a
                // soft-deleted match does not block a new item. full_name starts as the point
                // name, and is_link starts at 1 until DeviceItemComparison recomputes it.
                await conn.ExecuteAsync(@"INSERT INTO device_item (device_building_tag, device_system_tag, device_name_tag, full_name, points, is_link)
                    SELECT @building, @system_tag, @name_tag, @points, @points, 1 FROM DUAL
                    WHERE NOT EXISTS (SELECT 1 FROM device_item
                        WHERE deleted = 0 AND device_system_tag = @system_tag AND device_name_tag = @name_tag AND points = @points)",
                    new { building, item.system_tag, item.name_tag, item.points });
            }
        }

        /// <summary>Every imported tag that is no live device becomes one.</summary>
        public async Task DeviceComparison()
        {
            // device_number and full_name both hold the whole tag, and the check matches on
            // device_number. A tag therefore yields at most one live device, and a soft-deleted
            // device is created again.
            await ExecuteSql(@"INSERT INTO device (device_guid, device_building_tag, device_system_tag, device_floor_tag, device_name_tag,
                    device_last_name, device_serial_tag, device_number, device_system_category_layer3, full_name)
                SELECT UUID(), t.device_building_tag, t.device_system_tag, t.device_floor_tag, t.device_name_tag,
                    t.device_last_name_tag, t.device_serial_tag, t.niagara_tags, t.device_name_tag, t.niagara_tags
                FROM import_niagara_tag t
                WHERE NOT EXISTS (SELECT 1 FROM device d WHERE d.deleted = 0 AND d.device_number = t.niagara_tags)");
        }

        /// <summary>An item is linked while live devices of its system and name exist.</summary>
        public async Task DeviceItemComparison()
        {
            // Sets is_link to 1 or 0 on every live item on each run. Running it before
            // DeviceComparison would miss the devices that step adds.
            await ExecuteSql(@"UPDATE device_item di
                SET di.is_link = EXISTS (SELECT 1 FROM device d WHERE d.deleted = 0
                    AND d.device_system_tag = di.device_system_tag AND d.device_name_tag = di.device_name_tag)
                WHERE di.deleted = 0");
        }

        /// <summary>Each building's system and sub system that has devices gets its menu.</summary>
        public async Task InsertBuildingMenu()
        {
            // The device name tag becomes the sub system tag. Drawing and click flags start at 0,
            // and any existing menu row with the same three tags blocks the insert.
            await ExecuteSql(@"INSERT INTO building_menu (building_tag, main_system_tag, sub_system_tag, left_drawing, right_drawing,
                    left_planimetric_click, right_planimetric_click)
                SELECT DISTINCT d.device_building_tag, d.device_system_tag, d.device_name_tag, 0, 0, 0, 0
                FROM device d
                WHERE d.deleted = 0 AND NOT EXISTS (SELECT 1 FROM building_menu bm WHERE bm.building_tag = d.device_building_tag
                    AND bm.main_system_tag = d.device_system_tag AND bm.sub_system_tag = d.device_name_tag)");
        }

        /// <summary>Each menu gets the floors its devices are on.</summary>
        public async Task InsertSubSystemFloor()
        {
            // Only live floor rows block the insert here, so a soft-deleted floor is added again
            // with is_link 1.
            await ExecuteSql(@"INSERT INTO sub_system_floor (building_tag, main_system_tag, sub_system_tag, floor_tag, is_link)
                SELECT DISTINCT d.device_building_tag, d.device_system_tag, d.device_name_tag, d.device_floor_tag, 1
                FROM device d
                WHERE d.deleted = 0 AND NOT EXISTS (SELECT 1 FROM sub_system_floor s WHERE s.deleted = 0
                    AND s.building_tag = d.device_building_tag AND s.main_system_tag = d.device_system_tag
                    AND s.sub_system_tag = d.device_name_tag AND s.floor_tag = d.device_floor_tag)");
        }
    }
}
