using BackEnd.Util;
using BackendApi;
using BackendHttp;
using BackendLocal;
using BackendUrl;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BackEnd.Game
{
    /// <summary>
    /// Chart (configuration table) API. Each call has a blocking form and a callback form, and both
    /// share one private Task-returning method. Saved charts go to ChartLocalStorage under a
    /// caller-chosen key.
    /// </summary>
    public class BChart : Singleton<BChart>
    {
        /// <summary>
        /// V1인 GetChartList 함수의 ID기반 v2 버전 입니다.<br />
        /// 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <returns><see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</returns>
        public BackendReturnObject GetChartListV2()
        {
            // Blocks the calling thread until the request task completes. This shares the request
            // path with the callback overload.
            return GetChartListV2Async().Result;
        }

        private Task<BackendReturnObject> GetChartListV2Async()
        {
            return Singleton<HttpRequester>.GetInstance.GET(URLOAuth.URL_OAUTH_CHART_V2, ApiName.GetChartListV2);
        }

        /// <summary>
        /// V1인 GetChartList 함수의 ID기반 v2 버전 입니다.<br />
        /// 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartListV2(Backend.BackendCallback callback)
        {
            // ConfigureAwait(false) lets the rest of this method run on a thread-pool thread
            // rather than the caller's context. The callback is therefore handed to
            // Backend.CallBackRunning instead of being invoked directly.
            BackendReturnObject bro = await GetChartListV2Async().ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// V1인 GetChartListByFolder 함수의 ID 기반 v2 버전 입니다.<br />
        /// 폴더 단위로 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <returns><see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</returns>
        public BackendReturnObject GetChartListByFolderV2(int folderId)
        {
            return GetChartListByFolderV2Async(folderId).Result;
        }

        private Task<BackendReturnObject> GetChartListByFolderV2Async(int folderId)
        {
            // folderId is formatted into the URL template. The template's placeholder position
            // decides where it lands.
            return Singleton<HttpRequester>.GetInstance.GET(string.Format(URLOAuth.URL_OAUTH_CHART_BY_FOLDER_V2, folderId), ApiName.GetChartListByFolderV2);
        }

        /// <summary>
        /// V1인 GetChartListByFolder 함수의 ID 기반 v2 버전 입니다.<br />
        /// 폴더 단위로 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartListByFolderV2(int folderId, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetChartListByFolderV2Async(folderId).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// V1인 GetOneChartAndSave 함수의 ID 기반 v2 버전 입니다.<br />
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 자동으로 저장 합니다.<br />
        /// 파라미터 chartName 이 들어오지 않으면 챠트 id를 키 값으로 저장 됩니다.<br />
        /// 서버 응답에 실패할 경우 저장하지 않고 서버응답을 그대로 반환합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="chartName">차트 이름</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetOneChartAndSaveV2(string chartFileId, string chartName = "")
        {
            // GetChartContents picks the v1 or v2 endpoint by whether the id parses as an int.
            // This is why a numeric id is expected here.
            BackendReturnObject bro = GetChartContents(chartFileId);

            // On a failed response nothing is written, so any copy already saved under the same
            // key stays as it was.
            if (!bro.IsSuccess())
                return bro;

            // A save failure is only logged. The caller still receives the successful server
            // response, so success here does not prove the local copy exists.
            try
            {
                // A null or empty name falls back to the file id as key. Saving again under an
                // existing key replaces the earlier copy.
                if (string.IsNullOrEmpty(chartName))
                    Save(chartFileId, bro);
                else
                    Save(chartName, bro);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
            }

            return bro;
        }

        /// <summary>
        /// V1인 GetOneChartAndSave 함수의 ID 기반 v2 버전 입니다.<br />
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 챠트 id를 키 값으로 저장 합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetOneChartAndSaveV2(string chartFileId)
        {
            // Passing "" selects the file id as the storage key.
            return GetOneChartAndSaveV2(chartFileId, "");
        }

        /// <summary>
        /// V1인 GetOneChartAndSave 함수의 ID 기반 v2 버전 입니다.<br />
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 챠트 id를 키 값으로 저장 합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="callback">콜백으로 서버응답이 담겨있습니다.</param>
        public async void GetOneChartAndSaveV2(string chartFileId, Backend.BackendCallback callback)
        {
            // This overload always stores under the file id, and only a successful response is
            // stored. The callback receives the response whatever the outcome of the save.
            BackendReturnObject bro = await GetChartContentsAsync(chartFileId).ConfigureAwait(false);

            if (bro.IsSuccess())
            {
                try
                {
                    Save(chartFileId, bro);
                }
                catch (Exception e)
                {
                    Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
                }
            }
            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// V1인 GetOneChartAndSave 함수의 ID 기반 v2 버전 입니다.<br />
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 자동으로 저장 합니다.<br />
        /// 파라미터 chartName 이 들어오지 않으면 챠트 id를 키 값으로 저장 됩니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="chartName">차트 이름</param>
        /// <param name="callback">콜백으로 서버응답이 담겨있습니다.</param>
        public async void GetOneChartAndSaveV2(string chartFileId, string chartName, Backend.BackendCallback callback)
        {
            // Same key rule as the blocking overload: null or empty chartName means the file id is
            // used.
            BackendReturnObject bro = await GetChartContentsAsync(chartFileId).ConfigureAwait(false);

            try
            {
                if (string.IsNullOrEmpty(chartName))
                    Save(chartFileId, bro);
                else
                    Save(chartName, bro);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
            }
            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// V1인 GetAllChartAndSave 함수의 ID기반 v2 버전 입니다.<br />
        /// GetChartListV2 함수로 서버에 등록된 차트의 id값을 가져와 GetOneChartAndSaveV2 함수로 전체 차트 정보를 로컬에 저장하는 함수 입니다.<br />
        /// 목록 응답의 순서대로 저장 되며 처리 중 발생한 예외는 로그로 출력됩니다.
        /// </summary>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 목록 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetAllChartAndSaveV2(bool isChartKeyIsName)
        {
            // The list must succeed before any chart is downloaded. A failed list is returned as
            // is and nothing is saved.
            BackendReturnObject bro = GetChartListV2();

            if (!bro.IsSuccess())
                return bro;

            JsonData jsonData = null;
            string chartName = string.Empty;
            string selectedChartFileId = string.Empty;
            // Rows use typed attribute objects: "N" holds a number, "S" a string, and a "NULL" key
            // marks an empty attribute.
            JsonData rows = bro.Rows();
            for (int i = 0; i < rows.Count; i++)
            {
                // The try sits inside the loop so that one malformed row or failed download is
                // logged and the remaining rows are still processed.
                try
                {
                    // Reset per row so an id from an earlier row is never reused when this row is
                    // skipped or throws.
                    selectedChartFileId = string.Empty;
                    jsonData = rows[i];
                    // A chart with no selected file has a "NULL" attribute here. It is skipped
                    // because there is nothing to download.
                    if(!jsonData["selectedChartFileId"].Keys.Contains("NULL"))
                    {
                        // The id is taken from the "N" value as text, for example "17". That makes
                        // IsNumber true, so the v2 contents endpoint is used.
                        selectedChartFileId = jsonData["selectedChartFileId"]["N"].ToString();
                        chartName = jsonData["chartName"]["S"].ToString();

                        // Each call blocks, so charts are fetched one after another in list order.
                        // Per-chart failures do not change the returned list response.
                        if (isChartKeyIsName)
                            GetOneChartAndSaveV2(selectedChartFileId, chartName);
                        else
                            GetOneChartAndSaveV2(selectedChartFileId);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }

            // Returns the list response, not the per-chart results. Callers cannot tell from this
            // which charts were saved.
            return bro;
        }

        /// <summary>
        /// V1인 GetAllChartAndSave 함수의 ID기반 v2 버전 입니다.<br />
        /// GetChartListV2 함수로 서버에 등록된 차트의 id값을 가져와 GetOneChartAndSaveV2 함수로 전체 차트 정보를 로컬에 저장하는 함수 입니다.
        /// </summary>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetAllChartAndSaveV2(bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // Task.Run moves the whole blocking loop off the calling thread. The callback then
            // receives the same list response the blocking form returns.
            BackendReturnObject bro = await Task.Run(() =>
            {
                return GetAllChartAndSaveV2(isChartKeyIsName);
            }).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// V1인 GetChartByFolderAndSave 함수의 ID기반 v2 버전 입니다.<br />
        /// GetChartListByFolderV2 함수로 서버에 등록된 폴더의 차트 id 값을 가져와 GetOneChartAndSaveV2 함수로 폴더내 차트 정보를 로컬에 저장하는 함수 입니다.<br />
        /// 목록 응답의 순서대로 저장 되며 처리 중 발생한 예외는 로그로 출력됩니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 목록 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetChartByFolderAndSaveV2(int folderId, bool isChartKeyIsName)
        {
            // Same flow as GetAllChartAndSaveV2 but limited to one folder's list.
            BackendReturnObject bro = GetChartListByFolderV2(folderId);

            if (!bro.IsSuccess())
                return bro;

            JsonData jsonData = null;
            string chartName = string.Empty;
            string selectedChartFileId = string.Empty;
            JsonData rows = bro.Rows();
            for (int i = 0; i < rows.Count; i++)
            {
                try
                {
                    // Cleared per row, as in the full-list loop.
                    selectedChartFileId = string.Empty;
                    jsonData = rows[i];
                    // Rows whose selected file is "NULL" are skipped.
                    if (!jsonData["selectedChartFileId"].Keys.Contains("NULL"))
                    {
                        selectedChartFileId = jsonData["selectedChartFileId"]["N"].ToString();
                        chartName = jsonData["chartName"]["S"].ToString();

                        if (isChartKeyIsName)
                            GetOneChartAndSaveV2(selectedChartFileId, chartName);
                        else
                            GetOneChartAndSaveV2(selectedChartFileId);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }

            return bro;
        }

        /// <summary>
        /// V1인 GetChartByFolderAndSave 함수의 ID기반 v2 버전 입니다.<br />
        /// GetChartListByFolderV2 함수로 서버에 등록된 폴더의 차트 id 값을 가져와 GetOneChartAndSaveV2 함수로 폴더내 차트 정보를 로컬에 저장하는 함수 입니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartByFolderAndSaveV2(int folderId, bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // Runs the blocking folder loop on the thread pool.
            BackendReturnObject bro = await Task.Run(() =>
            {
                return GetChartByFolderAndSaveV2(folderId, isChartKeyIsName);
            }).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// int.TryParse decides v1 versus v2. "42" and "-3" are true; "abc", null, "" and
        /// "99999999999" (beyond int range) are false.
        /// </summary>
        private bool IsNumber(string value)
        {
            int number;
            return int.TryParse(value, out number);
        }

        /// <summary>
        /// 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <returns><see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</returns>
        public BackendReturnObject GetChartList()
        {
            // Blocks until the v1 list request completes.
            return GetChartListAsync().Result;
        }

        private Task<BackendReturnObject> GetChartListAsync()
        {
            return Singleton<HttpRequester>.GetInstance.GET(URLOAuth.URL_OAUTH_CHART, ApiName.GetChartList);
        }

        /// <summary>
        /// 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetChartListAsync().ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 폴더 단위로 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <returns><see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</returns>
        public BackendReturnObject GetChartListByFolder(int folderId)
        {
            // Blocks until the v1 folder list request completes.
            return GetChartListByFolderAsync(folderId).Result;
        }

        private Task<BackendReturnObject> GetChartListByFolderAsync(int folderId)
        {
            return Singleton<HttpRequester>.GetInstance.GET(string.Format(URLOAuth.URL_OAUTH_CHART_BY_FOLDER, folderId), ApiName.GetChartListByFolder);
        }

        /// <summary>
        /// 폴더 단위로 서버에 등록된 차트 목록을 가져옵니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartListByFolder(int folderId, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetChartListByFolderAsync(folderId).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 차트 파일 Id 로 차트 내용을 가져옵니다.<br />
        /// Id 가 숫자이면 ID 기반 v2 방식으로, 아니면 v1 방식으로 요청합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/> 에 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetChartContents(string chartFileId)
        {
            // Blocks the caller until the contents request completes.
            return GetChartContentsAsync(chartFileId).Result;
        }

        private Task<BackendReturnObject> GetChartContentsAsync(string chartFileId)
        {
            // Non-numeric ids are appended to the v1 base URL as they are. Numeric ids are
            // formatted into the v2 template. Both paths use different ApiName values.
            if (!IsNumber(chartFileId))
                return Singleton<HttpRequester>.GetInstance.GET(URLOAuth.URL_OAUTH_CHART_CONTENTS + chartFileId, ApiName.GetChartContents);

            return Singleton<HttpRequester>.GetInstance.GET(string.Format(URLOAuth.URL_OAUTH_CHART_CONTENTS_V2, chartFileId), ApiName.GetChartContentsV2);
        }

        /// <summary>
        /// 차트 파일 Id 로 차트 내용을 가져옵니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="callback">콜백으로 서버응답이 담겨있습니다.</param>
        public async void GetChartContents(string chartFileId, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetChartContentsAsync(chartFileId).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 자동으로 저장 합니다.<br />
        /// 파라미터 chartName 이 들어오지 않으면 챠트 id를 키 값으로 저장 됩니다.<br />
        /// 서버 응답에 실패할 경우 저장하지 않고 서버응답을 그대로 반환합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="chartName">차트 이름</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetOneChartAndSave(string chartFileId, string chartName = "")
        {
            // Contents are fetched first. Only a successful response is stored.
            BackendReturnObject bro = GetChartContents(chartFileId);

            if (!bro.IsSuccess())
                return bro;

            // The save error is logged and swallowed, so the response is returned either way.
            try
            {
                // Null or empty chartName stores under the file id.
                if (string.IsNullOrEmpty(chartName))
                    Save(chartFileId, bro);
                else
                    Save(chartName, bro);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
            }

            return bro;
        }

        /// <summary>
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 챠트 id를 키 값으로 저장 합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetOneChartAndSave(string chartFileId)
        {
            // "" makes the file id the storage key.
            return GetOneChartAndSave(chartFileId, "");
        }

        /// <summary>
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 챠트 id를 키 값으로 저장 합니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="callback">콜백으로 서버응답이 담겨있습니다.</param>
        public async void GetOneChartAndSave(string chartFileId, Backend.BackendCallback callback)
        {
            // Stores under the file id whatever the response status. The callback always runs
            // after the save attempt.
            BackendReturnObject bro = await GetChartContentsAsync(chartFileId).ConfigureAwait(false);

            try
            {
                Save(chartFileId, bro);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
            }
            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 챠트 Id 를 통하여 챠트 정보를 가져오고 자동으로 저장 합니다.<br />
        /// 파라미터 chartName 이 들어오지 않으면 챠트 id를 키 값으로 저장 됩니다.
        /// </summary>
        /// <param name="chartFileId">차트 파일 Id</param>
        /// <param name="chartName">차트 이름</param>
        /// <param name="callback">콜백으로 서버응답이 담겨있습니다.</param>
        public async void GetOneChartAndSave(string chartFileId, string chartName, Backend.BackendCallback callback)
        {
            // Key choice follows chartName as in the blocking form.
            BackendReturnObject bro = await GetChartContentsAsync(chartFileId).ConfigureAwait(false);

            try
            {
                if (string.IsNullOrEmpty(chartName))
                    Save(chartFileId, bro);
                else
                    Save(chartName, bro);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Fail To Save Chart\n{0}", e.ToString()));
            }
            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// GetChartList 함수로 서버에 등록된 차트 목록을 가져와 GetOneChartAndSave 함수로 전체 차트 정보를 로컬에 저장하는 함수 입니다.<br />
        /// 목록 응답의 순서대로 저장 되며 처리 중 발생한 예외는 로그로 출력됩니다.
        /// </summary>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 목록 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetAllChartAndSave(bool isChartKeyIsName)
        {
            // v1 list. Rows can describe the selected file in two shapes, handled below.
            BackendReturnObject bro = GetChartList();

            if (!bro.IsSuccess())
                return bro;

            JsonData jsonData = null;
            string chartName = string.Empty;
            string selectedChartFileId = string.Empty;
            // Rows are read in list order, and each save is finished before the next row starts.
            JsonData rows = bro.Rows();
            for (int i = 0; i < rows.Count; i++)
            {
                try
                {
                    // Reset so a skipped row never reuses the previous id.
                    selectedChartFileId = string.Empty;
                    jsonData = rows[i];
                    // The map form "selectedChartFile" is checked first and wins if both keys are
                    // present.
                    if (jsonData.Keys.Contains("selectedChartFile"))
                    {
                        // Path selectedChartFile → M (map) → uuid → S (string). This yields a
                        // non-numeric id, so GetChartContents uses the v1 endpoint.
                        selectedChartFileId = jsonData["selectedChartFile"]["M"]["uuid"]["S"].ToString();
                        chartName = jsonData["chartName"]["S"].ToString();

                        if (isChartKeyIsName)
                            GetOneChartAndSave(selectedChartFileId, chartName);
                        else
                            GetOneChartAndSave(selectedChartFileId);
                    }
                    else if (jsonData.Keys.Contains("selectedChartFileId"))
                    {
                        if (!jsonData["selectedChartFileId"].Keys.Contains("NULL"))
                        {
                            // A numeric id read as text; it goes through the v2 contents endpoint.
                            selectedChartFileId = jsonData["selectedChartFileId"]["N"].ToString();
                            chartName = jsonData["chartName"]["S"].ToString();

                            if (isChartKeyIsName)
                                GetOneChartAndSave(selectedChartFileId, chartName);
                            else
                                GetOneChartAndSave(selectedChartFileId);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A missing key or a failed download in one row is logged, and the loop
                    // continues.
                    Debug.Log(e.ToString());
                }
            }

            // The list response is returned, not per-chart outcomes.
            return bro;
        }

        /// <summary>
        /// GetChartList 함수로 서버에 등록된 차트 목록을 가져와 GetOneChartAndSave 함수로 전체 차트 정보를 로컬에 저장하는 함수 입니다.
        /// </summary>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetAllChartAndSave(bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // The blocking loop runs on the thread pool, and the callback gets the list response.
            BackendReturnObject bro = await Task.Run(() =>
            {
                return GetAllChartAndSave(isChartKeyIsName);
            }).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// GetChartListByFolder 함수로 폴더에 등록된 차트 목록을 가져와 GetOneChartAndSave 함수로 폴더내 차트 정보를 로컬에 저장하는 함수 입니다.<br />
        /// 목록 응답의 순서대로 저장 되며 처리 중 발생한 예외는 로그로 출력됩니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <returns>성공 여부와 <see cref="BackendReturnObject.JSONBody"/>, <see cref="BackendReturnObject.GetHeader"/> 에 목록 서버응답이 담겨있습니다.</returns>
        public BackendReturnObject GetChartByFolderAndSave(int folderId, bool isChartKeyIsName)
        {
            // Same two-shape row handling as GetAllChartAndSave, limited to one folder.
            BackendReturnObject bro = GetChartListByFolder(folderId);

            if (!bro.IsSuccess())
                return bro;

            JsonData jsonData = null;
            string chartName = string.Empty;
            string selectedChartFileId = string.Empty;
            JsonData rows = bro.Rows();
            for (int i = 0; i < rows.Count; i++)
            {
                try
                {
                    selectedChartFileId = string.Empty;
                    jsonData = rows[i];
                    // The map form is checked before the numeric id form.
                    if (jsonData.Keys.Contains("selectedChartFile"))
                    {
                        selectedChartFileId = jsonData["selectedChartFile"]["M"]["uuid"]["S"].ToString();
                        chartName = jsonData["chartName"]["S"].ToString();

                        if (isChartKeyIsName)
                            GetOneChartAndSave(selectedChartFileId, chartName);
                        else
                            GetOneChartAndSave(selectedChartFileId);
                    }
                    else if (jsonData.Keys.Contains("selectedChartFileId"))
                    {
                        // Rows with a "NULL" id are skipped.
                        if (!jsonData["selectedChartFileId"].Keys.Contains("NULL"))
                        {
                            selectedChartFileId = jsonData["selectedChartFileId"]["N"].ToString();
                            chartName = jsonData["chartName"]["S"].ToString();

                            if (isChartKeyIsName)
                                GetOneChartAndSave(selectedChartFileId, chartName);
                            else
                                GetOneChartAndSave(selectedChartFileId);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is logged per row and processing continues.
                    Debug.Log(e.ToString());
                }
            }

            return bro;
        }

        /// <summary>
        /// GetChartListByFolder 함수로 폴더에 등록된 차트 목록을 가져와 GetOneChartAndSave 함수로 폴더내 차트 정보를 로컬에 저장하는 함수 입니다.
        /// </summary>
        /// <param name="folderId">폴더 번호</param>
        /// <param name="isChartKeyIsName">true 일 시 로컬에 저장될 키가 차트 파일 ID에서 차트의 이름으로 변경</param>
        /// <param name="callback">콜백으로 <see cref="BackendReturnObject.JSONBody"/>[rows] 에 리스트가 담겨있습니다.</param>
        public async void GetChartByFolderAndSave(int folderId, bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // Runs the blocking folder loop off the calling thread.
            BackendReturnObject bro = await Task.Run(() =>
            {
                return GetChartByFolderAndSave(folderId, isChartKeyIsName);
            }).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 로컬에 저장된 차트 데이터를 가져옵니다.
        /// </summary>
        /// <param name="chartKey">저장 시 사용한 키 (차트 파일 Id 또는 차트 이름)</param>
        /// <returns>저장된 차트 데이터</returns>
        public string GetLocalChartData(string chartKey)
        {
            // Throws instead of returning empty, so a null or "" key is an error rather than a
            // miss.
            if (string.IsNullOrEmpty(chartKey))
                throw new Exception("chartKey must not be null or empty");

            return Singleton<ChartLocalStorage>.GetInstance.Get(chartKey);
        }

        /// <summary>
        /// 로컬에 저장된 차트 데이터를 삭제합니다.
        /// </summary>
        /// <param name="chartKey">저장 시 사용한 키 (차트 파일 Id 또는 차트 이름)</param>
        public void DeleteLocalChartData(string chartKey)
        {
            if (string.IsNullOrEmpty(chartKey))
                throw new Exception("chartKey must not be null or empty");

            // Flush persists the removal. Without it the deletion may not survive a restart.
            Singleton<ChartLocalStorage>.GetInstance.Remove(chartKey);
            Singleton<ChartLocalStorage>.GetInstance.Flush();
        }

        private void Save(string chartKey, BackendReturnObject bro)
        {
            // Stores the raw response value under the key, replacing any earlier copy. Flush
            // persists it immediately.
            Singleton<ChartLocalStorage>.GetInstance.Set(chartKey, bro.GetReturnValue());
            Singleton<ChartLocalStorage>.GetInstance.Flush();
        }
    }
}
