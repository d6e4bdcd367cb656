/*
 * Fetches chart content in two stages. First, one authorized request lists each chart id with its
 * selected file id, and the JSON reply maps chart ids to content locations. Each location then
 * goes through CDNFunctions.PassThrough and is downloaded with the backend file downloader. The
 * blocking Get downloads the locations one after another; the callback Get sends the first request
 * asynchronously, then runs a coroutine that keeps up to five downloads pending and reports
 * progress. Both paths build a ContentItem per returned key, send a status-300 summary log and
 * return the items in a 204 result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BackEnd.Content;
using BackEnd.Functions.Content;
using BackendRequests;
using RequestBuilders;
using Api;
using DebugLogging;

namespace BackEnd.Functions
{
    public class ContentFunctions : Utils.Singleton<ContentFunctions>
    {
        public ContentTable Table;
        public LocalContent Local;

        /// <summary>
        /// Caches the ContentTable and LocalContent singleton instances in the public fields.
        /// </summary>
        public ContentFunctions() : base()
        {
            Table = ContentTable.GetInstance;
            Local = LocalContent.GetInstance;
        }
        
        /// <summary>
        /// Builds the request body as a JSON-style object of chart id to file id; for entries a→3
        /// and b→7 the body is {"a":3, "b":7}. Keys are quoted but values are appended as their raw
        /// text. Any exception is turned into an error request with status 400 and
        /// "BadRequestException" rather than being thrown.
        /// </summary>
        private SignedRequest CreateGetContentTableRequestObject(Dictionary<string, ContentTableItem> contentTableDictionary)
        {
            try
            {
                StringBuilder chartIdsBuilder = new StringBuilder();
                chartIdsBuilder.Append("{");
                foreach (KeyValuePair<string, ContentTableItem> c in contentTableDictionary)
                {
                    chartIdsBuilder.Append("\"" + c.Key + "\":" + c.Value.selectedChartFileId);
                    chartIdsBuilder.Append(", ");
                }
                // Drops the ", " left after the last entry; the guard keeps an empty dictionary
                // from losing the opening brace, so it yields "{}".
                if (contentTableDictionary.Count > 0)
                {
                    chartIdsBuilder.Remove(chartIdsBuilder.Length - 2, 2);
                }
                chartIdsBuilder.Append("}");
                
                return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetContent, new object[] { chartIdsBuilder.ToString() });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(EndpointRegistry.GetContent, 400, "BadRequestException", e.Message);
            }
        }
        
        internal static BackendContentReturnObject CreateSuccessResult(List<ContentItem> contentItems)
        {
            BackendContentReturnObject good = new BackendContentReturnObject();
            good.StatusCode = 204;
            good.ErrorCode = "Success";
            good.Message = string.Empty;
            good.ReturnValue = string.Empty;
            
            good.contentList = contentItems;
            return good;
        }
        
        /// <summary>
        /// Same as an empty success result, except ReturnValue is "{}", an empty JSON object,
        /// instead of the empty string CreateSuccessResult sets.
        /// </summary>
        private static BackendContentReturnObject GenerateEmptyContentItemReturnObject()
        {
            BackendContentReturnObject emptyItems = CreateSuccessResult(new List<ContentItem>());
            emptyItems.ReturnValue = "{}";
            return emptyItems;
        }

        /// <summary>
        /// Keys each item by its chartId. Dictionary.Add throws on a duplicate or null chartId;
        /// both public Get methods catch that and report it as a 400 "Exception" result.
        /// </summary>
        internal Dictionary<string, ContentTableItem> ToContentDictionary(List<ContentTableItem> contentTableList)
        {
            Dictionary<string, ContentTableItem> contentTableDictionary = new Dictionary<string, ContentTableItem>();
            for (int i = 0; i < contentTableList.Count; i++)
            {
                contentTableDictionary.Add(contentTableList[i].chartId, contentTableList[i]);
            }
            return contentTableDictionary;
        }

        /// <summary>
        /// An empty dictionary returns the "{}" result with no network call. A reply that is not a
        /// success comes back unchanged. An exception is logged with status 400 and returned as a
        /// 400 result with ErrorCode "Exception".
        /// </summary>
        internal BackendContentReturnObject SendContentRequest(Dictionary<string, ContentTableItem> contentTableDictionary)
        {
            if (contentTableDictionary.Count == 0)
            {
                return GenerateEmptyContentItemReturnObject();
            }
            try
            {
                return Backend.GetRequestSender().SendRequest<BackendContentReturnObject>(CreateGetContentTableRequestObject(contentTableDictionary), true);
            }
            catch (Exception e)
            {
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.GetContent, null), DateTime.Now, 400, e.Message);
                return new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// Downloads each location in turn. FirstValue is the chart id from the reply, and
        /// SecondValue is the location.
        /// </summary>
        internal BackendContentReturnObject ProcessContentResponses(List<CDNFunctions.PathPair> urlList, Dictionary<string, ContentTableItem> contentTableDictionary)
        {
            List<ContentItem> contentItems = new List<ContentItem>();
            SignedRequest request = new SignedRequest(EndpointRegistry.GetContent, null);

            StringBuilder errorStringBuilder = new StringBuilder();
            StringBuilder successStringBuilder = new StringBuilder();
            foreach (var url in urlList)
            {
                // The item is added before the try, so every returned key gets an entry. A key
                // missing from the table leaves an entry that has only contentTag set, and an
                // exception leaves one with errorString set.
                ContentItem contentItem = new ContentItem();
                contentItems.Add(contentItem);

                try
                {
                    string content = CDNFunctions.PassThrough(url.SecondValue);
                    contentItem.contentTag = content;

                    ContentTableItem contentTableItem;
                    if (contentTableDictionary.TryGetValue(url.FirstValue, out contentTableItem) == false)
                    {
                        Logger.LogWarningMessage("GetContent Error: " + url.FirstValue + " is not exist in contentTableDictionary");
                        continue;
                    }

                    contentItem.chartName = contentTableItem.chartName;
                    contentItem.chartId = contentTableItem.chartId;
                    contentItem.createdDate = contentTableItem.createdDate;
                    contentItem.selectedChartFileId = contentTableItem.selectedChartFileId;

                    // Get reports failure through the ref parameter instead of throwing. A failed
                    // download still stores its result and is still appended to the success list,
                    // so errorString is the only per-item sign of failure.
                    Exception e = null;
                    string result = Backend.GetFileDownloader().Get(content, ref e);
                    if (e != null)
                    {
                        contentItem.errorString = e.Message;
                        errorStringBuilder.AppendLine($"{contentItem.chartId} : {contentItem.contentTag} : {e.Message}");
                    }
                    contentItem.contentString = result;
                    successStringBuilder.Append($"{contentItem.chartId}, ");
                }
                catch (Exception e)
                {
                    Logger.LogWarningMessage("GetContent Error: " + url.FirstValue + " exception.\n" + e.Message);
                    contentItem.errorString = e.Message;
                }
            }
            
            // Only one summary is sent, always with status 300: the error lines if any download
            // failed, otherwise the comma-separated chart ids, such as "a, b, ".
            if (errorStringBuilder.Length > 0)
            {
                Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 300, errorStringBuilder.ToString());
            }
            else
            {
                Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 300, successStringBuilder.ToString());
            }
            return CreateSuccessResult(contentItems);
        }
        
        /// <summary>
        /// Blocking entry point. An empty list returns a 204 result right away with an empty
        /// ReturnValue, so the "{}" variant in SendContentRequest is not reached through this path.
        /// Duplicate chart ids and other exceptions are logged and returned as 400 results.
        /// </summary>
        public BackendContentReturnObject Get(List<ContentTableItem> contentTableList)
        {
            try
            {
                Dictionary<string, ContentTableItem> contentTableDictionary = ToContentDictionary(contentTableList);
                if (contentTableDictionary.Count == 0)
                {
                    return CreateSuccessResult(new List<ContentItem>());
                }
                BackendContentReturnObject contentTableResult = SendContentRequest(contentTableDictionary);
                if (!contentTableResult.IsSuccess())
                {
                    return contentTableResult;
                }

                List<CDNFunctions.PathPair> urlList = new List<CDNFunctions.PathPair>();
                // Each key of the reply's JSON is a chart id, and its value, converted to a
                // string, is the content location to download.
                foreach (var key in contentTableResult.GetJson().Keys)
                {
                    CDNFunctions.PathPair item = new CDNFunctions.PathPair();
                    item.FirstValue = key;
                    item.SecondValue = contentTableResult.GetJson()[key].ToString();
                    urlList.Add(item);
                }
                
                return ProcessContentResponses(urlList, contentTableDictionary);
            }
            catch (Exception e)
            {
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.GetContent, null), DateTime.Now, 400, e.Message);
                return new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                };
            }
        }
        
        /// <summary>
        /// Coroutine behind the callback Get. Despite its name, successCount counts downloads
        /// started but not yet finished: it goes up before each GetAsync call and down in that
        /// call's callback. The inner loop starts downloads until five are pending or the list is
        /// used up, then yields a frame. The outer loop ends only when every location has been
        /// started and none is pending.
        /// </summary>
        private IEnumerator Async(List<CDNFunctions.PathPair> urlList, Dictionary<string, ContentTableItem> contentTableDictionary, ContentProgressDelegate contentProgressDelegate, Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            StringBuilder errorStringBuilder = new StringBuilder();
            StringBuilder successStringBuilder = new StringBuilder();
            SignedRequest request = new SignedRequest(EndpointRegistry.GetContent, null);

            List<ContentItem> contentItems = new List<ContentItem>();
            // remaining starts at the table size and drops once for each skipped key and each
            // finished download, so the progress delegate sees how much work is left.
            int contentTableCount = contentTableDictionary.Count;
            int remaining = contentTableCount;
            int successCount = 0;
                
            int index = 0;
            while (index < urlList.Count || successCount > 0)
            {
                while (successCount < 5 && index < urlList.Count)
                {
                    var url = urlList[index];
                    index++;
                    // contentItem is declared inside the loop, so each download callback writes to
                    // its own item rather than the last one created.
                    ContentItem contentItem = new ContentItem();
                    contentItems.Add(contentItem);
                    string itemUrl = CDNFunctions.PassThrough(url.SecondValue);
                    contentItem.contentTag = itemUrl;

                    ContentTableItem contentTableItem;
                    // Unknown keys are skipped without counting as pending, so they never hold up
                    // the five-download limit.
                    if (contentTableDictionary.TryGetValue(url.FirstValue, out contentTableItem) == false)
                    {
                        Logger.LogWarningMessage("GetContent Error: " + url.FirstValue + " is not exist in contentTableDictionary");
                        remaining--;
                        continue;
                    }

                    contentItem.chartName = contentTableItem.chartName;
                    contentItem.chartId = contentTableItem.chartId;
                    contentItem.createdDate = contentTableItem.createdDate;
                    contentItem.selectedChartFileId = contentTableItem.selectedChartFileId;
                
                    // Progress is reported as each download starts, with the total, the remaining
                    // count at that moment and the chart name; a null delegate is skipped.
                    contentProgressDelegate?.Invoke(contentTableCount, remaining, contentItem.chartName);
                    
                    successCount++;
                    // The callback records any error, stores the result even on failure, and frees
                    // a slot by decrementing successCount, which lets the next frame start another
                    // download.
                    Backend.GetFileDownloader().GetAsync(itemUrl, (e, result) =>
                    {
                        if (e != null)
                        {
                            Logger.LogWarningMessage("GetContent Exception: " + e.Message);
                            contentItem.errorString = e.Message;
                            errorStringBuilder.AppendLine($"{contentItem.chartId} : {contentItem.contentTag} : {e.Message}");
                        }

                        contentItem.contentString = result;
                        remaining--;
                        successStringBuilder.Append($"{contentItem.chartId}, ");
                        successCount--;
                    });
                }
                yield return null;
            }

            // The summary log follows the same rule as ProcessContentResponses, and
            // backendCallback runs once, only after all pending downloads have finished.
            if (errorStringBuilder.Length > 0)
            {
                Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 300, errorStringBuilder.ToString());
            }
            else
            {
                Backend.GetRequestLogger().SendLogRequest(request, DateTime.Now, 300, successStringBuilder.ToString());
            }
            backendCallback.Invoke(CreateSuccessResult(contentItems));
        }
        
        /// <summary>
        /// Callback version of SendContentRequest. An empty dictionary completes at once with the
        /// "{}" result. On an exception, the caller gets a 400 result before the failure is logged.
        /// </summary>
        internal void SendContentRequestAsync(Dictionary<string, ContentTableItem> contentTableDictionary, Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            if (contentTableDictionary.Count == 0)
            {
                backendCallback.Invoke(GenerateEmptyContentItemReturnObject());
                return;
            }
            try
            {
                var requestObject = CreateGetContentTableRequestObject(contentTableDictionary);
                Backend.GetRequestSender().SendRequestAsync<BackendContentReturnObject>(requestObject, backendCallback, true);
            }
            catch (Exception e)
            {
                backendCallback.Invoke(new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                });
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.GetContent, null), DateTime.Now, 400, e.Message);
            }
        }
        
        /// <summary>
        /// Runs Async as a coroutine on the request sender, which drives it frame by frame.
        /// </summary>
        internal void StartContentCoroutine(List<CDNFunctions.PathPair> urlList, Dictionary<string, ContentTableItem> contentTableDictionary, ContentProgressDelegate contentProgressDelegate, Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            Backend.GetRequestSender().StartCoroutine(Async(urlList, contentTableDictionary, contentProgressDelegate, backendCallback));
        }
        
        /// <summary>
        /// Non-blocking entry point. An empty list completes at once with an empty 204 result.
        /// Otherwise the content request is sent, a reply that is not a success goes straight to
        /// backendCallback, and a successful reply is turned into location pairs and handed to the
        /// download coroutine, which invokes backendCallback when it finishes.
        /// </summary>
        public void Get(List<ContentTableItem> contentTableList, ContentProgressDelegate contentProgressDelegate, Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            try
            {
                Dictionary<string, ContentTableItem> contentTableDictionary = ToContentDictionary(contentTableList);
                if (contentTableDictionary.Count == 0)
                {
                    backendCallback.Invoke(CreateSuccessResult(new List<ContentItem>()));
                    return;
                }

                SendContentRequestAsync(contentTableDictionary, afterCallback =>
                {
                    if (afterCallback.IsSuccess() == false)
                    {
                        backendCallback.Invoke(afterCallback);
                        return;
                    }
                
                    List<CDNFunctions.PathPair> urlList = new List<CDNFunctions.PathPair>();
                    foreach (var key in afterCallback.GetJson().Keys)
                    {
                        CDNFunctions.PathPair item = new CDNFunctions.PathPair();
                        item.FirstValue = key;
                        item.SecondValue = afterCallback.GetJson()[key].ToString();
                        urlList.Add(item);
                    }

                    StartContentCoroutine(urlList, contentTableDictionary, contentProgressDelegate, backendCallback);
                });
            }
            catch (Exception e)
            {
                backendCallback.Invoke(new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                });
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.GetContent, null), DateTime.Now, 400, e.Message);
            }
        }
    }
}
