/*
 * Wraps the player data table API: it builds create, read, update, delete and transaction requests
 * and sends them either synchronously or through coroutines. It also compresses and decompresses
 * selected columns along the way. The set of compressed columns for each table is fetched from the
 * server into GetColumnInPlayerTable, and isV1 records that a fetch succeeded so later calls skip
 * it. Writes clone the caller's Param, make sure that map is loaded, compress the listed columns
 * on the clone and then send. Reads send first, then load the map and rewrite the response JSON
 * with decompressed values. Asynchronous variants are coroutines that wait on a reused isDone flag
 * between steps, and they run compression or decompression work through SendTask.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using BackEnd;
using BackEnd.Game.PlayerData;
using System;
using LitJson;
using Newtonsoft.Json;

namespace BackEnd.Functions
{
    public partial class PlayerTable : Utils.Singleton<PlayerTable>
    {
        #region 압축 컬럼 정보

        private string[] PartiDataColumns = { "M", "L", "S" };

        /// <summary>
        /// 테이블별 압축 컬럼 목록
        /// </summary>

        private Dictionary<string, HashSet<string>> GetColumnInPlayerTable =
            new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// 압축 컬럼 목록 로드 여부
        /// </summary>

        private bool isV1 = false;

        /// <summary>
        /// Format string used by OwnerInDateCondition; the doubled braces are literal braces for
        /// string.Format, and the single {0} receives the owner value.
        /// </summary>
        private static readonly string WHERE_OWNNER_INDATA_FORMAT = "where={{\"owner_inDate\":{{\"operator\":\"EQ\",\"value\":\"{0}\"}}}}";

        /// <summary>
        /// Filter with no conditions, used by the GetAllData and GetMyData overloads that take no
        /// inDate; after percent-encoding in MakeGetDataRequest it goes out as where=%7b%7d.
        /// </summary>
        private readonly string WHERE_EMPTY = "where={}";

        /// <summary>
        /// Completion callback of EnsureTableListLoaded: null means the compressed-column map is
        /// ready, and any other value is the failure to hand on to the caller.
        /// </summary>
        internal delegate void TableSetupCallback(BackendReturnObject errorBro);

        internal bool HasTable(string tableName)
        {
            // Returns true only for tables that a loaded table list put into the map. Until a load
            // has filled the map it returns false, so a compressed table would look uncompressed;
            // every caller therefore loads the list before asking.
            return GetColumnInPlayerTable.ContainsKey(tableName);
        }

        /// <summary>
        /// Runs TryCompressColumns on param through SendTask and then calls callback with the
        /// captured error, which stays null when compression succeeded. param is changed in place,
        /// so callers pass a clone; CreateData_V2_Coroutine uses the null or non-null result to
        /// decide whether to send.
        /// </summary>
        internal void LoadTableAndNotify(string tableName, Param param, Action<BackendReturnObject> callback)
        {
            // Shared by both lambdas: the work lambda fills it through the out parameter and the
            // completion lambda reads it, so its value is only meaningful once the completion
            // runs.
            BackendReturnObject errorBro = null;
            Backend.GetRequestSender().SendTask(() => TryCompressColumns(tableName, param, out errorBro), () => callback(errorBro));
        }

        /// <summary>
        /// Replaces each compressed column that param contains with its compressed string and
        /// leaves other keys alone. tableName must already be in GetColumnInPlayerTable; otherwise
        /// the dictionary lookup throws and is reported like any other failure. On failure it
        /// returns false with a 400 errorBro whose message ends in " in &lt;table&gt; table", and
        /// columns converted before the failure stay converted.
        /// </summary>
        internal bool TryCompressColumns(string tableName, Param param, out BackendReturnObject errorBro)
        {
            errorBro = null;
            bool isSuccess = false;

            try
            {
                // Enumerates the table's column set, not param, so assigning into param inside the
                // loop does not disturb the enumeration. Columns absent from param are skipped, so
                // a partial update compresses only the columns it actually sends.
                foreach (string column in GetColumnInPlayerTable[tableName].Where(column => param.ContainsKey(column)))
                {
                    string value = string.Empty;

                    // Lists and dictionaries are turned into JSON text with Newtonsoft so their
                    // structure survives; DecompressColumns later parses text that starts with [
                    // or { back into JSON.
                    if (param[column] is ICollection || param[column] is IDictionary)
                    {
                        value = JsonConvert.SerializeObject(param[column]);
                    }
                    else
                    {
                        // Scalars use their ToString form, so 59000 becomes "59000". After
                        // decompression DecompressColumns stores such values back as strings, not
                        // numbers.
                        value = param[column].ToString();
                    }

                    // Overwrites the original value with the compressor's output string; this is
                    // why every caller hands in a Clone() of its Param instead of the Param
                    // itself.
                    param[column] = CompressionHelpers.Compressor.Instance.Compress(value);
                }

                isSuccess = true;
            }
            catch (Exception e)
            {
                // A null column value ends up here as a NullReferenceException from ToString, and
                // an unknown tableName ends up here as a KeyNotFoundException; both become this
                // 400 result.
                errorBro = new BackendReturnObject();
                errorBro.StatusCode = 400;
                errorBro.ErrorCode = "Exception";
                errorBro.Message = e.Message + " in " + tableName + " table";
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Rewrites a transaction-read result in place. tables[i] names the table behind the i-th
        /// entry of the Responses array, so the list must follow the order of the transaction
        /// items. Entries for tables without compressed columns are left as they are. On any
        /// exception the result becomes a 400 CompressionError and its return value is cleared.
        /// </summary>
        internal void DecompressResponses(List<string> tables, BackendReturnObject bro)
        {
            try
            {
                // Works on the unmarshalled form of the response; that form is written back into
                // bro only when at least one entry was changed.
                JsonData json = bro.GetUnmarshalledJson();
                bool isDecompressed = false;

                for (int i = 0; i < tables.Count; i++)
                {
                    if (HasTable(tables[i]))
                    {
                        // Pairs tables[i] with Responses[i] by index; if Responses is shorter than
                        // the table list, the lookup throws and the whole result is reported as a
                        // CompressionError.
                        DecompressColumns(tables[i], json["Responses"][i]);
                        isDecompressed = true;
                    }
                }

                // When no listed table has compressed columns, the original return value is kept
                // untouched and the JSON is not reserialized.
                if (isDecompressed)
                {
                    string result = Regex.Replace(json.ToJson(), "\\\\u(?<Value>[a-zA-Z0-9]{4})", UnescapeUnicode);
                    bro.SetReturnValue(result);
                }
            }
            catch (Exception e)
            {
                // Failures leave bro marked as a 400 CompressionError carrying the exception
                // message and no return value, so callers see an error rather than partly
                // decompressed data.
                bro.StatusCode = 400;
                bro.ErrorCode = "CompressionError";
                bro.Message = e.Message;
                bro.ClearReturnValue();
            }
        }

        /// <summary>
        /// Runs DecompressResponses through SendTask and calls callback afterwards. bro is modified
        /// in place, so the caller reads the outcome from the same object it passed in.
        /// </summary>
        internal void DecompressResponsesWhenReady(List<string> tables, BackendReturnObject bro, Action callback)
        {
            Backend.GetRequestSender().SendTask(() => DecompressResponses(tables, bro), callback);
        }

        /// <summary>
        /// Asynchronous form of DecompressRows; the callback receives the same bro that was
        /// modified in place, whether decompression succeeded or became a CompressionError.
        /// </summary>
        internal void DecompressRowsAsync(string tableName, BackendReturnObject bro, Action<BackendReturnObject> callback)
        {
            Backend.GetRequestSender().SendTask(() => DecompressRows(tableName, bro), () => callback(bro));
        }

        /// <summary>
        /// Handles a read response that carries either one object under "row" or an array under
        /// "rows"; any other shape throws and becomes a CompressionError. After decompression the
        /// paging keys are copied in, and the unmarshalled JSON replaces bro's return value.
        /// </summary>
        internal void DecompressRows(string tableName, BackendReturnObject bro)
        {
            try
            {
                // The raw JSON is read only to supply the firstKey and LastEvaluatedKey values
                // that are copied below.
                JsonData json = bro.GetJson();
                JsonData unmarshalledJson = bro.GetUnmarshalledJson();

                if (unmarshalledJson.ContainsKey("row"))
                {
                    DecompressColumns(tableName, unmarshalledJson["row"]);
                }
                else if (unmarshalledJson.ContainsKey("rows"))
                {
                    // Each row object is modified in place; an empty array has nothing to
                    // decompress, but the result is still rewritten and stored.
                    foreach (JsonData row in (IEnumerable)unmarshalledJson["rows"])
                    {
                        DecompressColumns(tableName, row);
                    }
                }
                else
                {
                    throw new Exception("row or rows not found");
                }

                // Copies the paging keys from the raw JSON into the rewritten result so that
                // callers still find them after SetReturnValue; a key missing from the response is
                // simply not copied.
                CopyKey(json, unmarshalledJson, "firstKey");
                CopyKey(json, unmarshalledJson, "LastEvaluatedKey");

                string result = Regex.Replace(unmarshalledJson.ToJson(), "\\\\u(?<Value>[a-zA-Z0-9]{4})", UnescapeUnicode);
                bro.SetReturnValue(result);
            }
            catch (Exception e)
            {
                bro.StatusCode = 400;
                bro.ErrorCode = "CompressionError";
                bro.Message = e.Message;
                bro.ClearReturnValue();
            }
        }

        private static string UnescapeUnicode(Match match)
        {
            // Reads the four captured characters as a hexadecimal code unit and returns that one
            // character, so "0041" gives "A". A surrogate pair arrives as two escapes and is
            // rebuilt as two adjacent chars.
            return ((char)int.Parse(match.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
        }

        private static void CopyKey(JsonData source, JsonData target, string key)
        {
            // Assigns source[key] onto target only when the source has it, so a missing key is
            // neither added nor set to null.
            if (source.ContainsKey(key))
            {
                target[key] = source[key];
            }
        }

        /// <summary>
        /// Replaces each compressed column in row with its decompressed value. The loop runs over
        /// the table's column set, so assigning into row inside it is allowed. Columns the row
        /// lacks, for example because a select list left them out, are skipped.
        /// </summary>
        private void DecompressColumns(string tableName, JsonData row)
        {
            foreach (string column in GetColumnInPlayerTable[tableName].Where(column => row.ContainsKey(column)))
            {
                // A value that reads as true, in either capitalisation, is left as it is and is
                // never passed to Decompress.
                if (row[column].ToString() == "true" || row[column].ToString() == "True")
                {
                    continue;
                }

                // The stored value is taken as text via ToString and decompressed into the string
                // that TryCompressColumns built before compressing.
                string value = CompressionHelpers.Compressor.Instance.Decompress(row[column].ToString());

                // Text starting with [ or { is parsed as JSON, which restores lists and
                // dictionaries. Anything else, numbers included, stays a string, so a compressed
                // 59000 comes back as "59000".
                if (value.StartsWith("[") || value.StartsWith("{"))
                {
                    JsonData parsed = JsonMapper.ToObject(value);
                    // The parsed value is serialized and parsed a second time, so row receives a
                    // freshly built JsonData tree.
                    row[column] = JsonMapper.ToObject(parsed.ToJson());
                }
                else
                {
                    row[column] = value;
                }
            }
        }

        internal BackendReturnObject RequestTableList()
        {
            // Synchronously fetches the tables that have compressed columns and the names of those
            // columns; TryLoadTableList parses the response.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetCompressTableList, null), true);
        }

        internal void RequestTableListAsync(Backend.BackendCallback<BackendReturnObject> callback)
        {
            // Asynchronous form of RequestTableList, consumed by EnsureTableListLoaded.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetCompressTableList, null), callback, true);
        }

        /// <summary>
        /// Asynchronously fills GetColumnInPlayerTable unless isV1 shows it is already filled, then
        /// reports through callback. It passes null on success or when already loaded, the server
        /// response when the request failed, or a 400 Exception result when the response could not
        /// be parsed. The coroutines in this class wait for this before calling HasTable.
        /// </summary>
        internal void EnsureTableListLoaded(TableSetupCallback callback)
        {
            // After one successful load, later calls return at once without a request, so the map
            // is not refreshed by this method.
            if (isV1)
            {
                callback(null);
                return;
            }

            RequestTableListAsync(bro =>
            {
                // A failed request leaves isV1 false, so the next caller tries again; the failed
                // response is passed on unchanged.
                if (!bro.IsSuccess())
                {
                    callback(bro);
                    return;
                }

                try
                {
                    // Expects a "tables" array whose items carry "tableName" and a
                    // "compressColumns" array; a missing or differently shaped field throws and
                    // lands in the catch below.
                    JsonData json = bro.GetJson();

                    foreach (JsonData table in (IEnumerable)json["tables"])
                    {
                        // A HashSet drops duplicate column names, so a column listed twice is
                        // still compressed only once.
                        HashSet<string> columns = new HashSet<string>();

                        foreach (JsonData column in (IEnumerable)table["compressColumns"])
                        {
                            columns.Add(column.ToString());
                        }

                        // Replacing an existing entry instead of calling Add keeps a reload from
                        // throwing a duplicate-key exception when an earlier partial load already
                        // stored the table.
                        if (GetColumnInPlayerTable.ContainsKey(table["tableName"].ToString()))
                        {
                            GetColumnInPlayerTable[table["tableName"].ToString()] = columns;
                        }
                        else
                        {
                            GetColumnInPlayerTable.Add(table["tableName"].ToString(), columns);
                        }
                    }

                    // Set only after every table has been stored; an exception part-way through
                    // leaves isV1 false while the tables stored before it stay in the map.
                    isV1 = true;
                    callback(null);
                }
                catch (Exception e)
                {
                    // Parse failures come back as a 400 Exception result, and isV1 stays false, so
                    // the next call requests the list again.
                    callback(new BackendReturnObject { StatusCode = 400, ErrorCode = "Exception", Message = e.Message });
                }
            });
        }

        /// <summary>
        /// Blocking counterpart of EnsureTableListLoaded, used by the synchronous write, read and
        /// transaction methods. It returns isV1: true when the map is loaded or was already loaded,
        /// and false with errorBro describing the failure. On success errorBro also holds the
        /// server response, but callers only read it when the result is false.
        /// </summary>
        internal bool TryLoadTableList(out BackendReturnObject errorBro)
        {
            errorBro = null;

            if (isV1)
            {
                return true;
            }

            try
            {
                BackendReturnObject bro = RequestTableList();
                // Assigned before parsing so that a failed request hands the server's own error
                // object back to the caller.
                errorBro = bro;

                if (bro.IsSuccess())
                {
                    JsonData json = bro.GetJson();

                    // Same parse as in EnsureTableListLoaded: each table's compressColumns are
                    // collected into a set and stored under its tableName, replacing any earlier
                    // entry.
                    foreach (JsonData table in (IEnumerable)json["tables"])
                    {
                        HashSet<string> columns = new HashSet<string>();

                        foreach (JsonData column in (IEnumerable)table["compressColumns"])
                        {
                            columns.Add(column.ToString());
                        }

                        if (GetColumnInPlayerTable.ContainsKey(table["tableName"].ToString()))
                        {
                            GetColumnInPlayerTable[table["tableName"].ToString()] = columns;
                        }
                        else
                        {
                            GetColumnInPlayerTable.Add(table["tableName"].ToString(), columns);
                        }
                    }

                    // Marks the map as loaded, so later calls return immediately without
                    // contacting the server.
                    isV1 = true;
                }
                else
                {
                    // A failed request makes the method report false; callers then return
                    // errorBro, which is the server response, as their own result.
                    isV1 = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the request or from parsing become a 400 Exception result, and
                // isV1 is forced false so the next call retries.
                errorBro = new BackendReturnObject();
                errorBro.StatusCode = 400;
                errorBro.ErrorCode = "Exception";
                errorBro.Message = e.Message;
                isV1 = false;
            }

            return isV1;
        }

        #endregion

        #region 테이블 목록 조회

        /// <summary>
        /// One entry of the table listing returned by GetAllTableList, filled by
        /// BackendTableInfoReturnObject.GetReturnValueByTableItemList.
        /// </summary>
        public class BackendTableInfoItem
        {
            /// <summary>
            /// 테이블명
            /// </summary>
            public string tableName;

            /// <summary>
            /// 테이블 설명
            /// </summary>
            public string tableExplaination;

            /// <summary>
            /// 테이블 검수 상태
            /// </summary>
            public bool isChecked;

            /// <summary>
            /// 스키마 존재 여부
            /// </summary>
            public bool hasSchema;

            public override string ToString()
            {
                // Produces four newline-terminated lines. A checked table "score" with an empty
                // description and no schema prints as tableName : score, tableExplaination : ,
                // isChecked : True, hasSchema : False; string.Format writes the booleans as True
                // or False.
                return "tableName : " + tableName + "\n"
                       + "tableExplaination : " + tableExplaination + "\n"
                       + string.Format("isChecked : {0}\n", isChecked)
                       + string.Format("hasSchema : {0}\n", hasSchema)
                       ;
            }
        }

        /// <summary>
        /// Result type of GetAllTableList, adding a helper that turns the JSON "tables" array into
        /// BackendTableInfoItem objects.
        /// </summary>
        public class BackendTableInfoReturnObject : BackendReturnObject
        {
            /// <summary>
            /// GetTableList 함수의 후처리로 BackendTableInfoItem을 리스트화하여 리턴하는 함수입니다.
            /// </summary>
            public List<BackendTableInfoItem> GetReturnValueByTableItemList()
            {
                // The method always returns a list: it is empty for a failed request and may be
                // partial if an entry is malformed.
                List<BackendTableInfoItem> outItem = new List<BackendTableInfoItem>();

                try
                {
                    // A failed request yields an empty list rather than an exception, so callers
                    // must check IsSuccess on the object itself to tell a failure from a real
                    // empty listing.
                    if (IsSuccess() == false)
                    {
                        return outItem;
                    }

                    JsonData jo = GetJson()["tables"];

                    for (int i = 0; i < jo.Count; i++)
                    {
                        BackendTableInfoItem item = new BackendTableInfoItem();

                        // Each entry must carry all four fields; a missing one throws, the error
                        // is logged, and the items parsed so far are returned.
                        item.tableName = jo[i]["tableName"].ToString();
                        item.tableExplaination = jo[i]["tableExplaination"].ToString();
                        // bool.Parse accepts true or false in any letter case; any other text
                        // throws and stops parsing at this entry.
                        item.isChecked = bool.Parse(jo[i]["isChecked"].ToString());
                        item.hasSchema = bool.Parse(jo[i]["hasSchema"].ToString());

                        outItem.Add(item);
                    }
                }
                catch (Exception e)
                {
                    DebugLogging.Logger.LogErrorMessage("GetAllTableList : " + e.Message);
                }

                return outItem;
            }
        }

        #endregion

        #region CreateData

        /// <summary>
        /// 유저가 가진 유저 데이터 테이블에 유저의 단일 혹은 다수의 데이터를 생성하는 기능
        ///
        /// 유저 UID는 서버에서 자동으로 참조하여,
        /// 유저 UID를 가진 유저 데이터 테이블에 데이터를 생성합니다.
        ///
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">
        ///
        /// 생성할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        /// 중첩된 JSON 형식의 데이터 삽입이 가능합니다.
        ///
        /// ex) Param param = new Param();
        ///     param.Add("item_code", "M107");
        ///     param.Add("item_name", "철권 정가게임");
        ///     param.Add("console", "PS3");
        ///     param.Add("price", 59000);
        ///     param.Add("purchase_date", DateTime.UtcNow.ToString("o"));
        ///
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","앵귀부엉")
        ///                     );
        ///
        ///
        /// </param>
        /// <returns>유저 데이터 삽입 결과</returns>
        ///
        public BackendReturnObject CreateData(string tableName)
        {
            // Creates a row with no columns by sending an empty Param through the full synchronous
            // CreateData path.
            return CreateData(tableName, new Param());
        }

        /// <summary>
        /// Synchronous create. It clones param, wraps it with the table name, makes sure the
        /// compressed-column map is loaded, compresses the listed columns on the clone and sends
        /// the result to the CreateData endpoint. If loading the map or compressing fails, that
        /// error is returned and no create request is sent.
        /// </summary>
        public BackendReturnObject CreateData(string tableName, Param param)
        {
            Param paramBody = new Param();
            // Compression rewrites values in place, so it is applied to the Clone() result rather
            // than to the caller's Param.
            Param body = (Param)param.Clone();

            paramBody.Add("tableName", tableName);
            paramBody.Add("params", body);

            BackendReturnObject v1BRO;
            // The map has to be loaded before HasTable is meaningful; otherwise a compressed table
            // would look uncompressed and its values would go out without compression.
            if (!TryLoadTableList(out v1BRO))
                return v1BRO;

            // Tables without compressed columns skip this step, and their values are sent
            // unchanged.
            if (HasTable(tableName))
            {
                BackendReturnObject BackendReturnObject;
                if (!TryCompressColumns(tableName, body, out BackendReturnObject))
                    return BackendReturnObject;
            }

            // The request body is paramBody's SortedList, which holds the table name and the
            // params.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(Api.EndpointRegistry.CreateData, paramBody.GetValue(), null), true);
        }


        /// <summary>
        /// 유저가 가진 유저 데이터 테이블에 유저의 단일 혹은 다수의 데이터를 생성하는 기능
        ///
        /// 유저 UID는 서버에서 자동으로 참조하여,
        /// 유저 UID를 가진 유저 데이터 테이블에 데이터를 생성합니다.
        ///
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">
        ///
        /// 생성할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        /// 중첩된 JSON 형식의 데이터 삽입이 가능합니다.
        ///
        /// ex) Param param = new Param();
        ///     param.Add("item_code", "M107");
        ///     param.Add("item_name", "철권 정가게임");
        ///     param.Add("console", "PS3");
        ///     param.Add("price", 59000);
        ///     param.Add("purchase_date", DateTime.UtcNow.ToString("o"));
        ///
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","앵귀부엉")
        ///                     );
        ///
        ///
        /// </param>
        /// <param name="backendCallback">비동기 방식 결과값</param>
        public void CreateData(string tableName, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // paramBody starts empty; CreateData_V2_Coroutine adds tableName and params to it
            // before sending.
            Param paramBody = new Param();

            // Uses the same coroutine as the asynchronous update methods; only the endpoint passed
            // in differs.
            StartOperationCoroutine(Api.EndpointRegistry.CreateData, tableName, paramBody, param, backendCallback);
        }

        public void CreateData(string tableName, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Asynchronous create of a row with no columns.
            CreateData(tableName, new Param(), backendCallback);
        }

        #endregion

        #region DeleteV2

        /// <summary>
        /// Adds tableName to the already-filled paramBody and sends it to the DeleteData endpoint
        /// synchronously. Deletes carry no column values, so the compressed-column map is not
        /// consulted.
        /// </summary>
        private BackendReturnObject _DELETEv2(string tableName, Param paramBody)
        {
            paramBody.Add("tableName", tableName);
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(Api.EndpointRegistry.DeleteData, paramBody.GetValue(), null), true);
        }

        /// <summary>
        /// Same request as the synchronous form; the result is delivered to callback when the
        /// response arrives.
        /// </summary>
        private void _DELETEv2(string tableName, Param paramBody, Backend.BackendCallback<BackendReturnObject> callback)
        {
            paramBody.Add("tableName", tableName);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(Api.EndpointRegistry.DeleteData, paramBody.GetValue(), null), callback, true);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의 in_date값</param>
        /// <returns>유저 데이터 삭제 결과</returns>
        public BackendReturnObject DeleteMyData(string tableName, string inDate)
        {
            // Identifies the row by its inDate together with the signed-in player's
            // Backend.PlayerInDate as owner, which is the same request shape DeleteOtherData uses.
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", Backend.PlayerInDate);

            return _DELETEv2(tableName, paramBody);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의 in_date값</param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void DeleteMyData(string tableName, string inDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", Backend.PlayerInDate);

            _DELETEv2(tableName, paramBody, callback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <returns>유저 데이터 삭제 결과</returns>
        public BackendReturnObject DeleteMyLatestData(string tableName)
        {
            Param paramBody = new Param();
            // Instead of a row inDate, sends a where filter on owner_inDate equal to the current
            // player, built by MyLatestData.
            paramBody.Add("where", MyLatestData());

            return _DELETEv2(tableName, paramBody);
        }


        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void DeleteMyLatestData(string tableName, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            // Same owner_inDate filter as the synchronous form, sent asynchronously.
            paramBody.Add("where", MyLatestData());

            _DELETEv2(tableName, paramBody, callback);
        }


        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의 in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의 Owner in_date값</param>
        /// <returns>유저 데이터 삭제 결과</returns>
        public BackendReturnObject DeleteOtherData(string tableName, string inDate, string ownerInDate)
        {
            // Targets a row of any owner through its inDate and ownerInDate pair, sent as given.
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);

            return _DELETEv2(tableName, paramBody);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터를 삭제하는 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의 in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의  Owner in_date값</param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void DeleteOtherData(string tableName, string inDate, string ownerInDate, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);

            _DELETEv2(tableName, paramBody, callback);
        }
        #endregion

        #region GetTableList
        public BackendTableInfoReturnObject GetAllTableList()
        {
            // Requests the listing of all tables; the result can be turned into items with
            // GetReturnValueByTableItemList.
            return Backend.GetRequestSender().SendRequest<BackendTableInfoReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetAllTableList, null), true);
        }

        public void GetAllTableList(Backend.BackendCallback<BackendTableInfoReturnObject> callback)
        {
            // Asynchronous form; the callback receives the typed BackendTableInfoReturnObject.
            Backend.GetRequestSender().SendRequestAsync<BackendTableInfoReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedRequest(Api.EndpointRegistry.GetAllTableList, null), callback, true);
        }

        #endregion

        #region GetData

        /// <summary>
        /// Query condition that selects a single row by its inDate; an empty value is rejected when
        /// the query string is built, not when the object is created.
        /// </summary>
        private class InDateCondition : TableCondition
        {
            private string inDate;

            internal InDateCondition(string inDate)
            {
                this.inDate = string.Empty;
                this.inDate = inDate;
            }

            internal override string BuildConditionString()
            {
                if (string.IsNullOrEmpty(inDate))
                {
                    throw new Exception("inDate is null or empty");
                }

                // Produces, for example, inDate=abc. This takes the place of the where= part of
                // the query, and MakeGetDataRequest appends &limit and the rest after it.
                return "inDate=" + inDate;
            }
        }

        /// <summary>
        /// Query condition that selects all rows of one owner, expressed as a JSON where filter on
        /// owner_inDate.
        /// </summary>
        private class OwnerInDateCondition : TableCondition
        {
            private string ownerInDate;

            internal OwnerInDateCondition(string ownerInDate)
            {
                this.ownerInDate = string.Empty;
                this.ownerInDate = ownerInDate;
            }

            internal override string BuildConditionString()
            {
                if (string.IsNullOrEmpty(ownerInDate))
                {
                    throw new Exception("ownerInDate is null or empty");
                }

                // For ownerInDate "abc" this gives
                // where={"owner_inDate":{"operator":"EQ","value":"abc"}}; its braces and quotes
                // are percent-encoded later in MakeGetDataRequest.
                return string.Format(WHERE_OWNNER_INDATA_FORMAT, ownerInDate);
            }
        }

        /// <summary>
        /// Query condition for one row of a given owner; both parts must be non-empty, or
        /// BuildConditionString throws.
        /// </summary>
        private class InDateAndOwnerCondition : TableCondition
        {
            private string inDate;
            private string ownerInDate;

            internal InDateAndOwnerCondition(string inDate, string ownerInDate)
            {
                this.inDate = string.Empty;
                this.ownerInDate = string.Empty;

                this.inDate = inDate;
                this.ownerInDate = ownerInDate;
            }

            internal override string BuildConditionString()
            {
                if (string.IsNullOrEmpty(inDate))
                {
                    throw new Exception("inDate is null or empty");
                }

                if (string.IsNullOrEmpty(ownerInDate))
                {
                    throw new Exception("ownerInDate is null or empty");
                }

                // Produces, for example, inDate=a&ownerInDate=b as plain query parameters rather
                // than a where filter.
                return "inDate=" + inDate + "&ownerInDate=" + ownerInDate;
            }
        }

        /// <summary>
        /// Base of the three query conditions. RuntimeGetData calls BuildConditionString and turns
        /// any exception it throws into a 400 BadRequestException result.
        /// </summary>
        private abstract class TableCondition
        {
            internal abstract string BuildConditionString();
        }

        /// <summary>
        /// Builds a where filter matching rows whose owner_inDate equals the signed-in player's
        /// Backend.PlayerInDate. The delete and update methods that take no row inDate use it.
        /// </summary>
        private SortedList MyLatestData()
        {
            Where where = new Where();
            where.Equal("owner_inDate", Backend.PlayerInDate);
            return where.GetValue();
        }

        public BackendReturnObject GetAllData(string tableName)
        {
            // Default read of any owner's rows: empty filter, up to 10 rows, descending order and
            // OTHER mode, so the order parameter is included in the query.
            return GetData(tableName, WHERE_EMPTY, null, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// The caller's limit is clamped by MakeGetDataRequest into the range 1 to 100.
        /// </summary>
        public BackendReturnObject GetAllData(string tableName, int limit)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, int limit, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, null, tableSortOrder, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, null, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// firstKey continues from an earlier page; MakeGetDataRequest appends its FirstKeyString
        /// as the firstKey parameter.
        /// </summary>
        public BackendReturnObject GetAllData(string tableName, int limit, FirstKey firstKey)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, int limit, FirstKey firstKey, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, firstKey, tableSortOrder, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, firstKey, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// select narrows the returned columns; compressed columns left out of the selection are
        /// absent from the rows and are skipped during decompression.
        /// </summary>
        public BackendReturnObject GetAllData(string tableName, string[] select)
        {
            return GetData(tableName, WHERE_EMPTY, select, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, string[] select, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, string[] select, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, null, tableSortOrder, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, null, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit, FirstKey firstKey)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, string[] select, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, firstKey, tableSortOrder, OwnershipMode.OTHER);
        }

        public void GetAllData(string tableName, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, firstKey, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// My Table의 테이블 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetMyData(string tableName, string inDate)
        {
            // Reads one of the player's own rows by inDate with limit 1. RuntimeGetData turns an
            // empty inDate into a 400 result instead of an exception.
            return RuntimeGetData(tableName, new InDateCondition(inDate), null, 1, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        /// <summary>
        /// My Table의 테이블 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetMyData(string tableName, string inDate, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Asynchronous form; an empty inDate is reported through backendCallback and no
            // request is started.
            RuntimeGetData(tableName, new InDateCondition(inDate), null, 1, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        /// <summary>
        /// My Table의 테이블 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="select">컬럼 조회</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetMyData(string tableName, string inDate, string[] select)
        {
            return RuntimeGetData(tableName, new InDateCondition(inDate), select, 1, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        /// <summary>
        /// My Table의 테이블 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="select">컬럼 조회</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetMyData(string tableName, string inDate, string[] select, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new InDateCondition(inDate), select, 1, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        /// <summary>
        /// My Table의 last 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetMyData(string tableName)
        {
            // Without an inDate this reads the player's own rows with an empty filter, up to 10 at
            // a time, through the GetMyData endpoint.
            return GetData(tableName, WHERE_EMPTY, null, 10, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, 10, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, int limit)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        /// <summary>
        /// In MY mode MakeGetDataRequest appends no order parameter, so tableSortOrder does not
        /// appear in the query string built for this overload.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, int limit, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, null, tableSortOrder, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, null, tableSortOrder, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, int limit, FirstKey firstKey)
        {
            return GetData(tableName, WHERE_EMPTY, null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, string[] select)
        {
            return GetData(tableName, WHERE_EMPTY, select, 10, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, string[] select, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, 10, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, null, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, string[] select, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, null, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, null, tableSortOrder, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, null, tableSortOrder, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit, FirstKey firstKey)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, string[] select, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.MY, backendCallback);
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder)
        {
            return GetData(tableName, WHERE_EMPTY, select, limit, firstKey, tableSortOrder, OwnershipMode.MY);
        }

        public void GetMyData(string tableName, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            GetData(tableName, WHERE_EMPTY, select, limit, firstKey, tableSortOrder, OwnershipMode.MY, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 단일 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string inDate, string ownerInDate)
        {
            // Reads one row identified by both inDate and ownerInDate; if either is null or empty,
            // the result is a 400 BadRequestException and nothing is sent.
            return RuntimeGetData(tableName, new InDateAndOwnerCondition(inDate, ownerInDate), null, 1, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 단일 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string inDate, string ownerInDate, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new InDateAndOwnerCondition(inDate, ownerInDate), null, 1, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 단일 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="select">컬럼 조회</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string inDate, string ownerInDate, string[] select)
        {
            return RuntimeGetData(tableName, new InDateAndOwnerCondition(inDate, ownerInDate), select, 1, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 단일 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="inDate">indate</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="select">컬럼 조회</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string inDate, string ownerInDate, string[] select, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new InDateAndOwnerCondition(inDate, ownerInDate), select, 1, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate)
        {
            // Reads up to 10 rows owned by ownerInDate through the JSON where filter built by
            // OwnerInDateCondition.
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="select">컬럼 조회</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, string[] select)
        {
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, string[] select, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, 10, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, int limit)
        {
            // Same owner filter with a caller-chosen limit, which is clamped to 1..100.
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, int limit, FirstKey firstKey)
        {
            // Continues an owner's listing from firstKey with the given limit.
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, int limit, TableSortOrder tableSortOrder)
        {
            // OTHER mode, so tableSortOrder is sent as the order parameter.
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, null, tableSortOrder, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, null, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, string[] select, int limit)
        {
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, string[] select, int limit, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, null, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, string[] select, int limit, FirstKey firstKey)
        {
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, string[] select, int limit, FirstKey firstKey, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, firstKey, TableSortOrder.DESC, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, int limit, FirstKey firstKey, TableSortOrder tableSortOrder)
        {
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, firstKey, tableSortOrder, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), null, limit, firstKey, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject GetOtherData(string tableName, string ownerInDate, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder)
        {
            return RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, firstKey, tableSortOrder, OwnershipMode.OTHER);
        }

        /// <summary>
        /// Other_Player_Table 다수 조회
        /// Asynchronous
        /// </summary>
        /// <param name="tableName">테이블명</param>
        /// <param name="ownerInDate">유저 InDate</param>
        /// <param name="limit">limit</param>
        /// <param name="select">컬럼 Select</param>
        /// <param name="firstKey">컬럼명과 값으로 구성</param>
        /// <param name="tableSortOrder">조회순서</param>
        /// <param name="backendCallback">Backendcallback</param>
        public void GetOtherData(string tableName, string ownerInDate, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            RuntimeGetData(tableName, new OwnerInDateCondition(ownerInDate), select, limit, firstKey, tableSortOrder, OwnershipMode.OTHER, backendCallback);
        }

        #endregion

        #region Update

        #region Update Direct

        /// <summary>
        /// Synchronous update that follows the same steps as CreateData: clone param, add tableName
        /// and params to paramBody, load the compressed-column map, compress the listed columns on
        /// the clone, then send to UpdateData. paramBody already carries the row selector from the
        /// public caller, either inDate with ownerInDate or a where filter.
        /// </summary>
        private BackendReturnObject _UpdateDirect(string tableName, Param paramBody, Param param)
        {
            Param body = (Param)param.Clone();

            paramBody.Add("tableName", tableName);
            paramBody.Add("params", body);

            BackendReturnObject v1BRO;
            // A map-loading error is returned as the update result, and no update request is sent.
            if (!TryLoadTableList(out v1BRO))
                return v1BRO;

            if (HasTable(tableName))
            {
                BackendReturnObject BackendReturnObject;
                // A compression error also stops the update before anything is sent.
                if (!TryCompressColumns(tableName, body, out BackendReturnObject))
                    return BackendReturnObject;
            }

            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(Api.EndpointRegistry.UpdateData, paramBody.GetValue(), null), true);
        }

        private void _Update(string tableName, Param paramBody, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Asynchronous update through the shared coroutine; the row selector arrives already
            // placed in paramBody.
            StartOperationCoroutine(Api.EndpointRegistry.UpdateData, tableName, paramBody, param, backendCallback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateMyData(string tableName, string inDate, Param param)
        {
            // Delegates to UpdateOtherData with the current player's Backend.PlayerInDate as
            // owner.
            return UpdateOtherData(tableName, inDate, Backend.PlayerInDate, param);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateMyData(string tableName, string inDate, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            UpdateOtherData(tableName, inDate, Backend.PlayerInDate, param, callback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        ///
        ///  ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateMyLatestData(string tableName, Param param)
        {
            Param paramBody = new Param();
            // Selects the target through the player's owner_inDate filter rather than a row
            // inDate.
            paramBody.Add("where", MyLatestData());

            return _UpdateDirect(tableName, paramBody, param);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        ///
        ///  ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateMyLatestData(string tableName, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("where", MyLatestData());
            _Update(tableName, paramBody, param, callback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의 Owner in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateOtherData(string tableName, string inDate, string ownerInDate, Param param)
        {
            // Row selector for one row of any owner, sent as given.
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);

            return _UpdateDirect(tableName, paramBody, param);
        }


        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의  Owner in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateOtherData(string tableName, string inDate, string ownerInDate, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);
            _Update(tableName, paramBody, param, callback);
        }

        #endregion

        #region UpdateV2 (Operation)

        /// <summary>
        /// Follows the same steps as _UpdateDirect, compressing listed columns on a clone before
        /// sending, but targets the UpdateDataByOperation endpoint.
        /// </summary>
        private BackendReturnObject _UpdateV2_Operation(string tableName, Param paramBody, Param param)
        {
            Param body = (Param)param.Clone();

            paramBody.Add("tableName", tableName);
            paramBody.Add("params", body);

            BackendReturnObject v1BRO;
            if (!TryLoadTableList(out v1BRO))
                return v1BRO;

            if (HasTable(tableName))
            {
                BackendReturnObject BackendReturnObject;
                if (!TryCompressColumns(tableName, body, out BackendReturnObject))
                    return BackendReturnObject;
            }

            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(Api.EndpointRegistry.UpdateDataByOperation, paramBody.GetValue(), null), true);
        }

        private void _UpdateV2_Operation(string tableName, Param paramBody, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Asynchronous form through the shared coroutine with the UpdateDataByOperation
            // endpoint.
            StartOperationCoroutine(Api.EndpointRegistry.UpdateDataByOperation, tableName, paramBody, param, backendCallback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateMyDataByOperation(string tableName, string inDate, Param param)
        {
            // Delegates to UpdateOtherDataByOperation with the current player's
            // Backend.PlayerInDate as owner.
            return UpdateOtherDataByOperation(tableName, inDate, Backend.PlayerInDate, param);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateMyDataByOperation(string tableName, string inDate, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            UpdateOtherDataByOperation(tableName, inDate, Backend.PlayerInDate, param, callback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        ///
        ///  ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateMyLatestDataByOperation(string tableName, Param param)
        {
            Param paramBody = new Param();
            // Uses the player's owner_inDate filter as the row selector.
            paramBody.Add("where", MyLatestData());

            return _UpdateV2_Operation(tableName, paramBody, param);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 최신 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param입니다.
        ///
        ///  ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateMyLatestDataByOperation(string tableName, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("where", MyLatestData());
            _UpdateV2_Operation(tableName, paramBody, param, callback);
        }

        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의 Owner in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <returns>유저 데이터 수정 결과</returns>
        public BackendReturnObject UpdateOtherDataByOperation(string tableName, string inDate, string ownerInDate, Param param)
        {
            // Row selector of inDate and ownerInDate for the by-operation update.
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);

            return _UpdateV2_Operation(tableName, paramBody, param);
        }


        /// <summary>
        /// 유저 UID를 가진 유저 데이터 테이블의 기존 데이터 상세 수정 기능
        /// </summary>
        /// <param name="tableName">유저 데이터 테이블명</param>
        /// <param name="inDate">유저 데이터 테이블의  in_date값</param>
        /// <param name="ownerInDate">유저 데이터 테이블의  Owner in_date값</param>
        /// <param name="param">수정할 유저 데이터들을 Column명과 값으로 이루어진 Param
        ///
        /// ex) Param param = new Param();
        ///     param.Add("myRole", new Param()
        ///                         .Add("front","고라파덕")
        ///                         .Add("middle1","미드라쉬")
        ///                         .Add("middle2","고라파덕")
        ///                         .Add("back1","뿔소환사")
        ///                         .Add("back2","별이온다"))
        /// </param>
        /// <param name="callback">비동기 방식 결과값</param>
        public void UpdateOtherDataByOperation(string tableName, string inDate, string ownerInDate, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Param paramBody = new Param();
            paramBody.Add("inDate", inDate);
            paramBody.Add("ownerInDate", ownerInDate);
            _UpdateV2_Operation(tableName, paramBody, param, callback);
        }


        #endregion


        #endregion

        #region Transaction

        #region TransactionRead

        /// <summary>
        /// Builds the signed request for a read transaction of 1 to 10 items. Validation failures
        /// are not thrown; they are returned as error requests built by CreateErrorRequest.
        /// </summary>
        private BackendRequests.SignedRequest _TransactioRead(PlayerTableTransaction.PlayerTableTransactionData[] playerTableTransactionDatas)
        {
            ApiRequests.ApiRequest APIInfo = Api.EndpointRegistry.TransactionRead;

            // Sizes outside 1..10 are rejected, so 0 or 11 items give a 400 TransactionSizeError
            // naming the count.
            if (playerTableTransactionDatas.Length > 10 || playerTableTransactionDatas.Length == 0)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "TransactionSizeError", string.Format("Not Support Transaction Size: {0}", playerTableTransactionDatas.Length));
            }

            List<SortedList> transactionList = new List<SortedList>();

            for (int i = 0; i < playerTableTransactionDatas.Length; i++)
            {
                //객체 유효성 체크
                try
                {
                    // Only Get actions may appear in a read transaction.
                    if (playerTableTransactionDatas[i].action != TransactionAction.Get)
                    {
                        throw new Exception(string.Format("Not Support Type in TransactionRead: {0}", playerTableTransactionDatas[i].action));
                    }

                    //v2는 owner_inDate가 필수
                    if (playerTableTransactionDatas[i].ownerInDate == null && playerTableTransactionDatas[i].inDate != null)
                    {
                        // An item that names a row inDate without an ownerInDate is refused, while
                        // an item with neither value passes this check.
                        throw new Exception(string.Format("V2 must use indate with owner_inDate: {0}", playerTableTransactionDatas[i].inDate));
                    }

                    // Each valid item appends its own entries to transactionList; null means no
                    // substitute body is supplied.
                    playerTableTransactionDatas[i].BuildRequest(ref transactionList, null);

                }
                catch (Exception e)
                {
                    // Any validation or build failure aborts the whole transaction with a 400
                    // result under the TransactionSizeError code, carrying the exception message.
                    return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "TransactionSizeError", string.Format(e.Message, playerTableTransactionDatas.Length));
                }
            }

            // The body is the list of per-item entries, in the same order as the transaction
            // items.
            return RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<IList>(APIInfo, transactionList, null);
        }

        /// <summary>
        /// 트랜젝션 읽기
        /// </summary>
        /// <param name="transactionRead">PlayerDataTransactionRead 클래스</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject TransactionRead(PlayerDataTransactionRead transactionRead)
        {
            // Sends the read first, then loads the compressed-column map and decompresses each
            // response whose table has compressed columns. A failed read is returned before the
            // map is touched.
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(_TransactioRead(transactionRead.playerDataTransactionDatas.ToArray()), true);

            try
            {
                if (bro.IsSuccess() == false)
                {
                    return bro;
                }
                else
                {
                    BackendReturnObject v1BRO;

                    // Table names are gathered in item order so that DecompressResponses can pair
                    // tables[i] with Responses[i].
                    List<string> tables = new List<string>();

                    foreach (PlayerTableTransaction.PlayerTableTransactionData playerDatable in transactionRead.playerDataTransactionDatas)
                    {
                        tables.Add(playerDatable.table);
                    }

                    // If the map cannot be loaded, the load error replaces the successful read
                    // result.
                    if (!TryLoadTableList(out v1BRO))
                        return v1BRO;

                    DecompressResponses(tables, bro);
                    return bro;
                }
            }
            catch (Exception e)
            {
                // Exceptions raised outside DecompressResponses, which handles its own, become a
                // 400 Exception result.
                BackendReturnObject error = new BackendReturnObject();
                error.StatusCode = 400;
                error.ErrorCode = "Exception";
                error.Message = e.Message;

                return error;
            }
        }

        /// <summary>
        /// 트랜젝션 읽기
        /// Asynchronous
        /// </summary>
        /// <param name="transactionRead">PlayerDataTransactionRead 클래스</param>
        /// <param name="backendCallback">BackendCallback</param>
        public void TransactionRead(PlayerDataTransactionRead transactionRead, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Runs the asynchronous read as a coroutine on the request sender.
            Backend.GetRequestSender().StartCoroutine(_TransactionRead(transactionRead, backendCallback));
        }

        /// <summary>
        /// Asynchronous read in three waits: load the compressed-column map, send the read, then
        /// decompress through a task. Unlike the synchronous form, the map is loaded before the
        /// request is sent, so a load failure means no read request is made.
        /// </summary>
        private IEnumerator _TransactionRead(PlayerDataTransactionRead transactionRead, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            bool isDone = false;
            // One WaitUntil is reused for every step. It yields until the step's callback sets
            // isDone, and isDone is reset after each wait so that the next wait actually blocks.
            WaitUntil CancelLoopUntilGetTableList = new WaitUntil(() => isDone);

            BackendReturnObject v1BRO = null;

            EnsureTableListLoaded(errorBro =>
            {
                v1BRO = errorBro;
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            // Without this reset the next yield would pass at once, before the next step's result
            // exists.
            isDone = false;

            // A non-null value means the map could not be loaded; it is handed to the caller as
            // the result.
            if (v1BRO != null) { backendCallback(v1BRO); yield break; }

            BackendReturnObject bro = null;

            // The transaction request, including its validation, is built here before it is handed
            // to SendRequestAsync.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(_TransactioRead(transactionRead.playerDataTransactionDatas.ToArray()), x =>
            {
                bro = x;
                isDone = true;
            }, true);

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            // Failed reads are passed on without decompression.
            if (bro.IsSuccess() == false)
            {
                backendCallback(bro);
                yield break;
            }

            List<string> tables = new List<string>();

            try
            {
                foreach (PlayerTableTransaction.PlayerTableTransactionData playerDatable in transactionRead.playerDataTransactionDatas)
                {
                    tables.Add(playerDatable.table);
                }
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject { StatusCode = 400, ErrorCode = "Exception", Message = e.Message });
                yield break;
            }

            // Decompression runs through SendTask and modifies bro in place. The completion only
            // sets the flag, and bro itself is then handed to the caller.
            DecompressResponsesWhenReady(tables, bro, () =>
            {
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            backendCallback(bro);
        }

        #endregion

        #region TransactionWrite

        /// <summary>
        /// Builds the signed request for a write transaction of 1 to 10 items that are not Get,
        /// compressing listed columns on a clone of each item's param. HasTable is consulted for
        /// every item, so the compressed-column map must already be loaded; both public entry
        /// points load it first. Any failure aborts the whole transaction with an error request.
        /// </summary>
        private BackendRequests.SignedRequest _TransactionWrite(PlayerTableTransaction.PlayerTableTransactionData[] transactionWriteDatas)
        {
            ApiRequests.ApiRequest APIInfo = Api.EndpointRegistry.TransactionWrite;

            // Same 1..10 size limit as read transactions.
            if (transactionWriteDatas.Length > 10 || transactionWriteDatas.Length == 0)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "TransactionSizeError", string.Format("Not Support Transaction Size: {0}", transactionWriteDatas.Length));
            }

            List<SortedList> transactionList = new List<SortedList>();

            for (int i = 0; i < transactionWriteDatas.Length; i++)
            {
                //객체 유효성 체크
                try
                {
                    // Write transactions accept every action except Get.
                    if (transactionWriteDatas[i].action == TransactionAction.Get)
                    {
                        throw new Exception(string.Format("Not Support Type in TransactionWrite: {0}", transactionWriteDatas[i].action));
                    }

                    //v2는 owner_inDate가 필수
                    if (transactionWriteDatas[i].ownerInDate == null && transactionWriteDatas[i].inDate != null)
                    {
                        // Same rule as for reads: a row inDate needs an ownerInDate beside it.
                        throw new Exception(string.Format("V2 must use indate with owner_inDate: {0}", transactionWriteDatas[i].inDate));
                    }

                    if (transactionWriteDatas[i].param == null)
                    {
                        // Items without a param have nothing to compress and are built with no
                        // substitute body.
                        transactionWriteDatas[i].BuildRequest(ref transactionList, null);
                    }
                    else
                    {
                        //압축 컬럼이 있는 테이블일 경우
                        if (HasTable(transactionWriteDatas[i].table))
                        {
                            // Compression is applied to the Clone() result rather than to the
                            // item's param, so the same transaction object can be built again
                            // without compressing twice.
                            Param body = (Param)transactionWriteDatas[i].param.Clone();

                            BackendReturnObject BackendReturnObject;
                            // A compression failure becomes a 400 TransactionDataError with the
                            // compression message and stops the build.
                            if (!TryCompressColumns(transactionWriteDatas[i].table, body, out BackendReturnObject))
                                return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "TransactionDataError", BackendReturnObject.Message);

                            // The compressed clone is handed to BuildRequest as the substitute
                            // body for this item.
                            transactionWriteDatas[i].BuildRequest(ref transactionList, body);
                        }
                        else
                        {
                            // Tables without compressed columns are built from the item as it is.
                            transactionWriteDatas[i].BuildRequest(ref transactionList, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other exception during validation or building aborts the transaction as
                    // a 400 TransactionDataError.
                    return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "TransactionDataError", e.Message);
                }
            }

            return RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<IList>(APIInfo, transactionList, null);
        }

        /// <summary>
        /// 트랜젝션 쓰기
        /// </summary>
        /// <param name="transactionRead">PlayerDataTransactionWrite 클래스</param>
        /// <returns>BackendReturnObject</returns>
        public BackendReturnObject TransactionWrite(PlayerDataTransactionWrite transactionRead)
        {
            BackendReturnObject v1BRO;
            // Loads the map before _TransactionWrite runs, because that method decides compression
            // with HasTable and would otherwise send compressed columns unchanged.
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out v1BRO))
                return v1BRO;

            // The request is built and its columns compressed inside this call, just before it is
            // sent.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(_TransactionWrite(transactionRead.playerDataTransactionDatas.ToArray()), true);
        }

        /// <summary>
        /// 트랜젝션 쓰기
        /// Asynchronous
        /// </summary>
        /// <param name="transactionRead">PlayerDataTransactionWrite 클래스</param>
        /// <param name="backendCallback">BackendCallback</param>
        public void TransactionWrite(PlayerDataTransactionWrite transactionRead, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Runs the asynchronous write as a coroutine on the request sender.
            Backend.GetRequestSender().StartCoroutine(_TransactionWrite(transactionRead, backendCallback));
        }

        /// <summary>
        /// Asynchronous write: wait for the compressed-column map, build and compress the request
        /// through SendTask, then send it with backendCallback as the direct completion.
        /// </summary>
        private IEnumerator _TransactionWrite(PlayerDataTransactionWrite transactionRead, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            bool isDone = false;
            WaitUntil CancelLoopUntilGetTableList = new WaitUntil(() => isDone);

            BackendReturnObject v1BRO = null;

            EnsureTableListLoaded(bro =>
            {
                v1BRO = bro;
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            // A map-loading error is returned in place of the write, and nothing is built or sent.
            if (v1BRO != null) { backendCallback(v1BRO); yield break; }

            BackendRequests.SignedRequest writeRequest = null;
            BackendReturnObject errorBro = null;

            // Building runs inside the task, so compression work happens there rather than in the
            // coroutine; the outcome comes back through the captured writeRequest and errorBro.
            Backend.GetRequestSender().SendTask(() =>
            {
                try
                {
                    writeRequest = _TransactionWrite(transactionRead.playerDataTransactionDatas.ToArray());
                }
                catch (Exception e)
                {
                    // Exceptions escaping _TransactionWrite become a 400 Exception result;
                    // validation problems inside it are already packed into writeRequest as an
                    // error request.
                    errorBro = new BackendReturnObject { StatusCode = 400, ErrorCode = "Exception", Message = e.Message };
                }
            }, () =>
            {
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            //1. 유효성 검사
            if (errorBro != null)
            {
                // The build error is reported and no request is sent.
                backendCallback(errorBro);
                yield break;
            }

            //2. 트랜젝션 실행
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(writeRequest, backendCallback, true);
        }

        #endregion

        #endregion

        #region 비즈로직 함수들 - 종류-처리-형태-수행 순

        #region GetData
        /// <summary>
        /// Builds the signed GET request for a data read. The query is the where part plus
        /// &amp;limit, then optional &amp;attributes and &amp;firstKey, and &amp;order in OTHER
        /// mode only; the whole string is then percent-encoded byte by byte. MY mode targets the
        /// GetMyData endpoint instead of GetData, and exceptions become a 400 BadRequestException
        /// error request.
        /// </summary>
        private BackendRequests.SignedRequest MakeGetDataRequest(string tableName, string where, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable)
        {
            ApiRequests.ApiRequest APIInfo = Api.EndpointRegistry.GetData;

            if (getTable == OwnershipMode.MY)
            {
                APIInfo = Api.EndpointRegistry.GetMyData;
            }

            try
            {
                // limit is clamped into 1..100: 0 or -5 become 1, 250 becomes 100, and 50 is kept.
                if (limit <= 0)
                {
                    limit = 1;
                }
                else if (limit >= 100)
                {
                    limit = 100;
                }

                StringBuilder query = new StringBuilder();
                query.Append(where);
                // With the empty filter and limit 10, the query so far is where={}&limit=10.
                query.Append(string.Format("&limit={0}", limit));

                // A null or empty select adds no attributes parameter, so no column restriction is
                // sent.
                if (select != null && select.Length != 0)
                {
                    // Column names are written as a JSON array of quoted strings, for example
                    // ["a","b"], with each name inserted as is.
                    query.Append("&attributes=[");

                    for (int i = 0; i < select.Length; i++)
                    {
                        if (i != 0)
                        {
                            query.Append(",");
                        }

                        query.Append("\"");
                        query.Append(select[i]);
                        query.Append("\"");
                    }

                    query.Append("]");
                }

                if (firstKey != null)
                {
                    // FirstKeyString is appended as given and is encoded together with the rest of
                    // the query below.
                    query.Append("&firstKey=" + firstKey.FirstKeyString);
                }

                if (getTable == OwnershipMode.OTHER)
                {
                    // Only OTHER-mode reads carry an order; MY-mode reads send none, whatever
                    // tableSortOrder holds.
                    query.Append("&order=" + tableSortOrder.ToString());
                }

                // Encoding works on UTF-8 bytes, so each non-ASCII character becomes one %xx per
                // byte; é, whose bytes are C3 A9, becomes %c3%a9.
                byte[] queryBytes = Encoding.UTF8.GetBytes(query.ToString());
                query.Clear();

                foreach (byte b in queryBytes)
                {
                    // Printable ASCII is kept except square brackets, braces, the double quote and
                    // space. &, = and commas stay literal, so the parameters remain separated. For
                    // example, where={}&limit=10 becomes where=%7b%7d&limit=10, and ["a"] becomes
                    // %5b%22a%22%5d.
                    if (b >= 32 && b <= 126)
                    {
                        char c = (char)b;

                        if (c != '[' && c != ']' && c != '{' && c != '}' && c != '"' && c != ' ')
                        {
                            query.Append(c);
                            continue;
                        }
                    }

                    query.Append('%');
                    // x2 writes the byte as two lowercase hex digits, so a space becomes %20.
                    query.Append(b.ToString("x2"));
                }

                // tableName travels as a separate argument next to the encoded query, not inside
                // it.
                return RequestBuilders.RequestFactory.CreateAuthorizedRequest(APIInfo, new object[] { tableName, query.ToString() });
            }
            catch (Exception e)
            {
                return RequestBuilders.RequestFactory.CreateErrorRequest(APIInfo, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// Turns a TableCondition into the where part of the query and runs the synchronous
        /// GetData. An empty inDate or ownerInDate throws in BuildConditionString and is returned
        /// as a 400 BadRequestException instead of being sent.
        /// </summary>
        private BackendReturnObject RuntimeGetData(string tableName, TableCondition condition, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable)
        {
            try
            {
                string where = condition.BuildConditionString();
                return GetData(tableName, where, select, limit, firstKey, tableSortOrder, getTable);
            }
            catch (Exception e)
            {
                return new BackendReturnObject { StatusCode = 400, ErrorCode = "BadRequestException", Message = e.Message };
            }
        }

        /// <summary>
        /// Callback form: a condition error is delivered through backendCallback at once, and no
        /// request is started.
        /// </summary>
        private void RuntimeGetData(string tableName, TableCondition condition, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            try
            {
                string where = condition.BuildConditionString();
                GetData(tableName, where, select, limit, firstKey, tableSortOrder, getTable, backendCallback);
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject { StatusCode = 400, ErrorCode = "BadRequestException", Message = e.Message });
            }
        }

        /// <summary>
        /// Sends the read first, then loads the compressed-column map, then decompresses rows for
        /// listed tables. If the map cannot be loaded, the load error is returned in place of the
        /// data.
        /// </summary>
        private BackendReturnObject GetData(string tableName, string where, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable)
        {
            BackendReturnObject bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(MakeGetDataRequest(tableName, where, select, limit, firstKey, tableSortOrder, getTable), true);

            // A failed read is returned as it is, without loading the compressed-column map.
            if (!bro.IsSuccess())
            {
                return bro;
            }

            BackendReturnObject tableListBro;
            if (!TryLoadTableList(out tableListBro))
            {
                return tableListBro;
            }

            // Rows are rewritten only for tables with compressed columns; DecompressRows turns any
            // problem into a CompressionError on bro itself.
            if (HasTable(tableName))
            {
                DecompressRows(tableName, bro);
            }

            return bro;
        }

        private void GetData(string tableName, string where, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // Runs the asynchronous read as a coroutine on the request sender.
            Backend.GetRequestSender().StartCoroutine(GetData_Coroutine(tableName, where, select, limit, firstKey, tableSortOrder, getTable, backendCallback));
        }

        /// <summary>
        /// Asynchronous read in the same order as the synchronous GetData: send the read, load the
        /// compressed-column map, then decompress rows through a task when the table has compressed
        /// columns. Each step waits on the shared isDone flag, which is reset after every wait.
        /// </summary>
        private IEnumerator GetData_Coroutine(string tableName, string where, string[] select, int limit, FirstKey firstKey, TableSortOrder tableSortOrder, OwnershipMode getTable, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            bool isDone = false;
            WaitUntil CancelLoopUntilGetTableList = new WaitUntil(() => isDone);

            BackendReturnObject requestIsSucceed = null;

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(MakeGetDataRequest(tableName, where, select, limit, firstKey, tableSortOrder, getTable), o =>
            {
                requestIsSucceed = o;
                isDone = true;
            }, true);

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            // A failed read goes straight to the caller, and the map is not loaded.
            if (requestIsSucceed.IsSuccess() == false)
            {
                backendCallback(requestIsSucceed);
                yield break;
            }

            BackendReturnObject getData_TableList = null;

            EnsureTableListLoaded(errorBro =>
            {
                getData_TableList = errorBro;
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            // A map-loading failure replaces the successful read as the result.
            if (getData_TableList != null)
            {
                backendCallback(getData_TableList);
                yield break;
            }

            if (HasTable(tableName) == false)
            {
                //데이터 포맷팅 필요 없는 테이블
                backendCallback(requestIsSucceed);
                yield break;
            }

            BackendReturnObject rowBro = null;

            // DecompressRowsAsync changes requestIsSucceed in place and hands the same object
            // back, and that object becomes the result.
            DecompressRowsAsync(tableName, requestIsSucceed, bro =>
            {
                rowBro = bro;
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            backendCallback(rowBro);
        }

        #endregion

        #region CreateData
        /// <summary>
        /// Shared asynchronous entry for create, update and update-by-operation: APIInfo picks the
        /// endpoint, and paramBody already holds any row selector.
        /// </summary>
        internal void StartOperationCoroutine(ApiRequests.ApiRequest APIInfo, string tableName, Param paramBody, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            Backend.GetRequestSender().StartCoroutine(CreateData_V2_Coroutine(APIInfo, tableName, paramBody, param, backendCallback));
        }

        /// <summary>
        /// Asynchronous write: clone param, put tableName and params into paramBody, wait for the
        /// compressed-column map, compress listed columns through LoadTableAndNotify when the table
        /// has any, then send. A load or compression error is passed to backendCallback, and
        /// nothing is sent.
        /// </summary>
        private IEnumerator CreateData_V2_Coroutine(ApiRequests.ApiRequest APIInfo, string tableName, Param paramBody, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            bool isDone = false;
            WaitUntil CancelLoopUntilGetTableList = new WaitUntil(() => isDone);

            // The clone is what LoadTableAndNotify compresses, so the caller's Param is not
            // rewritten.
            Param body = (Param)param.Clone();

            paramBody.Add("tableName", tableName);
            paramBody.Add("params", body);

            BackendReturnObject v1BRO = null;

            EnsureTableListLoaded(bro =>
            {
                v1BRO = bro;
                isDone = true;
            });

            yield return CancelLoopUntilGetTableList;
            isDone = false;

            // A non-null value is the map-loading error, returned in place of the write.
            if (v1BRO != null) { backendCallback(v1BRO); yield break; }

            if (HasTable(tableName))
            {
                BackendReturnObject backendReturnObject = null;

                // Compression runs through SendTask; the callback gets null on success, so a
                // non-null value below means compression failed.
                LoadTableAndNotify(tableName, body, bro =>
                {
                    backendReturnObject = bro;
                    isDone = true;
                });

                yield return CancelLoopUntilGetTableList;
                isDone = false;

                if (backendReturnObject != null)
                {
                    backendCallback(backendReturnObject);
                    yield break;
                }

                // Sent only after compression has finished; backendCallback receives the server
                // response directly.
                Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(APIInfo, paramBody.GetValue(), null), backendCallback, true);
                yield break;
            }

            // Tables without compressed columns are sent with their values unchanged.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestBuilders.RequestFactory.CreateAuthorizedBodyRequest<SortedList>(APIInfo, paramBody.GetValue(), null), backendCallback, true);
        }

        #endregion

        #endregion
    }
}
