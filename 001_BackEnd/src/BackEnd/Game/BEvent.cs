/*
 * Fetches a paged event list and a single event by inDate. List requests add optional offset and
 * limit query parameters to a fixed path. The single-event request appends inDate to a different
 * path. Each public overload either blocks on Task.Result or takes a callback. The callback form
 * awaits with ConfigureAwait(false) and passes the result to Backend.SendQueue.
 */
using System.Threading.Tasks;
using BackEnd.Util;
using LitJson;
using UnityEngine;

namespace BackEnd.Game
{
	public class BEvent : Singleton<BEvent>
	{
        public BEvent() { }

        /// <summary>
        /// 이벤트 목록을 조회합니다. 기본으로 최근 10개의 이벤트가 조회됩니다.
        /// </summary>
        public BackendReturnObject EventList()
        {
            // Limit 10 with an empty offset produces the bare path, because a limit of 10 is never
            // written into the query.
            return BackendEventListRequestAsync(10, string.Empty).Result;
        }

        /// <summary>
        /// 최근 {limit}개의 이벤트가 조회됩니다.
        /// </summary>
        /// <param name="limit">불러올 이벤트 게시물의 갯수</param>
        public BackendReturnObject EventList(int limit)
        {
            return BackendEventListRequestAsync(limit, string.Empty).Result;
        }

        /// <summary>
        /// 이벤트 목록을 조회합니다.
        /// </summary>
        /// <param name="limit">불러올 이벤트 게시물의 갯수</param>
        /// <param name="offset">다음 10개 리스트를 가져오려면 이전 리스트의 Offset 값을 이용해 검색합니다.</param>
        public BackendReturnObject EventList(int limit, string offset)
        {
            return BackendEventListRequestAsync(limit, offset).Result;
        }

        private Task<BackendReturnObject> BackendEventListRequestAsync(int limit, string offset)
        {
            string url = ServerInfo.PATH_1FB2AC46;
            // The offset decides the separator. With an offset, it comes first after "?" and limit
            // follows after "&". Limit is sent only when it is positive and not 10, so 0, 10 and
            // negatives all leave it off. For example, limit 20 with offset "abc" gives
            // "?offset=abc&limit=20", limit 20 with no offset gives "?limit=20", and limit 10 with
            // no offset adds nothing.
            if (!string.IsNullOrEmpty(offset))
            {
                url += "?offset=" + offset;

                if (limit > 0 && limit != 10)
                {
                    url += "&limit=" + limit.ToString();
                }
            }
            else if (limit > 0 && limit != 10)
            {
                url += "?limit=" + limit.ToString();
            }

            return BackendConnecter.GetInstance.GET(url, ApiType.EventList);
        }

        public async void EventList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendEventListRequestAsync(10, string.Empty).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public async void EventList(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendEventListRequestAsync(limit, string.Empty).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public async void EventList(int limit, string offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendEventListRequestAsync(limit, offset).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 특정 이벤트의 정보를 조회합니다.
        /// </summary>
        /// <param name="inDate">이벤트 inDate</param>
        public BackendReturnObject EventOne(string inDate)
        {
            return BackendEventOneRequestAsync(inDate).Result;
        }

        private Task<BackendReturnObject> BackendEventOneRequestAsync(string indate)
        {
            // inDate is concatenated as is, with no separator or encoding added.
            string url = ServerInfo.PATH_40A71950 + indate;
            return BackendConnecter.GetInstance.GET(url, ApiType.EventOne);
        }

        public async void EventOne(string  inDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendEventOneRequestAsync(inDate).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }
    }
}
