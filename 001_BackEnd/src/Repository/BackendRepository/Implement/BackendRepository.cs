using Dapper;
using Repository.BackendRepository.Interface;
using Repository.Helper;
using Repository.Models;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Repository.BackendRepository.Implement
{
    public class BackendRepository : global::Repository.BaseRepository.Implement.BaseRepository, IBackendRepository
    {
        public BackendRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        public void InsertOperatorLog(Dictionary<string, object> dict, string tableName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            conn.Execute(InsertSql(dict, tableName), ToParameters(dict));
        }

        /// <summary>
        /// Queues the upload of files to each building's host (or the one given by IP or guid), as
        /// BackgroundService.AddTask queues data.
        /// </summary>
        public async Task ManualInsertFileBackgroundServiceTask(string building_ip, string building_guid, string target_table, List<FileInfo> fileInfos)
        {
            List<string> ips;
            // An explicit IP takes precedence over the guid. With neither given, every undeleted
            // building is targeted.
            if (!string.IsNullOrEmpty(building_ip))
            {
                ips = new List<string> { building_ip };
            }
            else
            {
                string where = string.IsNullOrEmpty(building_guid) ? "deleted = 0" : "deleted = 0 AND building_guid = @Building_guid";
                // Each row comes back as "ip_address:ip_port". A building missing either part can
                // give an empty or null entry.
                ips = await GetAllAsync<string>($"SELECT CONCAT(ip_address, ':', ip_port) FROM building WHERE {where}", new { Building_guid = building_guid });
            }
            // Empty or null hosts are skipped rather than queued.
            foreach (var ip in ips.Where(ip => !string.IsNullOrEmpty(ip)))
            {
                var task = new Dictionary<string, object>
                {
                    { "@task_type", 1 },
                    { "@target_ip", ip },
                    { "@target_table", target_table },
                    { "@mode", "upload" },
                    { "@target_files", JsonSerializer.Serialize(fileInfos) },
                    { "@repeat_times", 0 },
                    { "@is_complete", 0 }
                };
                // Each host's row is inserted on its own. A failure partway leaves the rows
                // already added, and the rest are not queued.
                await AddOneByCustomTable(task, "background_service_task");
            }
        }

        /// <summary>
        /// Updates a device and replaces its device_disaster rows, all or nothing.
        /// </summary>
        protected async Task UpdateDeviceAndDisasters(string device_guid, Dictionary<string, object> device, List<Dictionary<string, object>> deviceDisasters)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // The connection is opened explicitly because a transaction can only begin on an open
            // connection.
            await conn.OpenAsync();
            using var transaction = await conn.BeginTransactionAsync();
            var parameters = ToParameters(device);
            // A distinct parameter name keeps the WHERE value from clashing with a device_guid key
            // in the updated columns.
            parameters.Add("where_device_guid", device_guid);
            await conn.ExecuteAsync(UpdateSql(device, "device", "device_guid = @where_device_guid"), parameters, transaction);
            // The old rows are deleted and the new ones inserted in the same transaction. An
            // exception before the commit disposes the transaction uncommitted, so the device
            // update is undone too.
            await conn.ExecuteAsync("DELETE FROM device_disaster WHERE device_guid = @Device_guid", new { Device_guid = device_guid }, transaction);
            // An empty list leaves the device with no disaster rows.
            foreach (var disaster in deviceDisasters)
            {
                await conn.ExecuteAsync(InsertSql(disaster, "device_disaster"), ToParameters(disaster), transaction);
            }
            await transaction.CommitAsync();
        }
    }

    public class UserInfoRepository : BackendRepository, IUserInfoRepository
    {
        public UserInfoRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        public Task<T> GetOneByAccountAsync<T>(string account)
        {
            // Soft-deleted users (deleted = 1) are never returned.
            return GetOneAsync<T>("userinfo", "deleted = 0 AND account = @Account", new { Account = account });
        }

        public T GetMyUserInfoByAccount<T>(string account)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // The LEFT JOIN keeps a user without a matching role, with layer null. No match
            // returns default(T).
            return conn.QueryFirstOrDefault<T>(@"SELECT u.*, r.layer FROM userinfo u
                LEFT JOIN role r ON r.role_guid = u.role_guid
                WHERE u.deleted = 0 AND u.account = @Account", new { Account = account });
        }
    }

    public class DeviceManageRepository : BackendRepository, IDeviceManageRepository
    {
        public DeviceManageRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        public Task UpdateOneDeviceInfo(string device_guid, Dictionary<string, object> device, List<Dictionary<string, object>> deviceDisasters)
        {
            return UpdateDeviceAndDisasters(device_guid, device, deviceDisasters);
        }
    }

    public class DeviceImportRepository : BackendRepository, IDeviceImportRepository
    {
        public DeviceImportRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        public Task ReplaceOneDeviceInfo(string device_guid, Dictionary<string, object> device, List<Dictionary<string, object>> deviceDisasters)
        {
            return UpdateDeviceAndDisasters(device_guid, device, deviceDisasters);
        }
    }
}
