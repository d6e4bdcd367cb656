using Repository.BaseRepository.Interface;
using Repository.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository.BackendRepository.Interface
{
    /// <summary>
    /// Backend repositories build on this. Each interface below adds the operations of one area.
    /// </summary>
    public interface IBackendRepository : IBaseRepository
    {
        void InsertOperatorLog(Dictionary<string, object> dict, string tableName);
        Task ManualInsertFileBackgroundServiceTask(string building_ip, string building_guid, string target_table, List<FileInfo> fileInfos);
    }

    public interface IUserInfoRepository : IBackendRepository
    {
        Task<T> GetOneByAccountAsync<T>(string account);
        T GetMyUserInfoByAccount<T>(string account);
    }

    public interface IDeviceManageRepository : IBackendRepository
    {
        Task UpdateOneDeviceInfo(string device_guid, Dictionary<string, object> device, List<Dictionary<string, object>> deviceDisasters);
    }

    public interface IDeviceImportRepository : IBackendRepository
    {
        Task ReplaceOneDeviceInfo(string device_guid, Dictionary<string, object> device, List<Dictionary<string, object>> deviceDisasters);
    }

    /// <summary>
    /// Sync steps. Each insert adds only missing rows, so a step can be run again.
    /// </summary>
    public interface INiagaraDataSynchronizeRepository : IBackendRepository
    {
        Task InsertNiagaraTagList(List<Device_value> ds, string building);
        Task InsertItemFromNiagara(List<Device_value> ds, string building);
        Task DeviceComparison();
        Task DeviceItemComparison();
        Task InsertBuildingMenu();
        Task InsertSubSystemFloor();
    }
}
