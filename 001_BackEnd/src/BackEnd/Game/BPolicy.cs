/*
 * Fetches the game's policy data from two paths. Both go through GETPolicy and are tagged
 * ApiType.GetPolicy, so the two versions differ only in the path constant. Each version has a
 * blocking overload on Task.Result and a callback overload that awaits and passes the result to
 * Backend.SendQueue.
 */
using System.Threading.Tasks;
using BackEnd.Util;
using LitJson;

namespace BackEnd.Game
{
	public class BPolicy : Singleton<BPolicy>
	{
        public BPolicy() { }

        public BackendReturnObject GetPolicy()
        {
            // Blocks the calling thread until the GETPolicy Task completes.
            return BackendPolicyRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendPolicyRequestAsync()
        {
            return BackendConnecter.GetInstance.GETPolicy(ServerInfo.PATH_F35AA1F3, ApiType.GetPolicy);
        }

        public async void GetPolicy(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendPolicyRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public BackendReturnObject GetPolicyV2()
        {
            return BackendPolicyV2RequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendPolicyV2RequestAsync()
        {
            // Shares ApiType.GetPolicy with the first version, so only the path tells the two
            // requests apart.
            return BackendConnecter.GetInstance.GETPolicy(ServerInfo.PATH_0E320C67, ApiType.GetPolicy);
        }

        public async void GetPolicyV2(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendPolicyV2RequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }
    }
}
