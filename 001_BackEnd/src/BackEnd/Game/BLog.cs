/*
 * Posts game log entries to the server in two variants. InsertLog posts any Param to a path
 * formatted with the log type and a grace-day count. InsertLogV2 formats an expiration-day count
 * instead. It also checks every key first, and on a rejected key it returns a locally built 405
 * error Task without posting. Overloads without a day count pass 90. Callback overloads await with
 * ConfigureAwait(false) and hand the result to Backend.SendQueue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BackEnd.Util;

namespace BackEnd.Game
{
	public class BLog : Singleton<BLog>
	{
        public BLog() { }

        private Task<BackendReturnObject> BackendLogRequestAsync(string logType, Param param, int graceDays)
        {
            // A zero or negative count falls back to 90, so passing 0 behaves the same as the
            // overloads that omit it.
            if (graceDays <= 0)
            {
                graceDays = 90;
            }

            // logType and graceDays are passed to string.Format in that order as arguments 0 and
            // 1.
            string url = string.Format(ServerInfo.PATH_CDA64A71, logType, graceDays);
            return BackendConnecter.GetInstance.POST<SortedList>(url, ApiType.InsertLog, param.GetValue());
        }

        public BackendReturnObject InsertLog(string logType, Param param)
        {
            return BackendLogRequestAsync(logType, param, 90).Result;
        }

        public async void InsertLog(string logType, Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject result = await BackendLogRequestAsync(logType, param, 90).ConfigureAwait(false);
            Backend.SendQueue(callback, result);
        }

        public BackendReturnObject InsertLog(string logType, Param param, int graceDays)
        {
            return BackendLogRequestAsync(logType, param, graceDays).Result;
        }

        public async void InsertLog(string logType, Param param, int graceDays, Backend.BackendCallback callback)
        {
            BackendReturnObject result = await BackendLogRequestAsync(logType, param, graceDays).ConfigureAwait(false);
            Backend.SendQueue(callback, result);
        }

        private Task<BackendReturnObject> BackendLogV2RequestAsync(string logType, Param param, int expirationDays)
        {
            if (expirationDays <= 0)
            {
                expirationDays = 90;
            }

            string url = string.Format(ServerInfo.PATH_C253DD62, logType, expirationDays);

            // check stops the loop on the first rejected key. message is rewritten at the top of
            // each pass so that, after a break, it names the key that stopped the loop.
            bool check = false;
            string message = "";
            HashSet<string> hash = new HashSet<string>();
            foreach (string key in param.Keys)
            {
                message = "MethodNotAllowed " + key + ", 이용할 수 없는 " + key + "입니다";
                // ex)gamer_id, nickname, inDate
                if (key == "gamer_id" || key == "nickname" || key == "inDate")
                {
                    check = true;
                    break;
                }
                // Keys starting with an underscore are rejected. The next check uses
                // char.IsNumber, which accepts any Unicode numeric character, not only 0 to 9.
                if (key[0] == '_')
                {
                    check = true;
                    break;
                }
                if (char.IsNumber(key[0]))
                {
                    check = true;
                    break;
                }
                // Keys are compared upper-cased, so "score" after "Score" is a duplicate. The
                // message then names the later key, as in "Duplicated param key : score(SCORE)".
                if (hash.Add(key.ToUpper()) == false)
                {
                    message = "Duplicated param key : " + key + "(" + key.ToUpper() + ")";
                    check = true;
                    break;
                }
            }

            if (check)
            {
                BackendReturnObject bro = new BackendReturnObject();
                bro.SetErrorCode("MethodNotAllowedParameterException");
                bro.SetStatusCode("405");
                bro.SetMessage(message);
                // The error Task carries the unformatted path constant rather than url, and the
                // Param never reaches POST.
                return BackendConnecter.GetInstance.CreateErrorTask(ServerInfo.PATH_C253DD62, ApiType.InsertLogV2, bro);
            }

            return BackendConnecter.GetInstance.POST<SortedList>(url, ApiType.InsertLogV2, param.GetValue());
        }

        public BackendReturnObject InsertLogV2(string logType, Param param)
        {
            return BackendLogV2RequestAsync(logType, param, 90).Result;
        }

        public async void InsertLogV2(string logType, Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject result = await BackendLogV2RequestAsync(logType, param, 90).ConfigureAwait(false);
            Backend.SendQueue(callback, result);
        }

        public BackendReturnObject InsertLogV2(string logType, Param param, int expirationDays)
        {
            return BackendLogV2RequestAsync(logType, param, expirationDays).Result;
        }

        public async void InsertLogV2(string logType, Param param, int expirationDays, Backend.BackendCallback callback)
        {
            BackendReturnObject result = await BackendLogV2RequestAsync(logType, param, expirationDays).ConfigureAwait(false);
            Backend.SendQueue(callback, result);
        }
    }
}
