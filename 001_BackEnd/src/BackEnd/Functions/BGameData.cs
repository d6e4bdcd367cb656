/*
 * Sends game data table requests (delete, read, insert, update, calculated update, and multi-entry
 * transaction read and write) and returns a BackendReturnObject, either from a blocking send or
 * through a callback. Each public overload only picks defaults and shapes the where part, then
 * passes the work to one private builder per operation, which makes a SignedRequest for
 * Backend.GetRequestSender(). Reads build a percent-encoded query string in CreateGetRequest,
 * while writes send a body Param. Tables that Backend.NewFunctions.PlayerTable reports through
 * HasTable get extra handling: write parameters are compressed on a clone before sending, and read
 * results are decompressed after a successful reply, which needs the table list loaded first.
 * Callback forms chain these steps in coroutines that wait on a shared flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using BackEnd.Utils;
using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
    public partial class BGameData : Singleton<BGameData>
    {
        /// <summary>
        /// Format template for the inDate query part; with "A" it gives "inDate=A". This field and
        /// the two below are set in the constructor.
        /// </summary>
        private readonly string getDataWithInDate;
        /// <summary>
        /// Format template that wraps a Where JSON as "where=...". CreateGetRequest looks for this
        /// prefix and escapes everything after it.
        /// </summary>
        private readonly string getDataWithWhere;
        /// <summary>
        /// Appended after the inDate part by the GetV2 overloads, giving for example
        /// "inDate=A&amp;ownerInDate=B".
        /// </summary>
        private readonly string ownerInDate;

        /// <summary>
        /// Builds the delete body for one row addressed by inDate and its owner's inDate. Unlike
        /// insert and update, deletes make no player table checks and do no compression, so the
        /// request is built without loading the table list.
        /// </summary>
        private SignedRequest DeleteEx(string tableName, string inDate, string owner_inDate)
        {
            Param param = new Param();
            param.Add("tableName", tableName);
            param.Add("inDate", inDate);
            param.Add("ownerInDate", owner_inDate);

            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.DeleteGameData, param.GetValue(), null);
        }

        /// <summary>
        /// Builds the delete body for rows matched by a Where condition. It passes the Where's
        /// GetValue() form under the "where" key, rather than the JSON string that the read queries
        /// use.
        /// </summary>
        private SignedRequest DeleteEx(string tableName, Where where)
        {
            Param param = new Param();
            param.Add("tableName", tableName);
            param.Add("where", where.GetValue());

            return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.DeleteGameData, param.GetValue(), null);
        }

        /// <summary>
        /// Blocking delete by condition: the request is built and sent in one call, and the
        /// server's result is returned as it is.
        /// </summary>
        public BackendReturnObject Delete(string tableName, Where where)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DeleteEx(tableName, where), true);
        }

        /// <summary>
        /// Callback form of the condition delete; the result reaches the caller unchanged through
        /// the wrapping lambda.
        /// </summary>
        public void Delete(string tableName, Where where, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(
                DeleteEx(tableName, where),
                afterCallback => { callback(afterCallback); },
                true
            );
        }

        /// <summary>
        /// Blocking delete of one row by inDate and owner inDate.
        /// </summary>
        public BackendReturnObject DeleteV2(string tableName, string inDate, string owner_inDate)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(DeleteEx(tableName, inDate, owner_inDate), true);
        }

        /// <summary>
        /// Callback form of the single-row delete, with the same body as DeleteV2 above.
        /// </summary>
        public void DeleteV2(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(
                DeleteEx(tableName, inDate, owner_inDate),
                afterCallback => { callback(afterCallback); },
                true
            );
        }

        /// <summary>
        /// Builds the signed GET request for every read overload. The where argument is either an
        /// inDate part (already formatted, possibly with ownerInDate) or a "where=" part carrying
        /// Where JSON. select adds an attribute list, a non-empty firstKey adds that field, and the
        /// sort order is sent only for V1 reads. Any exception while building, such as a null where
        /// or a null entry in select, becomes an error request with status 400 and
        /// BadRequestException, so callers always get a request back to send.
        /// </summary>
        private SignedRequest CreateGetRequest(
            string tableName,
            string where,
            string[] select,
            int limit,
            string firstKey,
            TableSortOrder tableSortOrder,
            ReadKind getTable
            )
        {
            // V1 reads, and any other ReadKind, go to GetGameDataV2; only MyData switches the
            // endpoint to GetMyGameData.
            ApiRequest superNova = EndpointRegistry.GetGameDataV2;
            if (getTable == ReadKind.MyData)
            {
                superNova = EndpointRegistry.GetMyGameData;
            }

            try
            {
                // The limit is clamped to 1..100: 0 or -5 become 1, 250 becomes 100, and 10 stays
                // 10.
                if (limit <= 0)
                {
                    limit = 1;
                }

                else if (limit >= 100)
                {
                    limit = 100;
                }

                // The query is built in this order: the where or inDate part, then limit, then
                // optional attributes, then optional firstKey, then order (V1 reads only). For
                // example: where=...&limit=10&attributes=["a","b"]. The '%', '&', '+' and '#' of
                // the where JSON (the whole rest of a "where=" part), the names and firstKey are
                // escaped first, as the loop below keeps them.
                StringBuilder param = new StringBuilder();
                // Only the "where=" form is escaped here. An inDate part such as
                // "inDate=A&ownerInDate=B" is appended untouched, so its '&' still separates
                // fields.
                param.Append(where.StartsWith("where=") ? "where=" + EscapeQueryValue(where.Substring(6)) : where);
                param.Append(string.Format("&limit={0}", limit));

                // A null or empty select leaves out the attributes field entirely.
                if (select != null && select.Length > 0)
                {
                    param.Append("&attributes=[");
                    for (int i = 0; i < select.Length; i++)
                    {
                        // Commas go only between names, so {"a","b"} gives ["a","b"]; the byte
                        // loop later encodes the brackets and quotes.
                        if (i != 0)
                        {
                            param.Append(",");
                        }
                        param.Append("\"");
                        param.Append(EscapeQueryValue(select[i]));
                        param.Append("\"");
                    }
                    param.Append("]");
                }

                // A null or empty firstKey leaves the field out. The overloads without a firstKey
                // pass string.Empty and land here.
                if (!string.IsNullOrEmpty(firstKey))
                {
                    param.Append("&firstKey=").Append(EscapeQueryValue(firstKey));
                }

                // The order uses the enum name, e.g. "&order=DESC". MyData reads never send it,
                // even though their overloads pass DESC.
                if (getTable == ReadKind.V1)
                {
                    param.Append("&order=" + tableSortOrder.ToString());
                }

                string paramValue = param.ToString();
                // The query is encoded byte by byte from its UTF-8 form, so each non-ASCII
                // character, such as Korean text in a where value, is sent as one %xx per byte.
                byte[] bytes = Encoding.UTF8.GetBytes(paramValue);

                // The same builder is reused to collect the encoded output.
                param.Clear();

                foreach (var bytedata in bytes)
                {
                    // Printable ASCII (0x20 to 0x7E) is kept, except the JSON brackets, braces,
                    // double quote and space, which are escaped. '%', '&', '=' and ':' are kept as
                    // they are, which is why '%' and '&' inside values are escaped beforehand.
                    // Example: where={"a":1}&limit=10&order=DESC becomes
                    // where=%7b%22a%22:1%7d&limit=10&order=DESC.
                    if (' ' <= bytedata && bytedata <= '~')
                    {
                        char c = (char)bytedata;
                        if (c != '[' && c != ']' && c != '{' && c != '}' && c != '"' && c != ' ')
                        {
                            param.Append(c);
                            continue;
                        }
                    }
                    // Every other byte becomes '%' followed by two lowercase hex digits; a
                    // character that takes three UTF-8 bytes becomes three such triples. For
                    // example, '[' (0x5B) becomes %5b.
                    param.Append('%');
                    param.Append(bytedata.ToString("x2"));
                }

                paramValue = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(param.ToString()));

                // The table name and the finished query are passed together to the authorized
                // request for the chosen endpoint.
                return RequestFactory.CreateAuthorizedRequest(superNova, new object[] { tableName, paramValue });
            }
            catch (Exception e)
            {
                // The exception message becomes the message of the error request, which is
                // returned in place of a real request.
                return RequestFactory.CreateErrorRequest(superNova, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// Escapes the four characters that would otherwise split or alter the query, since the
        /// byte loop keeps them as they are. '%' is replaced first: if it were replaced later, the
        /// '%' of a freshly written "%26" would be escaped again into "%2526". Example:
        /// "50%&amp;up" becomes "50%25%26up". A null value throws, and CreateGetRequest turns that
        /// into its error request.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value.Replace("%", "%25").Replace("&", "%26").Replace("+", "%2b").Replace("#", "%23");
        }

        /// <summary>
        /// Blocking read. It sends the request and, only on success, makes sure the table list is
        /// loaded and decompresses player table rows. When the list cannot be loaded, the server
        /// result is returned without decompression rather than the load error, unlike the write
        /// paths.
        /// </summary>
        private BackendReturnObject GetEx(
            string tableName,
            string where,
            string[] select,
            int limit,
            string firstKey,
            TableSortOrder tableSortOrder,
            ReadKind getTable
            )
        {
            BackendReturnObject backendReturnObject = Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                CreateGetRequest(tableName, where, select, limit, firstKey, tableSortOrder, getTable),
                true
            );

            if (!backendReturnObject.IsSuccess())
            {
                return backendReturnObject;
            }

            BackendReturnObject brokenTable;
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out brokenTable))
            {
                return backendReturnObject;
            }

            if (Backend.NewFunctions.PlayerTable.HasTable(tableName))
            {
                // DecompressRows receives the result object itself, and that same object is what
                // the caller gets back.
                Backend.NewFunctions.PlayerTable.DecompressRows(tableName, backendReturnObject);
            }

            return backendReturnObject;
        }

        /// <summary>
        /// Callback form of the read: the steps run as a coroutine started on the request sender,
        /// and the callback receives whatever GetEx_co produces.
        /// </summary>
        private void GetEx(
            string tableName,
            string where,
            string[] select,
            int limit,
            string firstKey,
            TableSortOrder tableSortOrder,
            ReadKind getTable,
            Backend.BackendCallback<BackendReturnObject> backendCallback
            )
        {
            Backend.GetRequestSender().StartCoroutine(GetEx_co(tableName, where, select, limit, firstKey, tableSortOrder, getTable, backendCallback));
        }

        /// <summary>
        /// Runs the read through up to three waits that reuse one WaitUntil on releaseFlag: the
        /// server reply, the table list load, and, for player tables, the asynchronous
        /// decompression. Each callback stores its result and raises the flag. The flag is lowered
        /// after each wait; otherwise the next yield on the same WaitUntil would pass straight
        /// through before its own callback had run.
        /// </summary>
        IEnumerator GetEx_co(
            string tableName,
            string where,
            string[] select,
            int limit,
            string firstKey,
            TableSortOrder tableSortOrder,
            ReadKind getTable,
            Backend.BackendCallback<BackendReturnObject> backendCallback
            )
        {
            bool releaseFlag = false;

            // One WaitUntil serves every wait in this coroutine; it polls releaseFlag, which the
            // callbacks below set.
            WaitUntil wait_co = new WaitUntil(() => releaseFlag == true);
            BackendReturnObject sendRequestBro = null;

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(
                CreateGetRequest(tableName, where, select, limit, firstKey, tableSortOrder, getTable),
                afterCallback =>
                {
                    sendRequestBro = afterCallback;
                    releaseFlag = true;
                },
                true
            );

            // Waits for the server reply.
            yield return wait_co;
            releaseFlag = false;

            // A failed request is handed back without touching the table list.
            if (!sendRequestBro.IsSuccess())
            {
                backendCallback(sendRequestBro);
                yield break;
            }

            BackendReturnObject errorBro = null;
            // Here a failed table list load reaches the callback as an error, whereas the blocking
            // GetEx returns the server result in that case.
            Backend.NewFunctions.PlayerTable.EnsureTableListLoaded((error) => {
                errorBro = error;
                releaseFlag = true;
            });

            // Waits for the table list callback; a null errorBro is taken as a successful load.
            yield return wait_co;
            releaseFlag = false;

            if (errorBro != null)
            {
                backendCallback(errorBro);
                yield break;
            }

            // Tables that are not player tables get the server result unchanged.
            if (!Backend.NewFunctions.PlayerTable.HasTable(tableName))
            {
                backendCallback(sendRequestBro);
                yield break;
            }

            BackendReturnObject bro = null;
            // For player tables the callback gets the result of DecompressRowsAsync, not the raw
            // server result.
            Backend.NewFunctions.PlayerTable.DecompressRowsAsync(tableName, sendRequestBro, (result) =>
            {
                bro = result;
                releaseFlag = true;
            });

            // No reset is needed after this last wait, because nothing waits on the flag again.
            yield return wait_co;
            backendCallback(bro);
        }

        /// <summary>
        /// Reads one of the player's own rows by inDate. The limit of 1 and the empty firstKey make
        /// the query ask for a single row, and the MyData kind selects GetMyGameData and sends no
        /// order.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, string inDate)
        {
            return GetEx(tableName, string.Format(getDataWithInDate, inDate), null, 1, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        /// <summary>
        /// Same single-row read, limited to the named columns.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, string inDate, string[] select)
        {
            return GetEx(tableName, string.Format(getDataWithInDate, inDate), select, 1, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        /// <summary>
        /// The callback forms go through GetEx_co, which loads the table list and decompresses rows
        /// inside a coroutine instead of blocking.
        /// </summary>
        public void GetMyData(string tableName, string inDate, Backend.BackendCallback callback)
        {
            GetEx(tableName,
                string.Format(getDataWithInDate, inDate),
                null,
                1,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, string inDate, string[] select, Backend.BackendCallback callback)
        {
            GetEx(tableName,
                string.Format(getDataWithInDate, inDate),
                select,
                1,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        /// <summary>
        /// Reads one row by inDate and owner inDate, building the base "inDate=A&amp;ownerInDate=B"
        /// from the two templates. As V1 reads, these also carry "&amp;order=DESC" after the limit
        /// of 1.
        /// </summary>
        public BackendReturnObject GetV2(string tableName, string inDate, string owner_inDate)
        {
            return GetEx(
                tableName,
                string.Format(getDataWithInDate, inDate) +
                string.Format(ownerInDate, owner_inDate),
                null,
                1, string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1
            );
        }

        public BackendReturnObject GetV2(string tableName, string inDate, string owner_inDate, string[] select)
        {
            return GetEx(
                tableName,
                string.Format(getDataWithInDate, inDate) +
                string.Format(ownerInDate, owner_inDate),
                select, 1, string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1
            );
        }

        public void GetV2(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithInDate, inDate) +
                string.Format(ownerInDate, owner_inDate),
                null,
                1,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        /// <summary>
        /// The parameter ownerInDate hides the field of the same name, so the template is reached
        /// through this.ownerInDate.
        /// </summary>
        public void GetV2(string tableName, string inDate, string ownerInDate, string[] select, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithInDate, inDate) +
                string.Format(this.ownerInDate, ownerInDate),
                select,
                1,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        /// <summary>
        /// Condition reads default to a limit of 10 and descending order. The Where's JSON is
        /// placed after "where=" and escaped by CreateGetRequest.
        /// </summary>
        public BackendReturnObject Get(string tableName, Where where)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, 10, string.Empty, TableSortOrder.DESC, ReadKind.V1);
        }

        /// <summary>
        /// A limit above 100 or below 1 is clamped by CreateGetRequest; for example, 500 is sent as
        /// 100.
        /// </summary>
        public BackendReturnObject Get(string tableName, Where where, int limit)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, limit, string.Empty, TableSortOrder.DESC, ReadKind.V1);
        }

        /// <summary>
        /// A non-empty firstKey is sent as the firstKey field; the overloads without it pass
        /// string.Empty, which leaves the field out.
        /// </summary>
        public BackendReturnObject Get(string tableName, Where where, int limit, string firstKey)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, limit, firstKey, TableSortOrder.DESC, ReadKind.V1);
        }

        public BackendReturnObject Get(string tableName, Where where, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, limit, firstKey, tableSortOrder, ReadKind.V1);
        }

        public BackendReturnObject Get(string tableName, Where where, string[] select)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, 10, string.Empty, TableSortOrder.DESC, ReadKind.V1);
        }

        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, limit, string.Empty, TableSortOrder.DESC, ReadKind.V1);
        }

        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit, string firstKey)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, limit, firstKey, TableSortOrder.DESC, ReadKind.V1);
        }

        public BackendReturnObject Get(string tableName, Where where, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, limit, firstKey, tableSortOrder, ReadKind.V1);
        }

        /// <summary>
        /// The callback overloads mirror the blocking ones with the same defaults, but run through
        /// GetEx_co, so player table rows are decompressed asynchronously.
        /// </summary>
        public void Get(string tableName, Where where, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                null,
                10,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, int limit, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                null,
                limit,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, int limit, string firstKey, Backend.BackendCallback callback)
        {
            GetEx(tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                null,
                limit,
                firstKey,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                null,
                limit,
                firstKey,
                tableSortOrder,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, string[] select, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                10,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, string[] select, int limit, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                limit,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                limit,
                firstKey,
                TableSortOrder.DESC,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void Get(string tableName, Where where, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                limit,
                firstKey,
                tableSortOrder,
                ReadKind.V1,
                afterCallback => { callback(afterCallback); }
            );
        }

        /// <summary>
        /// Condition reads on the player's own data use the MyData kind, so they go to
        /// GetMyGameData and never send an order; none of these overloads takes a sort order.
        /// </summary>
        public BackendReturnObject GetMyData(string tableName, Where where)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, 10, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        public BackendReturnObject GetMyData(string tableName, Where where, int limit)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, limit, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        public BackendReturnObject GetMyData(string tableName, Where where, int limit, string firstKey)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), null, limit, firstKey, TableSortOrder.DESC, ReadKind.MyData);
        }

        public BackendReturnObject GetMyData(string tableName, Where where, string[] select)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, 10, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        public BackendReturnObject GetMyData(string tableName, Where where, string[] select, int limit)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, limit, string.Empty, TableSortOrder.DESC, ReadKind.MyData);
        }

        public BackendReturnObject GetMyData(string tableName, Where where, string[] select, int limit, string firstKey)
        {
            return GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()), select, limit, firstKey, TableSortOrder.DESC, ReadKind.MyData);
        }

        public void GetMyData(string tableName, Where where, Backend.BackendCallback callback)
        {
            GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()),
                null,
                10,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, Where where, int limit, Backend.BackendCallback callback)
        {
            GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()),
                null,
                limit,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, Where where, int limit, string firstKey, Backend.BackendCallback callback)
        {
            GetEx(tableName, string.Format(getDataWithWhere, where.GetJson()),
                null,
                limit,
                firstKey,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, Where where, string[] select, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                10,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, Where where, string[] select, int limit, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                limit,
                string.Empty,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        public void GetMyData(string tableName, Where where, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
        {
            GetEx(
                tableName,
                string.Format(getDataWithWhere, where.GetJson()),
                select,
                limit,
                firstKey,
                TableSortOrder.DESC,
                ReadKind.MyData,
                afterCallback => { callback(afterCallback); }
            );
        }

        /// <summary>
        /// 서버에 공개된 테이블들의 타입 정보를 받아옵니다.
        /// </summary>
        public BackendReturnObject GetTableList()
        {
            // Both forms pass straight through to Backend.NewFunctions.PlayerTable, and the result
            // is not altered here.
            return Backend.NewFunctions.PlayerTable.GetAllTableList();
        }

        /// <summary>
        /// 서버에 공개된 테이블들의 타입 정보를 받아옵니다.
        /// </summary>
        public void GetTableList(Backend.BackendCallback backendCallback)
        {
            Backend.NewFunctions.PlayerTable.GetAllTableList(afterCallback => { backendCallback(afterCallback); });
        }

        /// <summary>
        /// Blocking insert. The caller's Param is cloned, and the clone is placed in the body under
        /// "params" beside the table name. The table list must load before anything is sent; if it
        /// fails, its error is returned. For a player table, TryCompressColumns then works on the
        /// clone, not on the caller's object, and a compression failure is returned without
        /// contacting the server.
        /// </summary>
        private BackendReturnObject InsertEx(string tableName, Param param)
        {
            Param requestParam = new Param();
            Param paramCopy = (Param)param.Clone();

            requestParam.Add("tableName", tableName);
            requestParam.Add("params", paramCopy);

            BackendReturnObject brokenTable;
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out brokenTable))
            {
                return brokenTable;
            }

            if (Backend.NewFunctions.PlayerTable.HasTable(tableName))
            {
                BackendReturnObject errorBro;
                if (!Backend.NewFunctions.PlayerTable.TryCompressColumns(tableName, paramCopy, out errorBro))
                {
                    return errorBro;
                }
            }

            // The body is read from requestParam only at this point, after any compression of the
            // clone.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.InsertGameData, requestParam.GetValue(), null),
                true
            );
        }

        /// <summary>
        /// The callback form hands both building and sending to StartOperationCoroutine.
        /// It does no local checks here.
        /// </summary>
        private void InsertEx(string tableName, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            // An empty Param is given as the base body. StartOperationCoroutine receives the
            // caller's Param uncloned, along with the endpoint and table name.
            Param requestParam = new Param();
            Backend.NewFunctions.PlayerTable.StartOperationCoroutine(EndpointRegistry.InsertGameData, tableName, requestParam, param, (bro) => { backendCallback(bro); });
        }

        /// <summary>
        /// Inserting with no parameters sends an empty Param through the same path.
        /// </summary>
        public BackendReturnObject Insert(string tableName)
        {
            return Insert(tableName, new Param());
        }

        public BackendReturnObject Insert(string tableName, Param param)
        {
            return InsertEx(tableName, param);
        }

        /// <summary>
        /// Callback form with no parameters, which likewise passes a new empty Param.
        /// </summary>
        public void Insert(string tableName, Backend.BackendCallback backendCallback)
        {
            Insert(tableName, new Param(), backendCallback);
        }

        public void Insert(string tableName, Param param, Backend.BackendCallback backendCallback)
        {
            InsertEx(tableName, param, (bro) => { backendCallback(bro); });
        }

        /// <summary>
        /// Validates and packs a read transaction. The list must hold 1 to 10 entries; 0 or 11
        /// entries give an error request with TransactionSizeError and the count, e.g. "Not Support
        /// Transaction Size: 11". Each entry must be a Get, and an entry with an inDate must also
        /// have an ownerInDate. Either failure, or any exception from BuildRequest, returns an
        /// error request carrying the message, also labelled TransactionSizeError.
        /// </summary>
        private SignedRequest CreateTransactionReadPacket(TransactionValue[] transactionList)
        {
            ApiRequest superNova = EndpointRegistry.GameDataTransactionRead;

            if (transactionList.Length > 10 || transactionList.Length == 0)
            {
                return RequestFactory.CreateErrorRequest(superNova, 400, "TransactionSizeError", "Not Support Transaction Size: " + transactionList.Length);
            }

            var txList = new List<SortedList>();
            for (int i = 0; i < transactionList.Length; ++i)
            {
                try
                {
                    if (transactionList[i].action != TransactionAction.Get)
                    {
                        throw new Exception("Not Support Type in TransactionRead: " + transactionList[i].action);
                    }

                    if (transactionList[i].ownerInDate == null && transactionList[i].inDate != null)
                    {
                        throw new Exception("V2 must use indate with owner_inDate: " + transactionList[i].inDate);
                    }

                    // BuildRequest appends the entry to txList. Reads always pass null here, where
                    // writes may pass a compressed Param clone.
                    transactionList[i].BuildRequest(ref txList, null);
                }
                catch (Exception e)
                {
                    return RequestFactory.CreateErrorRequest(superNova, 400, "TransactionSizeError", string.Format(e.Message, transactionList.Length));
                }
            }

            // txList holds the entries in the order they were given, sent as one authorized
            // request body.
            return RequestFactory.CreateAuthorizedBodyRequest<IList>(superNova, txList, null);
        }

        /// <summary>
        /// Blocking transaction read. The request is sent first, and only a successful reply leads
        /// to loading the table list and decompressing. A failed list load returns the load error
        /// in place of the server's success. Any exception after sending, such as a null entry in
        /// the list, becomes a 400 result with ErrorCode "Exception" and the exception message.
        /// </summary>
        public BackendReturnObject TransactionReadV2(TransactionValue[] transactionList)
        {
            BackendReturnObject backendReturnObject = Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                CreateTransactionReadPacket(transactionList),
                true
            );

            try
            {
                if (!backendReturnObject.IsSuccess())
                {
                    return backendReturnObject;
                }

                // The table name of every entry is collected, whether or not it is a player table.
                // Filtering is left to DecompressResponses.
                List<string> playerTableNames = new List<string>();
                foreach (var tx in transactionList)
                {
                    playerTableNames.Add(tx.table);
                }

                BackendReturnObject error;
                if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out error))
                {
                    return error;
                }

                Backend.NewFunctions.PlayerTable.DecompressResponses(playerTableNames, backendReturnObject);

                return backendReturnObject;
            }
            catch (Exception e)
            {
                BackendReturnObject bro = new BackendReturnObject();
                bro.StatusCode = 400;
                bro.ErrorCode = "Exception";
                bro.Message = e.Message;

                return bro;
            }
        }

        /// <summary>
        /// The List forms copy the list to an array and share the array path; a null list throws
        /// here, before any request is built.
        /// </summary>
        public BackendReturnObject TransactionReadV2(List<TransactionValue> transactionList)
        {
            return TransactionReadV2(transactionList.ToArray());
        }

        /// <summary>
        /// The result arrives only through the callback, after the coroutine finishes its steps.
        /// </summary>
        public void TransactionReadV2(TransactionValue[] transactionList, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().StartCoroutine(TransactionReadSendExceptionHandlingWithCallback_co(transactionList, callback));
        }

        /// <summary>
        /// Unlike the blocking read, this form loads the table list before sending, so a list
        /// failure stops the request from being sent at all. The steps share one WaitUntil on
        /// releaseFlag, which is lowered after each wait so that the next wait blocks until its own
        /// callback runs.
        /// </summary>
        IEnumerator TransactionReadSendExceptionHandlingWithCallback_co(TransactionValue[] transactionList, Backend.BackendCallback backendCallback)
        {
            bool releaseFlag = false;
            WaitUntil wait_co = new WaitUntil(() => releaseFlag == true);

            BackendReturnObject errorBro = null;
            Backend.NewFunctions.PlayerTable.EnsureTableListLoaded((error) =>
            {
                errorBro = error;
                releaseFlag = true;
            });

            yield return wait_co;
            releaseFlag = false;

            if (errorBro != null)
            {
                backendCallback(errorBro);
                yield break;
            }

            // The read packet is built here in the coroutine; validation problems come back as
            // error requests, which still go through the send.
            BackendReturnObject bro = null;
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(
                CreateTransactionReadPacket(transactionList),
                (afterCallback) =>
                {
                    bro = afterCallback;
                    releaseFlag = true;
                },
                true
            );

            yield return wait_co;
            releaseFlag = false;

            // A failed reply is passed on before any table names are collected.
            if (!bro.IsSuccess())
            {
                backendCallback(bro);
                yield break;
            }

            // Collecting names can throw, for example on a null entry, and this is reported as a
            // 400 "Exception" result. A yield cannot sit inside a try that has a catch, so only
            // this step is wrapped.
            List<string> playerTableNames = new List<string>();
            try
            {
                foreach (var tx in transactionList)
                {
                    playerTableNames.Add(tx.table);
                }
            }
            catch (Exception e)
            {
                backendCallback(new BackendReturnObject()
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                });

                yield break;
            }

            // The completion action only raises the flag; the callback then receives the same bro
            // object that was passed in.
            Backend.NewFunctions.PlayerTable.DecompressResponsesWhenReady(playerTableNames, bro, () => { releaseFlag = true; });

            yield return wait_co;
            backendCallback(bro);
        }

        public void TransactionReadV2(List<TransactionValue> transactionList, Backend.BackendCallback callback)
        {
            TransactionReadV2(transactionList.ToArray(), callback);
        }

        /// <summary>
        /// Validates and packs a write transaction, compressing the parameters of player tables.
        /// Sizes outside 1..10 give TransactionSizeError. A Get entry, an inDate without an
        /// ownerInDate, a failed compression or any exception give TransactionDataError. HasTable
        /// is consulted for each entry, so both callers load the table list before building.
        /// </summary>
        private SignedRequest CreateTransactionWritePacket(TransactionValue[] transactionList)
        {
            ApiRequest superNova = EndpointRegistry.GameDataTransactionWrite;

            if (transactionList.Length > 10 || transactionList.Length == 0)
            {
                return RequestFactory.CreateErrorRequest(superNova, 400, "TransactionSizeError", "Not Support Transaction Size: " + transactionList.Length);
            }

            var txList = new List<SortedList>();
            for (int i = 0; i < transactionList.Length; ++i)
            {
                try
                {
                    if (transactionList[i].action == TransactionAction.Get)
                    {
                        throw new Exception("Not Support Type in TransactionWrite: " + transactionList[i].action);
                    }

                    if (transactionList[i].ownerInDate == null && transactionList[i].inDate != null)
                    {
                        throw new Exception("V2 must use indate with owner_inDate: " + transactionList[i].inDate);
                    }

                    // An entry without a Param and an entry for a table that is not a player table
                    // are both built with null; only a player table entry with a Param passes a
                    // clone.
                    if (transactionList[i].param == null)
                    {
                        transactionList[i].BuildRequest(ref txList, null);
                    }
                    else if (Backend.NewFunctions.PlayerTable.HasTable(transactionList[i].table))
                    {
                        // Compression runs on a clone, not on the entry's own Param object.
                        Param paramCopy = (Param)transactionList[i].param.Clone();

                        BackendReturnObject errorBro;
                        if (!Backend.NewFunctions.PlayerTable.TryCompressColumns(transactionList[i].table, paramCopy, out errorBro))
                        {
                            // One failing entry makes the whole packet an error request, so none
                            // of the entries built so far are sent.
                            return RequestFactory.CreateErrorRequest(superNova, 400, "TransactionDataError", errorBro.Message);
                        }

                        transactionList[i].BuildRequest(ref txList, paramCopy);
                    }
                    else
                    {
                        transactionList[i].BuildRequest(ref txList, null);
                    }
                }
                catch (Exception e)
                {
                    return RequestFactory.CreateErrorRequest(superNova, 400, "TransactionDataError", e.Message);
                }
            }

            return RequestFactory.CreateAuthorizedBodyRequest<IList>(superNova, txList, null);
        }

        /// <summary>
        /// Loads the table list first, because CreateTransactionWritePacket checks HasTable for
        /// each entry; a load failure is returned and nothing is sent.
        /// </summary>
        public BackendReturnObject TransactionWriteV2(TransactionValue[] transactionList)
        {
            BackendReturnObject error;
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out error))
            {
                return error;
            }

            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                CreateTransactionWritePacket(transactionList),
                true
            );
        }

        public BackendReturnObject TransactionWriteV2(List<TransactionValue> transactionList)
        {
            return TransactionWriteV2(transactionList.ToArray());
        }

        /// <summary>
        /// The callback is wrapped so the coroutine can take the generic
        /// BackendCallback&lt;BackendReturnObject&gt; form.
        /// </summary>
        public void TransactionWriteV2(TransactionValue[] transactionList, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().StartCoroutine(TransactionWriteSendExceptionHandlingWithCallback_co(transactionList, (bro) =>
            {
                callback(bro);
            }));
        }

        /// <summary>
        /// Three steps: make sure the table list is loaded, build the packet inside SendTask, then
        /// send it asynchronously. The build's work action only stores the request or an exception
        /// result, and its completion action raises releaseFlag so the coroutine resumes.
        /// Validation failures arrive as error requests rather than exceptions, so they go on to
        /// the send step.
        /// </summary>
        IEnumerator TransactionWriteSendExceptionHandlingWithCallback_co(TransactionValue[] transactionList, Backend.BackendCallback<BackendReturnObject> backendCallback)
        {
            bool releaseFlag = false;
            WaitUntil wait_co = new WaitUntil(() => releaseFlag == true);

            BackendReturnObject errorBro = null;
            Backend.NewFunctions.PlayerTable.EnsureTableListLoaded((error) =>
            {
                errorBro = error;
                releaseFlag = true;
            });

            yield return wait_co;
            releaseFlag = false;

            if (errorBro != null)
            {
                backendCallback(errorBro);
                yield break;
            }

            // writeRequest is set by the work action; exceptionBro is set only when building
            // threw.
            SignedRequest writeRequest = null;
            BackendReturnObject exceptionBro = null;
            Backend.GetRequestSender().SendTask(
                () =>
                {
                    try
                    {
                        writeRequest = CreateTransactionWritePacket(transactionList);
                    }
                    catch (Exception e)
                    {
                        exceptionBro = new BackendReturnObject()
                        {
                            StatusCode = 400,
                            ErrorCode = "Exception",
                            Message = e.Message
                        };
                    }
                },
                () => { releaseFlag = true; }
            );

            yield return wait_co;
            releaseFlag = false;

            // Only an exception stops the coroutine here; otherwise writeRequest is sent.
            if (exceptionBro != null)
            {
                backendCallback(exceptionBro);
                yield break;
            }

            // The caller's callback is handed straight to the send, so the server result reaches
            // it without further processing here.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(writeRequest, backendCallback, true);
        }

        public void TransactionWriteV2(List<TransactionValue> transactionList, Backend.BackendCallback callback)
        {
            TransactionWriteV2(transactionList.ToArray(), callback);
        }

        /// <summary>
        /// Blocking update. It adds the table name and a clone of param to the caller-built
        /// whereParam, which already holds either a "where" entry or inDate and ownerInDate. As
        /// with insert, the table list must load and a player table's clone is compressed, and
        /// either failure is returned before sending. whereParam itself is changed, so each public
        /// overload builds a new one.
        /// </summary>
        private BackendReturnObject UpdateEx(string tableName, Param whereParam, Param param)
        {
            Param paramCopy = (Param)param.Clone();

            // The table name and the clone are added to whereParam before the clone is compressed.
            whereParam.Add("tableName", tableName);
            whereParam.Add("params", paramCopy);

            BackendReturnObject brokenTable;
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out brokenTable))
            {
                return brokenTable;
            }

            if (Backend.NewFunctions.PlayerTable.HasTable(tableName))
            {
                BackendReturnObject errorBro;
                if (!Backend.NewFunctions.PlayerTable.TryCompressColumns(tableName, paramCopy, out errorBro))
                {
                    return errorBro;
                }
            }

            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateGameDataV2, whereParam.GetValue(), null),
                true
            );
        }

        /// <summary>
        /// The callback form passes whereParam and the uncloned param to StartOperationCoroutine,
        /// together with the endpoint and table name. tableName and params are not added to
        /// whereParam here.
        /// </summary>
        private void UpdateEx(string tableName, Param whereParam, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.NewFunctions.PlayerTable.StartOperationCoroutine(EndpointRegistry.UpdateGameDataV2, tableName, whereParam, param, (bro) => { callback(bro); });
        }

        /// <summary>
        /// Condition update: the Where goes in under "where" in its GetValue() form.
        /// </summary>
        public BackendReturnObject Update(string tableName, Where where, Param param)
        {
            Param whereParam = new Param();
            whereParam.Add("where", where.GetValue());
            return UpdateEx(tableName, whereParam, param);
        }

        public void Update(string tableName, Where where, Param param, Backend.BackendCallback callback)
        {
            Param whereParam = new Param();
            whereParam.Add("where", where.GetValue());
            UpdateEx(tableName, whereParam, param, (afterCallback) => { callback(afterCallback); });
        }

        /// <summary>
        /// Single-row update addressed by inDate and owner inDate.
        /// </summary>
        public BackendReturnObject UpdateV2(string tableName, string inDate, string owner_inDate, Param param)
        {
            Param whereParam = new Param();
            whereParam.Add("inDate", inDate);
            whereParam.Add("ownerInDate", owner_inDate);

            return UpdateEx(tableName, whereParam, param);
        }

        public void UpdateV2(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            Param whereParam = new Param();
            whereParam.Add("inDate", inDate);
            whereParam.Add("ownerInDate", owner_inDate);

            UpdateEx(tableName, whereParam, param, (afterCallback) => { callback(afterCallback); });
        }

        /// <summary>
        /// Same steps as UpdateEx, but sent to the UpdateGameDataWithCalculation endpoint; param is
        /// compressed the same way for player tables.
        /// </summary>
        private BackendReturnObject UpdateWithCalculationEx(string tableName, Param whereParam, Param param)
        {
            Param paramCopy = (Param)param.Clone();

            whereParam.Add("tableName", tableName);
            whereParam.Add("params", paramCopy);

            BackendReturnObject brokenTable;
            if (!Backend.NewFunctions.PlayerTable.TryLoadTableList(out brokenTable))
            {
                return brokenTable;
            }

            if (Backend.NewFunctions.PlayerTable.HasTable(tableName))
            {
                BackendReturnObject errorBro;
                if (!Backend.NewFunctions.PlayerTable.TryCompressColumns(tableName, paramCopy, out errorBro))
                {
                    return errorBro;
                }
            }

            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(
                RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateGameDataWithCalculation, whereParam.GetValue(), null),
                true
            );
        }

        /// <summary>
        /// Callback form handed to StartOperationCoroutine with the calculation endpoint.
        /// </summary>
        private void UpdateWithCalculationEx(string tableName, Param whereParam, Param param, Backend.BackendCallback<BackendReturnObject> callback)
        {
            Backend.NewFunctions.PlayerTable.StartOperationCoroutine(EndpointRegistry.UpdateGameDataWithCalculation, tableName, whereParam, param, (bro) => { callback(bro); });
        }

        /// <summary>
        /// Calculated update of the rows matched by a Where, built with the same "where" body entry
        /// as Update.
        /// </summary>
        public BackendReturnObject UpdateWithCalculation(string tableName, Where where, Param param)
        {
            Param whereParam = new Param();
            whereParam.Add("where", where.GetValue());
            return UpdateWithCalculationEx(tableName, whereParam, param);
        }

        public void UpdateWithCalculation(string tableName, Where where, Param param, Backend.BackendCallback callback)
        {
            Param whereParam = new Param();
            whereParam.Add("where", where.GetValue());
            UpdateWithCalculationEx(tableName, whereParam, param, (afterCallback) => { callback(afterCallback); });
        }

        /// <summary>
        /// Calculated update of one row addressed by inDate and owner inDate.
        /// </summary>
        public BackendReturnObject UpdateWithCalculationV2(string tableName, string inDate, string owner_inDate, Param param)
        {
            Param whereParam = new Param();
            whereParam.Add("inDate", inDate);
            whereParam.Add("ownerInDate", owner_inDate);

            return UpdateWithCalculationEx(tableName, whereParam, param);
        }

        public void UpdateWithCalculationV2(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
        {
            Param whereParam = new Param();
            whereParam.Add("inDate", inDate);
            whereParam.Add("ownerInDate", owner_inDate);

            UpdateWithCalculationEx(tableName, whereParam, param, (afterCallback) => { callback(afterCallback); });
        }

        /// <summary>
        /// Sets the three query templates that the read overloads pass to string.Format.
        /// </summary>
        public BGameData()
        {
            getDataWithInDate = "inDate={0}";
            getDataWithWhere = "where={0}";
            ownerInDate = "&ownerInDate={0}";
        }
    }
}
