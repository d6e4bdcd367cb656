/*
 * Builds and sends requests for player table data: listing tables, reading the current user's rows
 * or another player's rows, inserting, updating (plain or with calculation), deleting, and batched
 * transaction reads and writes. Each operation has one private ...Task method that checks its
 * input, calls Backend.SaveDataManager.NullCheckAccount (the delete and table-list paths skip
 * this), assembles a Param body or query string, and calls the matching ServerInfo verb. The
 * public overloads fill in defaults and then either block on .Result or await the task and pass
 * the result to Backend.CallbackWrap. Input or account failures skip the HTTP verbs: a locally
 * built BackendReturnObject is handed to WwwRequestNoResponse instead. For tables that
 * SaveDataManager reports as holding transaction data, successful reads are fed back into it, and
 * insert and update paths first run their cloned parameters through its insert check.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BackEnd.Game.PlayerData
{
    using BackEnd.Util;

    public class BPlayerData : Singleton<BPlayerData>
    {
        /// <summary>
        /// Chooses between the two shapes of GetDataTask. INDATE is the default and is used by
        /// GetAllData and GetOtherData: it formats ConnectString.getData, sends TokenHeader,
        /// appends the owner fragment and the sort order. ALL is used by every GetMyData overload:
        /// it formats ConnectString.getMyData, sends NoTokenHeader, ignores the owner fragment and
        /// the order, and rejects an empty inDate.
        /// </summary>
        private enum eBackendReturnType
        {
            INDATE = 0,
            ALL = 1
        }

        public BPlayerData() {  }
        
        /// <summary>
        /// Query fragment for a single row. A null or empty inDate formats to "inDate=", which
        /// GetDataTask rejects only on the ALL path.
        /// </summary>
        private readonly string inDateFormat = "inDate={0}";
        /// <summary>
        /// Prefix for a JSON where filter. It is filled either with an owner_inDate equality or
        /// with the literal "{}", which applies no filter.
        /// </summary>
        private readonly string whereFormat = "where={0}";
        /// <summary>
        /// Begins with "&amp;" because it is appended directly after the inDate fragment. A null
        /// owner still produces "&amp;ownerInDate=", and that is sent as it stands.
        /// </summary>
        private readonly string ownerInDateFormat = "&ownerInDate={0}";
        
        /// <summary>
        /// Shared by both GetTableList overloads. No account check or input check runs before the
        /// GET.
        /// </summary>
        private Task<BackendReturnObject> GetTableListTask()
        {
            return ServerInfo.GetInstance.GET(ConnectString.getTableList, WWWRequestHeaderSet.DefaultHeader);
        }

        /// <summary>
        /// Blocks the calling thread on .Result until the response has arrived.
        /// </summary>
        public BackendReturnObject GetTableList()
        {
            return GetTableListTask().Result;
        }

        /// <summary>
        /// This is async void, so the caller gets no task to await and sees the response only
        /// through Backend.CallbackWrap. ConfigureAwait(false) does not return to the caller's
        /// synchronization context, so the callback may run on a thread-pool thread.
        /// </summary>
        public async void GetTableList(Backend.BackendCallback callback)
        {
            var result = await GetTableListTask().ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Identifies one row by table name, row inDate and owner inDate. Unlike the insert and
        /// update paths, no NullCheckAccount or transaction check runs before the DELETE is issued.
        /// </summary>
        private Task<BackendReturnObject> DeleteDataTask(string tableName, string inDate, string owner_inDate)
        {
            var param = new Param();
            param.Add("tableName", tableName);
            param.Add("inDate", inDate);
            param.Add("ownerInDate", owner_inDate);

            return ServerInfo.GetInstance.DELETE(ConnectString.deleteData, WWWRequestHeaderSet.DeleteDataHeader, param.GetValue());
        }

        /// <summary>
        /// The owner_inDate argument selects whose row is deleted. It is passed to the body as
        /// given, including when it is null.
        /// </summary>
        public BackendReturnObject DeleteOtherData(string tableName, string inDate, string owner_inDate)
        {
            return DeleteDataTask(tableName, inDate, owner_inDate).Result;
        }

        /// <summary>
        /// The Param body is built synchronously on the caller's thread, and the await begins only
        /// after DeleteDataTask has returned its task.
        /// </summary>
        public async void DeleteOtherData(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            var result = await DeleteDataTask(tableName, inDate, owner_inDate).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Sends the same request as DeleteOtherData, with the owner fixed to Backend.UserInDate as
        /// read at the moment of the call.
        /// </summary>
        public BackendReturnObject DeleteMyData(string tableName, string inDate)
        {
            return DeleteDataTask(tableName, inDate, Backend.UserInDate).Result;
        }

        public async void DeleteMyData(string tableName, string inDate, Backend.BackendCallback callback)
        {
            var result = await DeleteDataTask(tableName, inDate, Backend.UserInDate).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Sends a where filter in place of inDate and ownerInDate to the same deleteData endpoint
        /// and header. Which row matches is left to the server.
        /// </summary>
        private Task<BackendReturnObject> DeleteLatestDataTask(string tableName, Where where)
        {
            var param = new Param();
            param.Add("tableName", tableName);
            param.Add("where", where.GetValue());

            return ServerInfo.GetInstance.DELETE(ConnectString.deleteData, WWWRequestHeaderSet.DeleteDataHeader, param.GetValue());
        }

        /// <summary>
        /// The filter holds a single condition, owner_inDate equal to the current user's inDate. No
        /// row inDate is given.
        /// </summary>
        public BackendReturnObject DeleteMyLatestData(string tableName)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            return DeleteLatestDataTask(tableName, where).Result;
        }

        /// <summary>
        /// Builds the Where on the caller's thread, then awaits the DELETE without Task.Run.
        /// </summary>
        public async void DeleteMyLatestData(string tableName, Backend.BackendCallback callback)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            var result = await DeleteLatestDataTask(tableName, where).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Returns "where=" followed by the JSON of an owner_inDate equality. A null or empty owner
        /// is replaced with the literal "nonExist", so the filter always compares against a
        /// concrete value and never against an empty one. For example, an owner of "" yields a
        /// filter on owner_inDate equal to "nonExist".
        /// </summary>
        private string GetOwnerWhereQuery(string owner_inDate)
        {
            var where = new Where();
            if (string.IsNullOrEmpty(owner_inDate))
                owner_inDate = "nonExist";
            where.Equal("owner_inDate", owner_inDate);

            var param = string.Format(whereFormat, where.GetJson());

            return param;
        }

        /// <summary>
        /// Yields "where={}". This is the query used by the overloads that read without a row or
        /// owner restriction.
        /// </summary>
        private string GetEmptyWhereQuery()
        {
            return string.Format(whereFormat, "{}");
        }


        /// <summary>
        /// Builds and sends one table read in this order: tableName check, the empty-inDate check
        /// (ALL only), account check, limit clamp, query assembly, GET, and the transaction
        /// hand-off. Reading responsedata.Result before returning blocks the thread until the
        /// response arrives, so the returned task is already complete. This is why the callback
        /// overloads wrap the call in Task.Run.
        /// </summary>
        private Task<BackendReturnObject> GetDataTask(string tableName, string inDateQuery, string ownerInDateQuery, string[] attributesArray, int limitNumber, string firstKey, TableSortOrder order, eBackendReturnType backendReturnType = eBackendReturnType.INDATE)
        {
            if (string.IsNullOrEmpty(tableName)) //테이블 이름이 없으므로 함수 사용을 할 수 없다고 에러 출력
            {
                var returnErrorObject = new BackendReturnObject();
                returnErrorObject.SetStatusCode("ClientException");
                returnErrorObject.SetErrorCode("400");
                returnErrorObject.SetMessage("tableName is empty");

                // A null or empty tableName never reaches GET. The error object goes to
                // WwwRequestNoResponse together with the getData endpoint and TokenHeader.
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.getData, WWWRequestHeaderSet.TokenHeader, returnErrorObject);
            }
            else if(backendReturnType == eBackendReturnType.ALL && inDateQuery.Equals("inDate="))
            {
                var returnErrorObject = new BackendReturnObject();
                returnErrorObject.SetStatusCode("ClientException");
                returnErrorObject.SetErrorCode("400");
                returnErrorObject.SetMessage("inDate is empty");

                // This error path passes getMyData and NoTokenHeader, the same endpoint and header
                // an ALL read would have used.
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.getMyData, WWWRequestHeaderSet.NoTokenHeader, returnErrorObject);
            }

            BackendReturnObject nullCheckReturnObject;
            // Runs only after both input checks have passed. On failure, the object that
            // NullCheckAccount filled in becomes the result.
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.getData, WWWRequestHeaderSet.TokenHeader, nullCheckReturnObject);
            }

            //전달받은 리미트값이 전체제한보다 크다면 100으로 수정한다, 리미트가 0보다 작으면 안된다
            if (limitNumber <= 0)
                limitNumber = 1;
            else if (limitNumber >= 100)
                limitNumber = 100;
            
            // By this point limitNumber lies in 1..100. For example, 0 or -5 become 1, 250 becomes
            // 100, and 37 stays 37.
            StringBuilder param = null;

            // The fragment is concatenated directly after the formatted endpoint, so inDateQuery
            // must carry its own key, such as "inDate=..." or "where={}".
            if (backendReturnType == eBackendReturnType.ALL) //개인 데이터만 가져오는 것임으로 
                param = new StringBuilder(string.Format(ConnectString.getMyData, tableName)
                    + inDateQuery);
            else//다른 사람의 데이터를 불러오는 기능이 있기 때문에 누구에게서 가져오는지 고를 수 있도록 만들었다.
                param = new StringBuilder(string.Format(ConnectString.getData, tableName)
                    + inDateQuery);


            // The owner fragment is added only on the INDATE path. Only the GetOtherData overloads
            // that take both inDate and owner_inDate pass a non-null value here.
            if (ownerInDateQuery != null && backendReturnType != eBackendReturnType.ALL)
                param.Append(ownerInDateQuery);

            // A limit is always sent. Overloads without a limit argument supply 10 for list reads
            // or 1 for single-row reads.
            param.Append("&limit=").Append(limitNumber);

            // A null or empty array adds no attributes key. Otherwise each name is written
            // verbatim between double quotes inside brackets, so {"level","gold"} becomes
            // &attributes=["level","gold"].
            if (attributesArray != null && attributesArray.Length > 0) //select 값을 넣어줬는지 검사하여 사용
            {
                param.Append("&attributes=[");

                for (int i = 0; i < attributesArray.Length; i++)
                {
                    // Puts a comma before every element except the first, so no leading or
                    // trailing comma appears.
                    if (i != 0)
                        param.Append(",");

                    param.Append("\"");
                    param.Append(attributesArray[i]);
                    param.Append("\"");
                }

                param.Append("]");
            }

            // A null or empty firstKey leaves the key out of the query. Any other value is
            // appended unchanged.
            if (!string.IsNullOrEmpty(firstKey)) //중복 조회의 키를 사용했는지 확인
                param.Append("&firstKey=").Append(firstKey);

            Task<BackendReturnObject> responsedata = null;
            
            // On the ALL path no order is sent, so the DESC that every GetMyData overload passes
            // has no effect on the request.
            if (backendReturnType == eBackendReturnType.ALL)
            {
                responsedata = ServerInfo.GetInstance.GETWithQuery(param.ToString(), WWWRequestHeaderSet.NoTokenHeader);
            }
            else
            {
                // order.ToString() writes the enum member name, so TableSortOrder.DESC becomes
                // "&order=DESC".
                param.Append("&order=").Append(order.ToString());
                responsedata = ServerInfo.GetInstance.GETWithQuery(param.ToString(), WWWRequestHeaderSet.TokenHeader);
            }
                
            //트랜잭 여부 확인하여 멤버변수 채우기
            if (responsedata.Result.IsSuccess() && Backend.SaveDataManager.IsTransactionDataExist(tableName))
            {
                // param.ToString() is the exact query that was sent, including "&order=" on the
                // INDATE path, so SaveDataManager receives both the request and its response.
                Backend.SaveDataManager.SetPlayerData_F2_F1_Value(tableName, param.ToString(), responsedata.Result);
            }
            //결과 반환
            return responsedata;
        }

        /// <summary>
        /// Reads one of the current user's rows by inDate with limit 1. A null or empty inDate
        /// becomes "inDate=" and is rejected before any request is made.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, string inDate)
        {
            return GetDataTask(tableName, string.Format(inDateFormat, inDate), null, null, 1, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        /// <summary>
        /// Same single-row read, with the select names sent as the attributes list.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, string inDate, string[] select)
        {
            return GetDataTask(tableName, string.Format(inDateFormat, inDate), null, select, 1, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        /// <summary>
        /// Task.Run moves the blocking GetDataTask call, which waits on its own response, off the
        /// caller's thread. CallbackWrap then runs after the result is ready.
        /// </summary>
        public async void GetMyData(string tableName, string inDate, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, string.Format(inDateFormat, inDate), null, null, 1, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, string inDate, string[] select, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, string.Format(inDateFormat, inDate), null, select, 1, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Reads the current user's rows with no filter and a default of 10 rows.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, 10, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        public BackendReturnObject GetMyData(string tableName, int limit)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        /// <summary>
        /// The limit is clamped to 1..100 inside GetDataTask. firstKey is passed through unchanged
        /// and is omitted when empty.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        public BackendReturnObject GetMyData(string tableName, string[] select)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, 10, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        public BackendReturnObject GetMyData(string tableName, string[] select, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, TableSortOrder.DESC, eBackendReturnType.ALL).Result;
        }

        /// <summary>
        /// Callback counterparts of the GetMyData reads above, with the same defaults (10 rows,
        /// empty where, DESC, ALL), each run through Task.Run.
        /// </summary>
        public async void GetMyData(string tableName, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, 10, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, string[] select, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, 10, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, string[] select, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, string.Empty, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetMyData(string tableName, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, TableSortOrder.DESC, eBackendReturnType.ALL).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Reads on the INDATE path with an empty where and no owner fragment, defaulting to 10
        /// rows in DESC order with the token header.
        /// </summary>
        public BackendReturnObject GetAllData(string tableName)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, 10, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetAllData(string tableName, int limit)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetAllData(string tableName, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, TableSortOrder.DESC).Result;
        }

        /// <summary>
        /// Only the overloads that take tableSortOrder let the caller change the order from DESC.
        /// On this path the order is always appended.
        /// </summary>
        public BackendReturnObject GetAllData(string tableName, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, tableSortOrder).Result;
        }

        public BackendReturnObject GetAllData(string tableName, string[] select)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, 10, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetAllData(string tableName, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, tableSortOrder).Result;
        }

        /// <summary>
        /// Callback counterparts of the GetAllData reads. Each one wraps the blocking GetDataTask
        /// in Task.Run before handing the result to CallbackWrap.
        /// </summary>
        public async void GetAllData(string tableName, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, 10, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, null, limit, firstKey, tableSortOrder).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, string[] select, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, 10, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, string[] select, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetAllData(string tableName, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetEmptyWhereQuery(), null, select, limit, firstKey, tableSortOrder).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Reads one row of another player, sending both the inDate fragment and the owner fragment
        /// with limit 1. For example, inDate "A" and owner "B" append
        /// "inDate=A&amp;ownerInDate=B&amp;limit=1&amp;order=DESC" to the formatted endpoint.
        /// </summary>
        public BackendReturnObject GetOtherData(string tableName, string inDate, string owner_inDate)
        {
            return GetDataTask(tableName, string.Format(inDateFormat, inDate), string.Format(ownerInDateFormat, owner_inDate), null, 1, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string inDate, string owner_inDate, string[] select)
        {
            return GetDataTask(tableName, string.Format(inDateFormat, inDate), string.Format(ownerInDateFormat, owner_inDate), select, 1, string.Empty, TableSortOrder.DESC).Result;
        }

        /// <summary>
        /// Same single-row read of another player, delivered through the callback after Task.Run.
        /// </summary>
        public async void GetOtherData(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, string.Format(inDateFormat, inDate), string.Format(ownerInDateFormat, owner_inDate), null, 1, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string inDate, string owner_inDate, string[] select, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, string.Format(inDateFormat, inDate), string.Format(ownerInDateFormat, owner_inDate), select, 1, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Filters by owner through the where JSON rather than the ownerInDate fragment. A null or
        /// empty owner is turned into "nonExist" by GetOwnerWhereQuery, and 10 rows are read by
        /// default.
        /// </summary>
        public BackendReturnObject GetOtherData(string tableName, string owner_inDate)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, 10, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, firstKey, TableSortOrder.DESC).Result;
        }

        /// <summary>
        /// The only non-callback overload without select that lets the caller pick both firstKey
        /// and the sort order for an owner-filtered read.
        /// </summary>
        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, firstKey, tableSortOrder).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, 10, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, string.Empty, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, firstKey, TableSortOrder.DESC).Result;
        }

        public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, firstKey, tableSortOrder).Result;
        }

        /// <summary>
        /// Callback counterparts of the owner-filtered reads, with the same defaults and the same
        /// Task.Run wrapping.
        /// </summary>
        public async void GetOtherData(string tableName, string owner_inDate, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, 10, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, firstKey, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, null, limit, firstKey, tableSortOrder).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, string[] select, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, 10, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, string.Empty, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, firstKey, TableSortOrder.DESC).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => GetDataTask(tableName, GetOwnerWhereQuery(owner_inDate), null, select, limit, firstKey, tableSortOrder).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Builds a body of {tableName, params}, checks the account, and for tables SaveDataManager
        /// tracks requires GetPlayerDataParams_F1_Insert_Value to accept the cloned params. Only
        /// then does it POST. Either refusal returns through WwwRequestNoResponse with the
        /// insertData endpoint and InsertDataHeader.
        /// </summary>
        private Task<BackendReturnObject> InsertDataTask(string tableName, Param param)
        {
            var postParam = new Param();
            // Works on a clone, so the caller's Param instance is neither the one placed in
            // postParam nor the one handed to the transaction check.
            Param transactionParam = (Param)param.Clone();

            postParam.Add("tableName", tableName);
            postParam.Add("params", transactionParam);

            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.insertData, WWWRequestHeaderSet.InsertDataHeader, nullCheckReturnObject);
            }

            //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
            BackendReturnObject transactionCheck;
            // The && short-circuits, so the insert check runs only for tracked tables. When it
            // returns false, its out object becomes the result and nothing is posted.
            if (Backend.SaveDataManager.IsTransactionDataExist(tableName) &&
                  !Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(tableName, transactionParam, out transactionCheck))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.insertData, WWWRequestHeaderSet.InsertDataHeader, transactionCheck);
            }

            // postParam.GetValue() is evaluated only here, after the transaction check has already
            // seen transactionParam.
            return ServerInfo.GetInstance.POST(ConnectString.insertData, WWWRequestHeaderSet.InsertDataHeader, postParam.GetValue());
        }

        public BackendReturnObject InsertData(string tableName, Param param)
        {
            return InsertDataTask(tableName, param).Result;
        }

        /// <summary>
        /// Inserts with an empty Param, so the body carries the table name and empty params.
        /// </summary>
        public BackendReturnObject InsertData(string tableName)
        {
            return InsertDataTask(tableName, new Param()).Result;
        }

        /// <summary>
        /// Task.Run keeps the synchronous account and transaction checks in InsertDataTask, and the
        /// wait on .Result, off the caller's thread.
        /// </summary>
        public async void InsertData(string tableName, Param param, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => InsertDataTask(tableName, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        public async void InsertData(string tableName, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => InsertDataTask(tableName, new Param()).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Accepts between 1 and 10 entries; for example, 0 or 11 entries give TransactionSizeError
        /// without a request. Each entry must be a GET, and an entry with inDate but no ownerInDate
        /// is rejected. The account check then runs, followed by one POST. On success, the table
        /// names are reported to SaveDataManager.
        /// </summary>
        private Task<BackendReturnObject> TransactionReadTask(PlayerDataTransaction.PlayerDataTransactionData[] playerDataTransactionDatas)
        {
            if (playerDataTransactionDatas.Length > 10 || playerDataTransactionDatas.Length == 0)
            {
                BackendReturnObject returnObject = new BackendReturnObject();
                returnObject.SetStatusCode("TransactionSizeError");
                returnObject.SetErrorCode("400");
                returnObject.SetMessage($"Not Support Transaction Size: {playerDataTransactionDatas.Length}");

                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transcationRelayRead, WWWRequestHeaderSet.TransactionReadHeader, returnObject);
            }

            // Filled by each entry's AddTransactionParam in array order, then serialized by
            // TransactionValue as the POST body.
            List<SortedList> transcationList = new List<SortedList>();

            for (int i = 0; i < playerDataTransactionDatas.Length; i++)
            {
                // Any exception raised here, whether by validation or by AddTransactionParam, ends
                // the whole batch. The message holds e.ToString(), which includes the exception
                // type and stack trace.
                try
                {
                    if (playerDataTransactionDatas[i].action != eTransactionType.GET)
                    {
                        throw new Exception($"Not Support Type in TransactionRead: {playerDataTransactionDatas[i].action}");
                    }
                    // Entries that carry neither key, or both keys, pass this check. Only inDate
                    // without ownerInDate is refused.
                    if (playerDataTransactionDatas[i].ownerInDate == null && playerDataTransactionDatas[i].inDate != null)
                    {
                        throw new Exception($"V2 must use indate with owner_inDate: {playerDataTransactionDatas[i].inDate}");
                    }
                    playerDataTransactionDatas[i].AddTransactionParam(ref transcationList);
                }
                catch (Exception e)
                {
                    BackendReturnObject returnObject = new BackendReturnObject();
                    returnObject.SetStatusCode("TransactionDataError");
                    returnObject.SetErrorCode("400");
                    returnObject.SetMessage($"{e.ToString()}");

                    return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transcationRelayRead, WWWRequestHeaderSet.TransactionReadHeader, returnObject);
                }
            }

            // In the read path the account check comes after entry validation.
            // TransactionWriteTask checks the account before validating.
            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transcationRelayRead, WWWRequestHeaderSet.TransactionReadHeader, nullCheckReturnObject);
            }

            // The POST task is started here, and the .Result below waits for it to complete.
            var ResponseData = ServerInfo.GetInstance.POST(ConnectString.transcationRelayRead, WWWRequestHeaderSet.TransactionReadHeader, TransactionValue.GetSerializedTransactionListValue(ref transcationList));

            if (ResponseData.Result.IsSuccess())
            {
                // Table names are collected in entry order with duplicates kept. For example, two
                // reads of "items" and one of "stats" give ["items","items","stats"].
                List<string> checkData = new List<string>();

                foreach (PlayerDataTransaction.PlayerDataTransactionData transactionData in playerDataTransactionDatas)
                {
                    checkData.Add(transactionData.table);
                }

                // Receives the table list, the endpoint string and the response. It is called only
                // for successful responses.
                Backend.SaveDataManager.ReadTransactionListForRelayWrite(checkData, ConnectString.transcationRelayRead, ResponseData.Result);
            }

            return ResponseData;
        }

        /// <summary>
        /// Converts the entry collection to an array and blocks on the result.
        /// </summary>
        public BackendReturnObject TransactionRead(PlayerDataTransactionRead playerDataTransactionRead)
        {
            return TransactionReadTask(playerDataTransactionRead.playerDataTransactionDatas.ToArray()).Result;
        }

        /// <summary>
        /// Callback form: the blocking read runs inside Task.Run, and CallbackWrap delivers the
        /// result.
        /// </summary>
        public async void TransactionRead(PlayerDataTransactionRead playerDataTransactionRead, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => TransactionReadTask(playerDataTransactionRead.playerDataTransactionDatas.ToArray()).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Accepts 1 to 10 entries, checks the account, and rejects GET entries as well as entries
        /// with inDate but no ownerInDate. Entries for tracked tables add a clone of their param
        /// that has passed the insert check; other entries add their own param. All entries go out
        /// in one POST.
        /// </summary>
        private Task<BackendReturnObject> TransactionWriteTask(PlayerDataTransaction.PlayerDataTransactionData[] playerDataTransactionDatas)
        {
            if (playerDataTransactionDatas.Length > 10 || playerDataTransactionDatas.Length == 0)
            {
                BackendReturnObject returnObject = new BackendReturnObject();
                returnObject.SetStatusCode("TransactionSizeError");
                returnObject.SetErrorCode("400");
                returnObject.SetMessage($"Not Support Transaction Size: {playerDataTransactionDatas.Length}");

                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transcationRelayWritePost, WWWRequestHeaderSet.TransactionWriteHeader, returnObject);
            }

            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.getData, WWWRequestHeaderSet.TokenHeader, nullCheckReturnObject);
            }

            List<SortedList> transcationList = new List<SortedList>();

            for (int i = 0; i < playerDataTransactionDatas.Length; i++)
            {
                try
                {
                    // Every action except GET is accepted here; the read path requires the
                    // opposite.
                    if (playerDataTransactionDatas[i].action == eTransactionType.GET)
                    {
                        throw new Exception($"Not Support Type in TransactionWrite: {playerDataTransactionDatas[i].action}");
                    }
                    if (playerDataTransactionDatas[i].ownerInDate == null && playerDataTransactionDatas[i].inDate != null)
                    {
                        throw new Exception($"V2 must use indate with owner_inDate: {playerDataTransactionDatas[i].inDate}");
                    }

                    // Only tracked tables get a cloned and checked param, added through the
                    // two-argument AddTransactionParam. Untracked tables use the one-argument form
                    // with the entry's own param.
                    if (Backend.SaveDataManager.IsTransactionDataExist(playerDataTransactionDatas[i].table))
                    {
                        Param transactionParam = (Param)playerDataTransactionDatas[i].param.Clone();

                        //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
                        BackendReturnObject transactionCheck;
                        // A refusal on any entry ends the batch with transactionCheck and the
                        // transactionWriteInsertData endpoint and header. Entries already added to
                        // transcationList are dropped, since nothing has been sent yet.
                        if (!Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(playerDataTransactionDatas[i].table, transactionParam, out transactionCheck))
                        {
                            return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transactionWriteInsertData, WWWRequestHeaderSet.TransactionWriteInsertHeader, transactionCheck);
                        }

                        playerDataTransactionDatas[i].AddTransactionParam(ref transcationList, transactionParam);
                    }
                    else
                    {
                        playerDataTransactionDatas[i].AddTransactionParam(ref transcationList);
                    }
                }
                catch (Exception e)
                {
                    BackendReturnObject returnObject = new BackendReturnObject();
                    returnObject.SetStatusCode("TransactionDataError");
                    returnObject.SetErrorCode("400");
                    returnObject.SetMessage($"{e.ToString()}");

                    return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.transcationRelayWritePost, WWWRequestHeaderSet.TransactionWriteHeader, returnObject);
                }
            }

            // Sends every entry in a single POST. Unlike the read, nothing is reported back to
            // SaveDataManager after the response.
            return ServerInfo.GetInstance.POST(ConnectString.transcationRelayWritePost, WWWRequestHeaderSet.TransactionWriteHeader, TransactionValue.GetSerializedTransactionListValue(ref transcationList));
        }

        /// <summary>
        /// Blocking form: converts the entries to an array and waits on .Result.
        /// </summary>
        public BackendReturnObject TransactionWrite(PlayerDataTransactionWrite playerDataTransactionWrite)
        {
            return TransactionWriteTask(playerDataTransactionWrite.playerDataTransactionDatas.ToArray()).Result;
        }

        public async void TransactionWrite(PlayerDataTransactionWrite playerDataTransaction, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => TransactionWriteTask(playerDataTransaction.playerDataTransactionDatas.ToArray()).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Builds a body of {tableName, inDate, params, ownerInDate} from a clone of param. It then
        /// applies the same account check and tracked-table insert check as InsertDataTask before
        /// the PUT to updateData.
        /// </summary>
        private Task<BackendReturnObject> UpdateDataTask(string tableName, string inDate, string ownerInDate, Param param)
        {
            var postParam = new Param();
            Param changeParam = (Param)param.Clone();

            postParam.Add("tableName", tableName);
            postParam.Add("inDate", inDate);
            postParam.Add("params", changeParam);
            postParam.Add("ownerInDate", ownerInDate);

            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateData, WWWRequestHeaderSet.UpdateDataHeader, nullCheckReturnObject);
            }

            //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
            BackendReturnObject transactionCheck;
            if (Backend.SaveDataManager.IsTransactionDataExist(tableName) &&
                  !Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(tableName, changeParam, out transactionCheck))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateData, WWWRequestHeaderSet.UpdateDataHeader, transactionCheck);
            }

            return ServerInfo.GetInstance.PUT(ConnectString.updateData, WWWRequestHeaderSet.UpdateDataHeader, postParam.GetValue());
        }

        /// <summary>
        /// Same as UpdateDataTask, except the body carries a where filter in place of inDate and
        /// ownerInDate, leaving the choice of row to the server.
        /// </summary>
        private Task<BackendReturnObject> UpdateLatestDataTask(string tableName, Where where, Param param)
        {
            var postParam = new Param();
            Param changeParam = (Param)param.Clone();

            postParam.Add("tableName", tableName);
            postParam.Add("where", where.GetValue());
            postParam.Add("params", changeParam);
            
            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateData, WWWRequestHeaderSet.UpdateDataHeader, nullCheckReturnObject);
            }

            //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
            BackendReturnObject transactionCheck;
            if (Backend.SaveDataManager.IsTransactionDataExist(tableName) &&
                  !Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(tableName, changeParam, out transactionCheck))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateData,WWWRequestHeaderSet.UpdateDataHeader, transactionCheck);
            }

            return ServerInfo.GetInstance.PUT(ConnectString.updateData, WWWRequestHeaderSet.UpdateDataHeader, postParam.GetValue());
        }

        /// <summary>
        /// The owner_inDate argument selects whose row is updated. It is sent as given.
        /// </summary>
        public BackendReturnObject UpdateOtherData(string tableName, string inDate, string owner_inDate, Param param)
        {
            return UpdateDataTask(tableName, inDate, owner_inDate, param).Result;
        }

        public async void UpdateOtherData(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => UpdateDataTask(tableName, inDate, owner_inDate, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Fixes the owner to Backend.UserInDate, read when the method is called.
        /// </summary>
        public BackendReturnObject UpdateMyData(string tableName, string inDate, Param param)
        {
            return UpdateDataTask(tableName, inDate, Backend.UserInDate, param).Result;
        }

        public async void UpdateMyData(string tableName, string inDate, Param param, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => UpdateDataTask(tableName, inDate, Backend.UserInDate, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Builds a where filter on the current user's owner_inDate, with no row inDate.
        /// </summary>
        public BackendReturnObject UpdateMyLatestData(string tableName, Param param)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            return UpdateLatestDataTask(tableName, where, param).Result;
        }

        /// <summary>
        /// The Where is built on the caller's thread. Only UpdateLatestDataTask and its wait run
        /// inside Task.Run.
        /// </summary>
        public async void UpdateMyLatestData(string tableName, Param param, Backend.BackendCallback callback)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            var result = await Task.Run(() => UpdateLatestDataTask(tableName, where, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Checks param.culculationNotSupport first, before cloning, building the body or checking
        /// the account. When the flag is set, a ValidationException result is returned without a
        /// request. Otherwise the flow matches UpdateDataTask but targets
        /// updateDataWithCalculation.
        /// </summary>
        private Task<BackendReturnObject> UpdateDataWithCalculationTask(string tableName, string inDate, string ownerInDate, Param param)
        {
            if (param.culculationNotSupport)
            {
                BackendReturnObject returnObject = new BackendReturnObject();
                returnObject.SetErrorCode("400");
                returnObject.SetStatusCode("ValidationException");
                returnObject.SetMessage("Can't use multiplication and division in param.AddCalculation(GameOperator)");

                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, returnObject);
            }

            // The body keys and their order match UpdateDataTask: tableName, inDate, params,
            // ownerInDate.
            Param postParam = new Param();
            Param changeParam = (Param)param.Clone();

            postParam.Add("tableName", tableName);
            postParam.Add("inDate", inDate);
            postParam.Add("params", changeParam);
            postParam.Add("ownerInDate", ownerInDate);

            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, nullCheckReturnObject);
            }

            //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
            BackendReturnObject transactionCheck;
            if (Backend.SaveDataManager.IsTransactionDataExist(tableName) &&
                  !Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(tableName, changeParam, out transactionCheck))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, transactionCheck);
            }

            return ServerInfo.GetInstance.PUT(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, postParam.GetValue());
        }

        /// <summary>
        /// Where-based form of the calculation update. The culculationNotSupport flag is checked
        /// before anything else, then the account and tracked-table checks run, and finally the PUT
        /// to updateDataWithCalculation.
        /// </summary>
        private Task<BackendReturnObject> UpdateLatestDataWithCalculationTask(string tableName, Where where, Param param)
        {
            if (param.culculationNotSupport)
            {
                BackendReturnObject returnObject = new BackendReturnObject();
                returnObject.SetErrorCode("400");
                returnObject.SetStatusCode("ValidationException");
                returnObject.SetMessage("Can't use multiplication and division in param.AddCalculation(GameOperator)");

                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation,WWWRequestHeaderSet.UpdateDataWithCalculationHeader, returnObject);
            }

            //데이터가 들어가는 순서는 - tableName, where, param
            Param postParam = new Param();
            // The clone is both sent and checked, so the caller's param stays out of the request
            // object.
            Param changeParam = (Param)param.Clone();

            postParam.Add("tableName", tableName);
            postParam.Add("where", where.GetValue());
            postParam.Add("params", changeParam);

            BackendReturnObject nullCheckReturnObject;
            if(!Backend.SaveDataManager.NullCheckAccount(out nullCheckReturnObject))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, nullCheckReturnObject);
            }

            //만일 해당 테이블 데이터 트랜잭션 off에서 Insert시 데이터 핸들링을 위한 작업
            BackendReturnObject transactionCheck;
            if (Backend.SaveDataManager.IsTransactionDataExist(tableName) &&
                  !Backend.SaveDataManager.GetPlayerDataParams_F1_Insert_Value(tableName, changeParam, out transactionCheck))
            {
                return ServerInfo.GetInstance.WwwRequestNoResponse(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, transactionCheck);
            }

            return ServerInfo.GetInstance.PUT(ConnectString.updateDataWithCalculation, WWWRequestHeaderSet.UpdateDataWithCalculationHeader, postParam.GetValue());
        }

        /// <summary>
        /// Calculation update of another player's row. The owner_inDate is passed as given.
        /// </summary>
        public BackendReturnObject UpdateOtherDataWithCalculation(string tableName, string inDate, string owner_inDate, Param param)
        {
            return UpdateDataWithCalculationTask(tableName, inDate, owner_inDate, param).Result;
        }

        public async void UpdateOtherDataWithCalculation(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => UpdateDataWithCalculationTask(tableName, inDate, owner_inDate, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Calculation update of the current user's row, using Backend.UserInDate as the owner.
        /// </summary>
        public BackendReturnObject UpdateMyDataWithCalculation(string tableName, string inDate, Param param)
        {
            return UpdateDataWithCalculationTask(tableName, inDate, Backend.UserInDate, param).Result;
        }

        public async void UpdateMyDataWithCalculation(string tableName, string inDate, Param param, Backend.BackendCallback callback)
        {
            var result = await Task.Run(() => UpdateDataWithCalculationTask(tableName, inDate, Backend.UserInDate, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }

        /// <summary>
        /// Calculation update selected by a filter on the current user's owner_inDate, without a
        /// row inDate.
        /// </summary>
        public BackendReturnObject UpdateMyLatestDataWithCalculation(string tableName, Param param)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            return UpdateLatestDataWithCalculationTask(tableName, where, param).Result;
        }

        /// <summary>
        /// The Where is built before Task.Run, and the blocking task plus the callback follow.
        /// </summary>
        public async void UpdateMyLatestDataWithCalculation(string tableName, Param param, Backend.BackendCallback callback)
        {
            var where = new Where();
            where.Equal("owner_inDate", Backend.UserInDate);

            var result = await Task.Run(() => UpdateLatestDataWithCalculationTask(tableName, where, param).Result).ConfigureAwait(false);
            Backend.CallbackWrap(callback, result);
        }
    }
}
