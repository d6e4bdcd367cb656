/*
 * Fetches probability content for a list of table items. It builds a JSON object that maps each
 * probabilityId to its selectedProbabilityFileId and sends it to the GetProbabilityByFile
 * endpoint. Each key in the reply becomes one ProbabilityContentItem: the reply value is passed to
 * the file downloader, and the item is filled from the matching table entry. The synchronous Get
 * does this in one pass. The callback overload sends the request asynchronously, then runs a
 * coroutine that keeps at most five downloads in flight and reports progress. Both overloads send
 * download errors to the request logger, or the list of processed ids if there were none, and
 * finish with a 204 success object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BackEnd;
using BackEnd.ProbabilityContent;
using LitJson;
using BackEnd.Functions.ProbabilityContent;
using Api;
using BackendRequests;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// 확률테이블 불러오기 함수
    /// </summary>
    public class ProbabilityContentFunctions : BackEnd.Utils.Singleton<ProbabilityContentFunctions>
    {
        public ProbabilityTable Table;

        public delegate void ContentProgressDelegate(int totalCount, int remainCount, string downloadFile);

        public ProbabilityContentFunctions()
        {
            // Table is taken from the shared ProbabilityTable singleton when this singleton is
            // constructed.
            Table = BackEnd.Utils.Singleton<ProbabilityTable>.GetInstance;
        }

        #region 가져오기
        
        /// <summary>
        /// Keys each table item by probabilityId so reply keys can be matched back to their table
        /// entries. Dictionary.Add throws on a duplicate or null id. In the synchronous Get that
        /// exception is caught and becomes a 400 result, but in the callback overload it reaches
        /// the caller.
        /// </summary>
        private Dictionary<string, ProbabilityTableItem> ConvertIDictionary(List<ProbabilityTableItem> items)
        {
            Dictionary<string, ProbabilityTableItem> tempDictionary = new Dictionary<string, ProbabilityTableItem>();
            
            for (int i = 0; i < items.Count; i++)
            {
                tempDictionary.Add(items[i].probabilityId, items[i]);
            }
            
            return tempDictionary;
        }
        
        /// <summary>
        /// Builds the request body by hand. For example, items a→3 and b→7 give {"a":3, "b":7}. The
        /// key is quoted but the file id is appended as raw text through string concatenation. Any
        /// exception becomes a 400 BadRequestException error request instead of being thrown.
        /// </summary>
        private SignedRequest MergeIDictionaryWithBackendReturnObject(Dictionary<string, ProbabilityTableItem> items)
        {
            try
            {
                StringBuilder importStringBuilder = new StringBuilder();
                importStringBuilder.Append("{");
                foreach(var item in items)
                {
                    importStringBuilder.Append("\"" + item.Key + "\":" + item.Value.selectedProbabilityFileId);
                    importStringBuilder.Append(", ");
                }
    
                if(items.Count > 0)
                {
                    // Drops the trailing ", " left by the last entry. The guard keeps an empty map
                    // as "{}" instead of cutting into the opening brace.
                    importStringBuilder.Remove(importStringBuilder.Length - 2, 2);
                }
    
                importStringBuilder.Append("}");
    
                return RequestFactory.CreateFormattedUrlRequest(EndpointRegistry.GetProbabilityByFile, new object[] { importStringBuilder.ToString() });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.GetProbabilityByFile, 400, "BadRequestException", e.Message);
            }
        }
        
        /// <summary>
        /// Wraps the collected items in a 204 "Success" result with empty message and return value.
        /// Both Get overloads use it, including for an empty input list.
        /// </summary>
        internal static BackendProbabilityContentReturnObject CreateSuccessResult(List<ProbabilityContentItem> list)
        {
            BackendProbabilityContentReturnObject backendReturnObject = new BackendProbabilityContentReturnObject();
            backendReturnObject.StatusCode = 204;
            backendReturnObject.ErrorCode = "Success";
            backendReturnObject.Message = string.Empty;
            backendReturnObject.ReturnValue = string.Empty;
            backendReturnObject.contentItems = list;
            return backendReturnObject;
        }

        /// <summary>
        /// 콘텐츠 테이블을 불러옵니다
        /// </summary>
        public BackendProbabilityContentReturnObject Get(List<ProbabilityTableItem> contentTableList)
        {
            try
            {
                // This request object is never sent. It only gives context to the log entries
                // written at the end.
                SignedRequest eventLog = new SignedRequest(EndpointRegistry.GetProbabilityByFile, null);

                StringBuilder sb = new StringBuilder(); //exception log
                StringBuilder sbc = new StringBuilder(); // content log
                
                Dictionary<string, ProbabilityTableItem> contentTableDictionary =  ConvertIDictionary(contentTableList);
                
                // An empty input list returns an empty success result without contacting the
                // server.
                if (contentTableDictionary.Count == 0)
                {
                    return CreateSuccessResult(new List<ProbabilityContentItem>());
                }

                BackendProbabilityContentReturnObject returnValue =
                    Backend.GetRequestSender().SendRequest<BackendProbabilityContentReturnObject>(MergeIDictionaryWithBackendReturnObject(contentTableDictionary), true);

                // A failed server response is passed back to the caller unchanged.
                if(!returnValue.IsSuccess())
                {
                    return returnValue;
                }
                
                List<ProbabilityContentItem> itemList = new List<ProbabilityContentItem>();
                var jsonData = returnValue.GetJson();

                // Iterates over the reply's keys, not the input list, so the number of output
                // items follows what the server returned.
                foreach (var key in jsonData.Keys)
                {
                    var contentItem = new ProbabilityContentItem();
                    // The item is added before any work that can fail, so it stays in the result
                    // even when a later step leaves it partly filled.
                    itemList.Add(contentItem);

                    try
                    {
                        var probabilityTag = CDNFunctions.PassThrough(jsonData[key].ToString());
                        contentItem.probabilityTag = probabilityTag;

                        ProbabilityTableItem table;
                        // A reply key with no matching table entry is logged and skipped. Its item
                        // keeps only the tag.
                        if (!contentTableDictionary.TryGetValue(key, out table))
                        {
                            Logger.LogErrorMessage("GetContent Error: " + key + " is not exist in contentTableDictionary");
                            continue;
                        }

                        contentItem.probabilityName = table.probabilityName;
                        contentItem.probabilityId = table.probabilityId;
                        contentItem.createdDate = table.createdDate;
                        contentItem.selectedProbabilityFileId = table.selectedProbabilityFileId;

                        Exception e = null;
                        // The downloader reports failure through the ref exception rather than by
                        // throwing. The result is still stored even when an error was reported.
                        string result = Backend.GetFileDownloader().Get(jsonData[key].ToString(), ref e);

                        if (e != null)
                        {
                            contentItem.errorString = e.Message;

                            sb.AppendLine(contentItem.probabilityId + " : " +
                                          contentItem.probabilityTag + " : " + e.Message);
                        }

                        contentItem.contentString = result;
                        // Only items that reach this point are listed in the content log,
                        // including ones whose download reported an error.
                        sbc.Append(contentItem.probabilityId + ", ");
                    }
                    catch (Exception exception)
                    {
                        // Any exception thrown while handling one key marks only that item with
                        // the error, and the loop moves on to the next key.
                        Logger.LogErrorMessage("GetContent Error: " + key + " is not exist in contentTableDictionary.\n" + exception.Message);

                        // TableFile에 contentID 가 없을 경우 (에러을 뿜기 위한 행위 / 신경 쓰지 않아도 OK)
                        if(contentTableDictionary.ContainsKey(key))
                        {
                            contentItem.probabilityId = contentTableDictionary[key].probabilityId;
                            contentItem.probabilityName = contentTableDictionary[key].probabilityName;
                            contentItem.createdDate = contentTableDictionary[key].createdDate;
                            contentItem.selectedProbabilityFileId = contentTableDictionary[key].selectedProbabilityFileId;
                            contentItem.errorString = exception.Message;
                        }
                        else
                        {
                            // With no table entry, the reply key itself becomes the item's id so
                            // the error can still be traced.
                            contentItem.probabilityId = key;
                            contentItem.errorString = exception.Message;
                        }
                    }
                }
                
                // If any download failed, only the error lines are logged. Otherwise the
                // comma-separated id list is logged. Both use code 300.
                if (sb.Length > 0)
                {
                    Backend.GetRequestLogger().SendLogRequest(eventLog, DateTime.Now, 300, sb.ToString());
                }
                else
                {
                    Backend.GetRequestLogger().SendLogRequest(eventLog, DateTime.Now, 300, sbc.ToString());
                }
                
                return CreateSuccessResult(itemList);
            }
            catch (Exception exception)
            {
                // Any failure outside the per-key handling is logged with code 400 and returned as
                // a 400 "Exception" result instead of being thrown.
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.GetProbabilityByFile, null), DateTime.Now, 400, exception.Message);

                return new BackendProbabilityContentReturnObject()
                {
                    StatusCode = 400, ErrorCode = "Exception", Message = exception.Message
                };
            }
        }

        /// <summary>
        /// Callback version of Get. With an empty input list the callback runs immediately, before
        /// this method returns.
        /// </summary>
        public void Get(List<ProbabilityTableItem> probabilityTableList, ContentProgressDelegate contentProgressDelegate , Backend.BackendCallback<BackendProbabilityContentReturnObject> backendCallback)
        {
            Dictionary<string, ProbabilityTableItem> contentTableDictionary = ConvertIDictionary(probabilityTableList);
            
            if (contentTableDictionary.Count == 0)
            {
                backendCallback.Invoke(CreateSuccessResult(new List<ProbabilityContentItem>()));
                
                return;
            }
    
            SignedRequest b =
                MergeIDictionaryWithBackendReturnObject(contentTableDictionary);
    
            // On failure the server's result goes straight to the callback. On success the
            // downloads run as a coroutine started on the request sender, and the callback is
            // invoked only when that coroutine finishes.
            Backend.GetRequestSender().SendRequestAsync<BackendProbabilityContentReturnObject>(b, afterCallback =>
            {
                if (!afterCallback.IsSuccess())
                {
                    backendCallback.Invoke(afterCallback);
                }
                else
                {
                    Backend.GetRequestSender().StartCoroutine(GetAsync(contentTableDictionary, afterCallback.GetJson(), contentProgressDelegate, backendCallback));
                }
            }, true);
        }

        /// <summary>
        /// Coroutine that downloads each reply entry with at most five downloads pending at once,
        /// then reports every item through the callback.
        /// </summary>
        private IEnumerator GetAsync(Dictionary<string, ProbabilityTableItem> contentTableDictionary, JsonData jsonData, ContentProgressDelegate contentProgressDelegate, Backend.BackendCallback<BackendProbabilityContentReturnObject> backendCallback)
        {
            SignedRequest eventLog = new SignedRequest(EndpointRegistry.GetProbabilityByFile, null);
    
            StringBuilder sb = new StringBuilder(); //exception log
            StringBuilder sbc = new StringBuilder(); // content log
            
            Dictionary<string, ProbabilityContentItem> dic = new Dictionary<string, ProbabilityContentItem>(); // <contentkey, contentItem>
            // remainCount starts at the input count. It drops once for each reply key with no
            // table entry and once for each finished download.
            int totalCount = contentTableDictionary.Count;
            int remainCount = totalCount;
            int busyCount = 0;

            List<ProbabilityContentItem> itemList = new List<ProbabilityContentItem> ();
            var jKeys = new List<string>(jsonData.Keys);
            
            // The outer loop keeps going until every reply key has been dispatched and no download
            // is still pending. It yields once per pass.
            for (int jKeyIndex = 0; jKeyIndex < jKeys.Count || busyCount > 0; )
            {
                // ReSharper disable once ForCanBeConvertedToForeach
                for ( ; busyCount < 5 && jKeyIndex < jKeys.Count; ++jKeyIndex)
                {
                    ProbabilityContentItem contentItem = new ProbabilityContentItem();
                    itemList.Add(contentItem);
                    
                    var jKey = jKeys[jKeyIndex];
     
                    var probabilityTag = CDNFunctions.PassThrough(jsonData[jKey].ToString());
                    contentItem.probabilityTag = probabilityTag;
     
                    ProbabilityTableItem table;
                    if (!contentTableDictionary.TryGetValue(jKey, out table))
                    {
                        Logger.LogErrorMessage("GetContent Error: " + jKey +
                                        " is not exist in contentTableDictionary");
                        
                        // A key with no table entry starts no download, so busyCount is not
                        // touched for it.
                        --remainCount;
                    }
                    else
                    {
                        contentItem.probabilityName = table.probabilityName;
                        contentItem.probabilityId = table.probabilityId;
                        contentItem.createdDate = table.createdDate;
                        contentItem.selectedProbabilityFileId = table.selectedProbabilityFileId;

                        // Progress is reported before this item's download starts, so remainCount
                        // still counts it.
                        contentProgressDelegate?.Invoke(totalCount, remainCount, contentItem.probabilityName);
                        
                        // The map is keyed by name. A second item with the same name gets an
                        // errorString and is stored under its id instead.
                        if (dic.ContainsKey(contentItem.probabilityName))
                        {
                            contentItem.errorString = "Error: " + contentItem.probabilityName +
                                                      " is not exist in contentTableDictionary";
                            dic.Add(contentItem.probabilityId, contentItem);
                        }
                        else
                        {
                            dic.Add(contentItem.probabilityName, contentItem);
                        }
                        
                        ++busyCount;
                        
                        // The callback may complete later than this pass. busyCount must be
                        // decremented in every case, including errors, or the outer loop never
                        // ends. contentItem is declared inside the loop, so each callback updates
                        // its own item.
                        Backend.GetFileDownloader().GetAsync(jsonData[jKey].ToString(), (e, result) =>
                        {
                            if (e != null)
                            {
                                Logger.LogErrorMessage("GetContent Exception: " + e.Message);
                                
                                contentItem.errorString = e.Message;
     
                                sb.AppendLine(contentItem.probabilityId + " : " + contentItem.probabilityTag + " : " + e.Message);
                            }
     
                            contentItem.contentString = result;
                            
                            --remainCount;
     
                            sbc.Append(contentItem.probabilityId + ", ");

                            --busyCount;
                        });   
                    }
                }
                // Suspends the coroutine until it is resumed again, giving pending downloads a
                // chance to complete between refill passes.
                yield return null;
            }
            
            // Same logging rule as the synchronous Get: error lines if any download failed,
            // otherwise the id list.
            if (sb.Length > 0)
            {
                Backend.GetRequestLogger().SendLogRequest(eventLog, DateTime.Now, 300, sb.ToString());
            }
            else
            {
                Backend.GetRequestLogger().SendLogRequest(eventLog, DateTime.Now, 300, sbc.ToString());
            }
            
            // Every item built from the reply is returned, including items for keys that had no
            // table entry.
            backendCallback.Invoke(CreateSuccessResult(itemList));
        }
        #endregion
    }
}
