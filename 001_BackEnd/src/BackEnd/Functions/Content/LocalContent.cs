/*
 * Keeps a local JSON copy of chart content, as ContentItem entries keyed by chartId, in one lazily
 * created CdnContentCache that every operation reads or rewrites. Delete, Load and Save each have
 * a blocking form and a callback form. The callback forms run the same work in Task.Run inside a
 * coroutine on the request sender, and report once a flag set by the task turns true. Update loads
 * local entries and asks the CDN for the latest version of each table. It then drops local charts
 * the table list no longer names, downloads only charts whose contentTag differs, merges them in
 * and saves the whole list back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Api;
using BackEnd.Content;
using BackEnd.Utils;
using BackendRequests;
using ContentCache;
using UnityEngine;

namespace BackEnd.Functions.Content
{
    /// <summary>
    /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)를 처리하기 위한 함수들을 가지는 클래스입니다. 기능 중 CDN 컨텐츠 업데이트는 Backend.CDN.Content 사용 권장
    /// </summary>
    public class LocalContent : Singleton<LocalContent>
    {
        /// <summary>
        /// Shared by every method. It is created on first use by InitLocalContentManager,
        /// EnsureStore or Save, and its in-memory entries are what SaveToDisk writes out.
        /// </summary>
        private CdnContentCache _localContentManager;

        #region Delete

        /// <summary>
        /// Returns the exception instead of throwing it, so both Delete forms can report it; null
        /// means success. A null list is rejected before the cache is touched, and an empty store
        /// fails with "local data does not exist" instead of saving.
        /// </summary>
        Exception CommonDelete(List<string> a)
        {
            if (a == null)
            {
                return new Exception("contentList is null.");
            }

            try
            {
                // Loading first makes RemoveEntry act on the stored entries, so SaveToDisk then
                // writes the remaining charts rather than an empty set.
                InitLocalContentManager();

                if (!_localContentManager.HasEntries())
                {
                    return new Exception("local data does not exist.");
                }

                foreach (string chartId in a)
                {
                    _localContentManager.RemoveEntry(chartId);
                }

                // One write after all removals, so deleting three ids costs one disk write; if a
                // removal throws, SaveToDisk is skipped and the exception is returned.
                _localContentManager.SaveToDisk();
            }
            catch (Exception e)
            {
                return e;
            }

            return null;
        }

        /// <summary>
        /// Unlike EnsureStore, this also reads the file, but only when the in-memory cache has no
        /// entries; a cache that already holds entries is not reloaded.
        /// </summary>
        private void InitLocalContentManager()
        {
            if (_localContentManager == null)
            {
                _localContentManager = new CdnContentCache();
            }

            if (!_localContentManager.HasEntries())
            {
                _localContentManager.LoadFromDisk();
            }
        }

        /// <summary>
        /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)에서 일부 컨텐츠를 삭제합니다.
        /// </summary>
        /// <param name="chartIdList">삭제할 컨텐츠의 chartId 리스트 입니다.</param>
        /// <param name="exception">메서드 실패시 에러</param>
        /// <returns>삭제 성공시 true, 실패시 false 반환</returns>
        public bool Delete(List<string> chartIdList, out Exception exception)
        {
            exception = CommonDelete(chartIdList);
            return exception == null;
        }

        /// <summary>
        /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)에서 일부 컨텐츠를 콜백 형태로 삭제합니다.
        /// </summary>
        /// <param name="chartIdList">삭제할 컨텐츠의 chartId 리스트 입니다.</param>
        /// <param name="cb">삭제 실패시 콜백에 exception이 전달 됩니다.</param>
        public void Delete(List<string> chartIdList, Action<bool, Exception> cb)
        {
            // The coroutine lets the wait for the background task span frames on the request
            // sender, so the caller is not blocked.
            Backend.GetRequestSender().StartCoroutine(DeleteCoroutine(chartIdList, cb));
        }

        internal IEnumerator DeleteCoroutine(List<string> chartIdList, Action<bool, Exception> cb)
        {
            Exception exception = null;
            bool isDone = false;

            // Runs the delete on the thread pool. isDone is set only after exception is assigned,
            // so the coroutine reads the final value; CommonDelete catches its own errors, so the
            // unawaited task has nothing left to throw.
            Task.Run(() => { exception = CommonDelete(chartIdList); isDone = true; });

            // WaitUntil is checked once per frame, so the callback runs from the coroutine, not
            // from the pool thread.
            yield return new WaitUntil(() => isDone);

            cb?.Invoke(exception == null, exception);
        }

        #endregion

        #region Load

        /// <summary>
        /// Only creates the cache and never reads the file; callers that need the stored content
        /// call LoadFromDisk themselves.
        /// </summary>
        internal void EnsureStore()
        {
            if (_localContentManager == null)
            {
                _localContentManager = new CdnContentCache();
            }
        }

        /// <summary>
        /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)를 BackendContentReturnObject 형태로 반환합니다.
        /// </summary>
        public BackendContentReturnObject Load()
        {
            try
            {
                EnsureStore();
                // Always rereads the file, unlike InitLocalContentManager, so the result reflects
                // disk even when the cache already holds entries.
                _localContentManager.LoadFromDisk();
                return ContentFunctions.CreateSuccessResult(_localContentManager.ToContentItems());
            }
            catch (Exception e)
            {
                // The failure is logged through the request logger with status 400 and the
                // message, and the same status and message are returned to the caller.
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.SaveLocalContent, null), DateTime.Now, 400, e.Message);
                return new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                };
            }
        }

        /// <summary> [BETA / UNSTABLE] 로컬 컨텐츠(JSON)를 읽어 콜백 형태로 반환합니다. </summary>
        public void Load(Backend.BackendCallback<BackendContentReturnObject> backendCallback)
            => Backend.GetRequestSender().StartCoroutine(C_AsyncLoad(backendCallback));


        IEnumerator C_AsyncLoad(Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            EnsureStore();

            List<ContentItem> contentList = new List<ContentItem>();
            BackendContentReturnObject backendContentReturnObject = null;

            // Checked before any task starts, so on WebGL the callback fires at once with a 400
            // result and no log request is sent.
            if (Backend.AppConfig.Platform == PlatformKinds.PlatformKind.WebGL)
            {
                backendCallback.Invoke(new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = "WebGL does not support local file access"
                });
                yield break;
            }

            bool isDone = false;
            // The task sets either contentList or the error object. On failure contentList stays
            // the empty list created above, and isDone is set on both paths.
            Task.Run(() =>
            {
                try
                {
                    _localContentManager.LoadFromDisk();
                    contentList = _localContentManager.ToContentItems();
                }
                catch (Exception e)
                {
                    backendContentReturnObject = new BackendContentReturnObject
                    {
                        StatusCode = 400,
                        ErrorCode = "Exception",
                        Message = e.Message
                    };
                }

                isDone = true;
            });

            yield return new WaitUntil(() => isDone);

            // On failure the callback runs first, then the log request is sent.
            if (backendContentReturnObject != null)
            {
                backendCallback.Invoke(backendContentReturnObject);

                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.SaveLocalContent, null), DateTime.Now,
                    400, backendContentReturnObject.Message);
            }

            else backendCallback.Invoke(ContentFunctions.CreateSuccessResult(contentList));
        }

        #endregion

        #region Save

        /// <summary>
        /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)을 초기화 합니다.
        /// </summary>
        public void Reset()
        {
            // Clears the in-memory entries as well as the file, so a later Save or Delete does not
            // write back the old charts.
            EnsureStore();
            _localContentManager.entries.Clear();
            _localContentManager.DeleteFile();
        }

        /// <summary>
        /// Replaces everything stored: entries are cleared, then refilled. For example, saving [A,
        /// B] over stored [A, C] leaves [A, B]. Unlike CommonDelete it throws, and a null list is
        /// rejected before Clear, leaving memory untouched.
        /// </summary>
        void CommonSave(List<ContentItem> contentList)
        {
            EnsureStore();

            if (contentList == null)
            {
                throw new Exception("contentList is null");
            }

            _localContentManager.entries.Clear();

            foreach (var contentItem in contentList)
            {
                _localContentManager.AddEntry(contentItem);
            }
            // If AddEntry or SaveToDisk throws, the in-memory entries are already cleared or
            // partly refilled, which is why the callers' parameter notes warn of lost data.
            _localContentManager.SaveToDisk();
        }

        /// <summary> [BETA / UNSTABLE] 로컬 컨텐츠(JSON)를 저장합니다. </summary>
        /// <param name="contentList">[BETA / UNSTABLE] 로컬 컨텐츠(JSON)에 저장되는 ContentList입니다.</param>
        /// <param name="exception">[BETA / UNSTABLE] 실패시 에러원인이 저장됩니다. 단, 로컬의 데이터가 유실됩니다. 주의 !</param>
        /// <returns>[BETA / UNSTABLE] 저장에 성공하면 true, 실패했다면 false</returns>
        public bool Save(List<ContentItem> contentList, out Exception exception)
        {
            // Stays null when the method returns true.
            exception = null;

            try
            {
                if (_localContentManager == null) _localContentManager = new CdnContentCache();
                CommonSave(contentList);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }


        IEnumerator C_AsyncSave(List<ContentItem> contentList, Action<bool, Exception> callback)
        {
            EnsureStore();

            bool isDone = false;
            Exception exception = null;
            bool saveSuccess = false;

            // Same background pattern as DeleteCoroutine: results are written before isDone so the
            // coroutine sees them.
            Task.Run(() =>
            {
                try
                {
                    CommonSave(contentList);
                    saveSuccess = true;
                }
                catch (Exception e)
                {
                    saveSuccess = false;
                    exception = e;
                }
                
                isDone = true;
            });

            yield return new WaitUntil(() => isDone);

            // Invoked without a null check, so callback must be non-null.
            callback.Invoke(saveSuccess, exception);
        }

        /// <summary> [BETA / UNSTABLE] 로컬 컨텐츠(JSON)를 콜백으로 저장합니다. </summary>
        /// <param name="contentList">[BETA / UNSTABLE] 로컬 컨텐츠(JSON)에 저장되는 ContentList입니다.</param>
        /// <param name="callback">[BETA / UNSTABLE] 실패시 에러원인이 저장됩니다. 단, 로컬의 데이터가 유실됩니다. 주의 !</param>
        public void Save(List<ContentItem> contentList, Action<bool, Exception> callback)
            => Backend.GetRequestSender().StartCoroutine(C_AsyncSave(contentList, callback));

        #endregion

        #region Update

        /// <summary>
        /// [BETA / UNSTABLE] 로컬 컨텐츠(JSON)을 최신화 합니다.
        /// </summary>
        /// <param name="contentTableList">[BETA / UNSTABLE] 확인에 사용되는 컨텐츠 테이블 리스트 입니다.</param>
        /// <returns>[BETA / UNSTABLE] 최신화 결과를 BackendContentReturnObject으로 반환합니다.</returns>
        public BackendContentReturnObject Update(List<ContentTableItem> contentTableList)
        {
            try
            {
                // A Load failure is rewrapped as a 400 result that keeps only its message.
                BackendContentReturnObject localFileBro = Load();

                if (!localFileBro.IsSuccess())
                {
                    return new BackendContentReturnObject
                    {
                        StatusCode = 400,
                        ErrorCode = "Exception",
                        Message = localFileBro.Message
                    };
                }

                // A dictionary keyed by chartId; it is pruned and merged below, then becomes the
                // list that is saved.
                var localContentDictionary = localFileBro.GetContentDictionarySortByChartId();
                // Built from the caller's table list. It is trimmed below to the charts that still
                // need downloading, then passed on to ProcessContentResponses.
                var cdnTableDictionary = Backend.CDN.Content.ToContentDictionary(contentTableList);
                // Its JSON maps each chart key to its latest version. A failure here is returned
                // unchanged, and the local file is left as it was.
                BackendContentReturnObject latversionBro = Backend.CDN.Content.SendContentRequest(cdnTableDictionary);

                if (!latversionBro.IsSuccess())
                {
                    return latversionBro;
                }

                //로컬에는 있지만 버전파일에는 없는 차트는 삭제
                foreach (var contentItem in localFileBro.GetContentList())
                {
                    // Iterating the loaded list instead of the dictionary lets entries be removed
                    // from the dictionary during the loop.
                    if (!cdnTableDictionary.ContainsKey(contentItem.chartId))
                        localContentDictionary.Remove(contentItem.chartId);
                }

                //변경사항 파악

                //      변경이 필요한 차트들
                List<CDNFunctions.PathPair> needUpdatePathAndVersion = new List<CDNFunctions.PathPair>();

                // Each chart in the version JSON is either skipped, when its local tag matches, or
                // queued as (chartId, latest version). Example: local A has tag "3" and the CDN
                // says A is "4", B is "1" with no local B; both are queued. Had A been "3", only B
                // would be.
                foreach (var cdnChartVersion in latversionBro.GetJson().Keys)
                {
                    if (localContentDictionary.ContainsKey(cdnChartVersion))
                    {
                        // The match is a plain string comparison between the stored contentTag and
                        // the JSON value's ToString().
                        if (localContentDictionary[cdnChartVersion].contentTag == latversionBro.GetJson()[cdnChartVersion].ToString())
                        {
                            //로컬과 CDN의 버전이 같으므로 CDN에서 다운로드 하지 않음
                            cdnTableDictionary.Remove(cdnChartVersion);
                            continue;
                        }
                    }

                    needUpdatePathAndVersion.Add(new CDNFunctions.PathPair
                    {
                        FirstValue = cdnChartVersion,
                        SecondValue = latversionBro.GetJson()[cdnChartVersion].ToString()
                    });
                }

                // By now cdnTableDictionary holds only charts missing locally or out of date, and
                // needUpdatePathAndVersion lists the same charts with their target versions.
                BackendContentReturnObject resultBro =
                    Backend.CDN.Content.ProcessContentResponses(needUpdatePathAndVersion, cdnTableDictionary);

                // Unlike the version request, a download failure is rewrapped as a 400 result that
                // keeps only the message.
                if (!resultBro.IsSuccess())
                {
                    return new BackendContentReturnObject
                    {
                        StatusCode = 400,
                        ErrorCode = "Exception",
                        Message = resultBro.Message
                    };
                }

                // Downloaded charts overwrite local entries with the same chartId and add new
                // ones, so unchanged charts keep their local copy.
                foreach (var contentItem in resultBro.GetContentList())
                {
                    if (!localContentDictionary.ContainsKey(contentItem.chartId))
                        localContentDictionary.Add(contentItem.chartId, contentItem);

                    else localContentDictionary[contentItem.chartId] = contentItem;
                }

                // The saved order follows the dictionary's key enumeration, not the CDN response.
                List<ContentItem> newContentList = new List<ContentItem>();

                foreach (var chartId in localContentDictionary.Keys)
                {
                    newContentList.Add(localContentDictionary[chartId]);
                }

                // Save replaces the whole stored file, so the full merged list must be passed, not
                // just the downloaded charts.
                if (!Save(newContentList, out Exception exception))
                {
                    return new BackendContentReturnObject
                    {
                        StatusCode = 400,
                        ErrorCode = "Exception",
                        Message = exception.Message
                    };
                }

                // The success result carries every chart now stored, not only those that changed.
                return ContentFunctions.CreateSuccessResult(newContentList);
            }

            catch (Exception e)
            {
                // Any exception thrown along the way is logged under the update endpoint and
                // returned as a 400 result; the blocking path sends no log on success.
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.UpdateLocalContent, null), DateTime.UtcNow, 400, e.Message);

                return new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = e.Message
                };
            }
        }

        /// <summary>
        /// [BETA] 로컬 컨텐츠(JSON)を 최신화 하는 코루틴 함수 입니다.
        /// </summary>
        /// <param name="contentTableList">[BETA / UNSTABLE] 확인에 사용되는 컨텐츠 테이블 리스트 입니다.</param>
        /// <param name="contentProgressDelegate">[BETA] 업데이트 이벤트 핸들러</param>
        /// <param name="backendCallback">[BETA] 최신화 결과를 BackendContentReturnObject으로 반환합니다.</param>
        IEnumerator C_AsyncUpdate(List<ContentTableItem> contentTableList,
            ContentProgressDelegate contentProgressDelegate,
            Backend.BackendCallback<BackendContentReturnObject> backendCallback)
        {
            // One flag and one WaitUntil serve all four waits below. The flag is reset after each
            // yield, so the next wait does not pass at once.
            bool isDone = false;
            WaitUntil waitUntilDone = new WaitUntil(() => isDone);

            BackendContentReturnObject localFileBro = null;

            // Uses the callback Load, so on WebGL this step fails immediately and the update stops
            // with that message.
            Load(bro =>
            {
                isDone = true;
                localFileBro = bro;
            });

            yield return waitUntilDone;
            isDone = false;

            if (!localFileBro.IsSuccess())
            {
                backendCallback.Invoke(new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = localFileBro.Message
                });

                yield break;
            }

            var localContentDictionary = localFileBro.GetContentDictionarySortByChartId();
            var cdnTableDictionary = Backend.CDN.Content.ToContentDictionary(contentTableList);

            BackendContentReturnObject latversionBro = null;

            // The asynchronous form of the same version request used by the blocking Update.
            Backend.CDN.Content.SendContentRequestAsync(cdnTableDictionary, bro =>
            {
                isDone = true;
                latversionBro = bro;
            });

            yield return waitUntilDone;
            isDone = false;

            if (!latversionBro.IsSuccess())
            {
                backendCallback.Invoke(latversionBro);
                yield break;
            }

            //로컬에는 있지만 버전파일에는 없는 차트는 삭제
            List<ContentItem> localListCopy = localFileBro.GetContentList();

            // Same pruning as the blocking Update: charts that the caller's table list no longer
            // names are dropped from the merge.
            foreach (var contentItem in localListCopy)
            {
                if (!cdnTableDictionary.ContainsKey(contentItem.chartId))
                    localContentDictionary.Remove(contentItem.chartId);
            }

            //변경사항 파악

            //      변경이 필요한 차트들
            List<CDNFunctions.PathPair> needUpdatePathAndVersion = new List<CDNFunctions.PathPair>();

            // Same tag comparison as the blocking Update, producing the download list and trimming
            // cdnTableDictionary.
            foreach (var cdnChartVersion in latversionBro.GetJson().Keys)
            {
                if (localContentDictionary.ContainsKey(cdnChartVersion))
                {
                    if (localContentDictionary[cdnChartVersion].contentTag ==
                        latversionBro.GetJson()[cdnChartVersion].ToString())
                    {
                        //로컬과 CDN의 버전이 같으므로 CDN에서 다운로드 하지 않음
                        cdnTableDictionary.Remove(cdnChartVersion);
                        continue;
                    }
                }

                needUpdatePathAndVersion.Add(new CDNFunctions.PathPair
                {
                    FirstValue = cdnChartVersion,
                    SecondValue = latversionBro.GetJson()[cdnChartVersion].ToString()
                });
            }

            BackendContentReturnObject resultBro = null;
            // Downloads the queued charts and reports progress through contentProgressDelegate.
            // Unlike the blocking Update, a failure from this step is passed to the callback
            // unchanged.
            Backend.CDN.Content.StartContentCoroutine(needUpdatePathAndVersion, cdnTableDictionary,
                contentProgressDelegate,
                bro =>
                {
                    isDone = true;
                    resultBro = bro;
                });

            yield return waitUntilDone;
            isDone = false;

            if (!resultBro.IsSuccess())
            {
                backendCallback.Invoke(resultBro);
                yield break;
            }

            foreach (var contentItem in resultBro.GetContentList())
            {
                if (!localContentDictionary.ContainsKey(contentItem.chartId))
                    localContentDictionary.Add(contentItem.chartId, contentItem);

                else localContentDictionary[contentItem.chartId] = contentItem;
            }

            List<ContentItem> newContentList = new List<ContentItem>();

            foreach (var chartId in localContentDictionary.Keys)
            {
                newContentList.Add(localContentDictionary[chartId]);
            }

            bool saved = false;
            Exception saveException = null;

            // The callback Save runs CommonSave on the pool and reports back through the
            // coroutine, so the result is read only after isDone is set.
            Save(newContentList, (b, exception) =>
            {
                saved = b;
                saveException = exception;
                isDone = true;
            });

            yield return waitUntilDone;
            isDone = false;

            // On a failed save the callback gets a 400 result first, then the error is logged with
            // the same message.
            if (!saved)
            {
                backendCallback.Invoke(new BackendContentReturnObject
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = saveException.Message
                });
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.UpdateLocalContent, null), DateTime.UtcNow, 400, saveException.Message);

                yield break;
            }

            backendCallback.Invoke(ContentFunctions.CreateSuccessResult(newContentList));
            // The success path reports the merged list to the caller, then sends a log request
            // with status 300 and "Success".
            Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.UpdateLocalContent, null), DateTime.UtcNow, 300, "Success");
        }

        /// <summary>
        /// [BETA] 로컬 컨텐츠(JSON)を 최신화 하는 코루틴 함수 입니다.
        /// </summary>
        /// <param name="contentTableList">[BETA / UNSTABLE] 확인에 사용되는 컨텐츠 테이블 리스트 입니다.</param>
        /// <param name="contentProgressDelegate">[BETA] 업데이트 이벤트 핸들러</param>
        /// <param name="backendCallback">[BETA] 최신화 결과를 BackendContentReturnObject으로 반환합니다.</param>
        public void Update(List<ContentTableItem> contentTableList,
            ContentProgressDelegate contentProgressDelegate,
            Backend.BackendCallback<BackendContentReturnObject> backendCallback)
            => Backend.GetRequestSender().StartCoroutine(C_AsyncUpdate(contentTableList, contentProgressDelegate, backendCallback));

        #endregion
    }
}
