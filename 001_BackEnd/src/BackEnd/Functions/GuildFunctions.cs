using System;
using System.Collections;
using Api;
using ApiRequests;
using BackEnd.GlobalSupport;
using BackEnd.Utils;
using BackendRequests;
using CountryCodes;
using RequestBuilders;

namespace BackEnd.Functions
{
    /// <summary>
    /// The guild engine behind Backend.Guild (BGuild): builds each guild request from its
    /// EndpointRegistry entry and sends it blocking (SendRequest) or with a callback
    /// (SendRequestAsync). A request that cannot be built is sent as its error request, so the
    /// caller gets the failure as a result either way.
    /// </summary>
    public class GuildFunctions : Singleton<GuildFunctions>
    {
        /// <summary>
        /// These add no members; each gives one kind of guild result its own type for Send&lt;T&gt;
        /// and the matching callback.
        /// </summary>
        public class BackendGuildReturnObject : BackendReturnObject { }
        public class BackendGuildListReturnObject : BackendReturnObject { }
        public class BackendGuildMemberListReturnObject : BackendReturnObject { }
        public class BackendGuildJoinRequestReturnObject : BackendReturnObject { }
        public class BackendGuildGoodsReturnObject : BackendReturnObject { }
        public class BackendGuildInDateReturnObject : BackendReturnObject { }

        /// <summary>
        /// Blocking form: returns the result object, also when the request is an error request
        /// built below.
        /// </summary>
        private static T Send<T>(SignedRequest request) where T : BackendReturnObject, new()
        {
            return Backend.GetRequestSender().SendRequest<T>(request, true);
        }

        private static void Send<T>(SignedRequest request, Backend.BackendCallback<T> callback) where T : BackendReturnObject, new()
        {
            Backend.GetRequestSender().SendRequestAsync<T>(request, callback, true);
        }

        /// <summary>The path form: args fill the entry's {n} placeholders; a missing indate is refused.</summary>
        private static SignedRequest PathRequest(ApiRequest api, string name, string value)
        {
            // A null or empty value never reaches the URL. The validation error request carries
            // the field name, so the caller sees which argument was missing.
            if (string.IsNullOrEmpty(value))
            {
                return RequestFactory.CreateValidationErrorRequest(api, name);
            }
            // The single value fills the entry's one placeholder.
            return RequestFactory.CreateAuthorizedRequest(api, new object[] { value });
        }

        private static SignedRequest BodyRequest(ApiRequest api, Param param)
        {
            // Building the body can throw, for example in param.GetValue(). The exception becomes
            // a 400 BadRequestException request, so guild calls report it as a result instead of
            // throwing.
            try
            {
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        #region Create
        /// <summary>
        /// The body is the caller's Param (copied) with guildName and goodsCount; isOpenGuild and the
        /// two-letter _countryCode are added only by the overloads that take them.
        /// </summary>
        private SignedRequest CreateGuildRequest(string guildName, int goodsCount, Param param, bool? isOpenGuild, CountryCode? countryCode)
        {
            ApiRequest api = EndpointRegistry.CreateGuildV4;
            try
            {
                // An empty name is refused before any body is built.
                if (string.IsNullOrEmpty(guildName))
                {
                    return RequestFactory.CreateValidationErrorRequest(api, "guildName");
                }
                // Keys are added to a clone, not to param, so the caller's Param does not pick up
                // guildName and goodsCount. A null param starts an empty body.
                Param body = param == null ? new Param() : (Param)param.Clone();
                body.Add("guildName", guildName);
                body.Add("goodsCount", goodsCount);
                // Options that are not given stay out of the body entirely; they are not sent as
                // false or empty.
                if (isOpenGuild.HasValue)
                {
                    body.Add("isOpenGuild", isOpenGuild.Value);
                }
                if (countryCode.HasValue)
                {
                    // The body takes the two-letter form. A lookup that fails here is caught below
                    // and returned as a 400 result.
                    body.Add("_countryCode", CountryCodeNames.Alpha2Codes[countryCode.Value]);
                }
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, body.GetValue(), null);
            }
            catch (Exception e)
            {
                // Any failure while building, including inside Param, becomes a
                // BadRequestException request, so CreateGuild does not throw for bad input.
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// Each overload passes null for what it does not take, which keeps that key out of the
        /// body.
        /// </summary>
        public BackendReturnObject CreateGuild(string guildName, int goodsCount) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, null, null, null));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, Param param) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, param, null, null));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, CountryCode countryCode) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, null, null, countryCode));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, Param param, CountryCode countryCode) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, param, null, countryCode));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, bool isOpenGuild) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, null, isOpenGuild, null));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, Param param, bool isOpenGuild) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, param, isOpenGuild, null));
        public BackendReturnObject CreateGuild(string guildName, int goodsCount, Param param, bool isOpenGuild, CountryCode countryCode) => Send<BackendReturnObject>(CreateGuildRequest(guildName, goodsCount, param, isOpenGuild, countryCode));

        public void CreateGuild(string guildName, int goodsCount, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, null, null, null), callback);
        public void CreateGuild(string guildName, int goodsCount, Param param, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, param, null, null), callback);
        public void CreateGuild(string guildName, int goodsCount, CountryCode countryCode, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, null, null, countryCode), callback);
        public void CreateGuild(string guildName, int goodsCount, Param param, CountryCode countryCode, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, param, null, countryCode), callback);
        public void CreateGuild(string guildName, int goodsCount, bool isOpenGuild, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, null, isOpenGuild, null), callback);
        public void CreateGuild(string guildName, int goodsCount, Param param, bool isOpenGuild, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, param, isOpenGuild, null), callback);
        public void CreateGuild(string guildName, int goodsCount, Param param, bool isOpenGuild, CountryCode countryCode, Backend.BackendCallback<BackendReturnObject> callback) => Send(CreateGuildRequest(guildName, goodsCount, param, isOpenGuild, countryCode), callback);
        #endregion

        #region Info
        public BackendGuildReturnObject GetGuildInfoV3(string guildIndate) => Send<BackendGuildReturnObject>(PathRequest(EndpointRegistry.GetGuildInfoV3, "guildIndate", guildIndate));
        public void GetGuildInfoV3(string guildIndate, Backend.BackendCallback<BackendGuildReturnObject> callback) => Send(PathRequest(EndpointRegistry.GetGuildInfoV3, "guildIndate", guildIndate), callback);
        public BackendGuildReturnObject GetGuildInfoV4(string guildIndate) => Send<BackendGuildReturnObject>(PathRequest(EndpointRegistry.GetGuildInfoV4, "guildIndate", guildIndate));
        public void GetGuildInfoV4(string guildIndate, Backend.BackendCallback<BackendGuildReturnObject> callback) => Send(PathRequest(EndpointRegistry.GetGuildInfoV4, "guildIndate", guildIndate), callback);

        /// <summary>
        /// Calls about the caller's own guild need no path arguments and pass null.
        /// </summary>
        public BackendGuildReturnObject GetMyGuildInfoV3() => Send<BackendGuildReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildInfoV3, null));
        public void GetMyGuildInfoV3(Backend.BackendCallback<BackendGuildReturnObject> callback) => Send(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildInfoV3, null), callback);
        public BackendGuildReturnObject GetMyGuildInfoV4() => Send<BackendGuildReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildInfoV4, null));
        public void GetMyGuildInfoV4(Backend.BackendCallback<BackendGuildReturnObject> callback) => Send(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildInfoV4, null), callback);

        /// <summary>
        /// A guild name may hold any character, so it goes into the path URL-encoded. With allGroup
        /// the name is looked up among every guild; without it, in the caller's group only.
        /// </summary>
        private SignedRequest GuildInDateRequest(string guildName, bool allGroup)
        {
            // allGroup picks the entry; the validation error below is built against whichever
            // entry was picked.
            ApiRequest api = allGroup ? EndpointRegistry.GetGuildInDateByGuildNameV3 : EndpointRegistry.GetGuildByGuildNameProperty;
            if (string.IsNullOrEmpty(guildName))
            {
                return RequestFactory.CreateValidationErrorRequest(api, "guildName");
            }
            return RequestFactory.CreateFormattedUrlRequest(api, new object[] { guildName });
        }

        public BackendGuildInDateReturnObject GetGuildInDateByGuildName(string guildName, bool allGroup) => Send<BackendGuildInDateReturnObject>(GuildInDateRequest(guildName, allGroup));
        public void GetGuildInDateByGuildName(string guildName, bool allGroup, Backend.BackendCallback<BackendGuildInDateReturnObject> callback) => Send(GuildInDateRequest(guildName, allGroup), callback);
        #endregion

        #region Lists
        /// <summary>A FirstKey with a key picks the paged entry, which carries the key URL-encoded.</summary>
        private static SignedRequest PagedRequest(ApiRequest first, ApiRequest paged, object[] head, int limit, FirstKey firstKey)
        {
            // Arguments go in placeholder order: the head values, then the key (only on the paged
            // entry), then limit last. For a member list with limit 10, the first page sends
            // {guildIndate, 10} and a later page sends {guildIndate, key, 10}.
            var args = new ArrayList(head);
            // A FirstKey holding an empty string counts as no key, so the first-page entry is
            // used.
            if (firstKey == null || string.IsNullOrEmpty(firstKey.FirstKeyString))
            {
                args.Add(limit);
                return RequestFactory.CreateFormattedUrlRequest(first, args.ToArray());
            }
            args.Add(firstKey.FirstKeyString);
            args.Add(limit);
            return RequestFactory.CreateFormattedUrlRequest(paged, args.ToArray());
        }

        /// <summary>
        /// Guild lists have no head values, only the key and limit.
        /// </summary>
        private static SignedRequest GuildListV3Request(int limit, FirstKey firstKey) => PagedRequest(EndpointRegistry.GetAllGuildListV3, EndpointRegistry.GetAllGuildListPaged, new object[0], limit, firstKey);
        private static SignedRequest GuildListV4Request(int limit, FirstKey firstKey) => PagedRequest(EndpointRegistry.GetGuildListV4, EndpointRegistry.GetGuildListPagedV4, new object[0], limit, firstKey);

        public BackendGuildListReturnObject GetAllGuildListV3(int limit, FirstKey firstKey) => Send<BackendGuildListReturnObject>(GuildListV3Request(limit, firstKey));
        public void GetAllGuildListV3(int limit, FirstKey firstKey, Backend.BackendCallback<BackendGuildListReturnObject> callback) => Send(GuildListV3Request(limit, firstKey), callback);

        /// <summary>
        /// Without arguments a page holds 10 guilds and starts at the first page.
        /// </summary>
        public BackendGuildListReturnObject GetAllGuildListV4() => GetAllGuildListV4(10, (FirstKey)null);
        public BackendGuildListReturnObject GetAllGuildListV4(int limit) => GetAllGuildListV4(limit, (FirstKey)null);
        public BackendGuildListReturnObject GetAllGuildListV4(int limit, FirstKey firstKey) => Send<BackendGuildListReturnObject>(GuildListV4Request(limit, firstKey));
        public void GetAllGuildListV4(Backend.BackendCallback<BackendGuildListReturnObject> callback) => GetAllGuildListV4(10, (FirstKey)null, callback);
        public void GetAllGuildListV4(int limit, Backend.BackendCallback<BackendGuildListReturnObject> callback) => GetAllGuildListV4(limit, (FirstKey)null, callback);
        public void GetAllGuildListV4(int limit, FirstKey firstKey, Backend.BackendCallback<BackendGuildListReturnObject> callback) => Send(GuildListV4Request(limit, firstKey), callback);

        private static SignedRequest MemberListRequest(string guildIndate, int limit, FirstKey firstKey)
        {
            // A missing indate is reported against the first-page entry, even when a key was
            // given.
            if (string.IsNullOrEmpty(guildIndate))
            {
                return RequestFactory.CreateValidationErrorRequest(EndpointRegistry.GetGuildMemberListV3, "guildIndate");
            }
            return PagedRequest(EndpointRegistry.GetGuildMemberListV3, EndpointRegistry.GetGuildMemberListPagedV3, new object[] { guildIndate }, limit, firstKey);
        }

        public BackendGuildMemberListReturnObject GetGuildMemberList(string guildIndate) => GetGuildMemberList(guildIndate, 10, (FirstKey)null);
        public BackendGuildMemberListReturnObject GetGuildMemberList(string guildIndate, int limit) => GetGuildMemberList(guildIndate, limit, (FirstKey)null);
        public BackendGuildMemberListReturnObject GetGuildMemberList(string guildIndate, int limit, FirstKey firstKey) => Send<BackendGuildMemberListReturnObject>(MemberListRequest(guildIndate, limit, firstKey));
        public void GetGuildMemberList(string guildIndate, Backend.BackendCallback<BackendGuildMemberListReturnObject> callback) => GetGuildMemberList(guildIndate, 10, (FirstKey)null, callback);
        public void GetGuildMemberList(string guildIndate, int limit, Backend.BackendCallback<BackendGuildMemberListReturnObject> callback) => GetGuildMemberList(guildIndate, limit, (FirstKey)null, callback);
        public void GetGuildMemberList(string guildIndate, int limit, FirstKey firstKey, Backend.BackendCallback<BackendGuildMemberListReturnObject> callback) => Send(MemberListRequest(guildIndate, limit, firstKey), callback);

        /// <summary>offset counts from the newest applicant.</summary>
        private static SignedRequest JoinRequestListRequest(int limit, int offset)
        {
            // offset comes before limit here, the reverse of the list requests; the order has to
            // match the entry's placeholders.
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetApplicantsV3, new object[] { offset, limit });
        }

        /// <summary>
        /// Defaults: 10 applicants, starting at the newest.
        /// </summary>
        public BackendGuildJoinRequestReturnObject GetGuildJoinRequestList() => GetGuildJoinRequestList(10, 0);
        public BackendGuildJoinRequestReturnObject GetGuildJoinRequestList(int limit) => GetGuildJoinRequestList(limit, 0);
        public BackendGuildJoinRequestReturnObject GetGuildJoinRequestList(int limit, int offset) => Send<BackendGuildJoinRequestReturnObject>(JoinRequestListRequest(limit, offset));
        public void GetGuildJoinRequestList(Backend.BackendCallback<BackendGuildJoinRequestReturnObject> callback) => GetGuildJoinRequestList(10, 0, callback);
        public void GetGuildJoinRequestList(int limit, Backend.BackendCallback<BackendGuildJoinRequestReturnObject> callback) => GetGuildJoinRequestList(limit, 0, callback);
        public void GetGuildJoinRequestList(int limit, int offset, Backend.BackendCallback<BackendGuildJoinRequestReturnObject> callback) => Send(JoinRequestListRequest(limit, offset), callback);
        #endregion

        #region Membership
        public BackendReturnObject RequestGuildJoin(string guildIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.ApplyGuildV3, "guildIndate", guildIndate));
        public void RequestGuildJoin(string guildIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.ApplyGuildV3, "guildIndate", guildIndate), callback);

        public BackendReturnObject WithdrawGuild() => Send<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.WithdrawGuild, null));
        public void WithdrawGuild(Backend.BackendCallback<BackendReturnObject> callback) => Send(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.WithdrawGuild, null), callback);

        /// <summary>
        /// Approve, decline and kick take the gamer's indate, not the guild's.
        /// </summary>
        public BackendReturnObject ApproveGuildJoinRequest(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.ApproveApplicantV3, "gamerIndate", gamerIndate));
        public void ApproveGuildJoinRequest(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.ApproveApplicantV3, "gamerIndate", gamerIndate), callback);
        public BackendReturnObject DeclineGuildJoinRequest(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.RejectApplicantV3, "gamerIndate", gamerIndate));
        public void DeclineGuildJoinRequest(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.RejectApplicantV3, "gamerIndate", gamerIndate), callback);
        public BackendReturnObject KickGuildMember(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.ExpelMemberV3, "gamerIndate", gamerIndate));
        public void KickGuildMember(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.ExpelMemberV3, "gamerIndate", gamerIndate), callback);

        /// <summary>With the flag set, join requests are accepted without the master's approval.</summary>
        private static SignedRequest AutoApproveRequest(bool immediate) => BodyRequest(EndpointRegistry.SetRegistrationValueV3, new Param().Add("immediateRegistration", immediate));

        public BackendReturnObject EnableAutoApproveGuildJoinRequest(bool immediate) => Send<BackendReturnObject>(AutoApproveRequest(immediate));
        public void EnableAutoApproveGuildJoinRequest(bool immediate, Backend.BackendCallback<BackendReturnObject> callback) => Send(AutoApproveRequest(immediate), callback);
        #endregion

        #region Master
        /// <summary>
        /// Master changes also take the gamer's indate; ClaimGuildMaster takes none.
        /// </summary>
        public BackendReturnObject ChangeGuildMaster(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.NominateMasterV3, "gamerIndate", gamerIndate));
        public void ChangeGuildMaster(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.NominateMasterV3, "gamerIndate", gamerIndate), callback);
        public BackendReturnObject ClaimGuildMaster() => Send<BackendReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.ClaimGuildMaster, null));
        public void ClaimGuildMaster(Backend.BackendCallback<BackendReturnObject> callback) => Send(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.ClaimGuildMaster, null), callback);
        public BackendReturnObject ChangeViceGuildMaster(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.NominateViceMasterV3, "gamerIndate", gamerIndate));
        public void ChangeViceGuildMaster(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.NominateViceMasterV3, "gamerIndate", gamerIndate), callback);
        public BackendReturnObject RemoveViceGuildMaster(string gamerIndate) => Send<BackendReturnObject>(PathRequest(EndpointRegistry.ReleaseViceMasterV3, "gamerIndate", gamerIndate));
        public void RemoveViceGuildMaster(string gamerIndate, Backend.BackendCallback<BackendReturnObject> callback) => Send(PathRequest(EndpointRegistry.ReleaseViceMasterV3, "gamerIndate", gamerIndate), callback);
        #endregion

        #region Update and goods
        /// <summary>"V3", "V4" or "V5" picks the modify entry; any other version is refused.</summary>
        private static SignedRequest UpdateGuildInfoRequest(Param param, string version)
        {
            ApiRequest api;
            switch (version)
            {
                case "V3": api = EndpointRegistry.ModifyGuildV3; break;
                case "V4": api = EndpointRegistry.ModifyGuildV4; break;
                case "V5": api = EndpointRegistry.ModifyGuildV5; break;
                // An unknown version has no entry of its own, so the error request uses the V5
                // entry. The version is checked before param, so a bad version is reported even
                // when param is also null.
                default: return RequestFactory.CreateErrorRequest(EndpointRegistry.ModifyGuildV5, 400, "ValidationException", "version " + version + " is not supported");
            }
            // A null param is refused rather than sent as an empty update.
            if (param == null)
            {
                return RequestFactory.CreateValidationErrorRequest(api, "param");
            }
            // Unlike CreateGuild, nothing is added here, so param is sent as given.
            return BodyRequest(api, param);
        }

        public BackendReturnObject UpdateGuildInfo(Param param, string version) => Send<BackendReturnObject>(UpdateGuildInfoRequest(param, version));
        public void UpdateGuildInfo(Param param, string version, Backend.BackendCallback<BackendReturnObject> callback) => Send(UpdateGuildInfoRequest(param, version), callback);

        /// <summary>
        /// Another guild's goods are looked up by its indate; the caller's own guild is read
        /// through GetMyGuildCurrency with no arguments.
        /// </summary>
        public BackendGuildGoodsReturnObject GetGuildCurrency(string guildIndate) => Send<BackendGuildGoodsReturnObject>(PathRequest(EndpointRegistry.GetGuildGoodsByIndateV3, "guildIndate", guildIndate));
        public void GetGuildCurrency(string guildIndate, Backend.BackendCallback<BackendGuildGoodsReturnObject> callback) => Send(PathRequest(EndpointRegistry.GetGuildGoodsByIndateV3, "guildIndate", guildIndate), callback);
        public BackendGuildGoodsReturnObject GetMyGuildCurrency() => Send<BackendGuildGoodsReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildGoodsV3, null));
        public void GetMyGuildCurrency(Backend.BackendCallback<BackendGuildGoodsReturnObject> callback) => Send(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetMyGuildGoodsV3, null), callback);
        #endregion
    }
}
