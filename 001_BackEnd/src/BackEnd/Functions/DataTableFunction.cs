using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using BackEnd;
using LitJson;
using BackEnd.Utils;
using BackendRequests;
using DebugLogging;
using RequestBuilders;
using LocalStorage;

namespace BackEnd.Functions
{
	/// <summary>
	/// Lists data tables (charts), fetches their contents and keeps them in ChartLocalStore. Each
	/// operation has a blocking form and a callback form. Entries stored by chart name and by file
	/// id share one key space.
	/// </summary>
	public class DataTableFunction : Singleton<DataTableFunction>
	{
		/// <summary>
		/// 데이터 테이블 정보
		/// </summary>
		public class DataTable
		{
			// 차트명
			public string chartName;
			// 차트설명
			public string chartExplain;
			// 차트FileId
			public string selectedChartFileId;

			/// <summary>
			/// 데이터 테이블 정보 리턴 포멧
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return "chartName: " + chartName + "\n" +
						"chartExplain: " + chartExplain + "\n" +
						"selectedChartFileId: " + selectedChartFileId;
			}
		}

		/// <summary>
		/// 데이터 테이블 정보 리턴 객체
		/// </summary>
		public class BackendDataTableReturnObject : BackendReturnObject
		{
			/// <summary>
			/// 서버통신으로 리턴받은 객체중 Values만 리턴
			/// Content객체중 Rows를 데이터목록 리턴
			/// </summary>
			/// <returns>List<DataTable></returns>
			public List<DataTable> GetReturnValueByDataTableList()
			{
				List<DataTable> rtnDataTableList = new List<DataTable>();

				// A throw part way through, such as a row missing chartName, is only logged. The
				// rows added before it are still returned, so the result is never null but may be
				// partial.
				try
				{
					// 성공확인
					if (!this.IsSuccess())
					{
						// A failed request yields an empty list, not null.
						return rtnDataTableList;
					}

					// 해당 서비스 요청후 리턴하는 UnmarshalledJsonRows객체
					JsonData returnObject = GetUnmarshalledJsonRows();

					// Each element of the unmarshalled rows becomes one DataTable, in server
					// order.
					foreach (JsonData data in returnObject as IEnumerable)
					{
						rtnDataTableList.Add(CreateDataTable(data));
					}
				}
				catch (Exception e)
				{
					Logger.LogErrorMessage("GetReturnValueByDataTableList : " + e.Message);
				}

				return rtnDataTableList;
			}

			// 각 JsonData객체의 key를 체크해서 DataTable 객체 리턴
			private DataTable CreateDataTable(JsonData json)
			{
				DataTable dataTable = new DataTable();

				// 차트명 체크
				dataTable.chartName = json["chartName"].ToString();
				// 차트소개 체크
				dataTable.chartExplain = json["chartExplain"].ToString();
				// 선택된 차트의 FileId
				dataTable.selectedChartFileId = json.ContainsKey("selectedChartFileId") ? json["selectedChartFileId"].ToString() : "";

				return dataTable;
			}
		}

		// 모든 데이터 테이블 목록 조회 요청 생성
		private SignedRequest CreateAllTableListRequest()
		{
			return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartListV2, null);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록 조회
		/// </summary>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetAllTableList()
		{
			return Backend.GetRequestSender().SendRequest<BackendDataTableReturnObject>(CreateAllTableListRequest(), true);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록 조회
		/// </summary>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetAllTableList(Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendDataTableReturnObject>(CreateAllTableListRequest(), backendCallback, true);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록을 로컬에 저장
		/// </summary>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetAllTableListAndLocalSave(bool isDataTableKeyIsName)
		{
			BackendDataTableReturnObject bdtro = this.GetAllTableList();

			// 리턴받은 모든 데이터 테이블 순회하며 데이터 저장
			// 단, 특정테이블을 조회하는 경우 이곳을 호출하지 않고 특정한 테이블 조회 후 로컬데이터에 저장해야 합니다.
			try
			{
				// Each table is downloaded and saved blocking, in list order. The returned bdtro
				// reflects only the list request. A failed chart download or save is not reported
				// to the caller.
				if (!bdtro.IsSuccess())
					return bdtro;

				List<DataTable> dataTables = bdtro.GetReturnValueByDataTableList();

				foreach (DataTable table in dataTables)
				{
					// Rows without a file id have no content to fetch, so they are not stored.
					if (!string.IsNullOrEmpty(table.selectedChartFileId))
					{
						string tableChartName = table.chartName;
						string selectedChartFileId = table.selectedChartFileId;

						// Passing "" makes SaveTableContentToLocal use the file id as the storage
						// key.
						if (isDataTableKeyIsName)
						{
							//로컬 데이터를 chartName으로 저장
							GetTableContentAndLocalSave(selectedChartFileId, tableChartName);
						}
						else
						{
							//로컬 데이터를 chartFileId으로 저장
							GetTableContentAndLocalSave(selectedChartFileId, "");
						}

					}
				}
			}
			catch (Exception e)
			{
				Logger.LogErrorMessage("Fail to save all data table : " + e.Message);
			}

			return bdtro;
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록을 로컬에 저장
		/// </summary>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetAllTableListAndLocalSave(bool isDataTableKeyIsName, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			GetAllTableList(bro =>
			{
				try
				{
					//리턴받은 목록을 queue에 넣어 처리하고 맨 마지막 있는 콜백 실행.

					// 데이터 테이블 목록 조회
					List<DataTable> dataTableQueue = bro.GetReturnValueByDataTableList();

					if (!bro.IsSuccess())
					{
						backendCallback(bro);
						return;
					}

					//데이터가 모두 저장되면 콜백 호출
					SaveTablesInQueue(isDataTableKeyIsName, new Queue<DataTable>(dataTableQueue), backendCallback, bro);
				}
				catch (Exception e)
				{
					// Exceptions thrown before the first chart request is sent land here and are
					// reported on the main thread as a new error object. The folder and _OLD
					// variants have no such catch.
					Backend.GetCallbackDispatcher().Dispatch(() =>
					{
						// SendRequest 함수 호출시 오류가 발생한 경우 콜백으로 리턴합니다.
						BackendDataTableReturnObject error = new BackendDataTableReturnObject();
						error.SetMessage(e.Message);
						backendCallback(error);
						return;
					});
				}
			});
		}

		/// <summary>
		/// 특정한 테이블의 내용을 조회
		/// GetTableContentAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="fileId">내용을 조회할 테이블 파일Id</param>
		/// <return>BackendReturnObject</return>
		public BackendReturnObject GetTableContent(string fileId)
		{
			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartContents, new object[] { fileId }), true);
		}

		/// <summary>
		/// 특정한 테이블의 내용을 조회(Async)
		/// </summary>
		/// <param name="fileId">내용을 조회할 테이블 파일Id</param>
		/// <param name="backendCallback">BackendCallback<BackendReturnObject></param>
		public void GetTableContent(string fileId, Backend.BackendCallback<BackendReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartContents, new object[] { fileId }), backendCallback, true);
		}

		//특정 데이터 테이블(차트) 데이터 로컬에 저장
		private void SaveTableContentToLocal(BackendReturnObject bro, string fileId, string dataTableName)
		{
			if (!bro.IsSuccess())
			{
				return;
			}

			//저장 시도
			try
			{
				// An empty dataTableName means the chart is stored under its file id.
				if (string.IsNullOrEmpty(dataTableName))
				{
					SaveLocalDataTable(fileId, bro);
				}
				else
				{
					SaveLocalDataTable(dataTableName, bro);
				}
			}
			catch (Exception e)
			{
				Logger.LogWarningMessage(string.Format("Fail To Save Chart\n{0}", e.ToString()));
			}
		}

		/// <summary>
		/// action must run exactly once on every path: when the fetch failed, when saving throws,
		/// or after the background save finishes. SaveTablesInQueue and the callback overloads
		/// depend on this to continue.
		/// </summary>
		private void SaveTableContentToLocalAsync(BackendReturnObject bro, string fileId, string dataTableName, Action action)
		{
			if (!bro.IsSuccess())
			{
				// Nothing is written for a failed fetch, so an older local copy under the same key
				// remains.
				action();
				return;
			}

			//저장 시도
			try
			{
				if (string.IsNullOrEmpty(dataTableName))
				{
					SaveLocalDataTableAsync(fileId, bro, action);
				}
				else
				{
					SaveLocalDataTableAsync(dataTableName, bro, action);
				}
			}
			catch (Exception e)
			{
				// action still runs after the error so a waiting chain or callback is not left
				// hanging.
				Logger.LogErrorMessage(string.Format("Fail To Save Chart\n{0}", e.ToString()));
				action();
			}
		}

		/// <summary>
		/// 특정 데이터 테이블(차트) 데이터 로컬에 저장
		/// GetTableContentAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="fileId">내용을 조회할 데이터테이블 파일Id</param>
		/// <param name="dataTableName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <return>BackendReturnObject</return>
		public BackendReturnObject GetTableContentAndLocalSave(string fileId, string dataTableName = "")
		{
			//데이터 조회
			BackendReturnObject bro = this.GetTableContent(fileId);

			//데이터 로컬 저장
			this.SaveTableContentToLocal(bro, fileId, dataTableName);

			return bro;
		}

		/// <summary>
		/// 특정 데이터 테이블(차트) 데이터 로컬에 저장
		/// </summary>
		/// <param name="fileId">내용을 조회할 데이터테이블 파일Id</param>
		/// <param name="backendCallback">BackendCallback<BackendReturnObject></param>
		public void GetTableContentAndLocalSave(string fileId, Backend.BackendCallback<BackendReturnObject> backendCallback)
		{
			// "" as the name means the table is stored under its file id.
			GetTableContentAndLocalSave(fileId, "", backendCallback);
		}

		/// <summary>
		/// 특정 데이터 테이블(차트) 데이터 로컬에 저장
		/// </summary>
		/// <param name="fileId">내용을 조회할 데이터테이블 파일Id</param>
		/// <param name="dataTableName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <param name="backendCallback">BackendCallback<BackendReturnObject></param>
		public void GetTableContentAndLocalSave(string fileId, string dataTableName, Backend.BackendCallback<BackendReturnObject> backendCallback)
		{
			//데이터 조회
			this.GetTableContent(fileId, (bro) =>
			{
				// The caller receives the content result whether or not the local save succeeded.
				this.SaveTableContentToLocalAsync(bro, fileId, dataTableName, () => backendCallback(bro));
			});
		}

		//데이터 테이블 목록중 차트 데이터 저장
		private void SaveTablesInQueue(bool isDataTableKeyIsName, Queue<DataTable> queue, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback, BackendDataTableReturnObject bro)
		{
			//queue가 0이 될때까지 순회하면서 차트 데이터 테이블 저장.
			if (queue.Count > 0)
			{
				DataTable table = queue.Dequeue();

				if (string.IsNullOrEmpty(table.selectedChartFileId))
				{
					// Entries without a file id recurse straight away on the same thread, so a
					// long run of them deepens the call stack before the next request goes out.
					SaveTablesInQueue(isDataTableKeyIsName, queue, backendCallback, bro);
					return;
				}

				string fileId = table.selectedChartFileId;
				// When isDataTableKeyIsName is true, charts that share a chartName are stored
				// under one key, and the one saved last wins. An empty chartName still falls back
				// to the file id in SaveTableContentToLocalAsync.
				string dataTableKey = (isDataTableKeyIsName) ? table.chartName : table.selectedChartFileId;

				//특정 데이터 테이블 조회
				Backend.GetRequestSender().SendRequestAsync<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartContents, new object[] { fileId }), (chartBro) =>
				{
					// Tables are fetched one at a time. The next item is dequeued only when the
					// save step calls back, so at most one chart request is in flight. The final
					// callback receives the list result passed in as bro, not any per-chart
					// result.
					this.SaveTableContentToLocalAsync(chartBro, fileId, dataTableKey, () => SaveTablesInQueue(isDataTableKeyIsName, queue, backendCallback, bro));
				}, true);
			}
			else
			{
				//모든 데이터 리턴
				backendCallback(bro);
			}
		}

		/// <summary>
		/// 특정 폴더 내 데이터 테이블 목록 조회
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetTableListByFolder(string folderId)
		{
			return Backend.GetRequestSender().SendRequest<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartListByFolderV2, new object[] { folderId }), true);
		}

		/// <summary>
		/// 특정 폴더 내 데이터 테이블 목록 조회
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetTableListByFolder(string folderId, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartListByFolderV2, new object[] { folderId }), backendCallback, true);
		}

		/// <summary>
		/// 폴더 내 모든 데이터 테이블 목록을 로컬에 저장
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <return>BackendReturnObject</return>
		public BackendDataTableReturnObject GetTableListByFolderAndLocalSave(string folderId, bool isDataTableKeyIsName)
		{
			BackendDataTableReturnObject bdtro = this.GetTableListByFolder(folderId);

			// 리턴받은 모든 데이터 테이블 순회하며 데이터 저장
			// 단, 특정테이블을 조회하는 경우 이곳을 호출하지 않고 특정한 테이블 조회 후 로컬데이터에 저장해야 합니다.
			try
			{
				if (!bdtro.IsSuccess())
					return bdtro;

				List<DataTable> dataTables = bdtro.GetReturnValueByDataTableList();

				foreach (DataTable table in dataTables)
				{
					if (!string.IsNullOrEmpty(table.selectedChartFileId))
					{
						string tableChartName = table.chartName;
						string selectedChartFileId = table.selectedChartFileId;

						if (isDataTableKeyIsName)
						{
							//로컬 데이터를 chartName으로 저장
							this.GetTableContentAndLocalSave(selectedChartFileId, tableChartName);
						}
						else
						{
							//로컬 데이터를 chartFileId으로 저장
							this.GetTableContentAndLocalSave(selectedChartFileId, "");
						}
					}
				}

			}
			catch (Exception e)
			{
				Logger.LogErrorMessage("Fail to save all data table : " + e.Message);
			}

			return bdtro;
		}

		/// <summary>
		/// 폴더 내 모든 데이터 테이블 목록을 로컬에 저장
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// /// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetTableListByFolderAndLocalSave(string folderId, bool isDataTableKeyIsName, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			this.GetTableListByFolder(folderId, (bro) =>
			{
				//리턴받은 목록을 queue에 넣어 처리하고 맨 마지막 있는 콜백 실행.

				//데이터 리스트 조회
				List<DataTable> dataTableQueue = bro.GetReturnValueByDataTableList();

				// The failed list result goes straight to the caller and no chart is fetched.
				if (!bro.IsSuccess())
				{
					backendCallback(bro);
					return;
				}

				// An empty list reaches the else branch of SaveTablesInQueue at once, and the
				// callback fires with the list result.
				this.SaveTablesInQueue(isDataTableKeyIsName, new Queue<DataTable>(dataTableQueue), backendCallback, bro);
			});
		}

		/// <summary>
		/// 데이터 테이블 데이터 리턴
		/// </summary>
		/// <param name="dataTableKey">해당 파일의 파일Id or 파일명</param>
		/// <return>string</return>
		public string GetLocalDataTable(string dataTableKey)
		{
			// Empty keys are rejected before reaching the store, for both reading and deleting.
			if (string.IsNullOrEmpty(dataTableKey))
			{
				throw new Exception("chartKey must not be null or empty");
			}

			return Singleton<LocalDataStore>.GetInstance.GetValue(dataTableKey);
		}

		/// <summary>
		/// 데이터 테이블 데이터 삭제
		/// </summary>
		/// <param name="dataTableKey">해당 파일의 파일Id or 파일명</param>
		public void DeleteLocalDataTable(string dataTableKey)
		{
			if (string.IsNullOrEmpty(dataTableKey))
			{
				throw new Exception("chartKey must not be null or empty");
			}

			// The removal is written out at once, so it persists without a later save.
			Singleton<LocalDataStore>.GetInstance.Remove(dataTableKey);
			Singleton<LocalDataStore>.GetInstance.Save();
		}

		//로컬에 데이터 테이블 저장
		private void SaveLocalDataTable(string dataTableKey, BackendReturnObject dataTable)
		{
			// Every table saved through this blocking path writes the whole store out again, once
			// per table.
			Singleton<LocalDataStore>.GetInstance.SetValue(dataTableKey, dataTable.GetReturnValue());
			Singleton<LocalDataStore>.GetInstance.Save();
		}

		//로컬에 데이터 테이블 저장
		private void SaveLocalDataTableAsync(string dataTableKey, BackendReturnObject dataTable, Action action)
		{
			// The value is set on the calling thread, but writing the store out runs as a task.
			// action is handed over as its completion, so callers continue only after the write.
			Singleton<LocalDataStore>.GetInstance.SetValue(dataTableKey, dataTable.GetReturnValue());
			// 로컬에 저장하는 경우 동일한 키값으로 이전에 저장된 데이터를 덮어씌웁니다.
			// 로컬 파일에 차트 저장은 sync로 동작하므로 mainThread에서 action을 실행해줍니다.
			Backend.GetRequestSender().SendTask(() =>
			{
				Singleton<LocalDataStore>.GetInstance.Save(); 
			}, action);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록 조회
		/// GetAllTableList 이용을 추천
		/// </summary>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetAllTableList_OLD()
		{
			return Backend.GetRequestSender().SendRequest<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartList, null), true);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록 조회
		/// GetAllTableList 이용을 추천
		/// </summary>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetAllTableList_OLD(Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartList, null), backendCallback, true);
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록을 로컬에 저장
		/// GetAllTableListAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <return>BackendReturnObject</return>
		public BackendReturnObject GetAllTableListAndLocalSave_OLD(bool isDataTableKeyIsName)
		{
			BackendDataTableReturnObject bdtro = this.GetAllTableList_OLD();

			// 리턴받은 모든 데이터 테이블 순회하며 데이터 저장
			// 단, 특정테이블을 조회하는 경우 이곳을 호출하지 않고 특정한 테이블 조회 후 로컬데이터에 저장해야 합니다.
			try
			{
				if (!bdtro.IsSuccess())
					return bdtro;

				List<DataTable> dataTables = bdtro.GetReturnValueByDataTableList();

				foreach (DataTable table in dataTables)
				{
					if (!string.IsNullOrEmpty(table.selectedChartFileId))
					{
						string tableChartName = table.chartName;
						string selectedChartFileId = table.selectedChartFileId;

						if (isDataTableKeyIsName)
						{
							//로컬 데이터를 chartName으로 저장
							GetTableContentAndLocalSave(selectedChartFileId, tableChartName);
						}
						else
						{
							//로컬 데이터를 chartFileId으로 저장
							GetTableContentAndLocalSave(selectedChartFileId, "");
						}

					}
				}
			}
			catch (Exception e)
			{
				Logger.LogErrorMessage("Fail to save all data table : " + e.Message);
			}

			return bdtro;
		}

		/// <summary>
		/// 등록된 모든 데이터 테이블 목록을 로컬에 저장
		/// GetAllTableListAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetAllTableListAndLocalSave_OLD(bool isDataTableKeyIsName, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			GetAllTableList_OLD(bro =>
			{
				//리턴받은 목록을 queue에 넣어 처리하고 맨 마지막 있는 콜백 실행.

				// 데이터 테이블 목록 조회
				List<DataTable> dataTableQueue = bro.GetReturnValueByDataTableList();

				if (!bro.IsSuccess())
				{
					backendCallback(bro);
					return;
				}

				//데이터가 모두 저장되면 콜백 호출
				SaveTablesInQueue(isDataTableKeyIsName, new Queue<DataTable>(dataTableQueue), backendCallback, bro);
			});
		}

		/// <summary>
		/// 특정 폴더 내 데이터 테이블 목록 조회
		/// GetTableListByFolder 이용을 추천
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetTableListByFolder_OLD(string folderId)
		{
			return Backend.GetRequestSender().SendRequest<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartListByFolder, new object[] { folderId }), true);
		}

		/// <summary>
		/// 특정 폴더 내 데이터 테이블 목록 조회
		/// GetTableListByFolder 이용을 추천
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetTableListByFolder_OLD(string folderId, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			Backend.GetRequestSender().SendRequestAsync<BackendDataTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetChartListByFolder, new object[] { folderId }), backendCallback, true);
		}

		/// <summary>
		/// 폴더 내 모든 데이터 테이블 목록을 로컬에 저장
		/// GetTableListByFolderAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <return>BackendDataTableReturnObject</return>
		public BackendDataTableReturnObject GetTableListByFolderAndLocalSave_OLD(string folderId, bool isDataTableKeyIsName)
		{
			BackendDataTableReturnObject bdtro = this.GetTableListByFolder_OLD(folderId);

			// 리턴받은 모든 데이터 테이블 순회하며 데이터 저장
			// 단, 특정테이블을 조회하는 경우 이곳을 호출하지 않고 특정한 테이블 조회 후 로컬데이터에 저장해야 합니다.
			try
			{
				if (!bdtro.IsSuccess())
					return bdtro;

				List<DataTable> dataTables = bdtro.GetReturnValueByDataTableList();

				foreach (DataTable table in dataTables)
				{
					if (!string.IsNullOrEmpty(table.selectedChartFileId))
					{
						string tableChartName = table.chartName;
						string selectedChartFileId = table.selectedChartFileId;

						if (isDataTableKeyIsName)
						{
							//로컬 데이터를 chartName으로 저장
							this.GetTableContentAndLocalSave(selectedChartFileId, tableChartName);
						}
						else
						{
							//로컬 데이터를 chartFileId으로 저장
							this.GetTableContentAndLocalSave(selectedChartFileId, "");
						}
					}
				}

			}
			catch (Exception e)
			{
				Logger.LogErrorMessage("Fail to save all data table : " + e.Message);
			}

			return bdtro;
		}

		/// <summary>
		/// 폴더 내 모든 데이터 테이블 목록을 로컬에 저장
		/// GetTableListByFolderAndLocalSave 이용을 추천
		/// </summary>
		/// <param name="folderId">조회할 폴더Id</param>
		/// <param name="isDataTableKeyIsName">로컬에 저장할 데이터테이블 키 설정</param>
		/// <param name="backendCallback">BackendCallback<BackendDataTableReturnObject></param>
		public void GetTableListByFolderAndLocalSave_OLD(string folderId, bool isDataTableKeyIsName, Backend.BackendCallback<BackendDataTableReturnObject> backendCallback)
		{
			this.GetTableListByFolder_OLD(folderId, (bro) =>
			{
				//리턴받은 목록을 queue에 넣어 처리하고 맨 마지막 있는 콜백 실행.

				//데이터 리스트 조회
				List<DataTable> dataTableQueue = bro.GetReturnValueByDataTableList();

				if (!bro.IsSuccess())
				{
					backendCallback(bro);
					return;
				}

				this.SaveTablesInQueue(isDataTableKeyIsName, new Queue<DataTable>(dataTableQueue), backendCallback, bro);
			});
		}
	}
}
