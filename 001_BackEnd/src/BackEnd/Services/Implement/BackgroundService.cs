/*
 * Queues work items into background_service_task for one or more buildings. Both AddTask overloads
 * first resolve a list of target addresses: the explicit IP if one is given, otherwise the
 * building found by GUID, otherwise every building not marked deleted. They then insert one row
 * per address with task type 1, the lowercased mode, zero repeats and not complete. Parameters and
 * file descriptors are stored as JSON text. The two overloads differ only in whether the parameter
 * is one dictionary or a list of them.
 */
using Backend.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Repository.BackendRepository.Interface;
using Repository.BaseRepository.Interface;
using Repository.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Backend.Controllers;

namespace Backend.Services.Implement
{
    public class BackgroundService
    {
        private readonly IBackendRepository backendRepository;
        /// <summary>
        /// Modes accepted by AddTask. The check compares mode.ToLower() against this list, so
        /// "Insert" passes, while an unlisted mode makes AddTask write nothing and return without
        /// error.
        /// </summary>
        private List<string> mode_list = new List<string> { "insert", "insert_list", "update", "update_list", "delete", "purge_all_insert", "purge" };
        public BackgroundService(
            IBackendRepository backendRepository
        )
        {
            this.backendRepository = backendRepository;
        }

        /// <summary>
        /// 寫入背景服務Task
        /// </summary>
        /// <param name="building_ip">特定棟別IP優先判斷</param>
        /// <param name="building_guid">以棟別GUID取碼</param>
        /// <param name="target_table">目標要更動的表格</param>
        /// <param name="mode">該如何動作insert、insert_list、update、update_list、delete</param>
        /// <param name="parameter">包住執行參數</param>
        /// <param name="fileInfos"></param>
        /// <returns></returns>
        public async Task AddTask(string building_ip = "", string building_guid = "", string target_table = "", string mode = "", Dictionary<string, object> parameter = null, List<FileInfo> fileInfos = null)
        {
            // Address sources are tried in a fixed order and only one is used, so building_ip
            // takes priority even when building_guid is also supplied.
            List<string> temp_ips = new List<string> { };
            if (!string.IsNullOrEmpty(building_ip))
            {
                temp_ips.Add(building_ip);
            }
            else if (!string.IsNullOrEmpty(building_guid))
            {
                // Only a building with deleted = 0 is matched, and its Ip_address_port becomes the
                // single target.
                BuildInfo _building = await backendRepository.GetOneAsync<BuildInfo>("building", "deleted = 0 AND building_guid = @Building_guid", new { Building_guid = building_guid });
                temp_ips.Add(_building.Ip_address_port);
            }
            else
            {
                // With neither IP nor GUID the task fans out: three undeleted buildings produce
                // three rows with identical data and different target_ip values.
                List<BuildInfo> _buildingList = await backendRepository.GetAllAsync<BuildInfo>("building", "deleted = 0");
                foreach (BuildInfo _building in _buildingList)
                {
                    temp_ips.Add(_building.Ip_address_port);
                }
            }
            if (temp_ips != null && temp_ips.Count > 0)
            {
                foreach (string ip in temp_ips)
                {
                    // A row is written only when the address is non-empty, a table is named and
                    // the mode is listed. Buildings without an Ip_address_port are skipped
                    // silently. mode must not be null because ToLower is called on it; its default
                    // "" simply fails the list check.
                    if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(target_table) && mode_list.Contains(mode.ToLower()))
                    {
                        // Column values keyed by SQL parameter name. A task_type of 1 and an
                        // is_complete of 0 mark a fresh normal task for the worker that reads this
                        // table.
                        Dictionary<string, object> p = new Dictionary<string, object>
                            {
                                {"@task_type",1},
                                {"@target_ip",ip},
                                {"@target_table", target_table},
                                {"@mode", mode.ToLower()},
                                {"@repeat_times",0},
                                {"@is_complete",0}
                            };
                        
                        // When parameter is null the @target_data key is absent from p altogether,
                        // so the insert does not name that column.
                        if (parameter != null)
                        {
                            // The dictionary becomes one JSON object, e.g. {"@id":5} is stored as
                            // the text {"@id":5}. It is serialized again for every address.
                            var target_data = JsonSerializer.Serialize(parameter);
                            if (!string.IsNullOrEmpty(target_data))
                            {
                                p.Add("@target_data", target_data);
                            }
                        }
                        // An empty file list is treated like null, so no @target_files key is
                        // added.
                        if (fileInfos != null && fileInfos.Count > 0)
                        {
                            var target_files = JsonSerializer.Serialize(fileInfos);
                            if (!string.IsNullOrEmpty(target_files))
                            {
                                p.Add("@target_files", target_files);
                            }
                        }
                        
                        // Inserts are awaited one after another, so an exception from one insert
                        // ends the loop before later addresses are queued.
                        await backendRepository.AddOneByCustomTable(p, "background_service_task");
                    }
                }
            }


        }

        /// <summary>
        /// Same flow as the single-dictionary overload, except target_data becomes a JSON array:
        /// two dictionaries are stored as [{...},{...}].
        /// </summary>
        public async Task AddTask(string building_ip = "", string building_guid = "", string target_table = "", string mode = "", List<Dictionary<string, object>> parameter = null, List<FileInfo> fileInfos = null)
        {
            List<string> temp_ips = new List<string> { };
            if (!string.IsNullOrEmpty(building_ip))
            {
                temp_ips.Add(building_ip);
            }
            else if (!string.IsNullOrEmpty(building_guid))
            {
                BuildInfo _building = await backendRepository.GetOneAsync<BuildInfo>("building", "deleted = 0 AND building_guid = @Building_guid", new { Building_guid = building_guid });
                temp_ips.Add(_building.Ip_address_port);
            }
            else
            {
                List<BuildInfo> _buildingList = await backendRepository.GetAllAsync<BuildInfo>("building", "deleted = 0");
                foreach (BuildInfo _building in _buildingList)
                {
                    temp_ips.Add(_building.Ip_address_port);
                }
            }
            if (temp_ips != null && temp_ips.Count > 0)
            {
                foreach (string ip in temp_ips)
                {
                    if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(target_table) && mode_list.Contains(mode.ToLower()))
                    {
                        Dictionary<string, object> p = new Dictionary<string, object>
                            {
                                {"@task_type",1},
                                {"@target_ip",ip},
                                {"@target_table", target_table},
                                {"@mode", mode.ToLower()},
                                {"@repeat_times",0},
                                {"@is_complete",0}
                            };
                        if (parameter != null)
                        {
                            // The whole list is serialized as one value and sent to every resolved
                            // address.
                            var target_data = JsonSerializer.Serialize(parameter);
                            if (!string.IsNullOrEmpty(target_data))
                            {
                                p.Add("@target_data", target_data);
                            }
                        }
                        if (fileInfos != null && fileInfos.Count > 0)
                        {
                            var target_files = JsonSerializer.Serialize(fileInfos);
                            if (!string.IsNullOrEmpty(target_files))
                            {
                                p.Add("@target_files", target_files);
                            }
                        }

                        // Each address gets its own row in the same table as the other overload
                        // uses.
                        await backendRepository.AddOneByCustomTable(p, "background_service_task");
                    }
                }
            }


        }




    }
}
