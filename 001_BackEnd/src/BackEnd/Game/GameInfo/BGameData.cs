using BackEnd.Game.Entity;
using BackEnd.Util;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Debug = BackEnd.Util.Debug;

namespace BackEnd.Game.GameInfo
{
    /// <summary> 게임정보를 관리할 수 있는 기능을 서비스합니다. </summary>
    public class BGameData : Singleton<BGameData>
    {
        #region Query
        /// <summary>
        /// Appended right after the inDate or where fragment, so it carries its own leading
        /// '&amp;'.
        /// </summary>
        private readonly string QUERY_OWNERINDATE;
        /// <summary>
        /// Placed first in the query string, so there is no leading '&amp;'. For example, "abc"
        /// gives "inDate=abc".
        /// </summary>
        private readonly string QUERY_INDATE;
        /// <summary>
        /// Alternative first query fragment that carries a Where filter as JSON in place of an
        /// inDate.
        /// </summary>
        private readonly string QUERY_STRING;
        #endregion

        /// <summary>
        /// Hides the inherited GetType member inside this class. It selects which endpoint GetAsync
        /// builds its URI for: a lookup by inDate and owner, or the caller's own data.
        /// </summary>
        private new enum GetType
        {
            GET_INDATE_V1 = 0,
            GET_MYDATA_V1 = 1
        }

        /// <summary> 게임정보 관련 기능을 초기화합니다. </summary>
        public BGameData()
        {
            QUERY_INDATE = "inDate={0}";
            QUERY_OWNERINDATE = "&ownerInDate={0}";
            QUERY_STRING = "where={0}";
        }

        #region 테이블 리스트 획득


        /// <summary> 게임정보 테이블 목록을 반환합니다. </summary>
        async Task<BackendReturnObject> GetTableListAsync()
        {
            return await Singleton<BackendHttp>.GetInstance.GET(URI.GetTableList, ApiTarget.GetTableList).ConfigureAwait(false);
        }

        /// <summary> 게임정보 테이블 목록을 반환합니다. </summary>
        public BackendReturnObject GetTableList()
        {
            // Blocks the calling thread until the HTTP reply arrives.
            return GetTableListAsync().Result;
        }

        /// <summary> 게임정보 테이블 목록을 반환합니다. </summary>
        public async void GetTableList(Backend.BackendCallback callback)
        {
            var bro = await GetTableListAsync().ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region InDate, OwnerInDate로 조회
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="ownerInDate"> 게임정보 소유자 inDate </param>
        /// <returns> 함수 실행을 요청한 사람이 소유한 게임정보를 조회합니다. </returns>
        Task<BackendReturnObject> GetAsync(string tableName, string inDate, string ownerInDate, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, GetType type = GetType.GET_INDATE_V1)
        {
            // An empty table name is rejected before the send-queue check. It is reported as a
            // client error (status 400) through the network-error path, so callers see the same
            // shape of result as a server failure.
            if (string.IsNullOrEmpty(tableName))
            {
                var errorBro = new BackendReturnObject();
                errorBro.SetErrorCode("ClientException");
                errorBro.SetStatusCode("400");
                errorBro.SetMessage("tableName is empty");

                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.GetMyData, ApiTarget.GetMyData, errorBro);
            }

            BackendReturnObject sendQueueBro;
            // When the local send queue refuses to send, no request is made and its own return
            // object is passed back.
            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.SendQueue, ApiTarget.SendQueue, sendQueueBro);
            }

            // Clamps the page size to the range 1..100. For example, 0 or -5 becomes 1, and 250
            // becomes 100. The values 1 to 99 pass through unchanged.
            if (limit <= 0)
            {
                limit = 1;
            }
            else if (limit >= 100)
            {
                limit = 100;
            }

            StringBuilder uri = null;
            // The GET_MYDATA_V1 form uses the own-data endpoint. Every other type uses the
            // per-owner contents endpoint.
            if (type == GetType.GET_MYDATA_V1)
            {
                uri = new StringBuilder(string.Format(URI.GetMyData, tableName));
            }
            else
            {
                uri = new StringBuilder(string.Format(URI.GetPrivateContents, tableName));
            }

            uri.Append(inDate);
            // The owner fragment is only sent on the non-own-data path. GetMyData passes null
            // here, and own-data requests never include it even if it is given.
            if (ownerInDate != null && type != GetType.GET_MYDATA_V1)
            {
                uri.Append(ownerInDate);
            }
            uri.Append("&limit=").Append(limit);
            // The selected columns are sent as a JSON-style string array. For example, {"a","b"}
            // gives &attributes=["a","b"]. A null or empty array omits the parameter, so all
            // columns are returned. The names are appended as they are, without escaping.
            if (select != null && select.Length > 0)
            {
                uri.Append("&attributes=[");
                for (int i = 0; i < select.Length; ++i)
                {
                    if (i != 0)
                    {
                        uri.Append(",");
                    }
                    uri.Append("\"");
                    uri.Append(select[i]);
                    uri.Append("\"");
                }
                uri.Append("]");
            }
            // firstKey is the paging cursor. Null or empty means the request starts from the
            // beginning.
            if (!string.IsNullOrEmpty(firstKey))
            {
                uri.Append("&firstKey=").Append(firstKey);
            }


            Task<BackendReturnObject> task = null;
            if (type == GetType.GET_MYDATA_V1)
            {
                task = Singleton<BackendHttp>.GetInstance.GetByQuery(uri.ToString(), ApiTarget.GetMyData);
            }
            else
            {
                // Sort order is only appended on the per-owner path, using the enum name (for
                // example "DESC"). Own-data reads never send it.
                uri.Append("&order=").Append(tableSortOrder.ToString());
                task = Singleton<BackendHttp>.GetInstance.GetByQuery(uri.ToString(), ApiTarget.GetPrivateContents);
            }

            // Reading task.Result here blocks until the response arrives. Only successful reads of
            // cached tables are stored. The cache key is the full URI, including limit,
            // attributes, firstKey and order, so the same query with any different option is
            // cached separately.
            if (task.Result.IsSuccess())
            {
                if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
                {
                    Backend.LocalSendQueue.CacheResult(tableName, uri.ToString(), task.Result);
                }
            }
            // This task has already completed at this point, because .Result was read above.
            return task;
        }
        #endregion

        #region InDate, OwnerInDate로 조회
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="ownerInDate"> 게임정보 소유자 inDate </param>
        /// <returns> 함수 실행을 요청한 사람이 소유한 게임정보를 조회합니다. </returns>
        public BackendReturnObject GetV2(string tableName, string inDate, string owner_inDate)
        {
            // Produces "&ownerInDate=<value>". A null owner still yields a non-null fragment, so
            // the owner parameter is always appended on this path.
            var ownerInDate = string.Format(QUERY_OWNERINDATE, owner_inDate);
            var queryInDate = string.Format(QUERY_INDATE, inDate);

            return GetAsync(tableName, queryInDate, ownerInDate, null, 1, string.Empty, TableSortOrder.DESC).Result;
        }

        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="ownerInDate"> 게임정보 소유자 inDate </param>
        /// <param name="select"> 조회 시 가져올 항목</param>
        /// <returns> 함수 실행을 요청한 사람이 소유한 게임정보를 조회합니다. </returns>
        public BackendReturnObject GetV2(string tableName, string inDate, string owner_inDate, string[] select)
        {
            var ownerInDate = string.Format(QUERY_OWNERINDATE, owner_inDate);
            var queryInDate = string.Format(QUERY_INDATE, inDate);

            return GetAsync(tableName, queryInDate, ownerInDate, select, 1, string.Empty, TableSortOrder.DESC).Result;
        }

        /// <summary> 서버에게 게임정보 조회를 요청합니다 (논블로킹). </summary>
        public async void GetV2(string tableName, string inDate, string ownerInDate, string[] select, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetV2(tableName, inDate, ownerInDate, select)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 서버에게 게임정보 조회를 요청합니다 (논블로킹). </summary>
        public async void GetV2(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetV2(tableName, inDate, owner_inDate)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }


        #endregion

        #region TransactionRead
        /// <param name="transactionList"> 정보를 담고 있는 Transaction 아이템 리스트</param>
        Task<BackendReturnObject> TransactionReadAsync(TransactionValue[] transactionList)
        {
            if (transactionList.Length > 10 || transactionList.Length == 0)
            {
                var errorBRO = new BackendReturnObject();
                errorBRO.SetErrorCode("TransactionSizeError");
                errorBRO.SetStatusCode("400");
                errorBRO.SetMessage(string.Format("Not Support Transaction Size: {0}", transactionList.Length));

                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionRead, ApiTarget.TransactionRead, errorBRO);
            }

            var param = new List<SortedList>();
            for (int i = 0; i < transactionList.Length; i++)
            {
                try
                {
                    // A read batch may only contain Read actions. Any other action aborts the
                    // whole batch.
                    if (transactionList[i].action != TransactionValue.Type.Read)
                    {
                        throw new Exception(string.Format("Not Support Type in TransactionRead: {0}", transactionList[i].action));
                    }
                    // A V2 read that names a row by inDate must also name its owner. An item with
                    // neither value passes this check.
                    if(transactionList[i].ownerInDate == null && transactionList[i].inDate != null)
                    {
                        throw new Exception(string.Format("V2 must use indate with owner_inDate: {0}", transactionList[i].inDate));
                    }
                    // Message appends this item's request body to param. The item's own exception
                    // is caught below and reported as TransactionDataError with the full exception
                    // text.
                    transactionList[i].Message(ref param);
                }
                catch (Exception e)
                {
                    var errorBRO = new BackendReturnObject();
                    errorBRO.SetErrorCode("TransactionDataError");
                    errorBRO.SetStatusCode("400");
                    errorBRO.SetMessage(e.ToString());

                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionRead, ApiTarget.TransactionRead, errorBRO);
                }
            }

            // The send queue is consulted only after all items have validated.
            BackendReturnObject sendBro;
            if (!Backend.LocalSendQueue.CanSend(out sendBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionRead, ApiTarget.TransactionRead, sendBro);
            }

            // Reading .Result blocks until the reply arrives.
            var task = Singleton<BackendHttp>.GetInstance.POST<IList>(URI.TransactionRead, ApiTarget.TransactionRead, TransactionValue.RequestList(ref param));

            if (task.Result.IsSuccess())
            {
                // The table names are collected in the same order as the batch items, so the
                // cached result can be matched to each item by position.
                var tranR = new List<string>();

                foreach (TransactionValue t in transactionList)
                {
                    tranR.Add(t.table);
                }

                Backend.LocalSendQueue.CacheTransactionResult(tranR, URI.TransactionRead, task.Result);
            }

            return task;
        }

        /// <summary> TransactionRead를 요청합니다. </summary>
        public BackendReturnObject TransactionReadV2(TransactionValue[] transactionList)
        {
            // Blocking form. An array with more than 10 items is rejected without a network call.
            return TransactionReadAsync(transactionList).Result;
        }

        /// <summary> TransactionRead를 요청합니다. </summary>
        public BackendReturnObject TransactionReadV2(List<TransactionValue> transactionList)
        {
            // The list is copied to an array, so later changes to the list do not affect this
            // call.
            return TransactionReadAsync(transactionList.ToArray()).Result;
        }

        /// <summary> TransactionRead를 요청합니다. (논블로킹) </summary>
        public async void TransactionReadV2(TransactionValue[] transactionList, Backend.BackendCallback callback)
        {
            // The async core is itself blocking, so Task.Run keeps the caller's thread free. The
            // callback receives the result through the queue.
            var bro = await Task.Run(() => TransactionReadAsync(transactionList)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> TransactionRead를 요청합니다. (논블로킹) </summary>
        public async void TransactionReadV2(List<TransactionValue> transactionList, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => TransactionReadAsync(transactionList.ToArray())).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region TransactionWrite

        /// <param name="transactionList"> 정보를 담고 있는 Transaction 아이템 리스트</param>
        Task<BackendReturnObject> TransactionWriteAsync(TransactionValue[] transactionList)
        {
            if (transactionList.Length > 10 || transactionList.Length == 0)
            {
                var errorBRO = new BackendReturnObject();
                errorBRO.SetErrorCode("TransactionSizeError");
                errorBRO.SetStatusCode("400");
                errorBRO.SetMessage(string.Format("Not Support Transaction Size: {0}", transactionList.Length));

                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionWrite, ApiTarget.TransactionWrite, errorBRO);
            }

            BackendReturnObject sendBro;
            if (!Backend.LocalSendQueue.CanSend(out sendBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionWrite, ApiTarget.TransactionWrite, sendBro);
            }

            var param = new List<SortedList>();
            for (int i = 0; i < transactionList.Length; i++)
            {
                try
                {
                    // Read actions are refused, because they belong in TransactionReadV2.
                    if (transactionList[i].action == TransactionValue.Type.Read)
                    {
                        throw new Exception(string.Format("Not Support Type in TransactionWrite: {0}", transactionList[i].action));
                    }
                    if (transactionList[i].ownerInDate == null && transactionList[i].inDate != null)
                    {
                        throw new Exception(string.Format("V2 must use indate with owner_inDate: {0}", transactionList[i].inDate));
                    }

                    // For cached tables, the item's parameters are cloned, applied to the local
                    // copy, and then sent as the clone, so the caller's Param is left untouched.
                    // If TryApply fails, the whole batch returns at once with TryApply's result
                    // and no request is posted.
                    string table = transactionList[i].table;
                    if (Backend.LocalSendQueue.IsCachedTable(table))
                    {
                        var t = (Param)(transactionList[i].param).Clone();
                        if (!Backend.LocalSendQueue.TryApply(table, t, out BackendReturnObject bro))
                        {
                            return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionWrite, ApiTarget.TransactionWrite, bro);
                        }
                        transactionList[i].Message(ref param, t);
                    }
                    else
                    {
                        transactionList[i].Message(ref param);
                    }
                }
                catch (Exception e)
                {
                    var errorBRO = new BackendReturnObject();
                    errorBRO.SetErrorCode("TransactionDataError");
                    errorBRO.SetStatusCode("400");
                    errorBRO.SetMessage(e.ToString());

                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.TransactionWrite, ApiTarget.TransactionWrite, errorBRO);
                }
            }
            
            // The request is only posted once every item has been validated and serialized.
            return Singleton<BackendHttp>.GetInstance.POST<IList>(URI.TransactionWrite, ApiTarget.TransactionWrite, TransactionValue.RequestList(ref param));
        }

        /// <summary> TransactionWrite를 요청합니다. </summary>
        public BackendReturnObject TransactionWriteV2(TransactionValue[] transactionList)
        {
            // Blocks until the transaction reply arrives.
            return TransactionWriteAsync(transactionList).Result;
        }

        /// <summary> TransactionWrite를 요청합니다. </summary>
        public BackendReturnObject TransactionWriteV2(List<TransactionValue> transactionList)
        {
            return TransactionWriteAsync(transactionList.ToArray()).Result;
        }

        /// <summary> TransactionWrite를 요청합니다. (논블로킹) </summary>
        public async void TransactionWriteV2(TransactionValue[] transactionList, Backend.BackendCallback callback)
        {
            // The callback is delivered through Backend.CallBackEnqueue from a pool thread.
            var bro = await Task.Run(() => TransactionWriteAsync(transactionList)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> TransactionWrite를 요청합니다. (논블로킹) </summary>
        public async void TransactionWriteV2(List<TransactionValue> transactionList, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => TransactionWriteAsync(transactionList.ToArray())).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        #endregion

        #region InDate, OwnerInDate로 수정
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="ownerInDate"> 게임정보 소유자 inDate </param>
        /// <param name="param"> 게임정보 </param>
        /// <returns> 함수 실행을 요청한 사람이 소유한 게임정보를 Update합니다. </returns>
        Task<BackendReturnObject> UpdateAsync(string tableName, string inDate, string ownerInDate, Param param)
        {
            var temp = new Param();
            var p = (Param)param.Clone();
            temp.Add("tableName", tableName);
            temp.Add("inDate", inDate);
            temp.Add("ownerInDate", ownerInDate);
            temp.Add("params", p);
            BackendReturnObject sendQueueBro;

            // The send queue is checked before the local cache is touched, so a refused send
            // leaves the cached table unchanged.
            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.SendQueue, ApiTarget.SendQueue, sendQueueBro);
            }

            // Cached tables apply the change locally first. If that fails, no PUT is sent.
            if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
            {
                BackendReturnObject bro;
                if (!Backend.LocalSendQueue.TryApply(tableName, p, out bro))
                {
                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.Update, ApiTarget.Update, bro);
                }
            }

            return Singleton<BackendHttp>.GetInstance.PUT(URI.Update, ApiTarget.Update, temp.GetValue());
        }

        /// <summary> 
        /// 동기 방식으로 게임정보 데이터를 수정합니다 
        /// </summary>
        public BackendReturnObject UpdateV2(string tableName, string inDate, string owner_inDate, Param param)
        {
            return UpdateAsync(tableName, inDate, owner_inDate, param).Result;
        }

        /// <summary> 서버에게 게임정보 데이터 수정을 요청합니다 (논블로킹). </summary>
        public async void UpdateV2(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => UpdateV2(tableName, inDate, owner_inDate, param)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region InDate, OwnerInDate로 계산을 통해 수정
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="ownerInDate"> 게임정보 소유자 inDate </param>
        /// <param name="param"> 계산할 변수들 ("column":"add", "column":"!rm") </param>
        /// <returns> 함수 실행을 요청한 사람이 소유한 게임정보를 Update합니다. </returns>
        Task<BackendReturnObject> UpdateWithCalculationAsync(string tableName, string inDate, string ownerInDate, Param param)
        {
            var temp = new Param();
            var p = (Param)param.Clone();
            temp.Add("tableName", tableName);
            temp.Add("inDate", inDate);
            temp.Add("ownerInDate", ownerInDate);
            temp.Add("params", p);
            BackendReturnObject sendQueueBro;

            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.SendQueue, ApiTarget.SendQueue, sendQueueBro);
            }

            if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
            {
                BackendReturnObject bro;
                if (!Backend.LocalSendQueue.TryApply(tableName, p, out bro))
                {
                    // Note that this path reports with ApiTarget.UpdateWithCalculationV2, while
                    // the Where-based variant below uses ApiTarget.UpdateWithCalculation.
                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.UpdateWithCalculation, ApiTarget.UpdateWithCalculationV2, bro);
                }
            }

            return Singleton<BackendHttp>.GetInstance.PUT(URI.UpdateWithCalculation, ApiTarget.UpdateWithCalculationV2, temp.GetValue());
        }

        /// <summary> 
        /// 동기 방식으로 게임정보 데이터를 계산을 통해 수정합니다.
        /// <para> "score":"add", "score":"!multiple", "score":"subtract", "score":"divide", "score":"!rm" 등 다양하게 데이터를 수정할 수 있습니다. </para>
        /// </summary>
        public BackendReturnObject UpdateWithCalculationV2(string tableName, string inDate, string owner_inDate, Param param)
        {
            return UpdateWithCalculationAsync(tableName, inDate, owner_inDate, param).Result;
        }

        /// <summary> 서버에게 게임정보 데이터 계산을 통한 수정을 요청합니다 (논블로킹). </summary>
        public async void UpdateWithCalculationV2(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => UpdateWithCalculationV2(tableName, inDate, owner_inDate, param)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 나의 InDate로 조회
        /// <summary> 호출하는 사람의 해당 테이블의 InDate와 일치하는 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        public BackendReturnObject GetMyData(string tableName, string inDate)
        {
            // Formats the inDate into the first query fragment. For example, "abc" becomes
            // "inDate=abc".
            var query = string.Format(QUERY_INDATE, inDate);

            return GetAsync(tableName, query, null, null, 1, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 InDate와 일치하는 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="inDate"> 데이터 조회에 사용될 데이터의 inDate </param>
        /// <param name="select"> 조회 시 가져올 항목</param>
        public BackendReturnObject GetMyData(string tableName, string inDate, string[] select)
        {
            var query = string.Format(QUERY_INDATE, inDate);

            return GetAsync(tableName, query, null, select, 1, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 서버에게 게임정보 조회를 요청합니다 (논블로킹). </summary>
        public async void GetMyData(string tableName, string inDate, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, inDate)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 서버에게 게임정보 조회를 요청합니다 (논블로킹). </summary>
        public async void GetMyData(string tableName, string inDate, string[] select, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, inDate, select)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        #endregion

        #region 조회
        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 10개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        public BackendReturnObject Get(string tableName, Where where)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, 10, string.Empty, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 100개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        public BackendReturnObject Get(string tableName, Where where, int limit)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, limit, string.Empty, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        public BackendReturnObject Get(string tableName, Where where, int limit, string firstKey)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, limit, firstKey, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        /// <param name="tableSortOrder"> firstKey부터 입력한 limit 갯수만큼 조회할 시, (schemaNum + 1) ~ (schemaNum + limit) 또는 (schemaNum -1) ~ (schemaNum - limit)중 선택해서 조회합니다.</param>
        public BackendReturnObject Get(string tableName, Where where, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, limit, firstKey, tableSortOrder, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다.  최대 10개  </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        public BackendReturnObject Get(string tableName, Where where, string[] select)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, 10, string.Empty, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }
        
        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 100개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, limit, string.Empty, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. </param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit, string firstKey)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, limit, firstKey, TableSortOrder.DESC, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다.  </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        /// <param name="tableSortOrder"> firstKey부터 입력한 limit 갯수만큼 조회할 시, (schemaNum + 1) ~ (schemaNum + limit) 또는 (schemaNum -1) ~ (schemaNum - limit)중 선택해서 조회합니다.</param>
        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, limit, firstKey, tableSortOrder, GetType.GET_INDATE_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 10개 </summary>
        public async void Get(string tableName, Where where, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 100개 </summary>
        public async void Get(string tableName, Where where, int limit, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, limit)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        public async void Get(string tableName, Where where, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, limit, firstKey)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        
        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        public async void Get(string tableName, Where where, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, limit, firstKey, tableSortOrder)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 10개 </summary>
        public async void Get(string tableName, Where where, string[] select, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, select)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. 최대 100개 </summary>
        public async void Get(string tableName, Where where, string[] select, int limit, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, select, limit)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        public async void Get(string tableName, Where where, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, select, limit, firstKey)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 게임정보를 조회합니다. </summary>
        public async void Get(string tableName, Where where, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Get(tableName, where, select, limit, firstKey, tableSortOrder)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 나의 데이터 조회
        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 10개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        public BackendReturnObject GetMyData(string tableName, Where where)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, 10, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 100개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        public BackendReturnObject GetMyData(string tableName, Where where, int limit)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, limit, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        public BackendReturnObject GetMyData(string tableName, Where where, int limit, string firstKey)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, null, limit, firstKey, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다.  최대 10개  </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        public BackendReturnObject GetMyData(string tableName, Where where, string[] select)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, 10, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 100개 </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. (1~100)</param>
        public BackendReturnObject GetMyData(string tableName, Where where, string[] select, int limit)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, limit, string.Empty, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. </summary>
        /// <param name="tableName"> 게임정보 테이블 이름 </param>
        /// <param name="where"> Where 객체 </param>
        /// <param name="select"> 조회 시 가져올 항목 </param>
        /// <param name="limit"> 몇개까지 제한할지 결정합니다. </param>
        /// <param name="firstKey"> 자신이 조회를 원하는 스키마 넘버 </param>
        public BackendReturnObject GetMyData(string tableName, Where where, string[] select, int limit, string firstKey)
        {
            var query = string.Format(QUERY_STRING, where.GetJson());

            return GetAsync(tableName, query, null, select, limit, firstKey, TableSortOrder.DESC, GetType.GET_MYDATA_V1).Result;
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 10개 </summary>
        public async void GetMyData(string tableName, Where where, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 100개 </summary>
        public async void GetMyData(string tableName, Where where, int limit, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where, limit)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. </summary>
        public async void GetMyData(string tableName, Where where, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where, limit, firstKey)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }


        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 10개 </summary>
        public async void GetMyData(string tableName, Where where, string[] select, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where, select)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. 최대 100개 </summary>
        public async void GetMyData(string tableName, Where where, string[] select, int limit, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where, select, limit)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }


        /// <summary> 호출하는 사람의 해당 테이블의 Where절에 해당하는 조건에 부합하는 내 게임정보를 조회합니다. </summary>
        public async void GetMyData(string tableName, Where where, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => GetMyData(tableName, where, select, limit, firstKey)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 삽입
        /// <summary>
        /// Inserts one row. There is no key or owner, only the table name and the cloned params.
        /// The send-queue check and the local apply happen in the same order as in the update
        /// paths, but a send-queue refusal is reported under the Insert target.
        /// </summary>
        Task<BackendReturnObject> InsertAsync(string tableName, Param param)
        {
            var temp = new Param();
            var p = (Param)param.Clone();
            temp.Add("tableName", tableName);
            temp.Add("params", p);
            BackendReturnObject sendQueueBro;

            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.Insert, ApiTarget.Insert, sendQueueBro);
            }

            if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
            {
                BackendReturnObject bro;
                if (!Backend.LocalSendQueue.TryApply(tableName, p, out bro))
                {
                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.Insert, ApiTarget.Insert, bro);
                }
            }

            return Singleton<BackendHttp>.GetInstance.POST<SortedList>(URI.Insert, ApiTarget.Insert, temp.GetValue());
        }

        /// <summary> 
        /// 해당 테이블에 게임정보 데이터를 삽입합니다. 
        /// </summary>
        public BackendReturnObject Insert(string tableName, Param param)
        {
            return InsertAsync(tableName, param).Result;
        }
        #region default param
        /// <summary> 
        /// 해당 테이블에 게임정보 데이터를 삽입합니다. 
        /// </summary>
        public BackendReturnObject Insert(string tableName)
        {
            Param param = new Param();

            return InsertAsync(tableName, param).Result;
        }

        /// <summary> 
        /// 서버에게 게임정보 데이터 삽입을 요청합니다 (논블로킹). 
        /// </summary>
        public async void Insert(string tableName, Param param, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Insert(tableName, param)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }

        /// <summary> 
        /// 서버에게 게임정보 데이터 삽입을 요청합니다 (논블로킹). 
        /// </summary>
        public async void Insert(string tableName, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Insert(tableName, new Param())).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion
        #endregion

        #region 수정
        /// <summary>
        /// Updates every row matching where. The Where value is taken at this moment, so later
        /// changes to the Where object do not affect this call.
        /// </summary>
        Task<BackendReturnObject> UpdateAsync(string tableName, Where where, Param param)
        {
            var temp = new Param();
            var p = (Param)param.Clone();
            temp.Add("tableName", tableName);
            temp.Add("where", where.GetValue());
            temp.Add("params", p);
            BackendReturnObject sendQueueBro;

            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.SendQueue, ApiTarget.SendQueue, sendQueueBro);
            }

            if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
            {
                BackendReturnObject bro;
                if (!Backend.LocalSendQueue.TryApply(tableName, p, out bro))
                {
                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.Update, ApiTarget.Update, bro);
                }
            }

            return Singleton<BackendHttp>.GetInstance.PUT(URI.Update, ApiTarget.Update, temp.GetValue());
        }

        /// <summary> 
        /// 동기 방식으로 게임정보 데이터를 수정합니다 
        /// </summary>
        public BackendReturnObject Update(string tableName, Where where, Param param)
        {
            return UpdateAsync(tableName, where, param).Result;
        }

        /// <summary> 
        /// 서버에게 게임정보 데이터 수정을 요청합니다 (논블로킹). 
        /// </summary>
        public async void Update(string tableName, Where where, Param param, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => Update(tableName, where, param)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 계산을 통한 수정
        /// <summary>
        /// Calculation update by Where filter. The local apply receives only the operation params,
        /// not the filter.
        /// </summary>
        Task<BackendReturnObject> UpdateWithCalculationAsync(string tableName, Where where, Param param)
        {
            var temp = new Param();
            var p = (Param)param.Clone();
            temp.Add("tableName", tableName);
            temp.Add("where", where.GetValue());
            temp.Add("params", p);

            BackendReturnObject sendQueueBro;

            if (!Backend.LocalSendQueue.CanSend(out sendQueueBro))
            {
                return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.SendQueue, ApiTarget.SendQueue, sendQueueBro);
            }

            if (Backend.LocalSendQueue.IsCachedTable(tableName) == true)
            {
                BackendReturnObject bro;
                if (!Backend.LocalSendQueue.TryApply(tableName, p, out bro))
                {
                    return Singleton<BackendHttp>.GetInstance.InvokeOnNetworkError(URI.UpdateWithCalculation, ApiTarget.UpdateWithCalculation, bro);
                }
            }

            return Singleton<BackendHttp>.GetInstance.PUT(URI.UpdateWithCalculation, ApiTarget.UpdateWithCalculation, temp.GetValue());
        }

        /// <summary> 
        /// 동기 방식으로 게임정보 데이터를 계산을 통해 수정합니다.
        /// <para> "score":"add", "score":"!multiple", "score":"subtract", "score":"divide", "score":"!rm" 등 다양하게 데이터를 수정할 수 있습니다. </para>
        /// </summary>
        public BackendReturnObject UpdateWithCalculation(string tableName, Where where, Param param)
        {
            return UpdateWithCalculationAsync(tableName, where, param).Result;
        }

        /// <summary> 서버에게 게임정보 데이터 계산을 통한 수정을 요청합니다 (논블로킹). </summary>
        public async void UpdateWithCalculation(string tableName, Where where, Param param, Backend.BackendCallback callback)
        {
            var bro = await Task.Run(() => UpdateWithCalculation(tableName, where, param)).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 삭제
        /// <summary>
        /// Deletes rows that match where. This path does not consult the send queue or the local
        /// cache. It goes straight to DELETE.
        /// </summary>
        Task<BackendReturnObject> DeleteAsync(string tableName, Where where)
        {
            var temp = new Param();

            temp.Add("tableName", tableName);
            temp.Add("where", where.GetValue());

            return Singleton<BackendHttp>.GetInstance.DELETE<SortedList>(URI.Delete, ApiTarget.Delete, temp.GetValue());
        }

        /// <summary> 동기 방식으로 게임정보 데이터를 삭제합니다. </summary>
        public BackendReturnObject Delete(string tableName, Where where)
        {
            return DeleteAsync(tableName, where).Result;
        }

        /// <summary> 서버에게 게임정보 데이터 삭제를 요청합니다 (논블로킹). </summary>
        public async void Delete(string tableName, Where where, Backend.BackendCallback callback)
        {
            // Awaits the request directly, without Task.Run. DeleteAsync does not block before it
            // returns the task.
            var bro = await DeleteAsync(tableName, where).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion

        #region 삭제 V2
        /// <summary>
        /// Deletes one row by inDate and owner inDate. Both values are sent as they are in the
        /// body, not as query fragments. Like the Where delete, it bypasses the send queue.
        /// </summary>
        async Task<BackendReturnObject> DeleteAsync(string tableName, string inDate, string owner_inDate)
        {
            var temp = new Param();
            temp.Add("tableName", tableName);
            temp.Add("inDate", inDate);
            temp.Add("ownerInDate", owner_inDate);

            return await Singleton<BackendHttp>.GetInstance.DELETE<SortedList>(URI.Delete, ApiTarget.Delete, temp.GetValue()).ConfigureAwait(false);
        }

        /// <summary> 동기 방식으로 게임정보 데이터를 삭제합니다. </summary>
        public BackendReturnObject DeleteV2(string tableName, string inDate, string owner_inDate)
        {
            return DeleteAsync(tableName, inDate, owner_inDate).Result;
        }

        /// <summary> 서버에게 게임정보 데이터 삭제를 요청합니다 (논블로킹). </summary>
        public async void DeleteV2(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            // The callback is delivered from the continuation after ConfigureAwait(false), so it
            // goes through the queue.
            var bro = await DeleteAsync(tableName, inDate, owner_inDate).ConfigureAwait(false);
            Backend.CallBackEnqueue(callback, bro);
        }
        #endregion
    }
}
