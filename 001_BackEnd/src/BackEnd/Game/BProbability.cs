/*
 * Reads probability card data through GET requests. It supports the card list in two formats, a
 * request for one card id, and a request for one card id with a count. Paths are either fixed
 * constants or templates filled by string.Format. Blocking overloads wait on Task.Result. Callback
 * overloads await with ConfigureAwait(false) and pass the result to Backend.SendQueue.
 */
using System.Threading.Tasks;
using BackEnd.Util;

namespace BackEnd.Game
{
	public class BProbability : Singleton<BProbability>
	{
        public BProbability() { }

        /// <summary>
        /// 등록된 모든 확률 카드 조회
        /// </summary>
        public BackendReturnObject GetProbabilityCardList()
        {
            return BackendProbabilityCardListRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendProbabilityCardListRequestAsync()
        {
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_98E67BC8, ApiType.GetProbabilityCardList);
        }

        public async void GetProbabilityCardList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendProbabilityCardListRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 등록된 모든 확률 카드 조회 (CardFileId, CardName, CardSize, CardType)
        /// </summary>
        public BackendReturnObject GetProbabilityCardListV2()
        {
            return BackendProbabilityCardListV2RequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendProbabilityCardListV2RequestAsync()
        {
            // Uses its own path and ApiType, so the V1 and V2 list results are requested and
            // tagged separately.
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_FD1A3F5E, ApiType.GetProbabilityCardListV2);
        }

        public async void GetProbabilityCardListV2(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendProbabilityCardListV2RequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 확률 카드 조회
        /// </summary>
        /// <param name="CardFileId">확률 카드 고유 Id</param>
        public BackendReturnObject GetProbability(string CardFileId)
        {
            return BackendProbabilityRequestAsync(CardFileId).Result;
        }

        private Task<BackendReturnObject> BackendProbabilityRequestAsync(string cardfileId)
        {
            // The card id is the template's only format argument, inserted as given.
            return BackendConnecter.GetInstance.GET(string.Format(ServerInfo.PATH_0BD16025, cardfileId), ApiType.GetProbability);
        }

        public async void GetProbability(string CardFileId, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendProbabilityRequestAsync(CardFileId).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 다수의 확률 카드 조회
        /// </summary>
        /// <param name="CardFileID">확률 카드 고유 Id</param>
        /// <param name="count">확률 카드 갯수</param>
        public BackendReturnObject GetProbabilitys(string CardFileID, int count)
        {
            // count is forwarded unchanged; no check on zero or negative values is made at this
            // level.
            return BackendProbabilityCStylesRequestAsync(CardFileID, count).Result;
        }

        private Task<BackendReturnObject> BackendProbabilityCStylesRequestAsync(string cardFileId, int count)
        {
            // count is format argument 0 and cardFileId is argument 1, the reverse of this
            // method's parameter order. Swapping them in this call changes which value lands where
            // in the path.
            return BackendConnecter.GetInstance.GET(string.Format(ServerInfo.PATH_534D5C6E, count, cardFileId), ApiType.GetProbabilitys);
        }

        public async void GetProbabilitys(string CardFileID, int count, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendProbabilityCStylesRequestAsync(CardFileID, count).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }
    }
}
