/*
 * Guild operations are exposed as thin wrappers that each build a URL and, when needed, a Param
 * body, then pass them to the shared HttpApi singleton. Most operations follow the same three-part
 * pattern. A private method starts the request and returns its pending Task. A public blocking
 * overload waits on that task's Result. A public async void overload awaits the same task and
 * hands the outcome to Backend.Callback. Paging arguments use 0 and an empty string to mean "not
 * given", and the URL builders leave those keys out.
 */
using BackEnd.GlobalSupport;
using BackEnd.Util;

namespace BackEnd.Game.Guild
{
    /// <summary>
    /// The class keeps no fields, so the single instance from Singleton&lt;BGuild&gt; carries no
    /// state between calls. Requests go out through Singleton&lt;HttpApi&gt;.GetInstance with one
    /// GuildConstValue entry per operation, which is passed alongside the URL.
    /// </summary>
    public class BGuild : Singleton<BGuild>
    {
        #region 이사장 기능
        
        public BackendReturnObject SetRegistrationValueV3(bool immediateFlag)
        {
            // Result blocks the calling thread until the request finishes. If the task faults, the
            // error arrives here wrapped in an AggregateException. Every other blocking overload
            // in the class follows this same shape.
            return SetRegistrationValueV3Async(immediateFlag).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> SetRegistrationValueV3Async(bool immediateFlag)
        {
            Param param = new Param();
            // The flag travels as a boolean field named immediateRegistration in the PUT body.
            // This is the only operation in its region that sends a body built from a plain
            // argument.
            param.Add("immediateRegistration", immediateFlag);
            
            string url = GuildUrl.SET_REGISTRATION_VALUE_V3;
            return Singleton<HttpApi>.GetInstance.PUT(url, GuildConstValue.SET_REGISTRATION_VALUE_V3, param.GetValue());
        }
        
        /// <summary>
        /// Because the method is async void, it returns to the caller at the first await, so the
        /// caller cannot await it or catch its exceptions. The result reaches the caller only
        /// through the callback. ConfigureAwait(false) lets the continuation, and therefore the
        /// callback invocation, run on a thread-pool thread rather than the caller's context. This
        /// holds for every callback overload in the class.
        /// </summary>
        public async void SetRegistrationValueV3(bool immediateFlag, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SetRegistrationValueV3Async(immediateFlag).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject NominateMasterV3(string gamerIndate)
        {
            return NominateMasterV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> NominateMasterV3Async(string gamerIndate)
        {
            // The member's gamerIndate is appended directly to the route, and the PUT carries a
            // null body, so the URL alone identifies the target.
            string url = GuildUrl.NOMINATE_MASTER_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.PUT(url, GuildConstValue.NOMINATE_MASTER_V3, null);
        }

        public async void NominateMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await NominateMasterV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject NominateViceMasterV3(string gamerIndate)
        {
            return NominateViceMasterV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> NominateViceMasterV3Async(string gamerIndate)
        {
            // This has the same shape as the master nomination but uses the vice-master route and
            // its own GuildConstValue entry.
            string url = GuildUrl.NOMINATE_VICE_MASTER_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.PUT(url, GuildConstValue.NOMINATE_VICE_MASTER_V3, null);
        }

        public async void NominateViceMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await NominateViceMasterV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ReleaseViceMasterV3(string gamerIndate)
        {
            return ReleaseViceMasterV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ReleaseViceMasterV3Async(string gamerIndate)
        {
            // Removing the role is a DELETE on the gamerIndate-suffixed path with no body, unlike
            // nomination, which uses PUT.
            string url = GuildUrl.RELEASE_VICE_MASTER_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.DELETE(url, GuildConstValue.RELEASE_VICE_MASTER_V3);
        }

        public async void ReleaseViceMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ReleaseViceMasterV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject UseGoodsV3(goodsType type, int amount)
        {
            return UseGoodsV3Async(type, amount).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> UseGoodsV3Async(goodsType type, int amount)
        {
            Param param = new Param();
            // goodsType is sent as its enum member name in lower case, so a member named Goods1
            // would go out as goods1. Renaming an enum member therefore changes the value on the
            // wire.
            param.Add("goodsType", type.ToString().ToLower());
            param.Add("amount", amount);
            // The type value "use" is what separates spending from donating.
            // ContributeGoodsV3Async posts to the same CHANGE_GOODS_V3 route with "donate"
            // instead.
            param.Add("type", "use");
            
            // The POST is typed with SortedList, and its body is the Param's collected values.
            return Singleton<HttpApi>.GetInstance.POST<System.Collections.SortedList>(GuildUrl.CHANGE_GOODS_V3, GuildConstValue.USE_GOODS_V3, param.GetValue());
        }

        public async void UseGoodsV3(goodsType type, int amount, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UseGoodsV3Async(type, amount).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }


        public BackendReturnObject UseGoodsV4(goodsType type, int amount)
        {
            return UseGoodsV4Async(type, amount).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> UseGoodsV4Async(goodsType type, int amount)
        {
            Param param = new Param();
            // The body is identical to the one in UseGoodsV3Async; only the route and
            // GuildConstValue entry differ. A payload change must be made in both methods to keep
            // them in step.
            param.Add("goodsType", type.ToString().ToLower());
            param.Add("amount", amount);
            param.Add("type", "use");
            
            return Singleton<HttpApi>.GetInstance.POST<System.Collections.SortedList>(GuildUrl.CHANGE_GOODS_V4, GuildConstValue.USE_GOODS_V4, param.GetValue());
        }

        public async void UseGoodsV4(goodsType type, int amount, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UseGoodsV4Async(type, amount).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        
        //국적 변경
        public BackendReturnObject UpdateCountryCodeV3(CountryCode code)
        {
            return UpdateCountryCodeV3Async(code).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> UpdateCountryCodeV3Async(CountryCode code)
        {
            // The CountryCode enum value is converted to its string form through the
            // CountryCodeFormat lookup and appended to the path. The PUT sends no body.
            string url = GuildUrl.UPDATE_COUNTRY_CODE_V3 + CountryCodeLibrary.CountryCodeFormat[code];
            return Singleton<HttpApi>.GetInstance.PUT(url, GuildConstValue.UPDATE_COUNTRY_CODE_V3, null);
        }

        public async void UpdateCountryCodeV3(CountryCode code, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await UpdateCountryCodeV3Async(code).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        
        public BackendReturnObject GetApplicantsV3()
        {
            // Passing 0 for both limit and offset means neither key is written, so the request URL
            // carries no query string.
            return GetApplicantsV3(0, 0);
        }

        public BackendReturnObject GetApplicantsV3(int limit)
        {
            // Passing offset 0 leaves only limit in the query, and only when limit is positive.
            return GetApplicantsV3(limit, 0);
        }

        public BackendReturnObject GetApplicantsV3(int limit, int offset)
        {
            return GetApplicantsV3Async(limit, offset).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetApplicantsV3Async(int limit, int offset)
        {
            string url = GuildUrl.GET_APPLICANTS_V3;

            // Values of zero or below count as absent. For example, offset 20 with limit 10 gives
            // ?offset=20&limit=10, offset 0 with limit 10 gives ?limit=10, offset 20 with limit 0
            // gives ?offset=20, and both at 0 leave the URL bare. The branching ensures "?" is
            // written once and "&" appears only before a second key.
            if (offset > 0)
            {
                url += "?" + "offset=" + offset;

                if (limit > 0)
                    url += "&" + "limit=" + limit;
            }
            else if (limit > 0)
            {
                url += "?" + "limit=" + limit;
            }

            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_APPLICANTS_V3);
        }

        public async void GetApplicantsV3(Backend.BackendCallback callback)
        {
            // This matches the parameterless blocking overload by sending no paging keys.
            BackendReturnObject bro = await GetApplicantsV3Async(0,0).ConfigureAwait(false);
            Backend.Callback(callback,bro);
        }
        
        public async void GetApplicantsV3(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetApplicantsV3Async(limit, 0).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetApplicantsV3(int limit, int offset, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetApplicantsV3Async(limit, offset).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ApproveApplicantV3(string gamerIndate)
        {
            return ApproveApplicantV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ApproveApplicantV3Async(string gamerIndate)
        {
            // Approval is a PUT on the applicant's gamerIndate path with a null body.
            string url = GuildUrl.APPROVE_APPLICANT_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.PUT(url, GuildConstValue.APPROVE_APPLICANT_V3, null);
        }

        public async void ApproveApplicantV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ApproveApplicantV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject RejectApplicantV3(string gamerIndate)
        {
            return RejectApplicantV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> RejectApplicantV3Async(string gamerIndate)
        {
            // Rejection uses DELETE on its own route for the same kind of gamerIndate, where
            // approval uses PUT.
            string url = GuildUrl.REJECT_APPLICANT_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.DELETE(url, GuildConstValue.REJECT_APPLICANT_V3);
        }

        public async void RejectApplicantV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await RejectApplicantV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ExpelMemberV3(string gamerIndate)
        {
            return ExpelMemberV3Async(gamerIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ExpelMemberV3Async(string gamerIndate)
        {
            // Expulsion is a DELETE keyed by the member's gamerIndate and sends no body.
            string url = GuildUrl.EXPEL_MEMBER_V3 + gamerIndate;
            return Singleton<HttpApi>.GetInstance.DELETE(url, GuildConstValue.EXPEL_MEMBER_V3);
        }

        public async void ExpelMemberV3(string gamerIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ExpelMemberV3Async(gamerIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        #endregion
        
        #region 공용 기능
        
        /// <summary>
        /// The method writes guildName, goodsCount and the formatted country code into the Param it
        /// receives, so a caller's Param comes back holding these keys. Any fields the caller added
        /// earlier travel in the same POST body. A null param throws NullReferenceException at the
        /// first Add. When countryCode is omitted it is NONE, which is still looked up in
        /// CountryCodeFormat and sent as _countryCode.
        /// </summary>
        private System.Threading.Tasks.Task<BackendReturnObject> CreateGuildV3Async(string guildName, int goodsCount, Param param, CountryCode countryCode = CountryCode.NONE)
        {
            param.Add("guildName", guildName);
            param.Add("goodsCount", goodsCount);
            param.Add("_countryCode", CountryCodeLibrary.CountryCodeFormat[countryCode]);
            return Singleton<HttpApi>.GetInstance.POST<System.Collections.SortedList>(GuildUrl.CREATE_GUILD_V3, GuildConstValue.CREATE_GUILD_V3, param.GetValue());
        }

        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount)
        {
            // Overloads without a Param start from a fresh one, so only the three fields added by
            // the helper are sent.
            return CreateGuildV3Async(guildName, goodsCount, new Param()).Result;
        }

        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, Param param)
        {
            // Here the caller's Param is extended in place, so passing the same instance to a
            // later call sends these keys again.
            return CreateGuildV3Async(guildName, goodsCount, param).Result;
        }

        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, CountryCode countryCode)
        {
            return CreateGuildV3Async(guildName, goodsCount, new Param(), countryCode).Result;
        }

        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, Param param, CountryCode countryCode)
        {
            return CreateGuildV3Async(guildName, goodsCount, param, countryCode).Result;
        }

        public async void CreateGuildV3(string guildName, int goodsCount, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await CreateGuildV3Async(guildName, goodsCount, new Param()).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void CreateGuildV3(string guildName, int goodsCount, CountryCode countryCode, Backend.BackendCallback callback)
        {
            // This overload has no Param, so a fresh one is used, as in the blocking overloads.
            BackendReturnObject bro = await CreateGuildV3Async(guildName, goodsCount, new Param(), countryCode).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void CreateGuildV3(string guildName, int goodsCount, Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await CreateGuildV3Async(guildName, goodsCount, param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void CreateGuildV3(string guildName, int goodsCount, Param param, CountryCode countryCode, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await CreateGuildV3Async(guildName, goodsCount, param, countryCode).ConfigureAwait(false);
            Backend.Callback(callback,bro);
        }

        public BackendReturnObject GetGuildInfoV3(string guildIndate)
        {
            return GetGuildInfoV3Async(guildIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetGuildInfoV3Async(string guildIndate)
        {
            // The guild's guildIndate is appended to the route as given, and the request is a GET
            // with no query.
            string url = GuildUrl.GET_GUILD_INFO_V3 + guildIndate;
            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_GUILD_INFO_V3);
        }

        public async void GetGuildInfoV3(string guildIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildInfoV3Async(guildIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetMyGuildInfoV3()
        {
            return GetMyGuildInfoV3Async().Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetMyGuildInfoV3Async()
        {
            // The route is fixed and takes no identifier, so the URL is the same on every call.
            return Singleton<HttpApi>.GetInstance.GET(GuildUrl.GET_MY_GUILD_INFO_V3, GuildConstValue.GET_MY_GUILD_INFO_V3);
        }

        public async void GetMyGuildInfoV3(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyGuildInfoV3Async().ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetGuildListV3(int limit, string firstKey)
        {
            return GetGuildListV3Async(limit, firstKey).Result;
        }

        public BackendReturnObject GetGuildListV3()
        {
            // An empty string for firstKey and 0 for limit both count as absent, so this sends the
            // route without a query.
            return GetGuildListV3(0, string.Empty);
        }

        public BackendReturnObject GetGuildListV3(string firstKey)
        {
            return GetGuildListV3(0, firstKey);
        }

        public BackendReturnObject GetGuildListV3(int limit)
        {
            return GetGuildListV3(limit, string.Empty);
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetGuildListV3Async(int limit, string firstKey)
        {
            string url = GuildUrl.GET_GUILD_LIST_V3;

            // firstKey plays the role that offset has in GetApplicantsV3Async. IsNullOrEmpty
            // treats null and empty alike. For example, firstKey "k1" with limit 5 gives
            // ?firstKey=k1&limit=5, and no key with limit 5 gives ?limit=5. firstKey is
            // concatenated without escaping, so the value must already be usable in a URL.
            if (!string.IsNullOrEmpty(firstKey))
            {
                url += "?" + "firstKey=" + firstKey;
                
                if (limit > 0)
                    url += "&" + "limit=" + limit;
            }
            else if (limit > 0)
            {
                url += "?" + "limit=" + limit;
            }
            
            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_GUILD_LIST_V3);
        }

        public async void GetGuildListV3(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildListV3Async(0, string.Empty).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetGuildListV3(int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildListV3Async(limit, string.Empty).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetGuildListV3(string firstKey, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildListV3Async(0, firstKey).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetGuildListV3(int limit, string firstKey, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildListV3Async(limit, firstKey).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        private System.Threading.Tasks.Task<BackendReturnObject> RandomInfo(Param param)
        {
            // The output of Param.GetQuery() is inserted into the RANDOM_INFO_V3 template through
            // string.Format, so these parameters ride in the URL rather than in a body. Every
            // GetRandomGuildInfoV3 overload funnels through here.
            return Singleton<HttpApi>.GetInstance.GET(string.Format(GuildUrl.RANDOM_INFO_V3, param.GetQuery()), GuildConstValue.RANDOM_INFO_V3);
        }
        
        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public BackendReturnObject GetRandomGuildInfoV3(int limit)
        {
            // limit is clamped to the range 1 to 100: 0 or -3 becomes 1, 250 becomes 100, and 40
            // stays 40.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;
                
            Param param = new Param();
            param.Add("limit", limit);

            // This blocks on the shared RandomInfo task in the same way as the other synchronous
            // wrappers.
            return RandomInfo(param).Result;
        }
        
        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public BackendReturnObject GetRandomGuildInfoV3(string metaKey, int value, int gap, int limit)
        {
            //limit 범위가 넘어가있다면 기본값으로 셋팅한다.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;

            // A gap of zero or below is sent as 0, so -5 goes out as 0.
            if (gap <= 0)
                gap = 0;

            Param param = new Param();
            // The four keys are read by GetQuery inside RandomInfo to form the query text.
            param.Add("meta", metaKey);
            param.Add("value", value);
            param.Add("gap", gap);
            param.Add("limit", limit);

            return RandomInfo(param).Result;
        }
        
        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public BackendReturnObject GetRandomGuildInfoV3(string metaKey, long value, long gap, int limit)
        {
            //limit 범위가 넘어가있다면 기본값으로 셋팅한다.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;

            // This overload differs from the int version only in the numeric type of value and gap
            // handed to Param.
            if (gap <= 0)
                gap = 0;

            Param param = new Param();
            param.Add("meta", metaKey);
            param.Add("value", value);
            param.Add("gap", gap);
            param.Add("limit", limit);

            return RandomInfo(param).Result;
        }
        
        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public async void GetRandomGuildInfoV3(int limit, Backend.BackendCallback callback)
        {
            // limit goes through the same 1-to-100 clamp as the blocking overloads before the
            // request is built.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;
            
            Param param = new Param();
            param.Add("limit", limit);

            BackendReturnObject bro = await RandomInfo(param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        
        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public async void GetRandomGuildInfoV3(string metaKey, int value, int gap, int limit, Backend.BackendCallback callback)
        {
            //limit 범위가 넘어가있다면 기본값으로 셋팅한다.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;

            // Only limit is clamped in this overload before the four keys are added.
            Param param = new Param();
            param.Add("meta", metaKey);
            param.Add("value", value);
            param.Add("gap", gap);
            param.Add("limit", limit);

            BackendReturnObject bro = await RandomInfo(param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        [System.Obsolete("GetRandomGuildInfoV3 is deprecated, please use RandomInfo function instead.(This function will be removed in SDK-6.0.0 version.)")]
        public async void GetRandomGuildInfoV3(string metaKey, long value, long gap, int limit, Backend.BackendCallback callback)
        {
            //limit 범위가 넘어가있다면 기본값으로 셋팅한다.
            if (limit <= 0)
                limit = 1;
            else if (limit > 100)
                limit = 100;

            // The long-typed fields are added as given, after the same limit clamp.
            Param param = new Param();
            param.Add("meta", metaKey);
            param.Add("value", value);
            param.Add("gap", gap);
            param.Add("limit", limit);

            BackendReturnObject bro = await RandomInfo(param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ApplyGuildV3(string guildIndate)
        {
            return ApplyGuildV3Async(guildIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ApplyGuildV3Async(string guildIndate)
        {
            string url = GuildUrl.APPLY_GUILD_V3 + guildIndate;
            // The POST carries no body, so the guildIndate in the path is all the request sends.
            return Singleton<HttpApi>.GetInstance.POST(url, GuildConstValue.APPLY_GUILD_V3);
        }

        public async void ApplyGuildV3(string guildIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ApplyGuildV3Async(guildIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject WithdrawGuildV3()
        {
            return WithdrawGuildV3Async().Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> WithdrawGuildV3Async()
        {
            // The route is fixed and needs no argument. The DELETE carries no body.
            return Singleton<HttpApi>.GetInstance.DELETE(GuildUrl.WITHDRAW_GUILD_V3, GuildConstValue.WITHDRAW_GUILD_V3);
        }

        public async void WithdrawGuildV3(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await WithdrawGuildV3Async().ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetGuildMemberListV3(string guildIndate, int limit, string firstKey)
        {
            // Page arguments are handled as in GetGuildListV3, with the guild's guildIndate as an
            // extra required argument.
            return GetGuildMemberListV3Async(guildIndate, limit, firstKey).Result;
        }

        public BackendReturnObject GetGuildMemberListV3(string guildIndate)
        {
            return GetGuildMemberListV3(guildIndate, 0, string.Empty);
        }

        public BackendReturnObject GetGuildMemberListV3(string guildIndate, string firstKey)
        {
            return GetGuildMemberListV3(guildIndate, 0, firstKey);
        }
        
        public BackendReturnObject GetGuildMemberListV3(string guildIndate, int limit)
        {
            return GetGuildMemberListV3(guildIndate, limit, string.Empty);
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetGuildMemberListV3Async(string guildIndate, int limit, string firstKey)
        {
            // The path is the route, then guildIndate, then "/member". For example, guildIndate
            // "g1" with limit 10 gives the route followed by g1/member?limit=10.
            string url = GuildUrl.GET_GUILD_MEMBER_LIST_V3 + guildIndate + "/" + "member";

            // The query logic is the same as in GetGuildListV3Async: firstKey first, then limit,
            // and only positive limits are written.
            if (!string.IsNullOrEmpty(firstKey))
            {
                url += "?" + "firstKey=" + firstKey;
                
                if (limit > 0)
                    url += "&" + "limit=" + limit;
            }
            else if (limit > 0)
            {
                url += "?" + "limit=" + limit;
            }
            
            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_GUILD_MEMBER_LIST_V3);
        }
        
        public async void GetGuildMemberListV3(string guildIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildMemberListV3Async(guildIndate, 0, string.Empty).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetGuildMemberListV3(string guildIndate, string firstKey, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildMemberListV3Async(guildIndate, 0, firstKey).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        
        public async void GetGuildMemberListV3(string guildIndate, int limit, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildMemberListV3Async(guildIndate, limit, string.Empty).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public async void GetGuildMemberListV3(string guildIndate, int limit, string firstKey, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildMemberListV3Async(guildIndate, limit, firstKey).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ModifyGuildV3(Param param)
        {
            return ModifyGuildV3Async(param).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ModifyGuildV3Async(Param param)
        {
            // The caller's Param values become the PUT body unchanged, so which fields are
            // modified depends entirely on what the caller added. A null param throws at GetValue.
            return Singleton<HttpApi>.GetInstance.PUT(GuildUrl.MODIFY_GUILD_V3, GuildConstValue.MODIFY_GUILD_V3, param.GetValue());
        }

        public async void ModifyGuildV3(Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ModifyGuildV3Async(param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }


        public BackendReturnObject ModifyGuildV4(Param param)
        {
            return ModifyGuildV4Async(param).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ModifyGuildV4Async(Param param)
        {
            // This is the same call as ModifyGuildV3Async apart from the MODIFY_GUILD_V4 route and
            // its GuildConstValue entry.
            return Singleton<HttpApi>.GetInstance.PUT(GuildUrl.MODIFY_GUILD_V4, GuildConstValue.MODIFY_GUILD_V4, param.GetValue());
        }

        public async void ModifyGuildV4(Param param, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ModifyGuildV4Async(param).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetGuildGoodsByIndateV3(string guildIndate)
        {
            return GetGuildGoodsByIndateV3Async(guildIndate).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetGuildGoodsByIndateV3Async(string guildIndate)
        {
            // guildIndate is appended to the route, and the request is a GET with no query.
            string url = GuildUrl.GET_GUILD_GOODS_BY_INDATE_V3 + guildIndate;
            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_GUILD_GOODS_BY_INDATE_V3);
        }

        public async void GetGuildGoodsByIndateV3(string guildIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildGoodsByIndateV3Async(guildIndate).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ContributeGoodsV3(goodsType type, int amount)
        {
            return ContributeGoodsV3Async(type, amount).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ContributeGoodsV3Async(goodsType type, int amount)
        {
            Param param = new Param();
            param.Add("goodsType", type.ToString().ToLower());
            param.Add("amount", amount);
            // The value "donate" is the only field that differs from the spending body in
            // UseGoodsV3Async; both post to CHANGE_GOODS_V3.
            param.Add("type", "donate");

            // The contribution uses GuildConstValue.CONTRIBUTE_GOODS, which carries no route
            // suffix in its name.
            return Singleton<HttpApi>.GetInstance.POST<System.Collections.SortedList>(GuildUrl.CHANGE_GOODS_V3, GuildConstValue.CONTRIBUTE_GOODS, param.GetValue());
        }

        public async void ContributeGoodsV3(goodsType type, int amount, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ContributeGoodsV3Async(type, amount).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject ContributeGoodsV4(goodsType type, int amount)
        {
            return ContributeGoodsV4Async(type, amount).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> ContributeGoodsV4Async(goodsType type, int amount)
        {
            Param param = new Param();
            param.Add("goodsType", type.ToString().ToLower());
            param.Add("amount", amount);
            param.Add("type", "donate");

            // Unlike the use pair, the V3 and V4 contributions share the same
            // GuildConstValue.CONTRIBUTE_GOODS entry; only the route changes to CHANGE_GOODS_V4.
            return Singleton<HttpApi>.GetInstance.POST<System.Collections.SortedList>(GuildUrl.CHANGE_GOODS_V4, GuildConstValue.CONTRIBUTE_GOODS, param.GetValue());
        }

        public async void ContributeGoodsV4(goodsType type, int amount, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await ContributeGoodsV4Async(type, amount).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetGuildIndateByGuildNameV3(string guildName)
        {
            return GetGuildIndateByGuildNameV3Async(guildName).Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetGuildIndateByGuildNameV3Async(string guildName)
        {
            // The guild name is escaped before it goes into the path.
            string url = GuildUrl.GET_GUILD_INDATE_BY_GUILD_NAME_V3 + System.Uri.EscapeDataString(guildName);
            // EscapeDataString turns a name like "A B" into "A%20B" and "/" into "%2F", so the
            // name stays one path segment. A null name makes EscapeDataString throw
            // ArgumentNullException before any request is made.
            return Singleton<HttpApi>.GetInstance.GET(url, GuildConstValue.GET_GUILD_INDATE_BY_GUILD_NAME_V3);
        }

        public async void GetGuildIndateByGuildNameV3(string guildName, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetGuildIndateByGuildNameV3Async(guildName).ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }

        public BackendReturnObject GetMyGuildGoodsV3()
        {
            return GetMyGuildGoodsV3Async().Result;
        }

        private System.Threading.Tasks.Task<BackendReturnObject> GetMyGuildGoodsV3Async()
        {
            // The route is fixed and takes no argument or query, and the request is a plain GET.
            return Singleton<HttpApi>.GetInstance.GET(GuildUrl.GET_MY_GUILD_GOODS_V3, GuildConstValue.GET_MY_GUILD_GOODS_V3);
        }

        public async void GetMyGuildGoodsV3(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetMyGuildGoodsV3Async().ConfigureAwait(false);
            Backend.Callback(callback, bro);
        }
        #endregion
    }
}
