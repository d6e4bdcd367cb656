/*
 * Sends union-ranking requests to the server. Each method fills a StringOfUnionRank path template
 * with a rank uuid or a lowercased CreateType name, then sends it through the HttpRequestService
 * singleton with a KeyOfUnionRank authorization key. When a required uuid is null or empty, no
 * request is sent; BadRequestResult instead builds a 400 result locally. The constructor stores
 * the UserRank and GuildRank singletons in public fields.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Text;
using BackEnd.Util;

namespace BackEnd.Game.Rank
{
    public class UnionRank : Singleton<UnionRank>
    {
        /// <summary>
        /// Member names go into URLs lowercased, so User becomes "user" and Guild becomes "guild";
        /// renaming a member changes the request path.
        /// </summary>
        internal enum CreateType
        {
            User = 0,
            Guild = 1
        }

        public UserRank User;
        public GuildRank Guild;

        public UnionRank()
        {
            User = Singleton<UserRank>.GetInstance;
            Guild = Singleton<GuildRank>.GetInstance;
        }

        internal Task<BackendReturnObject> InformationOfReportedUser(CreateType type)
        {
            // No uuid is needed here, so there is no validation; for example, Guild fills the
            // template with "guild".
            return Singleton<HttpRequestService>.GetInstance.GET(string.Format(StringOfUnionRank.reportedUser, type.ToString().ToLower()), KeyOfUnionRank.getRankAuthorization);
        }

        internal Task<BackendReturnObject> CountOfCurrentGuildScore(string uuid, int limit, int offset)
        {
            if (String.IsNullOrEmpty(uuid))
            {
                return BadRequestResult(StringOfUnionRank.uuidForRankCount, KeyOfUnionRank.currentCountOfGuildScore);
            }


            StringBuilder endPoint = new StringBuilder(StringOfUnionRank.uuidForRankCount);
            endPoint.Append(uuid);

            // Limit is clamped to 1..50: 75 becomes 50, while 0 or -3 become 10. Negative offsets
            // become 0. With uuid "abc", limit 75 and offset -1, the path ends
            // "abc?limit=50&offset=0".
            if (limit > 50) limit = 50;
            else if (limit <= 0) limit = 10;

            if (offset < 0) offset = 0;
            endPoint.Append("?limit=").Append(limit);
            endPoint.Append("&offset=").Append(offset);

            return Singleton<HttpRequestService>.GetInstance.GET($"{endPoint}", KeyOfUnionRank.currentCountOfGuildScore);
        }

        internal Task<BackendReturnObject> DetailOfDistributedRankingFile(string uuid, CreateType type, long index)
        {
            // The key is picked before validation, so even the 400 result is reported under the
            // key that matches the type.
            var key = KeyOfUnionRank.userDetailOfDistributedRankingFile;
            if (type == CreateType.Guild)
            {
                key = KeyOfUnionRank.guildDetailOfDistributedRankingFile;
            }

            if (string.IsNullOrEmpty(uuid))
            {
                return BadRequestResult(StringOfUnionRank.detailOfRankingFile, key);
            }
            else
            {
                return Singleton<HttpRequestService>.GetInstance.GET($"{string.Format(StringOfUnionRank.detailOfRankingFile, uuid, type.ToString().ToLower(), index)}", key);
            }
        }

        internal Task<BackendReturnObject> IncreaseOfViews(string uuid, STypeAuthenticationKey type, Param param)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                // The caller supplies the authentication key, and it is passed through unchanged
                // on both the error and request paths.
                return BadRequestResult(StringOfUnionRank.increaseViews, type);
            }
            else
            {
                // The caller's Param is nested under "rankData", so the POST body has the caller's
                // fields one level down, not at the top level.
                Param rankParam = new Param();
                rankParam.Add("rankData", param);

                return Singleton<HttpRequestService>.GetInstance.POST<SortedList>(
                    string.Format(StringOfUnionRank.increaseViews, uuid),
                    type,
                    rankParam.GetValue()
                );
            }
        }

        internal Task<BackendReturnObject> PresetUpdate(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                return BadRequestResult(StringOfUnionRank.presetUpdate, KeyOfUnionRank.presetUpdate);
            }
            else
            {
                return Singleton<HttpRequestService>.GetInstance.GET(string.Format(StringOfUnionRank.presetUpdate, uuid), KeyOfUnionRank.presetUpdate);
            }
        }

        #region validation Exception
        /// <summary>
        /// Builds a failed result without contacting the server: error code ValidationException,
        /// status 400, and a fixed message naming rankUuid. The key argument here is the
        /// unformatted path template.
        /// </summary>
        internal Task<BackendReturnObject> BadRequestResult(string key, STypeAuthenticationKey type)
        {
            BackendReturnObject reuslt = new BackendReturnObject();
            reuslt.SetErrorCode("ValidationException");
            reuslt.SetMessage("rankUuid is null or empty");
            reuslt.SetStatusCode(400);

            return Singleton<HttpRequestService>.GetInstance.SendBackendAsync(key, type, reuslt);
        }

        /// <summary>
        /// userIndate가 null or empty
        /// </summary>
        internal Task<BackendReturnObject> UserIndateBadRequestResult(string key, STypeAuthenticationKey type)
        {
            BackendReturnObject reuslt = new BackendReturnObject();
            reuslt.SetErrorCode("ValidationException");
            reuslt.SetMessage("userIndate is null or empty");
            reuslt.SetStatusCode(400);

            return Singleton<HttpRequestService>.GetInstance.SendBackendAsync(key, type, reuslt);
        }

        /// <summary>
        /// Same flow as BadRequestResult; only the message differs and names guildIndate.
        /// </summary>
        internal Task<BackendReturnObject> GuildBadRequestResult(string key, STypeAuthenticationKey type)
        {
            BackendReturnObject reuslt = new BackendReturnObject();
            reuslt.SetErrorCode("ValidationException");
            reuslt.SetMessage("guildIndate is null or empty");
            reuslt.SetStatusCode(400);

            return Singleton<HttpRequestService>.GetInstance.SendBackendAsync(key, type, reuslt);
        }
        #endregion
    }
}
