/*
 * Builds every HTTP endpoint address and a few connection settings the client uses to reach its
 * back-end services, all at type initialization. One selected host infix is spliced into the
 * service host names, so changing DomainInfix moves most addresses together. Base roots are
 * formatted first. The remaining fields append paths to them: some end in a slash so a caller can
 * append an id, and some hold String.Format placeholders for callers to fill. Apart from the two
 * port fields, every value is fixed once initialization finishes.
 */
using System;

namespace Endpoints
{
    /// <summary>
    /// Static field initializers run in textual order, which is why each base field sits above
    /// every field built from it. A field read before its own initializer has run is still null. C#
    /// string concatenation and String.Format turn that null into an empty string without any
    /// error, so moving a declaration upward can silently drop a path part or the infix.
    /// </summary>
    internal static class EndpointUrls
    {

		// 개발 서버
        internal static readonly string AlphaInfix = "alpha.";

        // 빌드 서버
        internal static readonly string BetaInfix = "beta.";

        //라이브 서버
        internal static readonly string EmptyInfix = string.Empty;

        /// <summary>
        /// Chooses which environment's host names are produced, and is set from EmptyInfix. With
        /// that setting, each formatted host is the service name followed directly by the domain.
        /// Assigning AlphaInfix instead inserts "alpha." after each service name and also flips the
        /// match-making, match and relay choices below, which compare against AlphaInfix by value.
        /// BetaInfix changes only the formatted hosts, because those three comparisons treat it
        /// like the empty case.
        /// </summary>
        private static readonly string DomainInfix = EmptyInfix;

	/// <summary>
	/// Spliced into several auth, game-setting and gamer paths ahead of their version segment. For
	/// example, SingleTokenUrl becomes AuthBaseUrl + "/single/chat/v1/token". This field must stay
	/// above all of those fields, or they would be built with this part missing.
	/// </summary>
	internal static readonly string VersionPathPrefix = "chat/";

        /// <summary>
        /// Root for the federation auth endpoints. The infix fills {0} right after "auth.", so with
        /// the empty infix the service name is followed directly by the domain.
        /// </summary>
        internal static readonly string AuthBaseUrl = String.Format("https://auth.{0}galrirex.io/federation", DomainInfix);

        /// <summary>
        /// Root for most general data endpoints: time, settings, notices, ranks, the older game
        /// info tables, charts, coupons, pushes, receipts, billing and the chat REST calls. Every
        /// field that appends to it must be declared after it.
        /// </summary>
        internal static readonly string ApiBaseUrl = String.Format("https://api.{0}galrirex.io/data", DomainInfix);

        /// <summary>
        /// Unlike the other roots, this log root already ends in its version segment, and nothing
        /// in this class extends it further.
        /// </summary>
        internal static readonly string LogBaseUrl = String.Format("https://sdk-log.{0}galrirex.io/log/v1", DomainInfix);
        /// <summary>
        /// Uses the same api host as ApiBaseUrl but a different path, so it does not start with
        /// ApiBaseUrl. FunctionsUrl and FunctionBaseV1Url at the end of the class extend it.
        /// </summary>
        internal static readonly string FunctionBaseUrl = String.Format("https://api.{0}galrirex.io/backend-function/base", DomainInfix);

        /// <summary>
        /// Root on the separate gamer host. The gamer profile, password, country, nickname and
        /// random pool fields below extend it rather than ApiBaseUrl.
        /// </summary>
        internal static readonly string GamerBaseUrl = String.Format("https://gamer.{0}galrirex.io/data", DomainInfix);

        /// <summary>
        /// GameInfoServiceUrl and GameImproveUrl extend this host, while GameInfoUrl and its family
        /// extend ApiBaseUrl. The two game info families therefore reach different hosts.
        /// </summary>
        internal static readonly string GameInfoBaseUrl = String.Format("https://gameinfo.{0}galrirex.io/data", DomainInfix);
        /// <summary>
        /// Root on the separate post host, which PostPathUrl, PostLegacyUrl and CouponPostUrl
        /// extend. PostUrl and the PostReward fields are built on ApiBaseUrl instead.
        /// </summary>
        internal static readonly string PostBaseUrl = String.Format("https://post.{0}galrirex.io/data", DomainInfix);

        /// <summary>
        /// The friend, message and guild roots below all extend this social host.
        /// </summary>
        internal static readonly string SocialBaseUrl = String.Format("https://social.{0}galrirex.io/data", DomainInfix);

        /// <summary>
        /// Takes two arguments: the infix goes into the host and VersionPathPrefix into the path.
        /// With the empty infix, the path ends in "/game/setting/chat/v1". Both inputs must already
        /// be initialized, which their earlier declarations ensure.
        /// </summary>
        internal static readonly string GameSettingUrl = String.Format("https://auth.{0}galrirex.io/game/setting/{1}v1", DomainInfix, VersionPathPrefix);

        /// <summary>
        /// Same auth host and setting path as GameSettingUrl, but without VersionPathPrefix before
        /// its version segment.
        /// </summary>
        internal static readonly string LocationSettingUrl = String.Format("https://auth.{0}galrirex.io/game/setting/location/v1", DomainInfix);

        /// <summary>
        /// Plain concatenations on ApiBaseUrl like this one depend only on ApiBaseUrl being
        /// declared above.
        /// </summary>
        internal static readonly string TimeUrl = ApiBaseUrl + "/time/v1";
        internal static readonly string ProjectSettingUrl = ApiBaseUrl + "/setting/project";

        /// <summary>
        /// Ends in a slash, so a caller appends one more path segment directly.
        /// </summary>
        internal static readonly string VersionSettingUrl = ApiBaseUrl + "/setting/version/";
        internal static readonly string RandomUrl = ApiBaseUrl + "/random/v1";
        internal static readonly string ImageUrl = ApiBaseUrl + "/image/v1";

        /// <summary>
        /// The three single-auth fields differ only in their final segment. Each reads both
        /// AuthBaseUrl and VersionPathPrefix.
        /// </summary>
        internal static readonly string SingleAuthorizeUrl = AuthBaseUrl + "/single/" + VersionPathPrefix + "v1/authorize";
        internal static readonly string SingleTokenUrl = AuthBaseUrl + "/single/" + VersionPathPrefix + "v1/token";
        internal static readonly string SingleLogoutUrl = AuthBaseUrl + "/single/" + VersionPathPrefix + "v1/logout";

        internal static readonly string GamerEmailV3Url = AuthBaseUrl + "/gamer/email/v3";
        internal static readonly string FederationGamerV3Url = AuthBaseUrl + "/gamer/v3";

        /// <summary>
        /// The multi-account fields share the "/multi/account/" path plus VersionPathPrefix and
        /// differ only after "v1".
        /// </summary>
        internal static readonly string MultiAccountUrl = AuthBaseUrl + "/multi/account/" + VersionPathPrefix + "v1";
        internal static readonly string MultiAccountLoginUrl = AuthBaseUrl + "/multi/account/" + VersionPathPrefix + "v1/login";
        internal static readonly string MultiAccountLogoutUrl = AuthBaseUrl + "/multi/account/" + VersionPathPrefix + "v1/logout";
        internal static readonly string MultiAccountWithdrawUrl = AuthBaseUrl + "/multi/account/" + VersionPathPrefix + "v1/withdraw";

        internal static readonly string MultiCharacterUrl = AuthBaseUrl + "/multi/character/" + VersionPathPrefix + "v1";
        /// <summary>
        /// Holds exactly the same string as MultiCharacterUrl on the line above.
        /// </summary>
        internal static readonly string MultiCharacterListUrl = AuthBaseUrl + "/multi/character/" + VersionPathPrefix + "v1";
        /// <summary>
        /// Two placeholders fill the last two path segments. For example,
        /// String.Format(MultiCharacterItemUrl, "a", "b") ends in "v1/a/b". Passing fewer than two
        /// arguments makes String.Format throw a FormatException.
        /// </summary>
        internal static readonly string MultiCharacterItemUrl = AuthBaseUrl + "/multi/character/" + VersionPathPrefix + "v1/{0}/{1}";
        internal static readonly string MultiAccountCharacterUrl = AuthBaseUrl + "/multi/account/" + VersionPathPrefix + "v1/character/{0}/{1}";

        /// <summary>
        /// Here VersionPathPrefix precedes "v3.2", as it does for GamerNicknameUrl. GamerV31Url and
        /// GamerV12Url below have no prefix.
        /// </summary>
        internal static readonly string GamerV32Url = GamerBaseUrl + "/gamer/" + VersionPathPrefix + "v3.2";
        internal static readonly string GamerNicknameUrl = GamerBaseUrl + "/gamer/" + VersionPathPrefix + "v3/nickname";
        internal static readonly string GamerV31Url = GamerBaseUrl + "/gamer/v3.1";
        internal static readonly string GamerV12Url = GamerBaseUrl + "/gamer/v1.2";
        internal static readonly string IsAliveTokenUrl = ApiBaseUrl + "/isAliveToken";

        internal static readonly string PasswordSettingUrl = ApiBaseUrl + "/setting/password/v2.1";
        internal static readonly string GamerPasswordUrl = GamerBaseUrl + "/gamer/v2.1/password";

        internal static readonly string GamerMoreInfoUrl = GamerBaseUrl + "/gamer/v2.4/moreInfo";

        /// <summary>
        /// Ends in a slash, so the value to check is appended as the last path segment.
        /// </summary>
        internal static readonly string GamerCheckUrl = GamerBaseUrl + "/gamer/v2/check/";

        internal static readonly string PasswordConfirmUrl = ApiBaseUrl + "/setting/password/confirm/v2.1";

        internal static readonly string AccountSettingUrl = ApiBaseUrl + "/setting/account/v2.1";
        internal static readonly string GamerCountryUrl = GamerBaseUrl + "/gamer/v2.1/country";
        /// <summary>
        /// The nickname is placed into the query string exactly as passed. String.Format does no
        /// URL escaping, so any escaping of spaces or "&amp;" has to happen before formatting.
        /// </summary>
        internal static readonly string GamerNicknameCheckUrl = GamerBaseUrl + "/gamer/v1.3/nickname?nickname={0}";
        internal static readonly string GamerNicknameCheckV31Url = GamerBaseUrl + "/gamer/v3.1/nickname?nickname={0}";
        internal static readonly string GamerInDateUrl = GamerBaseUrl + "/gamer/v3.1/inDate?inDate={0}";
        internal static readonly string GamerRandomUrl = GamerBaseUrl + "/gamer/v3.1/random?limit={0}";
        /// <summary>
        /// The entire query string after "?" is the single placeholder, so the caller supplies it
        /// already joined, as in "a=1&amp;b=2".
        /// </summary>
        internal static readonly string GamerRandomTableUrl = GamerBaseUrl + "/gamer/v3.1/randomTable?{0}";
        internal static readonly string RandomPoolUrl = GamerBaseUrl + "/randomPool/v1";
        internal static readonly string RandomPoolItemUrl = GamerBaseUrl + "/randomPool/v1/{0}";
        /// <summary>
        /// Takes five arguments in this order: a path segment, then the pivot, gap, count and type
        /// query values. Supplying them out of order sends them to the wrong parameters without any
        /// error.
        /// </summary>
        internal static readonly string RandomPoolQueryUrl = GamerBaseUrl + "/randomPool/v1/{0}?pivot={1}&gap={2}&count={3}&type={4}";
        internal static readonly string RandomPoolTypeUrl = GamerBaseUrl + "/randomPool/v1/{0}?type={1}";

        #region 친추
        /// <summary>
        /// Every friend field extends this unversioned root. RequestFriendUrl and
        /// RequestFriendV12Url hold the same string.
        /// </summary>
        internal static readonly string FriendBaseUrl = SocialBaseUrl + "/social/friend";
        internal static readonly string FriendV13Url = FriendBaseUrl + "/v1.3";
        internal static readonly string RequestFriendUrl = FriendBaseUrl + "/requestFriend/v1.2";
        internal static readonly string SendFriendRequestUrl = FriendBaseUrl + "/sendFriendRequest/v1.2";
        internal static readonly string RequestFriendV12Url = FriendBaseUrl + "/requestFriend/v1.2";
        /// <summary>
        /// The forms ending in a slash, here and on the following lines, expect the caller to
        /// append an identifier.
        /// </summary>
        internal static readonly string SendFriendRequestIdUrl = FriendBaseUrl + "/sendFriendRequest/v1.2/";
        internal static readonly string FriendV12Url = FriendBaseUrl + "/v1.2";
        internal static readonly string RequestFriendIdUrl = FriendBaseUrl + "/requestFriend/v1.2/";
        internal static readonly string FriendV12IdUrl = FriendBaseUrl + "/v1.2/";
        #endregion

        #region 메세지
        internal static readonly string MessageBaseUrl = SocialBaseUrl + "/social/message";
        internal static readonly string MessageReceiveUrl = MessageBaseUrl + "/receive/v1.1";
        internal static readonly string MessageReceiveIdUrl = MessageBaseUrl + "/receive/v1/";
        internal static readonly string MessageSendUrl = MessageBaseUrl + "/send/v1.1";
        internal static readonly string MessageSendIdUrl = MessageBaseUrl + "/send/v1/";
        internal static readonly string MessageV11Url = MessageBaseUrl + "/v1.1";
        /// <summary>
        /// Assigned directly from MessageReceiveIdUrl rather than by concatenation. If it were
        /// moved above that field, it would receive null rather than an empty string.
        /// MessageSendCopyUrl follows the same rule with MessageSendIdUrl.
        /// </summary>
        internal static readonly string MessageReceiveCopyUrl = MessageReceiveIdUrl;
        internal static readonly string MessageSendCopyUrl = MessageSendIdUrl;
        #endregion

        #region 길드
        /// <summary>
        /// Guild paths run from v1 to v3.4, with many forms ending in a slash for an appended id.
        /// Each Copy field holds exactly the same string as its sibling without "Copy" in its name.
        /// </summary>
        internal static readonly string GuildBaseUrl = SocialBaseUrl + "/social/guild";
        internal static readonly string GuildV12Url = GuildBaseUrl + "/v1.2";
        internal static readonly string GuildV13Url = GuildBaseUrl + "/v1.3";
        internal static readonly string GuildV1IdUrl = GuildBaseUrl + "/v1/";
        internal static readonly string GuildV1Url = GuildBaseUrl + "/v1";
        internal static readonly string GuildMyGuildV1Url = GuildBaseUrl + "/v1/myGuild";
        internal static readonly string GuildV11IdUrl = GuildBaseUrl + "/v1.1/";
        internal static readonly string GuildMemberV1Url = GuildBaseUrl + "/v1/member";
        internal static readonly string GuildV1PathUrl = GuildBaseUrl + "/v1/";
        internal static readonly string GuildMasterV1Url = GuildBaseUrl + "/v1/master/";
        internal static readonly string GuildViceMasterV1Url = GuildBaseUrl + "/v1/viceMaster/";
        internal static readonly string GuildViceMasterV1CopyUrl = GuildBaseUrl + "/v1/viceMaster/";
        internal static readonly string GuildApplicantV12Url = GuildBaseUrl + "/v1.2/applicant";
        internal static readonly string GuildApplicantV12IdUrl = GuildBaseUrl + "/v1.2/applicant/";
        internal static readonly string GuildApplicantV12CopyUrl = GuildBaseUrl + "/v1.2/applicant/";
        internal static readonly string GuildMemberV1IdUrl = GuildBaseUrl + "/v1/member/";
        internal static readonly string GuildGoodsV13Url = GuildBaseUrl + "/v1.3/goods";
        internal static readonly string GuildV13IdUrl = GuildBaseUrl + "/v1.3/";
        internal static readonly string GuildV2Url = GuildBaseUrl + "/v2";
        internal static readonly string GuildV2IdUrl = GuildBaseUrl + "/v2/";
        internal static readonly string GuildMyGuildV2Url = GuildBaseUrl + "/v2/myGuild";
        internal static readonly string GuildGoodsV2Url = GuildBaseUrl + "/v2/goods";
        internal static readonly string GuildV3Url = GuildBaseUrl + "/v3";
        internal static readonly string GuildV32Url = GuildBaseUrl + "/v3.2";
        internal static readonly string GuildV3CopyUrl = GuildBaseUrl + "/v3";
        internal static readonly string GuildV34Url = GuildBaseUrl + "/v3.4";
        internal static readonly string GuildInDateV3Url = GuildBaseUrl + "/v3/guildInDate/";
        internal static readonly string GuildV31Url = GuildBaseUrl + "/v3.1";
        /// <summary>
        /// The entire query string after "?" is the single placeholder, as with
        /// GamerRandomTableUrl.
        /// </summary>
        internal static readonly string GuildRandomUrl = GuildBaseUrl + "/random/v1?{0}";
        internal static readonly string GuildMyGuildV3Url = GuildBaseUrl + "/v3/myGuild";
        internal static readonly string GuildV31IdUrl = GuildBaseUrl + "/v3.1/";
        internal static readonly string GuildImmediateV31Url = GuildBaseUrl + "/v3.1/immediate";
        internal static readonly string GuildMemberV33Url = GuildBaseUrl + "/v3.3/member";
        internal static readonly string GuildV33IdUrl = GuildBaseUrl + "/v3.3/";
        internal static readonly string GuildMasterV3Url = GuildBaseUrl + "/v3/master/";
        internal static readonly string GuildViceMasterV3Url = GuildBaseUrl + "/v3/viceMaster/";
        internal static readonly string GuildViceMasterV3CopyUrl = GuildBaseUrl + "/v3/viceMaster/";
        internal static readonly string GuildApplicantV3Url = GuildBaseUrl + "/v3/applicant";
        internal static readonly string GuildApplicantV3IdUrl = GuildBaseUrl + "/v3/applicant/";
        internal static readonly string GuildApplicantV3CopyUrl = GuildBaseUrl + "/v3/applicant/";
        internal static readonly string GuildMemberV3IdUrl = GuildBaseUrl + "/v3/member/";
        internal static readonly string GuildGoodsV31Url = GuildBaseUrl + "/v3.1/goods";
	internal static readonly string GuildGoodsV34Url = GuildBaseUrl + "/v3.4/goods";
        internal static readonly string GuildNameV3Url = GuildBaseUrl + "/v3/guildName/";
        internal static readonly string MyGuildGoodsV31Url = GuildBaseUrl + "/v3.1/myGuildGoods";
        internal static readonly string GuildGoodsV31IdUrl = GuildBaseUrl + "/v3.1/guildGoods/";
        internal static readonly string GuildCountryV32Url = GuildBaseUrl + "/v3.2/country/";
        /// <summary>
        /// The meta path has no version segment, while the goods path below carries "v1.1".
        /// </summary>
        internal static readonly string GuildRealtimeMetaUrl = GuildBaseUrl + "/realtime/meta";
        internal static readonly string GuildRealtimeGoodsUrl = GuildBaseUrl + "/realtime/v1.1/goods";
        #endregion 길드

        #region 공지사항
        internal static readonly string NoticeV2Url = ApiBaseUrl + "/notice/v2";
        internal static readonly string NoticeV2IdUrl = ApiBaseUrl + "/notice/v2/{0}";
        /// <summary>
        /// Does not use DomainInfix, so this storage host stays the same whichever infix is
        /// selected. {0} fills the first path segment, before "/project".
        /// </summary>
        internal static readonly string EmergencyNoticeUrl = "https://storage.galrirex.io/{0}/project/notice/emergency.json";
        internal static readonly string PolicyV11Url = ApiBaseUrl + "/policy/v1.1";
        internal static readonly string PolicyV13Url = ApiBaseUrl + "/policy/v1.3";
        internal static readonly string EventV2Url = ApiBaseUrl + "/event/v2";
        internal static readonly string EventV2IdUrl = ApiBaseUrl + "/event/v2/";
        /// <summary>
        /// Built from the api host directly rather than from ApiBaseUrl, so it lacks the "/data"
        /// segment that every ApiBaseUrl field carries.
        /// </summary>
        internal static readonly string AuthorizationUrl = String.Format("https://api.{0}galrirex.io", DomainInfix) + "/operation/authorization";
        #endregion

        #region 문의
        internal static readonly string QuestionV12Url = ApiBaseUrl + "/question/v1.2";
        internal static readonly string QuestionListUrl = ApiBaseUrl + "/question/v1.1/list/{0}";
        /// <summary>
        /// Takes two placeholders as consecutive path segments after "list". QuestionListUrl above
        /// takes only the first of them.
        /// </summary>
        internal static readonly string QuestionListItemUrl = ApiBaseUrl + "/question/v1.1/list/{0}/{1}";
        internal static readonly string QuestionV12IdUrl = ApiBaseUrl + "/question/v1.2/{0}";
        /// <summary>
        /// The placeholder sits in the middle of the path, before "/image".
        /// </summary>
        internal static readonly string QuestionImageUrl = ApiBaseUrl + "/question/v1.1/{0}/image";
        #endregion

        #region 랭킹
        /// <summary>
        /// The rank type is the only query value. The v1.4 forms below move their arguments into
        /// path segments instead.
        /// </summary>
        internal static readonly string UnionRankUrl = ApiBaseUrl + "/rank/union/v1?rankType={0}";
        internal static readonly string UnionRankV14Url = ApiBaseUrl + "/rank/union/v1.4/";
        internal static readonly string UnionRankGamerUrl = ApiBaseUrl + "/rank/union/v1.4/{0}/gamer";
        internal static readonly string UnionRankGuildUrl = ApiBaseUrl + "/rank/union/v1.4/{0}/guild";
        internal static readonly string UnionRankGamerItemUrl = ApiBaseUrl + "/rank/union/v1.4/{0}/gamer/{1}";
        internal static readonly string UnionRankGuildItemUrl = ApiBaseUrl + "/rank/union/v1.4/{0}/guild/{1}";
        /// <summary>
        /// Takes three placeholders: two path segments before "score" and one after it.
        /// </summary>
        internal static readonly string UnionRankScoreUrl = ApiBaseUrl + "/rank/union/v1.4/{0}/{1}/score/{2}";
        internal static readonly string UnionRankRewardUrl = ApiBaseUrl + "/rank/union/v1/rankreward/{0}";
        internal static readonly string UnionRankV12Url = ApiBaseUrl + "/rank/union/v1.2/{0}";

        internal static readonly string RankUrl = ApiBaseUrl + "/rank";
        internal static readonly string RankV21Url = ApiBaseUrl + "/rank/v2.1/";
        internal static readonly string RankV21GamerUrl = ApiBaseUrl + "/rank/v2.1/{0}/gamer?gap={1}";
        internal static readonly string RankV21ScoreUrl = ApiBaseUrl + "/rank/v2.1/{0}/score/{1}";
        internal static readonly string RankV21GamerItemUrl = ApiBaseUrl + "/rank/v2.1/{0}/gamer/{1}?gap={2}";
        /// <summary>
        /// PostRewardV21Url and PostRewardV21CopyUrl hold the same string. Both sit on the api
        /// host, not on PostBaseUrl.
        /// </summary>
        internal static readonly string PostRewardV21Url = ApiBaseUrl + "/post/v2.1/reward";
        internal static readonly string PostRewardV21CopyUrl = ApiBaseUrl + "/post/v2.1/reward";
        internal static readonly string PostRewardV21IdUrl = ApiBaseUrl + "/post/v2.1/reward/{0}";
        internal static readonly string RankV22RewardUrl = ApiBaseUrl + "/rank/v2.2/rankreward/{0}";
        internal static readonly string RankV3GuildUrl = ApiBaseUrl + "/rank/v3/guild";
        internal static readonly string RankV3GuildPathUrl = ApiBaseUrl + "/rank/v3/guild/";
        internal static readonly string RankV3GuildScoreUrl = ApiBaseUrl + "/rank/v3/guild/{0}/score/{1}";
        internal static readonly string RankV3GuildGamerUrl = ApiBaseUrl + "/rank/v3/guild/{0}/{1}?gap={2}";

        internal static readonly string RankRealtimeUrl = ApiBaseUrl + "/rank/realtime/v1";
        /// <summary>
        /// For example, String.Format(RankRealtimeListUrl, "t", 10, 20) ends in
        /// "/rank/realtime/v1/t?limit=10&amp;offset=20".
        /// </summary>
        internal static readonly string RankRealtimeListUrl = ApiBaseUrl + "/rank/realtime/v1/{0}?limit={1}&offset={2}";
        internal static readonly string RankRealtimeScoreUrl = ApiBaseUrl + "/rank/realtime/v1/{0}/score/{1}";
        internal static readonly string RankRealtimeGamerItemUrl = ApiBaseUrl + "/rank/realtime/v1/{0}/gamer/{1}?gap={2}";
        internal static readonly string RankRealtimeGamerUrl = ApiBaseUrl + "/rank/realtime/v1/{0}/gamer?gap={1}";

        internal static readonly string GameInfoRealtimeUrl = ApiBaseUrl + "/gameinfo/realtime/v1";
        internal static readonly string GameInfoRealtimeSchemaUrl = ApiBaseUrl + "/gameinfo/realtime/dbschema/v1.1";
        internal static readonly string RankRealtimeGuildUrl = ApiBaseUrl + "/rank/realtime/guild";
        internal static readonly string RankRealtimeGuildListUrl = ApiBaseUrl + "/rank/realtime/guild/{0}?limit={1}&offset={2}";
        internal static readonly string RankRealtimeGuildGamerUrl = ApiBaseUrl + "/rank/realtime/guild/{0}/{1}?gap={2}";
        internal static readonly string RankRealtimeGuildScoreUrl = ApiBaseUrl + "/rank/realtime/guild/{0}/score/{1}";

        #endregion 랭킹

        #region 인게임

        /// <summary>
        /// Root of the older game info family on the api host. The fields below append versions
        /// from v1.2 to v2.1.
        /// </summary>
        internal static readonly string GameInfoUrl = ApiBaseUrl + "/gameInfo";
        internal static readonly string GameInfoTableUrl = GameInfoUrl + "/v1.2/table";
        internal static readonly string GameInfoV13Url = GameInfoUrl + "/v1.3/";
        /// <summary>
        /// Argument order differs between these templates. The gamer form takes a segment, then
        /// limit and order. The plain public form takes two segments first. The key forms put
        /// firstKey between limit and order. Callers must match each template's own order.
        /// </summary>
        internal static readonly string GameInfoPublicGamerUrl = GameInfoUrl + "/v2.1/public/{0}/gamer?limit={1}&order={2}";
        internal static readonly string GameInfoPublicUrl = GameInfoUrl + "/v2/public/{0}/{1}?limit={2}&order={3}";
        internal static readonly string GameInfoPrivateUrl = GameInfoUrl + "/v2/private/{0}?limit={1}&order={2}";
        internal static readonly string GameInfoPublicListUrl = GameInfoUrl + "/v2/public/{0}?limit={1}&order={2}";
        internal static readonly string GameInfoPublicGamerKeyUrl = GameInfoUrl + "/v2.1/public/{0}/gamer?limit={1}&firstKey={2}&order={3}";
        internal static readonly string GameInfoPublicKeyUrl = GameInfoUrl + "/v2/public/{0}/{1}?limit={2}&firstKey={3}&order={4}";
        internal static readonly string GameInfoPrivateKeyUrl = GameInfoUrl + "/v2/private/{0}?limit={1}&firstKey={2}&order={3}";
        internal static readonly string GameInfoPublicKeyListUrl = GameInfoUrl + "/v2/public/{0}?limit={1}&firstKey={2}&order={3}";
        internal static readonly string GameInfoV15Url = GameInfoUrl + "/v1.5/";
        internal static readonly string GameInfoV13ItemUrl = GameInfoUrl + "/v1.3/{0}/{1}";
        internal static readonly string GameInfoV15ItemUrl = GameInfoUrl + "/v1.5/{0}/{1}";
        internal static readonly string GameInfoOperatorUrl = GameInfoUrl + "/v1.4/operator/{0}/{1}";
        internal static readonly string GameInfoTransactionReadUrl = GameInfoUrl + "/transaction_v1/transactionRead";
        internal static readonly string GameInfoTransactionWriteUrl = GameInfoUrl + "/transaction_v1/transactionWrite";

        internal static readonly string DbSchemaUrl = ApiBaseUrl + "/dbschema";
        internal static readonly string DbSchemaV11Url = DbSchemaUrl + "/v1.1";
        internal static readonly string DbSchemaV1Url = DbSchemaUrl + "/v1";
        /// <summary>
        /// Here firstKey comes after order and where comes last, unlike the game info key
        /// templates, where firstKey precedes order.
        /// </summary>
        internal static readonly string DbSchemaQueryKeyUrl = DbSchemaUrl + "/v1.1/{0}?limit={1}&order={2}&firstKey={3}&where={4}";
        internal static readonly string DbSchemaQueryUrl = DbSchemaUrl + "/v1.1/{0}?limit={1}&order={2}&where={3}";
        internal static readonly string DbSchemaWhereUrl = DbSchemaUrl + "/v1.1/{0}?where={1}";
        
        /// <summary>
        /// Built from DbSchemaUrl, which is declared above, as are all the dbschema fields.
        /// </summary>
        internal static readonly string DbSchemaTransactionUrl = DbSchemaUrl + "/v1.1/transaction";

        internal static readonly string GameInfoServiceUrl = GameInfoBaseUrl + "/gameinfo";
        internal static readonly string GameInfoUnionTablesUrl = GameInfoServiceUrl + "/v3.1/union/tables";
        internal static readonly string GameInfoUnionV31Url = GameInfoServiceUrl + "/v3.1/union";
        /// <summary>
        /// Ends in "?" so callers append their own query parameters. GameInfoUnionMineUrl does the
        /// same.
        /// </summary>
        internal static readonly string GameInfoUnionItemUrl = GameInfoServiceUrl + "/v3.4/union/{0}?";
        internal static readonly string GameInfoUnionMineUrl = GameInfoServiceUrl + "/v3.3/union/{0}/mine?";
        internal static readonly string GameInfoUnionV33Url = GameInfoServiceUrl + "/v3.3/union";
        internal static readonly string GameInfoUnionOperatorUrl = GameInfoServiceUrl + "/v3.3/union/operator";
        /// <summary>
        /// Holds the same string as GameInfoUnionV33Url.
        /// </summary>
        internal static readonly string GameInfoUnionV33CopyUrl = GameInfoServiceUrl + "/v3.3/union";
        internal static readonly string GameInfoUnionTransactionReadUrl = GameInfoServiceUrl + "/v3.3/union/transactionRead";
        internal static readonly string GameInfoUnionTransactionWriteUrl = GameInfoServiceUrl + "/v3.3/union/transactionWrite";

        internal static readonly string GameImproveUrl = GameInfoBaseUrl + "/gameinfo/improve";
        internal static readonly string GameImproveV1Url = GameImproveUrl + "/v1";
        internal static readonly string GameImproveTablesUrl = GameImproveUrl + "/v1/tables";
        /// <summary>
        /// Ends in "?" like the union item form, so query parameters are appended by the caller.
        /// </summary>
        internal static readonly string GameImproveItemUrl = GameImproveUrl + "/v1/{0}?";
        internal static readonly string GameImproveMineUrl = GameImproveUrl + "/v1/{0}/mine?";
        /// <summary>
        /// This field and GameImproveV1SecondCopyUrl both hold the same string as GameImproveV1Url.
        /// </summary>
        internal static readonly string GameImproveV1CopyUrl = GameImproveUrl + "/v1";
        internal static readonly string GameImproveOperatorUrl = GameImproveUrl + "/v1/operator";
        internal static readonly string GameImproveV1SecondCopyUrl = GameImproveUrl + "/v1";
        internal static readonly string GameImproveTransactionReadUrl = GameImproveUrl + "/v1/transactionRead";
        internal static readonly string GameImproveTransactionWriteUrl = GameImproveUrl + "/v1/transactionWrite";

        #endregion 인게임

        #region 게임로그
        /// <summary>
        /// Ends in a slash for an appended segment. GameLogV13Url and GameLogV2Url instead take two
        /// placeholder segments.
        /// </summary>
        internal static readonly string GameLogUrl = ApiBaseUrl + "/gameLog/v1.1/";
        internal static readonly string GameLogV13Url = ApiBaseUrl + "/gameLog/v1.3/{0}/{1}";
        internal static readonly string GameLogV2Url = ApiBaseUrl + "/gameLog/v2/{0}/{1}";
        internal static readonly string GameLogV12Url = ApiBaseUrl + "/gameLog/v1.2/";
	#endregion 게임로그

        #region 차트
        internal static readonly string ChartV11Url = ApiBaseUrl + "/chart/v1.1";
        internal static readonly string ChartBaseUrl = ApiBaseUrl + "/chart/";
        internal static readonly string ChartV2Url = ApiBaseUrl + "/chart/v2";
        /// <summary>
        /// The folder value fills the final path segment.
        /// </summary>
        internal static readonly string ChartV3FolderUrl = ApiBaseUrl + "/chart/v3/folder/{0}";
        internal static readonly string ChartStorageUrl = ApiBaseUrl + "/chart/storage/v1";
        internal static readonly string ChartStorageItemUrl = ApiBaseUrl + "/chart/storage/v1/{0}";
        internal static readonly string ChartStorageFolderUrl = ApiBaseUrl + "/chart/storage/v1/folder/{0}";
        #endregion 차트

        #region 쿠폰
        internal static readonly string CouponV3Url = ApiBaseUrl + "/coupon/v3";
        /// <summary>
        /// Holds the same string as CouponV3Url.
        /// </summary>
        internal static readonly string CouponV3CopyUrl = ApiBaseUrl + "/coupon/v3";
        #endregion 쿠폰

        #region 푸시
        internal static readonly string PushV11Url = ApiBaseUrl + "/push/v1.1";
        internal static readonly string PushGamerUrl = ApiBaseUrl + "/push/gamer/v1";
        internal static readonly string PushNightUrl = ApiBaseUrl + "/push/night/v1";
        #endregion 푸시

        #region 룸
        internal static readonly string RoomUrl = ApiBaseUrl + "/room";
	#endregion 룸

        #region 영수증
        internal static readonly string ReceiptV24Url = ApiBaseUrl + "/receipt/v2.4";
        internal static readonly string ReceiptV13Url = ApiBaseUrl + "/receipt/v1.3";
        #endregion 영수증

        #region 인앱결제 빌링
        internal static readonly string BillingProductUrl = ApiBaseUrl + "/billing/product";
        internal static readonly string BillingTbcUrl = ApiBaseUrl + "/billing/tbc";
        /// <summary>
        /// Extends BillingTbcUrl, so it must stay below that field.
        /// </summary>
        internal static readonly string BillingTbcV21Url = BillingTbcUrl + "/v2.1";
        #endregion 인앱결제 빌링

        #region 우편
        internal static readonly string PostUrl = ApiBaseUrl + "/post";
        /// <summary>
        /// PostPathUrl and PostLegacyUrl are built from the same parts and hold equal strings.
        /// </summary>
        internal static readonly string PostPathUrl = PostBaseUrl + "/post";
        internal static readonly string PostV3Url = PostPathUrl + "/v3";
        internal static readonly string PostV3UserUrl = PostPathUrl + "/v3/user";
        internal static readonly string PostV3IdUrl = PostPathUrl + "/v3/";
        /// <summary>
        /// The two placeholders set separate limits for admin posts and user posts, in that order.
        /// </summary>
        internal static readonly string PostV3ListUrl = PostPathUrl + "/v3?limitForAdminPost={0}&limitForUserPost={1}";
        internal static readonly string PostV31ListUrl = PostPathUrl + "/v3.1?limitForAdminPost={0}&limitForUserPost={1}";
        internal static readonly string PostV3AdminUrl = PostPathUrl + "/v3/admin";
        internal static readonly string PostV3ReceiveAllUrl = PostPathUrl + "/v3/receiveAllPost";
        internal static readonly string PostV3ReceiveAllUserUrl = PostPathUrl + "/v3/receiveAllUserPost";

        internal static readonly string PostLegacyUrl = PostBaseUrl + "/post";
        internal static readonly string PostV41Url = PostLegacyUrl + "/v4.1";
        internal static readonly string PostV42Url = PostLegacyUrl + "/v4.2";

        internal static readonly string CouponPostUrl = PostBaseUrl + "/post/couponPost";
        /// <summary>
        /// The limit is the only query value. CouponPostV1Url below is the same path without it.
        /// </summary>
        internal static readonly string CouponPostV1ListUrl = CouponPostUrl + "/v1?limit={0}";
        internal static readonly string CouponPostV1Url = CouponPostUrl + "/v1";
        #endregion 우편

        #region 확률
        internal static readonly string ProbabilityV1Url = ApiBaseUrl + "/probability/v1";
        internal static readonly string ProbabilityStorageUrl = ApiBaseUrl + "/probability/storage/v1";
        internal static readonly string ProbabilityStorageItemUrl = ApiBaseUrl + "/probability/storage/v1/{0}";
        internal static readonly string ProbabilityStorageFolderItemUrl = ApiBaseUrl + "/probability/storage/v1/{0}/{1}";
        #endregion 확률

	// 메세지 (알림) 관련
        internal static readonly string NotificationUrl = String.Format("https://game.notification.{0}galrirex.io", DomainInfix);
        /// <summary>
        /// Holds the same value as MatchProtocol in the chat section.
        /// </summary>
        internal static readonly string StreamProtocol = "STREAM";

        // 매치메이킹, 릴레이서버 관련
        internal static readonly string MatchMakingHost = DomainInfix == AlphaInfix ? "match-making.alpha.galrirex.io" : "match-making.r6.galrirex.io";
        /// <summary>
        /// Unlike the other fields, this is not readonly. Any code with internal access can change
        /// it at runtime, and later readers see the new value. As a ushort, it is limited to 0
        /// through 65535.
        /// </summary>
        internal static ushort MatchServerPort = 40000;
        /// <summary>
        /// Writable in the same way as MatchServerPort and kept as a separate value.
        /// </summary>
        internal static ushort RelayServerPort = 50000;

        /// <summary>
        /// Compares strings by value. With DomainInfix empty, the test is false and the non-alpha
        /// host is chosen, and BetaInfix would choose it too.
        /// </summary>
        internal static readonly string MatchUrl = DomainInfix == AlphaInfix ? "https://match.alpha.galrirex.io" : "https://match.galrirex.io";

        /// <summary>
        /// Follows the same rule as MatchUrl: only AlphaInfix selects the alpha host.
        /// </summary>
        internal static readonly string RelayUrl = DomainInfix == AlphaInfix ? "https://relay.alpha.galrirex.io" : "https://relay.galrirex.io";
        /// <summary>
        /// Takes six placeholders: four path segments, then limit and offset, with a slash before
        /// the "?".
        /// </summary>
        internal static readonly string MatchmakeV2ItemUrl = ApiBaseUrl + "/matchmake/v2/{0}/{1}/{2}/{3}/?limit={4}&offset={5}";
        internal static readonly string MatchmakeV11RoomUrl = ApiBaseUrl + "/matchmake/v1.1/room";
        internal static readonly string MatchmakeV2Url = ApiBaseUrl + "/matchmake/v2";
        // 채팅 관련
        internal static readonly string MatchProtocol = "STREAM";
        /// <summary>
        /// Formats the infix into the chat host. The chat REST calls below go to ApiBaseUrl
        /// instead.
        /// </summary>
        internal static readonly string ChatUrl = String.Format("https://chat.{0}galrirex.io", DomainInfix);
        internal static readonly string ChatV1Url = ApiBaseUrl + "/chat/v1";
        internal static readonly string ChatFilterVersionUrl = ApiBaseUrl + "/chat/v1/filterVersion";
        internal static readonly string ChatFilterListUrl = ApiBaseUrl + "/chat/v1/filterList";
        internal static readonly string ChatReportUrl = ApiBaseUrl + "/chat/v1.1/report";
        /// <summary>
        /// Takes two placeholder path segments after "recentChat".
        /// </summary>
        internal static readonly string ChatRecentUrl = ApiBaseUrl + "/chat/v1.2/recentChat/{0}/{1}";
        internal static readonly string ChatChannelUrl = ApiBaseUrl + "/chat/v3/channel/{0}";

        // 함수 관련
        internal static readonly string FunctionsUrl = FunctionBaseUrl + "/v1/functions";
        /// <summary>
        /// FunctionsUrl and this field both extend FunctionBaseUrl, not ApiBaseUrl.
        /// </summary>
        internal static readonly string FunctionBaseV1Url = FunctionBaseUrl + "/v1";

        /// <summary>
        /// Returns the infix chosen at initialization. Because the field is readonly, every call
        /// returns the same value.
        /// </summary>
        internal static string GetDomainInfix()
        {
            return DomainInfix;
        }
    }
}
