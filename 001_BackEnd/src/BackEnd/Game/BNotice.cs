/*
 * Reads a paged notice list, a single notice by inDate, and the temporary maintenance notice. The
 * list and single-notice calls use a private Task builder shared by two overloads. The blocking
 * overload waits on Task.Result. The callback overload awaits with ConfigureAwait(false) and goes
 * through Backend.SendQueue. The temporary notice yields a plain string instead, and its callback
 * form calls the callback itself.
 */
using BackEnd.Util;
using System.Threading.Tasks;

namespace BackEnd.Game
{
	public class BNotice : Singleton<BNotice>
    {
        public BNotice() { }

        /// <summary>
        /// 공지사항 목록을 조회합니다. 기본으로 최근 10개가 조회됩니다.
        /// </summary>
        public BackendReturnObject NoticeList()
        {
            return BackendNoticeListRequestAsync(10, string.Empty).Result;
        }

        /// <summary>
        /// {limit}개의 공지사항 목록을 조회합니다.
        /// </summary>
        /// <param name="limit">불러올 공지사항 게시물의 갯수</param>
        public BackendReturnObject NoticeList(int limit)
        {
            return BackendNoticeListRequestAsync(limit, string.Empty).Result;
        }

        /// <summary>
        /// 공지사항 목록을 조회합니다.
        /// </summary>
        /// <param name="limit">불러올 공지사항 게시물의 갯수</param>
        /// <param name="offset">다음 {10}개 리스트를 가져오려면 이전 리스트의 Offset 값을 이용해 검색합니다.</param>
        public BackendReturnObject NoticeList(int limit, string offset)
        {
            return BackendNoticeListRequestAsync(limit, offset).Result;
        }

        private Task<BackendReturnObject> BackendNoticeListRequestAsync(int limit, string offset)
        {
            string url = ServerInfo.PATH_DB1F4194;
            // Offset comes first after "?", and limit, if sent, follows after "&". Limit is
            // written only when it is positive and not 10. For example, limit 5 with no offset
            // gives "?limit=5", and limit 10 with offset "x" gives "?offset=x".
            if (string.IsNullOrEmpty(offset) == false)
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

            return BackendConnecter.GetInstance.GET(url, ApiType.NoticeList);
        }

        public async void NoticeList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendNoticeListRequestAsync(10, string.Empty).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public async void NoticeList(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendNoticeListRequestAsync(limit, string.Empty).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public async void NoticeList(int limit, string offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendNoticeListRequestAsync(limit, offset).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 특정 공지사항의 정보를 조회합니다.
        /// </summary>
        /// <param name="inDate">조회할 공지사항 inDate</param>
        public BackendReturnObject NoticeOne(string inDate)
        {
            return BackendNoticeOneRequestAsync(inDate).Result;
        }

        private Task<BackendReturnObject> BackendNoticeOneRequestAsync(string indate)
        {
            // inDate fills the path template through string.Format rather than being appended to
            // the end.
            return BackendConnecter.GetInstance.GET(string.Format(ServerInfo.PATH_A29E2DC2,indate), ApiType.NoticeOne);
        }

        public async void NoticeOne(string inDate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendNoticeOneRequestAsync(inDate).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 임시 점검 공지의 정보를 조회합니다.
        /// </summary>
        public string GetTempNotice()
        {
            // Returns the raw string from GETTempNotice, not a BackendReturnObject, so there is no
            // status or error code to inspect.
            return BackendGetTempNoticeRequestAsync().Result;
        }

        private Task<string> BackendGetTempNoticeRequestAsync()
        {
            return BackendConnecter.GetInstance.GETTempNotice();
        }

        public async void GetTempNotice(Backend.TempNoticeCallback callback)
        {
            // There is no ConfigureAwait(false) here, so the continuation resumes on the caller's
            // synchronization context if one exists. The callback is invoked directly rather than
            // through Backend.SendQueue.
            string msg = await BackendGetTempNoticeRequestAsync();
            callback(msg);
        }
    }
}
