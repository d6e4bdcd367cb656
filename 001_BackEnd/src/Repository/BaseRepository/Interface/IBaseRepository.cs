/*
 * Contract for data access over any table. Reads return lists, a single row or scalar, or one
 * column's value; writes insert, update, soft delete or remove rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Repository.BaseRepository.Interface
{
    /// <summary>
    /// Reads and writes any table. Dictionary keys are "@column" (the parameter names of the SQL).
    /// </summary>
    public interface IBaseRepository
    {
        Task<List<T>> GetAllAsync<T>(string sqlString, object param = null);
        /// <summary>
        /// A call whose second argument is null binds here rather than to the object overload
        /// above.
        /// </summary>
        Task<List<T>> GetAllAsync<T>(string tableName, string sWhere, object param = null, string sOrderBy = null);
        Task<T> GetOneAsync<T>(string sqlString, object param = null);
        Task<T> GetOneAsync<T>(string tableName, string sWhere, object param = null, string sOrderBy = null);
        /// <summary>
        /// Returns the first column of the first matching row.
        /// </summary>
        Task<object> GetOneColAsync(string tableName, string sWhere, string selCol, object param = null);
        Task AddOneByCustomTable(Dictionary<string, object> dict, string tableName);
        Task<int> AddOneByCustomTableReturnId(Dictionary<string, object> dict, string tableName);
        Task AddMutiByCustomTable(List<Dictionary<string, object>> dicts, string tableName);
        Task UpdateOneByCustomTable(Dictionary<string, object> dict, string tableName, string sWhere);
        Task DeleteOne(string guid, string tableName, string idName);
        Task PurgeOneAsync(string guid, string tableName, string idName);
        /// <summary>
        /// Takes only a table and a raw condition with no parameters.
        /// </summary>
        Task PurgeOneByGuidWithCustomDBNameAndTable(string tableName, string sWhere);
        Task ExecuteSql(string sql, object param = null);
        Task<int> GetCurrentPriority(string tableName, string sWhere = null, object param = null);
        Task TruncateTable(string tableName);
        Task<bool> HasExistsWithGuid(string guid, string tableName, string idName);
    }
}
