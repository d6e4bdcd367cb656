/*
 * Wraps the backend's leaderboard endpoints. Each public operation comes in an asynchronous form
 * and a blocking form. The asynchronous form hands a built request and a callback to
 * Backend.GetRequestSender().SendRequestAsync, and the blocking form returns the typed result of
 * SendRequest. Private GetQueueFor... helpers clamp paging and gap arguments and reject missing
 * identifiers, turning any exception into a 400 "BadRequestException" error request rather than
 * throwing. Nested return-object classes turn the response JSON into typed item lists; the table,
 * player and reward lists are parsed on first call and cached. The data-update operation first
 * makes sure the player table list is loaded, runs a per-table step when HasTable says the table
 * is known, and only then posts the score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LitJson;
using System.Collections;

using BackEnd;
using UnityEngine;
using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
	/// <summary>
	/// Declares no fields of its own, so each call builds a fresh request and results live only in
	/// the returned objects.
	/// </summary>
	public class PlayerLeaderboardFunctions : Utils.Singleton<PlayerLeaderboardFunctions> {

		#region GetLeaderboards
		#region Class
		#region BackendPlayerLeaderboardTableList
		/// <summary>
		/// Describes one leaderboard as parsed by ConvertToBackendPlayerLeaderboardTableItem; every
		/// value is kept as the JSON text, except isReset and the two rank times.
		/// </summary>
		public class BackendPlayerLeaderboardTableItem {
			public string rankType;
			public string date;
			public string uuid;
			public string order;
			public string initializationTime;
			public bool isReset;
			public string title;
			public string table;
			public string column;
			/// <summary>
			/// DateTime.MinValue marks a row that carried no rankStartDateAndTime; ToString relies
			/// on this sentinel to decide whether to print either time.
			/// </summary>
			public DateTime rankStartDateAndTime = DateTime.MinValue;
			public DateTime rankEndDateAndTime = DateTime.MinValue;

			/// <summary>
			/// Stays null when the row had no extraDataColumn, in which case ToString prints
			/// neither extra field.
			/// </summary>
			public string extraDataColumn;
			public string extraDataType;

			/// <summary>
			/// Prints one "name: value" line per field; the end time is printed whenever the start
			/// time is set, and extraDataType whenever extraDataColumn is set.
			/// </summary>
			public override string ToString() {
				StringBuilder result = new StringBuilder();

				result.AppendLine("rankType: " + rankType);
				result.AppendLine("date: " + date);
				result.AppendLine("uuid: " + uuid);
				result.AppendLine("order: " + order);
				result.AppendLine("initializationTime: " + initializationTime);
				result.AppendLine(string.Format("isReset: {0}", isReset));
				result.AppendLine("title: " + title);
				result.AppendLine("table: " + table);
				result.AppendLine("column: " + column);

				if(rankStartDateAndTime != DateTime.MinValue) {
					result.AppendLine(string.Format("rankStartDateAndTime: {0}", rankStartDateAndTime));
					result.AppendLine(string.Format("rankEndDateAndTime: {0}", rankEndDateAndTime));
				}

				if(extraDataColumn != null) {
					result.AppendLine("extraDataColumn: " + extraDataColumn);
					result.AppendLine("extraDataType: " + extraDataType);
				}

				return result.ToString();
			}
		}

		public class BackendPlayerLeaderboardTableReturnObject : BackendReturnObject {
			/// <summary>
			/// Cache for the parsed list: null until a successful response is first parsed, then
			/// reused on every later call.
			/// </summary>
			List<BackendPlayerLeaderboardTableItem> playerLeaderboardTableItemList = null;

			/// <summary>
			/// Returns null for a failed response. On success it parses once: a response holding a
			/// single "row" object becomes a one-item list, and otherwise each entry of the rows
			/// array becomes one item. If a row throws, the message is logged and the list keeps
			/// the items added before it, and that partial list is what later calls return.
			/// </summary>
			public List<BackendPlayerLeaderboardTableItem> GetReturnValueByPlayerLeaderboardTableList() {
				try {
					if(IsSuccess() == false) {
						return playerLeaderboardTableItemList;
					}

					if(playerLeaderboardTableItemList != null)
						return playerLeaderboardTableItemList;

					playerLeaderboardTableItemList = new List<BackendPlayerLeaderboardTableItem>();

					if(GetJson().ContainsKey("row")) {
						playerLeaderboardTableItemList.Add(ConvertToBackendPlayerLeaderboardTableItem(GetUnmarshalledJson()["row"]));
					} else {
						foreach(JsonData row in GetUnmarshalledJsonRows()) {
							playerLeaderboardTableItemList.Add(ConvertToBackendPlayerLeaderboardTableItem(row));
						}
					}
				} catch(Exception e) {
					DebugLogging.Logger.LogMessage("GetLeaderboardTableList : " + e.Message);
				}

				return playerLeaderboardTableItemList;
			}

			/// <summary>
			/// rankType, date, uuid, order, isReset, title, table and column are read without a
			/// ContainsKey check, so any exception here ends parsing through the caller's catch;
			/// only initializationTime and the two optional groups are checked first.
			/// </summary>
			BackendPlayerLeaderboardTableItem ConvertToBackendPlayerLeaderboardTableItem(JsonData row) {
				BackendPlayerLeaderboardTableItem playerLeaderboardTable = new BackendPlayerLeaderboardTableItem();

				playerLeaderboardTable.rankType = row["rankType"].ToString();
				playerLeaderboardTable.date = row["date"].ToString();
				playerLeaderboardTable.uuid = row["uuid"].ToString();
				playerLeaderboardTable.order = row["order"].ToString();

				if(row.ContainsKey("initializationTime")) {
					playerLeaderboardTable.initializationTime = row["initializationTime"].ToString();
				}

				// Boolean.Parse ignores letter case, so both "true" and "True" parse, while any
				// other text throws a FormatException.
				playerLeaderboardTable.isReset = Boolean.Parse(row["isReset"].ToString());
				playerLeaderboardTable.title = row["title"].ToString();
				playerLeaderboardTable.table = row["table"].ToString();
				playerLeaderboardTable.column = row["column"].ToString();

				// rankEndDateAndTime is read only when the start key exists, so a row with a start
				// time must also carry an end time or parsing throws.
				if(row.ContainsKey("rankStartDateAndTime")) {
					// DateTime.Parse interprets the text with the current culture's formatting
					// rules.
					playerLeaderboardTable.rankStartDateAndTime = DateTime.Parse(row["rankStartDateAndTime"].ToString());
					playerLeaderboardTable.rankEndDateAndTime = DateTime.Parse(row["rankEndDateAndTime"].ToString());
				}

				if(row.ContainsKey("extraDataColumn")) {
					playerLeaderboardTable.extraDataColumn = row["extraDataColumn"].ToString();
					playerLeaderboardTable.extraDataType = row["extraDataType"].ToString();
				}

				return playerLeaderboardTable;
			}
		}
		#endregion
		#region BackendPlayerLeaderboardList
		/// <summary>
		/// One ranked player entry. Values stay as strings, and totalCount is the response-wide
		/// count copied into every item rather than a per-player value.
		/// </summary>
		public class BackendPlayerLeaderboardItem {
			public string gamerInDate;
			public string nickname;
			public string score;
			public string index;
			public string rank;
			public string extraData;
			public string extraName;
			public string totalCount;

			public override string ToString() {
				StringBuilder result = new StringBuilder();

				result.AppendLine("gamerInDate: " + gamerInDate);
				result.AppendLine("nickname: " + nickname);
				result.AppendLine("score: " + score);
				result.AppendLine("index: " + index);
				result.AppendLine("rank: " + rank);
				result.AppendLine("totalCount: " + totalCount);
				// extraName starts as the empty string, so the extra line appears only when the
				// server sent extraName; for example extraName "level" and extraData "12" print
				// "level: 12".
				if(extraName != string.Empty)
					result.AppendLine(extraName + ": " + extraData);

				return result.ToString();
			}

			/// <summary>
			/// Both extra fields start empty rather than null, so ToString's check and the
			/// concatenation behave for rows that lack them; nickname still stays null when absent.
			/// </summary>
			public BackendPlayerLeaderboardItem() : base() {
				extraData = string.Empty;
				extraName = string.Empty;
			}
		}

		public class BackendPlayerLeaderboardReturnObject : BackendReturnObject {
			/// <summary>
			/// Cache for the parsed list: null until the first successful parse, returned as is on
			/// later calls.
			/// </summary>
			List<BackendPlayerLeaderboardItem> leaderboardPlayerList = null;

			/// <summary>
			/// Returns null for a failed response, otherwise a list that is built once and cached.
			/// On any exception the message is logged and the list built so far is returned.
			/// </summary>
			public List<BackendPlayerLeaderboardItem> GetReturnValueByLeaderboardPlayerList() {
				try {
					if(IsSuccess() == false) {
						return leaderboardPlayerList;
					}

					if(leaderboardPlayerList != null)
						return leaderboardPlayerList;

					leaderboardPlayerList = new List<BackendPlayerLeaderboardItem>();

					// totalCount is read before the rows, so a response without it throws at once
					// and leaves the freshly created, still empty list cached.
					string totalCount = GetUnmarshalledJson()["totalCount"].ToString();

					JsonData rows = GetUnmarshalledJsonRows();

					// A response with no rows array yields an empty list, which is also what later
					// calls return.
					if(rows == null) {
						return leaderboardPlayerList;
					}

					// The loop variable is only the position in the array; the item's own "index"
					// value comes from the server below.
					for(int index = 0; index < rows.Count; index++) {
						BackendPlayerLeaderboardItem playerLeaderboardItem = new BackendPlayerLeaderboardItem();

						JsonData item = rows[index];

						// gamerInDate, score, index and rank are required, and a missing one stops
						// the loop through the catch with earlier players kept.
						playerLeaderboardItem.gamerInDate = item["gamerInDate"].ToString();
						playerLeaderboardItem.score = item["score"].ToString();
						playerLeaderboardItem.index = item["index"].ToString();
						playerLeaderboardItem.rank = item["rank"].ToString();
						playerLeaderboardItem.totalCount = totalCount;

						// Keys.Contains here is LINQ over the key collection; nickname, extraData
						// and extraName are optional and keep their defaults when absent.
						if(item.Keys.Contains("nickname")) {
							playerLeaderboardItem.nickname = item["nickname"].ToString();
						}

						if(item.Keys.Contains("extraData")) {
							playerLeaderboardItem.extraData = item["extraData"].ToString();
						}

						if(item.Keys.Contains("extraName")) {
							playerLeaderboardItem.extraName = item["extraName"].ToString();
						}

						leaderboardPlayerList.Add(playerLeaderboardItem);
					}
				} catch(Exception e) {
					DebugLogging.Logger.LogMessage(e.Message);
				}

				return leaderboardPlayerList;
			}
		}
		#endregion
		#region BackendPlayerLeaderboardRewardList
		/// <summary>
		/// One reward tier, which covers the ranks from startRank to endRank and lists the items
		/// awarded within that range.
		/// </summary>
		public class BackendPlayerLeaderboardRewardItem {
			public int startRank;
			public int endRank;
			public int rewardItemCount;
			public string rewardChartName;

			/// <summary>
			/// Maps each reward item key to its value text; the constructor creates it empty so
			/// parsing can add entries and ToString can iterate without a null check.
			/// </summary>
			public Dictionary<string, string> rewardItems;

			/// <summary>
			/// Lists the reward pairs first, then the rank range, the item count and the chart
			/// name.
			/// </summary>
			public override string ToString() {
				StringBuilder result = new StringBuilder();

				foreach(KeyValuePair<string, string> reward in rewardItems) {
					result.AppendLine("reward : " + reward.Key + " : " + reward.Value);
				}

				result.AppendLine(string.Format("startRank : {0}", startRank));
				result.AppendLine(string.Format("endRank : {0}", endRank));
				result.AppendLine(string.Format("rewardItemCount : {0}", rewardItemCount));
				result.AppendLine("rewardChartName : " + rewardChartName);

				return result.ToString();
			}

			public BackendPlayerLeaderboardRewardItem() : base() {
				rewardItems = new Dictionary<string, string>();
			}
		}

		public class BackendPlayerLeaderboardRewardReturnObject : BackendReturnObject {
			/// <summary>
			/// Cache for the parsed tiers: null until the first successful parse.
			/// </summary>
			List<BackendPlayerLeaderboardRewardItem> rewardPlayerList = null;

			/// <summary>
			/// Returns null for a failed response, otherwise a cached list of tiers. The rows array
			/// is used without a null check, so a response without one throws into the catch, and
			/// the empty list created just before is returned and kept.
			/// </summary>
			public List<BackendPlayerLeaderboardRewardItem> GetReturnValueByPlayerLeaderboardRewardList() {
				try {
					if(IsSuccess() == false) {
						return rewardPlayerList;
					}

					if(rewardPlayerList != null)
						return rewardPlayerList;

					rewardPlayerList = new List<BackendPlayerLeaderboardRewardItem>();

					JsonData rows = GetUnmarshalledJsonRows();

					for(int index = 0; index < rows.Count; index++) {
						BackendPlayerLeaderboardRewardItem leaderboardReward = new BackendPlayerLeaderboardRewardItem();

						// The numeric fields arrive as text and go through Int32.Parse; text that
						// is not an integer throws a FormatException and ends the loop with
						// earlier tiers kept.
						leaderboardReward.rewardItemCount = Int32.Parse(rows[index]["rewardItemCount"].ToString());
						leaderboardReward.startRank = Int32.Parse(rows[index]["startRank"].ToString());
						leaderboardReward.endRank = Int32.Parse(rows[index]["endRank"].ToString());
						leaderboardReward.rewardChartName = rows[index]["rewardChartName"].ToString();

						// rewardItems must be a JSON object; each of its keys is copied with its
						// value converted to text.
						foreach(string key in rows[index]["rewardItems"].Keys) {
							leaderboardReward.rewardItems.Add(key, rows[index]["rewardItems"][key].ToString());
						}

						rewardPlayerList.Add(leaderboardReward);
					}
				} catch(Exception e) {
					DebugLogging.Logger.LogMessage(e.Message);
				}

				return rewardPlayerList;
			}
		}
		#endregion
		#endregion
		#region GetAllLeaderboards
		/// <summary>
		/// 게임에 적용되어 있는 모든 리더보드 정보를 얻어옵니다.
		/// </summary>
		public void GetAllLeaderboards(Backend.BackendCallback<BackendPlayerLeaderboardTableReturnObject> callback) {
			// The table-list endpoint is built with null parameters, so it needs no leaderboard
			// uuid.
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankTableList, null), callback, true);
		}

		/// <summary>
		/// 게임에 적용되어 있는 모든 리더보드 정보를 얻어옵니다.
		/// </summary>
		public BackendPlayerLeaderboardTableReturnObject GetAllLeaderboards() {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankTableList, null), true);
		}
		#endregion
		#region GetLeaderboard
		/// <summary>
		/// Clamps limit into 1..50, with any value of 0 or below replaced by 10 rather than 1: for
		/// example 80 becomes 50, 0 becomes 10 and 25 stays 25. A negative offset becomes 0. An
		/// exception while building is returned as a 400 error request, so callers still get a
		/// response object.
		/// </summary>
		SignedRequest GetQueueForGetLeaderboard(string uuid, int limit, int offset) {
			ApiRequest request = EndpointRegistry.GetUserRankList;
			try {
				if(limit > 50)
					limit = 50;
				else if(limit <= 0)
					limit = 10;

				if(offset < 0)
					offset = 0;

				return RequestFactory.CreateAuthorizedRequest(request, new object[] { uuid, limit, offset });
			} catch(Exception e) {
				return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 제한된 숫자만큼 가져옵니다.
		/// </summary>
		public void GetLeaderboard(string uuid, int limit, int offset, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			// Every GetLeaderboard overload goes through GetQueueForGetLeaderboard, so they all
			// share the same clamping rules.
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetLeaderboard(uuid, limit, offset), callback, true);
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 제한된 숫자만큼 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboard(string uuid, int limit, int offset) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetLeaderboard(uuid, limit, offset), true);
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 제한된 숫자만큼 가져옵니다.
		/// </summary>
		public void GetLeaderboard(string uuid, int limit, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			// Omitting offset starts the page at offset 0.
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetLeaderboard(uuid, limit, 0), callback, true);
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 제한된 숫자만큼 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboard(string uuid, int limit) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetLeaderboard(uuid, limit, 0), true);
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 10명씩 가져옵니다.
		/// </summary>
		public void GetLeaderboard(string uuid, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			// Both forms without limit or offset ask for 10 entries from offset 0.
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetLeaderboard(uuid, 10, 0), callback, true);
		}

		/// <summary>
		/// 리더보드의 상위 리더들을 10명씩 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboard(string uuid) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetLeaderboard(uuid, 10, 0), true);
		}
		#endregion
		#region GetLeaderboardByScore
		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public void GetLeaderboardByScore(string uuid, int score, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			// The score is boxed into the parameter array as given. The int, long, float and
			// double overloads differ only in the boxed type, and none of them validates the uuid
			// or the score.
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), callback, true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboardByScore(string uuid, int score) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public void GetLeaderboardByScore(string uuid, long score, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), callback, true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboardByScore(string uuid, long score) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public void GetLeaderboardByScore(string uuid, float score, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), callback, true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboardByScore(string uuid, float score) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public void GetLeaderboardByScore(string uuid, double score, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), callback, true);
		}

		/// <summary>
		/// 점수를 기준으로 리더보드에 등록되어있는 유저 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetLeaderboardByScore(string uuid, double score) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankListByScore, new object[] { uuid, score }), true);
		}
		#endregion
		#region GetLeaderboardReward
		/// <summary>
		/// 리더보드의 순위별 보상 정보를 가져옵니다.
		/// </summary>
		public void GetLeaderboardReward(string uuid, Backend.BackendCallback<BackendPlayerLeaderboardRewardReturnObject> callback) {
			// Reward tiers are requested by leaderboard uuid alone and come back as
			// BackendPlayerLeaderboardRewardReturnObject.
			Backend.GetRequestSender().SendRequestAsync(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankRewardList, new object[] { uuid }), callback, true);
		}

		/// <summary>
		/// 리더보드의 순위별 보상 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardRewardReturnObject GetLeaderboardReward(string uuid) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardRewardReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetUserRankRewardList, new object[] { uuid }), true);
		}
		#endregion
		#region GetMyLeaderboard
		/// <summary>
		/// Clamps gap into 0..100, so -5 becomes 0 and 150 becomes 100; the overloads without a gap
		/// send 0. A null uuid is not checked here.
		/// </summary>
		SignedRequest GetQueueForGetMyLeaderboard(string uuid, int gap) {
			ApiRequest request = EndpointRegistry.GetMyUserRank;
			try {
				if(gap < 0) {
					gap = 0;
				} else if(gap > 100) {
					gap = 100;
				}

				return RequestFactory.CreateAuthorizedRequest(request, new object[] { uuid, gap });
			} catch(Exception e) {
				return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// 리더보드에 등록되어있는 자신의 정보를 가져옵니다.
		/// </summary>
		public void GetMyLeaderboard(string uuid, int gap, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			// Both gap overloads pass through the same helper, so an out-of-range gap is silently
			// clamped rather than rejected.
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetMyLeaderboard(uuid, gap), callback, true);
		}

		/// <summary>
		/// 리더보드에 등록되어있는 자신의 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetMyLeaderboard(string uuid, int gap) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetMyLeaderboard(uuid, gap), true);
		}

		/// <summary>
		/// 리더보드에 등록되어있는 자신의 정보를 가져옵니다.
		/// </summary>
		public void GetMyLeaderboard(string uuid, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetMyLeaderboard(uuid, 0), callback, true);
		}

		/// <summary>
		/// 리더보드에 등록되어있는 자신의 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetMyLeaderboard(string uuid) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetMyLeaderboard(uuid, 0), true);
		}
		#endregion
		#region GetOtherPlayerLeaderboardPlace
		/// <summary>
		/// Requires both uuid and playerInDate. An empty one throws inside the try and is turned
		/// into a 400 error request carrying the message, so the caller gets an error response
		/// instead of an exception. gap is clamped into 0..100 as in GetQueueForGetMyLeaderboard.
		/// </summary>
		SignedRequest GetQueueForGetOtherPlayerLeaderboardPlace(string uuid, string playerInDate, int gap) {
			ApiRequest request = EndpointRegistry.GetUserRank;
			try {
				if(string.IsNullOrEmpty(uuid))
					throw new Exception("uuid is null or empty");

				if(string.IsNullOrEmpty(playerInDate))
					throw new Exception("playerInDate is null or empty");

				if(gap < 0) {
					gap = 0;
				} else if(gap > 100) {
					gap = 100;
				}

				return RequestFactory.CreateAuthorizedRequest(request, new object[] { uuid, playerInDate, gap });
			} catch(Exception e) {
				return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// 리더보드에 등록되어있는 다른 유저 정보를 가져옵니다.
		/// </summary>
		public void GetOtherPlayerLeaderboardPlace(string uuid, string playerInDate, int gap, Backend.BackendCallback<BackendPlayerLeaderboardReturnObject> callback) {
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetOtherPlayerLeaderboardPlace(uuid, playerInDate, gap), callback, true);
		}

		/// <summary>
		/// 리더보드에 등록되어있는 다른 유저 정보를 가져옵니다.
		/// </summary>
		public BackendPlayerLeaderboardReturnObject GetOtherPlayerLeaderboardPlace(string uuid, string playerInDate, int gap) {
			return Backend.GetRequestSender().SendRequest<BackendPlayerLeaderboardReturnObject>(GetQueueForGetOtherPlayerLeaderboardPlace(uuid, playerInDate, gap), true);
		}
		#endregion
		#endregion
		#region GetPastLeaderboard
		/// <summary>
		/// Unlike GetQueueForGetLeaderboard, this requires a uuid and clamps limit into 0..100, so
		/// 0 stays 0 and 150 becomes 100; a negative offset becomes 0.
		/// </summary>
		SignedRequest GetQueueForGetPastLeaderboard(string uuid, int limit, int offset) {
			ApiRequest request = EndpointRegistry.GetUserPastRankList;
			try {
				if(string.IsNullOrEmpty(uuid))
					throw new Exception("uuid is null or empty");

				if(limit < 0) {
					limit = 0;
				} else if(limit > 100) {
					limit = 100;
				}

				if(offset < 0)
					offset = 0;

				return RequestFactory.CreateAuthorizedRequest(request, new object[] { uuid, limit, offset });
			} catch(Exception e) {
				return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
			}
		}

		#region BackendPlayerPastLeaderboardList
		/// <summary>
		/// One entry from a past leaderboard; all four values are kept as text.
		/// </summary>
		public class BackendPastPlayerLeaderboardItem {
			public string nickname;
			public string inDate;
			public string score;
			public string rank;

			public override string ToString() {
				StringBuilder result = new StringBuilder();

				result.AppendLine("nickname: " + nickname);
				result.AppendLine("inDate: " + inDate);
				result.AppendLine("score: " + score);
				result.AppendLine("rank: " + rank);

				return result.ToString();
			}
		}

		/// <summary>
		/// Keeps no cache, so each call parses the rows again.
		/// </summary>
		public class BackendPlayerPastLeaderboardReturnObject : BackendReturnObject {
			/// <summary>
			/// Returns an empty list, never null, on a failed response, and on an exception it
			/// returns the entries parsed so far after logging. The rows come from GetJsonRows,
			/// unlike the other return objects here, which use the unmarshalled form.
			/// </summary>
			public List<BackendPastPlayerLeaderboardItem> GetReturnValueByPastLeaderboardList() {
				List<BackendPastPlayerLeaderboardItem> result = new List<BackendPastPlayerLeaderboardItem>();

				try {
					if(IsSuccess() == false) {
						return result;
					}

					JsonData rawData = GetJsonRows();

					foreach(JsonData rows in rawData) {
						BackendPastPlayerLeaderboardItem pastPlayerLeaderboard = new BackendPastPlayerLeaderboardItem();

						// A missing nickname becomes "Deleted Player" and a missing inDate the
						// empty string; score and rank are required, and a missing one ends the
						// loop through the catch.
						pastPlayerLeaderboard.nickname = rows.ContainsKey("nickname") ? rows["nickname"].ToString() : "Deleted Player";
						pastPlayerLeaderboard.inDate = rows.ContainsKey("inDate") ? rows["inDate"].ToString() : string.Empty;
						pastPlayerLeaderboard.score = rows["score"].ToString();
						pastPlayerLeaderboard.rank = rows["rank"].ToString();

						result.Add(pastPlayerLeaderboard);
					}
				} catch(Exception e) {
					DebugLogging.Logger.LogMessage(e.Message);
				}

				return result;
			}
		}
		#endregion
		/// <summary>
		/// 지난번 리더보드의 리더들을 limit, offset값을 이용해 제한해 가져옵니다.
		/// </summary>
		public void GetPastLeaderboard(string uuid, int limit, int offset, Backend.BackendCallback<BackendPlayerPastLeaderboardReturnObject> callback) {
			// The callback form has no default values, so limit and offset must be given even
			// where the blocking form defaults them.
			Backend.GetRequestSender().SendRequestAsync(GetQueueForGetPastLeaderboard(uuid, limit, offset), callback, true);
		}

		/// <summary>
		/// 지난번 리더보드의 리더들을 limit ,offset값을 이용해 제한해 가져옵니다.
		/// </summary>
		public BackendPlayerPastLeaderboardReturnObject GetPastLeaderboard(string uuid, int limit = 10, int offset = 0) {
			// The defaults limit 10 and offset 0 still pass through the same clamping helper.
			return Backend.GetRequestSender().SendRequest<BackendPlayerPastLeaderboardReturnObject >(GetQueueForGetPastLeaderboard(uuid, limit, offset), true);
		}
		#endregion
		#region UpdateMyDataAndRefreshLeaderboard
		/// <summary>
		/// An empty uuid gives a validation-error request that names "leaderboardUuid". Otherwise
		/// the body is a single "rankData" entry holding privateParam, which the caller has filled
		/// with the table, params and inDate values, and uuid is sent as the request parameter.
		/// </summary>
		SignedRequest GetQueueForUpdateMyDataAndRefreshLeaderboard(string uuid, Param privateParam) {
			ApiRequest request = EndpointRegistry.UpdateUserScore;
			try {
				if(string.IsNullOrEmpty(uuid))
					return RequestFactory.CreateValidationErrorRequest(request, "leaderboardUuid");

				Param rankData = new Param();

				rankData.Add("rankData", privateParam);

				return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(request, rankData.GetValue(), new object[] { uuid });
			} catch(Exception e) {
				return RequestFactory.CreateErrorRequest(request, 400, "BadRequestException", e.Message);
			}
		}

		/// <summary>
		/// 데이터를 업데이트하면서 리더보드에도 자동으로 반영됩니다.
		/// </summary>
		public void UpdateMyDataAndRefreshLeaderboard(string uuid, string tableName, string rowInDate, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback) {
			// The work runs as a coroutine on the request sender, so backendCallback is invoked
			// later, from inside that coroutine, and not before this method returns.
			Backend.GetRequestSender().StartCoroutine(_UpdateMyDataAndRefreshLeaderboard(uuid, tableName, rowInDate, param, backendCallback));
		}

		/// <summary>
		/// Waits on up to two callback steps, sharing one flag and one WaitUntil, before the score
		/// request is sent. Each callback stores its result and sets the flag.
		/// </summary>
		IEnumerator _UpdateMyDataAndRefreshLeaderboard(string uuid, string tableName, string rowInDate, Param param, Backend.BackendCallback<BackendReturnObject> backendCallback) {
			bool flag = false;
			// Unity checks this predicate once per frame, and the same instance is yielded for
			// both waits.
			WaitUntil waitUntilDone = new WaitUntil(()=>flag == true);

			// The caller's Param is cloned so that it can be wrapped into privateParam and handed
			// to LoadTableAndNotify without the caller's object taking part in either.
			Param tempParam = (Param)param.Clone();

			Param privateParam = new Param();
			privateParam.Add("table", tableName);
			privateParam.Add("params", tempParam);
			privateParam.Add("inDate", rowInDate);

			BackendReturnObject tableBro = null;
			BackendReturnObject scoreBro = null;

			PlayerTable.TableSetupCallback _updateBro = (bro) => {
				tableBro = bro;
				flag = true;
			};
			// The lambda records the table-setup result and releases the wait.
			Backend.NewFunctions.PlayerTable.EnsureTableListLoaded(_updateBro);
			yield return waitUntilDone;
			// The flag must be cleared after each wait; otherwise the second wait would pass at
			// once using the flag set by the first callback.
			flag = false;
			// A non-null result from EnsureTableListLoaded ends the whole operation. The caller then
			// gets that object in place of a leaderboard response.
			if(tableBro != null) {
				backendCallback.Invoke(tableBro);
				yield break;
			}

			// Only tables for which HasTable returns true go through the LoadTableAndNotify step. Other
			// tables go straight to the score request.
			if(Backend.NewFunctions.PlayerTable.HasTable(tableName)) {
				Action<BackendReturnObject> _action = (bro) => {
					scoreBro = bro;
					flag = true;
				};

				// tempParam is the same object that privateParam holds under "params", so whatever
				// LoadTableAndNotify does to it is also what the later score request carries.
				Backend.NewFunctions.PlayerTable.LoadTableAndNotify(tableName, tempParam, _action);
				yield return waitUntilDone;
				flag = false;
				// A non-null result from LoadTableAndNotify ends the operation in place of the
				// server call, while null means the step passed and the score request is sent.
				if(scoreBro != null) {
					backendCallback.Invoke(scoreBro);
				} else {
					Backend.GetRequestSender().SendRequestAsync(GetQueueForUpdateMyDataAndRefreshLeaderboard(uuid, privateParam), backendCallback, true);
				}
			} else {
				// This branch sends the same request as the one above; only the table check before
				// it is skipped.
				Backend.GetRequestSender().SendRequestAsync(GetQueueForUpdateMyDataAndRefreshLeaderboard(uuid, privateParam), backendCallback, true);
			}
		}

		/// <summary>
		/// Blocking form of the update. TryLoadTableList and TryCompressColumns stand in for the two callback
		/// steps of the coroutine form. A false return gives back their out object and sends
		/// nothing.
		/// </summary>
		public BackendReturnObject UpdateMyDataAndRefreshLeaderboard(string uuid, string tableName, string rowInDate, Param param) {

			// Cloned as in the coroutine form; the clone is both stored under "params" and passed
			// to TryCompressColumns.
			Param tempParam = (Param)param.Clone();

			Param privateParam = new Param();
			privateParam.Add("table", tableName);
			privateParam.Add("params", tempParam);
			privateParam.Add("inDate", rowInDate);

			BackendReturnObject tableBro;
			if(!Backend.NewFunctions.PlayerTable.TryLoadTableList(out tableBro)) {
				return tableBro;
			}

			// As in the coroutine form, only tables for which HasTable returns true get the
			// TryCompressColumns step.
			if(Backend.NewFunctions.PlayerTable.HasTable(tableName)) {
				BackendReturnObject scoreBro;
				if(!Backend.NewFunctions.PlayerTable.TryCompressColumns(tableName, tempParam, out scoreBro)) {
					return scoreBro;
				}
			}

			// The body is built here directly rather than through
			// GetQueueForUpdateMyDataAndRefreshLeaderboard, so this path has no empty-uuid
			// validation and no conversion of an exception into an error request.
			Param rankData = new Param();
			rankData.Add("rankData", privateParam);

			return Backend.GetRequestSender().SendRequest<BackendReturnObject>(RequestFactory.CreateAuthorizedBodyRequest<SortedList>(EndpointRegistry.UpdateUserScore, rankData.GetValue(), new object[] { uuid }), true);
		}

		#endregion
	}
}
