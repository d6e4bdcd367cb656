using Repository.BackendRepository.Interface;
using Repository.Helper;
using Repository.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository.BackendRepository.Implement
{
    public class NiagaraDataSynchronizeRepository : BackendRepository, INiagaraDataSynchronizeRepository
    {
        public NiagaraDataSynchronizeRepository(IDatabaseHelper databaseHelper) : base(databaseHelper)
        {
        }

        public Task InsertNiagaraTagList(List<Device_value> ds, string building) => throw new NotImplementedException();
        public Task InsertItemFromNiagara(List<Device_value> ds, string building) => throw new NotImplementedException();
        public Task DeviceComparison() => throw new NotImplementedException();
        public Task DeviceItemComparison() => throw new NotImplementedException();
        public Task InsertBuildingMenu() => throw new NotImplementedException();
        public Task InsertSubSystemFloor() => throw new NotImplementedException();
    }
}
