/*
 * Generic Dapper data access over any table. Each public method gets its own connection from
 * databaseHelper, builds SQL from a table name, from raw WHERE or ORDER BY text, or from a
 * dictionary of "@column" values, and runs it. Dictionary-based writes get their SQL text from
 * InsertSql or UpdateSql and their values from ToParameters, and both strip the leading '@', so
 * column names and parameter names match. Table names are wrapped in backticks, while sWhere and
 * sOrderBy are inserted as given. Only AddMutiByCustomTable uses a transaction; every other call
 * stands alone.
 */
using Dapper;
using Repository.BaseRepository.Interface;
using Repository.Helper;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.BaseRepository.Implement
{
    public class BaseRepository : IBaseRepository
    {
        /// <summary>
        /// Supplies a fresh connection for each call, and each method disposes it through its using
        /// declaration.
        /// </summary>
        protected readonly IDatabaseHelper databaseHelper;

        public BaseRepository(IDatabaseHelper databaseHelper)
        {
            this.databaseHelper = databaseHelper;
        }

        /// <summary>Parameters from an "@column" dictionary.</summary>
        protected static DynamicParameters ToParameters(Dictionary<string, object> dict)
        {
            var parameters = new DynamicParameters();
            foreach (var pair in dict)
            {
                // TrimStart removes every leading '@', so "@name" and "name" both add parameter
                // name. This matches the "@name" placeholders written by InsertSql and UpdateSql.
                parameters.Add(pair.Key.TrimStart('@'), pair.Value);
            }
            return parameters;
        }

        protected static string InsertSql(Dictionary<string, object> dict, string tableName)
        {
            // Both lists are built from the same key order, so each column lines up with its
            // placeholder. Example: keys "@id", "@name" and table "user" give INSERT INTO `user`
            // (`id`, `name`) VALUES (@id, @name).
            var columns = dict.Keys.Select(k => k.TrimStart('@')).ToList();
            return $"INSERT INTO `{tableName}` ({string.Join(", ", columns.Select(c => $"`{c}`"))}) "
                + $"VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";
        }

        /// <summary>
        /// A call written with SQL and null (GetAllAsync&lt;T&gt;(sql, null)) reaches the table form:
        /// a "table" holding whitespace and no condition is that SQL.
        /// </summary>
        protected static bool IsSql(string tableName, string sWhere)
        {
            // A null second argument binds to the string overload, not the object one. "SELECT *
            // FROM a" contains a space, so it runs as SQL. "user" has none, so it goes through
            // SelectSql and selects all rows.
            return sWhere == null && tableName.Any(char.IsWhiteSpace);
        }

        protected static string SelectSql(string tableName, string sWhere, string sOrderBy, string selCol = "*")
        {
            // selCol goes in unquoted, so callers that pass a column name quote it themselves, as
            // GetOneColAsync does.
            var sql = $"SELECT {selCol} FROM `{tableName}`";
            // A null, empty or whitespace-only condition selects every row.
            if (!string.IsNullOrWhiteSpace(sWhere))
            {
                sql += " WHERE " + sWhere;
            }
            if (!string.IsNullOrWhiteSpace(sOrderBy))
            {
                sql += " ORDER BY " + sOrderBy;
            }
            return sql;
        }

        public async Task<List<T>> GetAllAsync<T>(string sqlString, object param = null)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // ToList reads all rows before the using declaration disposes the connection.
            return (await conn.QueryAsync<T>(sqlString, param)).ToList();
        }

        public async Task<List<T>> GetAllAsync<T>(string tableName, string sWhere, object param = null, string sOrderBy = null)
        {
            if (IsSql(tableName, sWhere))
            {
                // On this path tableName is the whole query and any sOrderBy is not used.
                return await GetAllAsync<T>(tableName, param);
            }
            return await GetAllAsync<T>(SelectSql(tableName, sWhere, sOrderBy), param);
        }

        /// <summary>The first row, or default when there is none (a NULL scalar, too).</summary>
        public async Task<T> GetOneAsync<T>(string sqlString, object param = null)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Value types such as int or bool read the first column of the first row as a scalar,
            // so a COUNT query returns its number. Reference types map the whole first row.
            if (typeof(T).IsValueType)
            {
                return await conn.ExecuteScalarAsync<T>(sqlString, param);
            }
            return await conn.QueryFirstOrDefaultAsync<T>(sqlString, param);
        }

        public async Task<T> GetOneAsync<T>(string tableName, string sWhere, object param = null, string sOrderBy = null)
        {
            if (IsSql(tableName, sWhere))
            {
                return await GetOneAsync<T>(tableName, param);
            }
            return await GetOneAsync<T>(SelectSql(tableName, sWhere, sOrderBy), param);
        }

        public async Task<object> GetOneColAsync(string tableName, string sWhere, string selCol, object param = null)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // selCol is wrapped in backticks, so it must be a single column name, not an
            // expression.
            return await conn.ExecuteScalarAsync<object>(SelectSql(tableName, sWhere, null, $"`{selCol}`"), param);
        }

        public async Task AddOneByCustomTable(Dictionary<string, object> dict, string tableName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            await conn.ExecuteAsync(InsertSql(dict, tableName), ToParameters(dict));
        }

        public async Task<int> AddOneByCustomTableReturnId(Dictionary<string, object> dict, string tableName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // The INSERT returns no rows, so the scalar is the value of SELECT LAST_INSERT_ID().
            // MySQL keeps that value per connection, so both statements run in one command on one
            // connection.
            return await conn.ExecuteScalarAsync<int>(InsertSql(dict, tableName) + "; SELECT LAST_INSERT_ID();", ToParameters(dict));
        }

        public async Task AddMutiByCustomTable(List<Dictionary<string, object>> dicts, string tableName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // The connection is opened here because a transaction needs an open connection, and
            // all inserts must share it.
            await conn.OpenAsync();
            using var transaction = await conn.BeginTransactionAsync();
            foreach (var dict in dicts)
            {
                await conn.ExecuteAsync(InsertSql(dict, tableName), ToParameters(dict), transaction);
            }
            // If any insert throws, the commit is skipped and disposing the transaction rolls back
            // every row of the batch.
            await transaction.CommitAsync();
        }

        public async Task UpdateOneByCustomTable(Dictionary<string, object> dict, string tableName, string sWhere)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            await conn.ExecuteAsync(UpdateSql(dict, tableName, sWhere), ToParameters(dict));
        }

        protected static string UpdateSql(Dictionary<string, object> dict, string tableName, string sWhere)
        {
            // Every key becomes a SET column. Parameters used in sWhere must also be dictionary
            // keys, since ToParameters adds only those. Example: {"@name": "x"}, table "user" and
            // sWhere "id = 5" give UPDATE `user` SET `name` = @name WHERE id = 5.
            var sets = dict.Keys.Select(k => k.TrimStart('@')).Select(c => $"`{c}` = @{c}");
            return $"UPDATE `{tableName}` SET {string.Join(", ", sets)} WHERE {sWhere}";
        }

        /// <summary>Soft delete: the row stays, marked deleted = 1.</summary>
        public async Task DeleteOne(string guid, string tableName, string idName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Needs a deleted column in the table. The row still matches later reads unless their
            // condition excludes deleted = 1.
            await conn.ExecuteAsync($"UPDATE `{tableName}` SET deleted = 1 WHERE `{idName}` = @Guid", new { Guid = guid });
        }

        public async Task PurgeOneAsync(string guid, string tableName, string idName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Removes the row itself, unlike DeleteOne.
            await conn.ExecuteAsync($"DELETE FROM `{tableName}` WHERE `{idName}` = @Guid", new { Guid = guid });
        }

        public async Task PurgeOneByGuidWithCustomDBNameAndTable(string tableName, string sWhere)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // sWhere is the whole condition and no parameters are passed.
            await conn.ExecuteAsync($"DELETE FROM `{tableName}` WHERE {sWhere}");
        }

        public async Task ExecuteSql(string sql, object param = null)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            await conn.ExecuteAsync(sql, param);
        }

        /// <summary>The highest priority in the table (0 when it has none); callers add one.</summary>
        public async Task<int> GetCurrentPriority(string tableName, string sWhere = null, object param = null)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // MAX over no matching rows is NULL, which reads as a null int? and becomes 0.
            // Example: priorities 1, 4 and 2 give 4.
            return await conn.ExecuteScalarAsync<int?>(SelectSql(tableName, sWhere, null, "MAX(priority)"), param) ?? 0;
        }

        public async Task TruncateTable(string tableName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Empties the whole table.
            await conn.ExecuteAsync($"TRUNCATE TABLE `{tableName}`");
        }

        public async Task<bool> HasExistsWithGuid(string guid, string tableName, string idName)
        {
            using DbConnection conn = databaseHelper.GetConnection();
            // Counts soft-deleted rows too, since there is no filter on deleted.
            return await conn.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM `{tableName}` WHERE `{idName}` = @Guid", new { Guid = guid }) > 0;
        }
    }
}
