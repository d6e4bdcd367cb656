/*
 * Holds a fixed table of backend requests and works out which host each kind of request goes to.
 * Each request pairs an HTTP verb, a RequestOptions service group, a path template and a dotted
 * name. The ApiRequest fields are built once, during static initialization, and are read-only
 * afterwards; many path templates carry numbered slots such as {0} that callers fill, each in the
 * order its own template sets. GetServiceBaseUrl takes a default host for a service group from
 * GetDefaultServiceBaseUrl and, when ServerAddress is set, keeps only that host's path and puts it
 * on the set address. The log, notification and match-making getters each check their own override
 * field first, then choose a host by whether EnvironmentSuffix starts with "alpha" or "beta"; the
 * match, chat and relay addresses have no override. Because environmentSuffix and uriVersionPrefix
 * are read-only empty strings, every host and path built here comes out in its unlabelled,
 * production form.
 */
using System.Diagnostics;
using ApiRequests;
using HttpMethods;

namespace Api
{
	/// <summary>
	/// Has only static members, so no instance is ever needed. The runtime runs the field
	/// initializers below no later than the first use of any static member of the class.
	/// </summary>
	internal class EndpointRegistry
	{
		/// <summary>
		/// Read-only and empty. Every host that splices it in therefore carries no environment
		/// label, and every StartsWith test in the getters below is false, so each getter falls
		/// through to its production host. The code adds no dot around the splice, so a non-empty
		/// value would have to bring its own separator to form a valid sub-domain.
		/// </summary>
		private static readonly string environmentSuffix = string.Empty;
		/// <summary>
		/// Spliced into a few paths between a segment and its version: Initialize, the two
		/// federation token calls, the client-info call and UpdateNickname. Because it is empty,
		/// Initialize resolves to "/game/setting/v1" and ChangeToFederation to
		/// "/federation/single/v1.4/token". Static initializers run in the order they are written,
		/// so this field is assigned before those entries read it.
		/// </summary>
		private static readonly string uriVersionPrefix = string.Empty;

		/// <summary>
		/// Hides this backing field from the debugger's variable windows. Its value is still
		/// reachable through the LogServerOverride property, which reads and writes it directly.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static string logServerOverride = string.Empty;

		/// <summary>
		/// Each entry takes, in order, the verb, the RequestOptions group that GetServiceBaseUrl
		/// maps to a host, a path template, and a dotted name. Because the entries are read-only
		/// and built once, a path cannot be changed at run time, so any new route has to be added
		/// here as a new field.
		/// </summary>
		internal static readonly ApiRequest Initialize = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/game/setting/" + uriVersionPrefix + "v1", "Backend.Initialize");
		internal static readonly ApiRequest GetMyLocationProperties = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/game/setting/location/v1", "Backend.LocationProperties.GetMyLocationProperties");
		/// <summary>
		/// Uses the Api group, not Auth like the two entries above it. Its path, like the next
		/// one's, has no slots.
		/// </summary>
		internal static readonly ApiRequest GetServerTime = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/time/v1", "Backend.Utils.GetServerTime");
		internal static readonly ApiRequest GetServerStatus = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/setting/project", "Backend.Utils.GetServerStatus");
		/// <summary>
		/// Its {0} is the only slot in this opening group of settings calls.
		/// </summary>
		internal static readonly ApiRequest GetLatestVersion = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/setting/version/{0}", "Backend.Utils.GetLatestVersion");
		/// <summary>
		/// Uses RequestOptions.None with an absolute address as its path. GetServiceBaseUrl returns
		/// an empty base for None even when ServerAddress is set, so this request is never moved
		/// onto a custom server.
		/// </summary>
		internal static readonly ApiRequest GetGpgsAccessTokenForGoogle = new ApiRequest(HttpMethod2.POST, RequestOptions.None, "https://oauth2.googleapis.com/token", "Backend.BMember.GetGPGSAccessTokenForGoogle");
		internal static readonly ApiRequest CustomSignUp = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signup", "Backend.BMember.CustomSignUp");
		/// <summary>
		/// CustomLogin, AuthorizeFederation and the two token sign-in entries after it are
		/// identical POSTs to /v2/signin on the Auth service. The last argument is the only thing
		/// that tells them apart; nothing in the verb, group or path does.
		/// </summary>
		internal static readonly ApiRequest CustomLogin = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signin", "Backend.BMember.CustomLogin");
		internal static readonly ApiRequest AuthorizeFederation = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signin", "Backend.BMember.AuthorizeFederation");
		internal static readonly ApiRequest LoginWithGalriRexToken = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signin", "Backend.BMember.LoginWithGalriRexToken");
		internal static readonly ApiRequest RefreshGalriRexToken = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signin", "Backend.BMember.RefreshGalriRexToken");
		/// <summary>
		/// The two federation token calls have the same path shape and differ only in their version
		/// segment, v1.2 against v1.4.
		/// </summary>
		internal static readonly ApiRequest ChangeCustomToFederation = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/federation/single/" + uriVersionPrefix + "v1.2/token", "Backend.BMember.ChangeCustomToFederation");
		internal static readonly ApiRequest ChangeToFederation = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/federation/single/" + uriVersionPrefix + "v1.4/token", "Backend.BMember.ChangeToFederation");
		internal static readonly ApiRequest Logout = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/signout", "Backend.BMember.Logout");
		internal static readonly ApiRequest WithdrawAccount = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/withdraw", "Backend.BMember.WithdrawAccount");
		internal static readonly ApiRequest VerifyToken = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/verify", "Backend.BMember.VerifyToken");
		/// <summary>
		/// Elevate is a PUT, while the sign-up, sign-in, sign-out, withdraw and verify calls above
		/// are all POSTs to Auth.
		/// </summary>
		internal static readonly ApiRequest Elevate = new ApiRequest(HttpMethod2.PUT, RequestOptions.Auth, "/v2/elevation", "Backend.BMember.Elevate");
		internal static readonly ApiRequest UpdateEmail = new ApiRequest(HttpMethod2.PUT, RequestOptions.Auth, "/federation/gamer/email/v3", "Backend.BMember.UpdateEmail");
		/// <summary>
		/// CheckUserInBackend and UpdateEmail share the "/federation/gamer" prefix but use
		/// different verbs, GET against PUT.
		/// </summary>
		internal static readonly ApiRequest CheckUserInBackend = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/federation/gamer/v3", "Backend.BMember.CheckUserInBackend");
		internal static readonly ApiRequest GetGpgsAccessTokenInBackend = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/federation/" + uriVersionPrefix + "v1/client-info", "Backend.BMember.GetGPGSAccessTokenInBackend");
		/// <summary>
		/// From here, many member calls switch to RequestOptions.Gamer, whose default base already
		/// ends in "/data".
		/// </summary>
		internal static readonly ApiRequest RevokeAppleToken = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Gamer, "/gamer/revokeToken", "Backend.BMember.RevokeAppleToken");
		internal static readonly ApiRequest GetMyCountryCode = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v2.1/country", "Backend.BMember.GetMyCountryCode");
		/// <summary>
		/// GetMyCountryCode, GetCountryCodeByInDate and UpdateCountryCode share the
		/// "/gamer/v2.1/country" root. The ByInDate form only adds one trailing slot, and the
		/// update is a POST to the bare root.
		/// </summary>
		internal static readonly ApiRequest GetCountryCodeByInDate = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v2.1/country/{0}", "Backend.BMember.GetCountryCodeByIndate");
		internal static readonly ApiRequest UpdateCountryCode = new ApiRequest(HttpMethod2.POST, RequestOptions.Gamer, "/gamer/v2.1/country", "Backend.BMember.UpdateCountryCode");
		/// <summary>
		/// The character calls return to the Auth group. Creating a character and listing
		/// characters share a path and differ only in verb.
		/// </summary>
		internal static readonly ApiRequest CreateCharacter = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/character", "Backend.Multi.Character.CreateCharacter");
		internal static readonly ApiRequest GetCharacterList = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/v2/character", "Backend.Multi.Character.GetCharacterList");
		internal static readonly ApiRequest GetCharacter = new ApiRequest(HttpMethod2.GET, RequestOptions.Auth, "/v2/character/{0}", "Backend.Multi.Character.GetCharacterList");
		/// <summary>
		/// LoginCharacter and DeleteCharacter use the same two-slot path and differ only in verb
		/// (POST against DELETE). Changing the verb therefore changes the action taken on the same
		/// resource.
		/// </summary>
		internal static readonly ApiRequest LoginCharacter = new ApiRequest(HttpMethod2.POST, RequestOptions.Auth, "/v2/character/{0}/{1}", "Backend.Multi.Character.LoginCharacter");
		internal static readonly ApiRequest DeleteCharacter = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Auth, "/v2/character/{0}/{1}", "Backend.Multi.Character.DeleteCharacter");
		internal static readonly ApiRequest UpdateNickname = new ApiRequest(HttpMethod2.POST, RequestOptions.Gamer, "/gamer/" + uriVersionPrefix + "v3/nickname", "Backend.BMember.UpdateNickname");
		/// <summary>
		/// The V2 suffix in the field names does not match the path version. GetUserInfoV2 targets
		/// v3.2 and GetUserInfo targets v3.1, and the ByInDate and ByNickName pairs below split the
		/// same way.
		/// </summary>
		internal static readonly ApiRequest GetUserInfoV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.2", "Backend.BMember.GetUserInfoV2");
		internal static readonly ApiRequest GetUserInfo = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.1", "Backend.BMember.GetUserInfo");
		/// <summary>
		/// ResetPassword, ConfirmCustomPassword, FindCustomId and IsAccessTokenAlive sit among the
		/// member calls but use the Api group. They go to the api host, not the gamer host.
		/// </summary>
		internal static readonly ApiRequest ResetPassword = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/setting/password/v2.1", "Backend.BMember.ResetPassword");
		internal static readonly ApiRequest UpdatePassword = new ApiRequest(HttpMethod2.PUT, RequestOptions.Gamer, "/gamer/v2.1/password", "Backend.BMember.UpdatePassword");
		internal static readonly ApiRequest UpdateCustomEmail = new ApiRequest(HttpMethod2.POST, RequestOptions.Gamer, "/gamer/v2.4/moreInfo", "Backend.BMember.UpdateCustomEmail");
		/// <summary>
		/// The value for {0} goes straight into the path as a segment; this table does no escaping
		/// of it.
		/// </summary>
		internal static readonly ApiRequest CheckNicknameDuplication = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v2/check/{0}", "Backend.BMember.CheckNicknameDuplication");
		internal static readonly ApiRequest ConfirmCustomPassword = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/setting/password/confirm/v2.1", "Backend.BMember.ConfirmCustomPassword");
		internal static readonly ApiRequest FindCustomId = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/setting/account/v2.1", "Backend.BMember.FindCustomID");
		internal static readonly ApiRequest IsAccessTokenAlive = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/isAliveToken", "Backend.BMember.IsAccessTokenAlive");
		/// <summary>
		/// In the ByInDate and ByNickName entries the slot sits inside a query string, right after
		/// "?inDate=" or "?nickname=". A value containing '&amp;' or '#' would change the query
		/// unless it is escaped before it is put in.
		/// </summary>
		internal static readonly ApiRequest GetUserInfoByInDateV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.2/inDate?inDate={0}", "Backend.BMember.GetUserInfoByInDateV2");
		internal static readonly ApiRequest GetUserInfoByNickNameV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.2/nickname?nickname={0}", "Backend.BMember.GetUserInfoByNickNameV2");
		internal static readonly ApiRequest GetUserInfoByInDate = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.1/inDate?inDate={0}", "Backend.BMember.GetUserInfoByInDate");
		internal static readonly ApiRequest GetUserInfoByNickName = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/v3.1/nickname?nickname={0}", "Backend.BMember.GetUserInfoByNickName");
		internal static readonly ApiRequest GetRandomDataTableList = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/randomPool/v1", "Backend.RandomInfo.GetRandomDataTableList");
		internal static readonly ApiRequest SetRandomData = new ApiRequest(HttpMethod2.POST, RequestOptions.Gamer, "/randomPool/v1/{0}", "Backend.RandomInfo.SetRandomData");
		/// <summary>
		/// Five slots: a path segment, then pivot, gap, count and type, in that order. For example,
		/// filling them with a name, 100, 10, 5 and 1 gives
		/// ".../{name}?pivot=100&amp;gap=10&amp;count=5&amp;type=1".
		/// </summary>
		internal static readonly ApiRequest GetRandomData = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/randomPool/v1/{0}?pivot={1}&gap={2}&count={3}&type={4}", "Backend.RandomInfo.GetRandomData");
		/// <summary>
		/// Two slots: the same path segment, then type.
		/// </summary>
		internal static readonly ApiRequest DeleteRandomData = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Gamer, "/randomPool/v1/{0}?type={1}", "Backend.RandomInfo.DeleteRandomData");
		/// <summary>
		/// The V1 set repeats the four randomPool calls under "/gamer/property" with the same slot
		/// layouts. Callers can switch between the two sets without changing their arguments.
		/// </summary>
		internal static readonly ApiRequest GetRandomDataTableListV1 = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/property/randomPool/v1", "Backend.RandomInfo.GetRandomDataTableListV1");
		internal static readonly ApiRequest SetRandomDataV1 = new ApiRequest(HttpMethod2.POST, RequestOptions.Gamer, "/gamer/property/randomPool/v1/{0}", "Backend.RandomInfo.SetRandomDataV1");
		internal static readonly ApiRequest GetRandomDataV1 = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/property/randomPool/v1/{0}?pivot={1}&gap={2}&count={3}&type={4}", "Backend.RandomInfo.GetRandomDataV1");
		internal static readonly ApiRequest DeleteRandomDataV1 = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Gamer, "/gamer/property/randomPool/v1/{0}?type={1}", "Backend.RandomInfo.DeleteRandomDataV1");
		/// <summary>
		/// {0} follows "list" with no separator, so it must be empty or start with its own '?' or
		/// '/'. An empty value leaves "/gamer/property/list".
		/// </summary>
		internal static readonly ApiRequest GetGroupTable = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/property/list{0}", "Backend.Group.Table.Get");
		/// <summary>
		/// {2} follows the limit value with no separator, so it must be empty or begin with
		/// '&amp;'. For example, a limit of 10 with an empty {2} gives "?limit=10", and with
		/// "&amp;offset=20" gives "?limit=10&amp;offset=20".
		/// </summary>
		internal static readonly ApiRequest GetGroupMember = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/property/user/{0}?limit={1}{2}", "Backend.Group.Member.Get");
		internal static readonly ApiRequest GetGroup = new ApiRequest(HttpMethod2.GET, RequestOptions.Gamer, "/gamer/property/user", "Backend.Group.Get");
		/// <summary>
		/// Update and UpdateV1 are both PUTs on the Gamer service; only the path version differs,
		/// plain against v1.1.
		/// </summary>
		internal static readonly ApiRequest UpdateGroup = new ApiRequest(HttpMethod2.PUT, RequestOptions.Gamer, "/gamer/property", "Backend.Group.Update");
		internal static readonly ApiRequest UpdateGroupV1 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Gamer, "/gamer/property/v1.1", "Backend.Group.UpdateV1");
		/// <summary>
		/// The guild calls inside the Group block switch to RequestOptions.Social, even though
		/// their names sit beside the Gamer-based group calls.
		/// </summary>
		internal static readonly ApiRequest GetGroupDetail = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/property/guild/detail/{0}", "Backend.Group.Guild.GetGroupDetail");
		internal static readonly ApiRequest GetGuildListInGroup = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/property/guild/list", "Backend.Group.Guild.GetGuildListInGroup");
		internal static readonly ApiRequest UpdateMyGroup = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/property/guild", "Backend.Group.Guild.UpdateMyGroup");
		/// <summary>
		/// The friend lists put limit in {0} and offset in {1}. For example, 20 and 40 give
		/// "?limit=20&amp;offset=40". The notice, event and applicant lists below use the opposite
		/// order.
		/// </summary>
		internal static readonly ApiRequest GetFriendList = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/friend/v1.3?limit={0}&offset={1}", "Backend.Friend.GetFriendList");
		internal static readonly ApiRequest GetReceivedRequestList = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/friend/requestFriend/v1.2?limit={0}&offset={1}", "Backend.Friend.GetReceivedRequestList");
		internal static readonly ApiRequest GetSentRequestList = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/friend/sendFriendRequest/v1.2?limit={0}&offset={1}", "Backend.Friend.GetSentRequestList");
		internal static readonly ApiRequest RequestFriend = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/friend/requestFriend/v1.2", "Backend.Friend.RequestFriend");
		/// <summary>
		/// RevokeSentRequest, RejectFriend and BreakFriend are all one-slot DELETEs, but on three
		/// different collections: sent requests, received requests and the friend list itself.
		/// </summary>
		internal static readonly ApiRequest RevokeSentRequest = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/friend/sendFriendRequest/v1.2/{0}", "Backend.Friend.RevokeSentRequest");
		/// <summary>
		/// AcceptFriend is a POST to the friend root and carries no slot, unlike the DELETE on that
		/// same root with a slot appended.
		/// </summary>
		internal static readonly ApiRequest AcceptFriend = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/friend/v1.2", "Backend.Friend.AcceptFriend");
		internal static readonly ApiRequest RejectFriend = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/friend/requestFriend/v1.2/{0}", "Backend.Friend.RejectFriend");
		internal static readonly ApiRequest BreakFriend = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/friend/v1.2/{0}", "Backend.Friend.BreakFriend");
		internal static readonly ApiRequest GetReceivedMessageList = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/message/receive/v1.1", "Backend.Message.GetReceivedMessageList");
		/// <summary>
		/// A read and a delete of one received message share the same path, and the same holds for
		/// sent messages. Only the verb decides whether the message is fetched or removed.
		/// </summary>
		internal static readonly ApiRequest GetReceivedMessage = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/message/receive/v1/{0}", "Backend.Message.GetReceivedMessage");
		internal static readonly ApiRequest DeleteReceivedMessage = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/message/receive/v1/{0}", "Backend.Message.DeleteReceivedMessage");
		/// <summary>
		/// The message list calls use v1.1, while the calls for a single message stay on v1.
		/// </summary>
		internal static readonly ApiRequest GetSentMessageList = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/message/send/v1.1", "Backend.Message.GetSentMessageList");
		internal static readonly ApiRequest GetSentMessage = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/message/send/v1/{0}", "Backend.Message.GetSentMessage");
		internal static readonly ApiRequest DeleteSentMessage = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/message/send/v1/{0}", "Backend.Message.DeleteSentMessage");
		internal static readonly ApiRequest SendMessage = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/message/v1.1", "Backend.Message.SendMessage");
		/// <summary>
		/// CreateGuildV3 and CreateGuildV4 both POST under "/social/property". V4 adds a "v1.1"
		/// segment before "guild".
		/// </summary>
		internal static readonly ApiRequest CreateGuildV3 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/property/guild", "Backend.Guild.CreateGuildV3");
		internal static readonly ApiRequest CreateGuildV4 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/property/v1.1/guild", "Backend.Guild.CreateGuildV4");
		/// <summary>
		/// The field versions and path versions differ: ModifyGuildV3, V4 and V5 go to v3, v3.4 and
		/// v4.
		/// </summary>
		internal static readonly ApiRequest ModifyGuildV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3", "Backend.Guild.ModifyGuildV3");
		internal static readonly ApiRequest ModifyGuildV4 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3.4", "Backend.Guild.ModifyGuildV4");
		internal static readonly ApiRequest ModifyGuildV5 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v4", "Backend.Guild.ModifyGuildV5");
		internal static readonly ApiRequest GetGuildInfoV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3/guildInDate/{0}", "Backend.Guild.GetGuildInfoV3");
		/// <summary>
		/// The two forms give slot {0} different meanings. In GetAllGuildListV3, {0} is the limit.
		/// In GetAllGuildListPaged, {0} is firstKey and {1} is the limit. Both carry the same last
		/// argument.
		/// </summary>
		internal static readonly ApiRequest GetAllGuildListV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.1?limit={0}", "Backend.Guild.GetAllGuildList");
		internal static readonly ApiRequest GetAllGuildListPaged = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.1?firstKey={0}&limit={1}", "Backend.Guild.GetAllGuildList");
		internal static readonly ApiRequest GetMyGuildInfoV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3/myGuild", "Backend.Guild.GetMyGuildInfoV3");
		internal static readonly ApiRequest GetGuildInfoV4 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.5/guildInDate/{0}", "Backend.Guild.GetGuildInfoV4");
		/// <summary>
		/// Same split as the v3.1 pair: the limit is {0} here, while the paged form below puts
		/// firstKey in {0} and the limit in {1}.
		/// </summary>
		internal static readonly ApiRequest GetGuildListV4 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.5?limit={0}", "Backend.Guild.GetGuildListV4");
		internal static readonly ApiRequest GetGuildListPagedV4 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.5?firstKey={0}&limit={1}", "Backend.Guild.GetGuildListV4");
		internal static readonly ApiRequest GetMyGuildInfoV4 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.5/myGuild", "Backend.Guild.GetMyGuildInfoV4");
		/// <summary>
		/// ApplyGuildV3 takes its target in {0}, while SetRegistrationValueV3 is a PUT with no slot
		/// on the "immediate" sub-path.
		/// </summary>
		internal static readonly ApiRequest ApplyGuildV3 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v3.1/{0}", "Backend.Guild.ApplyGuildV3");
		internal static readonly ApiRequest SetRegistrationValueV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3.1/immediate", "Backend.Guild.SetRegistrationValueV3");
		internal static readonly ApiRequest WithdrawGuild = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/guild/v3.3/member", "Backend.Guild.WithdrawGuild");
		/// <summary>
		/// Both member-list forms keep the same path segment in {0}. The paged form inserts
		/// firstKey at {1} and moves the limit to {2}.
		/// </summary>
		internal static readonly ApiRequest GetGuildMemberListV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.3/{0}/member?limit={1}", "Backend.Guild.GetGuildMemberListV3");
		internal static readonly ApiRequest GetGuildMemberListPagedV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.3/{0}/member?firstKey={1}&limit={2}", "Backend.Guild.GetGuildMemberListV3");
		/// <summary>
		/// NominateMasterV3 and ClaimGuildMaster are both PUTs under "master". Only the nominate
		/// call takes a slot, and the claim uses v3.5.
		/// </summary>
		internal static readonly ApiRequest NominateMasterV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3/master/{0}", "Backend.Guild.NominateMasterV3");
		internal static readonly ApiRequest ClaimGuildMaster = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3.5/master/claim", "Backend.Guild.ClaimGuildMaster");
		/// <summary>
		/// Nominating and releasing a vice master use the same path; the verb (PUT against DELETE)
		/// decides the action.
		/// </summary>
		internal static readonly ApiRequest NominateViceMasterV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3/viceMaster/{0}", "Backend.Guild.NominateViceMasterV3");
		internal static readonly ApiRequest ReleaseViceMasterV3 = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/guild/v3/viceMaster/{0}", "Backend.Guild.ReleaseViceMasterV3");
		/// <summary>
		/// The applicant list puts offset first. For example, an offset of 0 and a limit of 10 give
		/// "?offset=0&amp;limit=10".
		/// </summary>
		internal static readonly ApiRequest GetApplicantsV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3/applicant?offset={0}&limit={1}", "Backend.Guild.GetApplicantsV3");
		/// <summary>
		/// Approving and rejecting an applicant share one path and differ only in verb (PUT against
		/// DELETE). ExpelMemberV3 is the same kind of DELETE on "member".
		/// </summary>
		internal static readonly ApiRequest ApproveApplicantV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3/applicant/{0}", "Backend.Guild.ApproveApplicantV3");
		internal static readonly ApiRequest RejectApplicantV3 = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/guild/v3/applicant/{0}", "Backend.Guild.RejectApplicantV3");
		internal static readonly ApiRequest ExpelMemberV3 = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Social, "/social/guild/v3/member/{0}", "Backend.Guild.ExpelMemberV3");
		/// <summary>
		/// A UseGoods entry and the ContributeGoods entry of the same version are identical POSTs
		/// to the same path (v3.1, v3.4 or v4). Each pair differs only in its last argument.
		/// </summary>
		internal static readonly ApiRequest UseGoodsV3 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v3.1/goods", "Backend.Guild.UseGoodsV3");
		internal static readonly ApiRequest UseGoodsV4 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v3.4/goods", "Backend.Guild.UseGoodsV4");
		internal static readonly ApiRequest UseGoodsV5 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v4/goods", "Backend.Guild.UseGoodsV5");
		internal static readonly ApiRequest ContributeGoodsV3 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v3.1/goods", "Backend.Guild.ContributeGoodsV3");
		internal static readonly ApiRequest ContributeGoodsV4 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v3.4/goods", "Backend.Guild.ContributeGoodsV4");
		internal static readonly ApiRequest ContributeGoodsV5 = new ApiRequest(HttpMethod2.POST, RequestOptions.Social, "/social/guild/v4/goods", "Backend.Guild.ContributeGoodsV5");
		internal static readonly ApiRequest GetGuildInDateByGuildNameV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3/guildName/{0}", "Backend.Guild.GetGuildIndateByGuildNameV3");
		/// <summary>
		/// The goods read for one's own guild takes no slot, while the read by guild takes the key
		/// in {0}; both use v3.1.
		/// </summary>
		internal static readonly ApiRequest GetMyGuildGoodsV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.1/myGuildGoods", "Backend.Guild.GetMyGuildGoodsV3");
		internal static readonly ApiRequest GetGuildGoodsByIndateV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/guild/v3.1/guildGoods/{0}", "Backend.Guild.GetGuildGoodsByIndateV3");
		/// <summary>
		/// Despite the UpdateGuildCountryCodeV3 name, the path is v3.2, and the country value rides
		/// in {0} as a path segment.
		/// </summary>
		internal static readonly ApiRequest UpdateGuildCountryCodeV3 = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3.2/country/{0}", "Backend.Guild.UpdateCountryCodeV3");
		internal static readonly ApiRequest UpdateGuildName = new ApiRequest(HttpMethod2.PUT, RequestOptions.Social, "/social/guild/v3.4/guildName", "Backend.Guild.UpdateGuildName");
		/// <summary>
		/// Reaches a different path, under "/social/property", yet carries the same last argument
		/// as GetGuildInDateByGuildNameV3.
		/// </summary>
		internal static readonly ApiRequest GetGuildByGuildNameProperty = new ApiRequest(HttpMethod2.GET, RequestOptions.Social, "/social/property/guild/guildName/{0}", "Backend.Guild.GetGuildIndateByGuildNameV3");
		/// <summary>
		/// The notice list comes in two forms: offset in {0} and limit in {1}, or limit alone in
		/// {0} when no offset is sent. The two forms share one last argument.
		/// </summary>
		internal static readonly ApiRequest NoticeList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/v2?offset={0}&limit={1}", "Backend.Notice.NoticeList");
		internal static readonly ApiRequest NoticeListByLimit = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/v2?limit={0}", "Backend.Notice.NoticeList");
		internal static readonly ApiRequest NoticeOne = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/v2/{0}", "Backend.Notice.NoticeOne");
		/// <summary>
		/// Uses the Storage group, with the slot as the very first path segment.
		/// GetDefaultServiceBaseUrl gives Storage an environment label only for suffixes that start
		/// with "alpha".
		/// </summary>
		internal static readonly ApiRequest GetTempNotice = new ApiRequest(HttpMethod2.GET, RequestOptions.Storage, "/{0}/project/notice/emergency.json", "Backend.Notice.GetTempNotice");
		/// <summary>
		/// The V2 notice calls use the "branch/v1" path and keep the same slot layouts as the v2
		/// calls above.
		/// </summary>
		internal static readonly ApiRequest NoticeListV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/branch/v1?offset={0}&limit={1}", "Backend.Notice.NoticeListV2");
		internal static readonly ApiRequest NoticeListV2ByLimit = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/branch/v1?limit={0}", "Backend.Notice.NoticeListV2");
		internal static readonly ApiRequest NoticeOneV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/notice/branch/v1/{0}", "Backend.Notice.NoticeOneV2");
		/// <summary>
		/// The event calls mirror the notice calls, both in slot order and in the pairing of an
		/// offset form with a limit-only form.
		/// </summary>
		internal static readonly ApiRequest EventList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/v2?offset={0}&limit={1}", "BackendEvent.EventList");
		internal static readonly ApiRequest EventListByLimit = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/v2?limit={0}", "Backend.Event.EventList");
		internal static readonly ApiRequest EventOne = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/v2/{0}", "Backend.Event.EventOne");
		internal static readonly ApiRequest EventListV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/branch/v1?offset={0}&limit={1}", "Backend.Event.EventListV2");
		internal static readonly ApiRequest EventListV2ByLimit = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/branch/v1?limit={0}", "Backend.Event.EventListV2");
		internal static readonly ApiRequest EventOneV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/event/branch/v1/{0}", "Backend.Event.EventOneV2");
		/// <summary>
		/// The field names and path versions do not line up. GetPolicy uses v1.3, GetPolicyV1 uses
		/// v1.1, and GetPolicyV3 uses "branch/v1". GetPolicy and GetPolicyV1 also share their last
		/// argument.
		/// </summary>
		internal static readonly ApiRequest GetPolicy = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/policy/v1.3", "Backend.Policy.GetPolicy");
		internal static readonly ApiRequest GetPolicyV3 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/policy/branch/v1", "Backend.Policy.GetPolicyV3");
		internal static readonly ApiRequest GetPolicyV1 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/policy/v1.1", "Backend.Policy.GetPolicy");
		internal static readonly ApiRequest GetQuestionAuthorize = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/operation/authorization", "Backend.Question.GetQuestionAuthorize");
		internal static readonly ApiRequest GetDefaultQuestionForm = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/question/v1.2", "Backend.Question.GetDefaultQuestionForm");
		/// <summary>
		/// The list path takes one slot, and the firstKey form below adds a second one as a query
		/// value.
		/// </summary>
		internal static readonly ApiRequest GetQuestionList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/question/v1.1/list/{0}", "Backend.Question.GetQuestionList");
		internal static readonly ApiRequest GetQuestionListByFirstKey = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/question/v1.1/list/{0}?firstKey={1}", "Backend.Question.GetQuestionList");
		/// <summary>
		/// Two slots, both path segments: the same list segment as above, then the item.
		/// </summary>
		internal static readonly ApiRequest GetQuestionOne = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/question/v1.1/list/{0}/{1}", "Backend.Question.GetQuestionOne");
		/// <summary>
		/// SendQuestion is on v1.2, while UploadQuestionImage is on v1.1 with an "/image" tail.
		/// Both take {0} as a path segment.
		/// </summary>
		internal static readonly ApiRequest SendQuestion = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/question/v1.2/{0}", "Backend.Question.SendQuestion");
		internal static readonly ApiRequest UploadQuestionImage = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/question/v1.1/{0}/image", "Backend.Question.UploadQuestionImage");
		/// <summary>
		/// The user and guild table lists are the same GET with the rankType query fixed in the
		/// path, so neither has a slot.
		/// </summary>
		internal static readonly ApiRequest GetUserRankTableList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1?rankType=user", "Backend.URank.User.GetRankTableList");
		internal static readonly ApiRequest GetGuildRankTableList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1?rankType=guild", "Backend.URank.Guild.GetRankTableList");
		/// <summary>
		/// The user and guild rank lists share verb, group and template. Only their last argument
		/// differs.
		/// </summary>
		internal static readonly ApiRequest GetUserRankList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}?limit={1}&offset={2}", "Backend.URank.User.GetRankList");
		internal static readonly ApiRequest GetGuildRankList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}?limit={1}&offset={2}", "Backend.URank.Guild.GetRankList");
		/// <summary>
		/// These calls take two slots, with the gap as a query value. The two calls after them add
		/// an id segment at {1} and move the gap to {2}.
		/// </summary>
		internal static readonly ApiRequest GetMyUserRank = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/gamer?gap={1}", "Backend.URank.User.GetMyRank");
		internal static readonly ApiRequest GetMyGuildRank = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/guild?gap={1}", "Backend.URank.Guild.GetMyRank");
		internal static readonly ApiRequest GetUserRank = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/gamer/{1}?gap={2}", "Backend.URank.User.GetUserRank");
		internal static readonly ApiRequest GetGuildRankOfUser = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/guild/{1}?gap={2}", "Backend.URank.Guild.GetMyGuildRank");
		/// <summary>
		/// Score lookups take the score as the final path segment, {1}, with no query.
		/// </summary>
		internal static readonly ApiRequest GetUserRankListByScore = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/user/score/{1}", "Backend.URank.User.GetRankListByScore");
		internal static readonly ApiRequest GetGuildRankListByScore = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.4/{0}/guild/score/{1}", "Backend.URank.Guild.GetRankListByScore");
		internal static readonly ApiRequest GetUserRankRewardList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1/rankreward/{0}", "Backend.URank.User.GetRankRewardList");
		internal static readonly ApiRequest GetGuildRankRewardList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1/rankreward/{0}", "Backend.URank.Guild.GetRankRewardList");
		/// <summary>
		/// UpdateUserScore, ContributeGuildGoods and UpdateGuildMetaData are identical POSTs to one
		/// v1.2 template and differ only in their last argument.
		/// </summary>
		internal static readonly ApiRequest UpdateUserScore = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/rank/union/v1.2/{0}", "Backend.URank.User.UpdateUserScore");
		internal static readonly ApiRequest ContributeGuildGoods = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/rank/union/v1.2/{0}", "Backend.URank.Guild.ContributeGuildGoods");
		internal static readonly ApiRequest UpdateGuildMetaData = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/rank/union/v1.2/{0}", "Backend.URank.Guild.UpdateGuildMetaData");
		/// <summary>
		/// The past-rank lists for users and guilds share one v1.5 template with three slots: a
		/// path segment, then limit and offset.
		/// </summary>
		internal static readonly ApiRequest GetUserPastRankList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.5/rankUuid/{0}/pastRank?limit={1}&offset={2}", "Backend.URank.User.GetPastRankList");
		internal static readonly ApiRequest GetGuildPastRankList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/rank/union/v1.5/rankUuid/{0}/pastRank?limit={1}&offset={2}", "Backend.URank.Guild.GetPastRankList");
		/// <summary>
		/// The leaderboard block repeats the rank layout under "/data/property/leaderboard", with
		/// separate user and guild entries.
		/// </summary>
		internal static readonly ApiRequest GetUserLeaderboards = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard?rankType=user", "Backend.Leaderboard.GetLeaderboards");
		internal static readonly ApiRequest GetGuildLeaderboards = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard?rankType=guild", "Backend.Leaderboard.Guild.GetLeaderboards");
		/// <summary>
		/// The user and guild leaderboard reads, with limit in {1} and offset in {2}, share one
		/// template, as do the reward and past-leaderboard pairs below.
		/// </summary>
		internal static readonly ApiRequest GetLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}?limit={1}&offset={2}", "Backend.Leaderboard.GetLeaderboard");
		internal static readonly ApiRequest GetGuildLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}?limit={1}&offset={2}", "Backend.Leaderboard.Guild.GetLeaderboard");
		internal static readonly ApiRequest GetMyLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/gamer?gap={1}", "Backend.Leaderboard.GetMyLeaderboard");
		internal static readonly ApiRequest GetMyGuildLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/guild?gap={1}", "Backend.Leaderboard.Guild.GetMyLeaderboard");
		internal static readonly ApiRequest GetOtherUserLeaderboardPlace = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/gamer/{1}?gap={2}", "Backend.Leaderboard.GetOtherUserLeaderboardPlace");
		internal static readonly ApiRequest GetOtherGuildLeaderboardPlace = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/guild/{1}?gap={2}", "Backend.Leaderboard.Guild.GetOtherGuildLeaderboardPlace");
		internal static readonly ApiRequest GetLeaderboardByScore = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/gamer/score/{1}", "Backend.Leaderboard.GetLeaderboardByScore");
		internal static readonly ApiRequest GetGuildLeaderboardByScore = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/guild/score/{1}", "Backend.Leaderboard.Guild.GetLeaderboardByScore");
		internal static readonly ApiRequest GetLeaderboardReward = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/reward/{0}", "Backend.Leaderboard.GetLeaderboardReward");
		internal static readonly ApiRequest GetGuildLeaderboardReward = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/reward/{0}", "Backend.Leaderboard.Guild.GetLeaderboardReward");
		/// <summary>
		/// Only the user update uses v1.1. The two guild updates below share an unversioned
		/// template with each other.
		/// </summary>
		internal static readonly ApiRequest UpdateMyDataAndRefreshLeaderboard = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/property/leaderboard/v1.1/{0}", "Backend.Leaderboard.UpdateMyDataAndRefreshLeaderboard");
		internal static readonly ApiRequest UpdateMyGuildGoodsAndRefreshLeaderboard = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/property/leaderboard/{0}", "Backend.Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard");
		internal static readonly ApiRequest UpdateGuildInfoAndRefreshLeaderboard = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/property/leaderboard/{0}", "Backend.Leaderboard.Guild.UpdateGuildInfoAndRefreshLeaderboard");
		internal static readonly ApiRequest GetPastLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/pastRank?limit={1}&offset={2}", "Backend.Leaderboard.User.GetPastLeaderboard");
		internal static readonly ApiRequest GetGuildPastLeaderboard = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/property/leaderboard/{0}/pastRank?limit={1}&offset={2}", "Backend.Leaderboard.Guild.GetPastLeaderboard");
		/// <summary>
		/// The PlayerData calls use the GameInfo group, whose default base ends in "/data", just
		/// like Gamer, Post and Social.
		/// </summary>
		internal static readonly ApiRequest GetAllTableList = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/v3.1/union/tables", "Backend.PlayerData.GetAllTableList");
		internal static readonly ApiRequest GetCompressTableList = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/improve/v1/tables", "Backend.PlayerData.GetCompressTableList");
		internal static readonly ApiRequest CreateData = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/improve/v1.2", "Backend.PlayerData.CreateData");
		/// <summary>
		/// {1} follows a literal '?', so it is raw query text without its own question mark. An
		/// empty {1} leaves a trailing '?' at the end of the path.
		/// </summary>
		internal static readonly ApiRequest GetData = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/improve/v1/{0}?{1}", "Backend.PlayerData.GetData");
		internal static readonly ApiRequest GetMyData = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/improve/v1/{0}/mine?{1}", "Backend.PlayerData.GetMyData");
		/// <summary>
		/// UpdateData, the operator update and DeleteData all take no slot. Whatever identifies the
		/// target is not in the path.
		/// </summary>
		internal static readonly ApiRequest UpdateData = new ApiRequest(HttpMethod2.PUT, RequestOptions.GameInfo, "/gameinfo/improve/v1.1", "Backend.PlayerData.UpdateData");
		internal static readonly ApiRequest UpdateDataByOperation = new ApiRequest(HttpMethod2.PUT, RequestOptions.GameInfo, "/gameinfo/improve/v1/operator", "Backend.PlayerData.UpdateDataByOperation");
		internal static readonly ApiRequest DeleteData = new ApiRequest(HttpMethod2.DELETE, RequestOptions.GameInfo, "/gameinfo/improve/v1", "Backend.PlayerData.DeleteData");
		/// <summary>
		/// TransactionRead and TransactionWrite are both POSTs, even though one only reads, and
		/// they are on different versions, v1 against v1.2.
		/// </summary>
		internal static readonly ApiRequest TransactionRead = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/improve/v1/transactionRead", "Backend.PlayerData.TransactionRead");
		internal static readonly ApiRequest TransactionWrite = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/improve/v1.2/transactionWrite", "Backend.PlayerData.TransactionWrite");
		/// <summary>
		/// The GameData calls use the "union" path on mixed versions (v3.3, v3.4, v3.5). The
		/// version is fixed per entry, not shared.
		/// </summary>
		internal static readonly ApiRequest InsertGameData = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/v3.5/union", "Backend.GameData.Insert");
		/// <summary>
		/// Same two-slot shape as GetData: a path segment, then raw query text after a literal '?'.
		/// </summary>
		internal static readonly ApiRequest GetGameDataV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/v3.4/union/{0}?{1}", "Backend.GameData.GetV2");
		internal static readonly ApiRequest GetMyGameData = new ApiRequest(HttpMethod2.GET, RequestOptions.GameInfo, "/gameinfo/v3.3/union/{0}/mine?{1}", "Backend.GameData.GetMyData");
		internal static readonly ApiRequest UpdateGameDataV2 = new ApiRequest(HttpMethod2.PUT, RequestOptions.GameInfo, "/gameinfo/v3.5/union", "Backend.GameData.UpdateV2");
		internal static readonly ApiRequest UpdateGameDataWithCalculation = new ApiRequest(HttpMethod2.PUT, RequestOptions.GameInfo, "/gameinfo/v3.3/union/operator", "Backend.GameData.UpdateWithCalculation");
		internal static readonly ApiRequest DeleteGameData = new ApiRequest(HttpMethod2.DELETE, RequestOptions.GameInfo, "/gameinfo/v3.3/union", "Backend.GameData.Delete");
		internal static readonly ApiRequest GameDataTransactionRead = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/v3.3/union/transactionRead", "Backend.GameData.TransactionRead");
		internal static readonly ApiRequest GameDataTransactionWrite = new ApiRequest(HttpMethod2.POST, RequestOptions.GameInfo, "/gameinfo/v3.5/union/transactionWrite", "Backend.GameData.TransactionWrite");
		/// <summary>
		/// Two path slots and no query.
		/// </summary>
		internal static readonly ApiRequest InsertLogV2 = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/gameLog/v2/{0}/{1}", "Backend..GameLog.InsertLogV2");
		/// <summary>
		/// The chart lists come in a v2 or v3 form and a "storage/v1" form, and each form has a
		/// folder variant with one slot.
		/// </summary>
		internal static readonly ApiRequest GetChartList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v2", "Backend.Chart.GetChartList");
		internal static readonly ApiRequest GetChartListByFolder = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v3/folder/{0}", "Backend.Chart.GetChartListByFolder");
		internal static readonly ApiRequest GetChartListV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/storage/v1", "Backend.Chart.GetChartListV2");
		internal static readonly ApiRequest GetChartListByFolderV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/storage/v1/folder/{0}", "Backend.Chart.GetChartListByFolderV2");
		internal static readonly ApiRequest GetChartContents = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/storage/v1/{0}", "Backend.Chart.GetChartContents");
		/// <summary>
		/// The content table has a plain form and a folderId query form that share the same last
		/// argument.
		/// </summary>
		internal static readonly ApiRequest GetContentTable = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v4/list", "Backend.CDN.Content.Table.Get");
		internal static readonly ApiRequest GetContentTableByFolder = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v4/list?folderId={0}", "Backend.CDN.Content.Table.Get");
		/// <summary>
		/// GetContent, UpdateLocalContent and SaveLocalContent are the same GET on the same
		/// template. Their last arguments are the only difference, and {0} sits inside a query
		/// value after "fileData=".
		/// </summary>
		internal static readonly ApiRequest GetContent = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v4/url?fileData={0}", "Backend.CDN.Content.Get");
		internal static readonly ApiRequest UpdateLocalContent = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v4/url?fileData={0}", "Backend.CDN.Content.Local.Update");
		internal static readonly ApiRequest SaveLocalContent = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/chart/v4/url?fileData={0}", "Backend.CDN.Content.Local.Save");
		/// <summary>
		/// The probability table and file entries follow the same list and url pattern as the
		/// content entries above, on v2.
		/// </summary>
		internal static readonly ApiRequest GetProbabilityTable = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/v2/list", "Backend.CDN.Probability.Table.Get");
		internal static readonly ApiRequest GetProbabilityByFile = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/v2/url?fileData={0}", "Backend.CDN.Probability.Get");
		/// <summary>
		/// The cloud-save calls use the Api group under "/object-storage/folders". Upload and
		/// Delete share one template and differ only in verb.
		/// </summary>
		internal static readonly ApiRequest UploadCloudSave = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/object-storage/folders/{0}", "Backend.CloudSave.Upload");
		/// <summary>
		/// Download takes the same folder slot but adds a "/presigned" tail.
		/// </summary>
		internal static readonly ApiRequest DownloadCloudSave = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/object-storage/folders/{0}/presigned", "Backend.CloudSave.Download");
		internal static readonly ApiRequest GetCloudSaveCollectionNames = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/object-storage/folders", "Backend.CloudSave.GetCollectionNames");
		internal static readonly ApiRequest DeleteCloudSave = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Api, "/object-storage/folders/{0}", "Backend.CloudSave.Delete");
		/// <summary>
		/// Listing and using coupons share one path and differ only in verb (GET against PUT).
		/// </summary>
		internal static readonly ApiRequest GetCouponList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/coupon/v3", "Backend.Coupon.CouponList");
		internal static readonly ApiRequest UseCoupon = new ApiRequest(HttpMethod2.PUT, RequestOptions.Api, "/data/coupon/v3", "Backend.Coupon.UseCoupon");
		/// <summary>
		/// Uses the WebCoupon group, whose default base is a fixed host with no environment label.
		/// </summary>
		internal static readonly ApiRequest WebUseCoupon = new ApiRequest(HttpMethod2.POST, RequestOptions.WebCoupon, "/webCoupon", "Backend.Coupon.WebUseCoupon");
		/// <summary>
		/// Registering a device token is a POST on v1.3, while removal is a DELETE on a separate
		/// "gamer/v1" path.
		/// </summary>
		internal static readonly ApiRequest PutDeviceToken = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/push/v1.3", "Backend.PushNotification.PutDeviceToken");
		internal static readonly ApiRequest DeleteDeviceToken = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Api, "/data/push/gamer/v1", "Backend.PushNotification.DeleteDeviceToken");
		internal static readonly ApiRequest AgreeNightPushNotification = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/push/night/v1", "Backend.PushNotification.AgreeNightPushNotification");
		/// <summary>
		/// The three store checks are identical POSTs to "/data/receipt/v2.5" and differ only in
		/// their last argument.
		/// </summary>
		internal static readonly ApiRequest ValidateGooglePurchase = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/receipt/v2.5", "Backend.Receipt.IsValidateGooglePurchase");
		internal static readonly ApiRequest ValidateApplePurchase = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/receipt/v2.5", "Backend.Receipt.IsValidateApplePurchase");
		internal static readonly ApiRequest ValidateOneStorePurchase = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/receipt/v2.5", "Backend.Receipt.IsValidateOneStorePurchase");
		internal static readonly ApiRequest ValidateGoogleSubscriptionReceipt = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/receipt/v1.3", "Backend.Receipt.ValidateGoogleSubscriptionReceipt");
		/// <summary>
		/// ValidateReceipt and ValidateReceiptOpenApi share a last argument and a version but live
		/// under different roots, "/data" against "/openapi/v1".
		/// </summary>
		internal static readonly ApiRequest ValidateReceipt = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/receipt/v2.6", "Backend.Receipt.ValidateReceipt");
		internal static readonly ApiRequest ValidateReceiptOpenApi = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/openapi/v1/receipt/v2.6", "Backend.Receipt.ValidateReceipt");
		/// <summary>
		/// The refund lists take three query slots in this order: limit, offset, then orderBy. The
		/// "openapi" variants keep the same slot layout.
		/// </summary>
		internal static readonly ApiRequest GetRefundList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/refund-management?limit={0}&offset={1}&orderBy={2}", "Backend.Refund.GetRefundList");
		internal static readonly ApiRequest ChangeRefundStatus = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/refund-management/{0}/change-status", "Backend.Refund.ChangeRefundStatus");
		internal static readonly ApiRequest GetRefundListOpenApi = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/openapi/v1/refund-management?limit={0}&offset={1}&orderBy={2}", "Backend.Refund.OpenApi.GetRefundList");
		internal static readonly ApiRequest ChangeRefundStatusOpenApi = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/openapi/v1/refund-management/{0}/change-status", "Backend.Refund.OpenApi.ChangeRefundStatus");
		/// <summary>
		/// Listing products and reading the balance are separate GETs on "/data/billing". BuyTbc
		/// and ChargeTbc below are identical POSTs that differ only in their last argument.
		/// </summary>
		internal static readonly ApiRequest GetProductList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/billing/product", "Backend.TBC.GetProductList");
		internal static readonly ApiRequest GetTbc = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/billing/tbc", "Backend.TBC.GetTBC");
		internal static readonly ApiRequest BuyTbc = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/billing/tbc/v2.1", "Backend.TBC.BuyTBC");
		internal static readonly ApiRequest ChargeTbc = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/data/billing/tbc/v2.1", "Backend.TBC.ChargeTBC");
		/// <summary>
		/// Two slots: the post type, then the limit.
		/// </summary>
		internal static readonly ApiRequest GetPostList = new ApiRequest(HttpMethod2.GET, RequestOptions.Post, "/post/v4.1?postType={0}&limit={1}", "Backend.UPost.GetPostList");
		/// <summary>
		/// All four receive entries (single and all, generic and user) are the same PUT to
		/// "/post/v4.2". Nothing in the path names the item.
		/// </summary>
		internal static readonly ApiRequest ReceivePostItem = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/v4.2", "Backend.UPost.ReceivePostItem");
		internal static readonly ApiRequest ReceivePostItemAll = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/v4.2", "Backend.UPost.ReceivePostItemAll");
		/// <summary>
		/// The coupon-post calls use their own "couponPost/v1" root. Only the single-item receive
		/// takes a slot.
		/// </summary>
		internal static readonly ApiRequest GetCouponPostList = new ApiRequest(HttpMethod2.GET, RequestOptions.Post, "/post/couponPost/v1?limit={0}", "Backend.UPost.GetPostList(Coupon)");
		internal static readonly ApiRequest ReceiveCouponPostItem = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/couponPost/v1/{0}", "Backend.UPost.ReceivePostItem(Coupon)");
		internal static readonly ApiRequest ReceiveCouponPostItemAll = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/couponPost/v1", "Backend.UPost.ReceivePostItemAll(Coupon)");
		/// <summary>
		/// The post type is fixed to user in the path, so {0} here is the limit, whereas in
		/// GetPostList {0} is the post type.
		/// </summary>
		internal static readonly ApiRequest GetUserPostList = new ApiRequest(HttpMethod2.GET, RequestOptions.Post, "/post/v4.1?postType=user&limit={0}", "Backend.UPost.GetPostList");
		internal static readonly ApiRequest ReceiveUserPostItem = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/v4.2", "Backend.UPost.ReceivePostItem");
		internal static readonly ApiRequest ReceiveUserPostItemAll = new ApiRequest(HttpMethod2.PUT, RequestOptions.Post, "/post/v4.2", "Backend.UPost.ReceivePostItemAll");
		/// <summary>
		/// SendPost and DeleteUserPostItem are on v3, unlike the v4.x list and receive calls.
		/// </summary>
		internal static readonly ApiRequest SendPost = new ApiRequest(HttpMethod2.POST, RequestOptions.Post, "/post/v3", "Backend.UPost.SendPost");
		internal static readonly ApiRequest DeleteUserPostItem = new ApiRequest(HttpMethod2.DELETE, RequestOptions.Post, "/post/v3/{0}", "Backend.UPost.DeleteUserPostItem");
		/// <summary>
		/// The probability card lists have a v1 form and a "storage/v1" form. The storage entries
		/// below add one or two slots, and the contents call adds a "/details" tail on v1.1.
		/// </summary>
		internal static readonly ApiRequest GetProbabilityCardList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/v1", "Backend.ProbabilityTable.GetProbabilityCardList");
		internal static readonly ApiRequest GetProbabilityCardListV2 = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/storage/v1", "Backend.ProbabilityTable.GetProbabilityCardListV2");
		internal static readonly ApiRequest GetProbabilityStorage = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/storage/v1/{0}", "Backend.ProbabilityTable.GetProbability");
		internal static readonly ApiRequest GetProbabilityStorages = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/storage/v1/{0}/{1}", "Backend.ProbabilityTable.GetProbabilitys");
		internal static readonly ApiRequest GetProbabilityContents = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/probability/storage/v1.1/{0}/details", "Backend.ProbabilityTable.GetProbabilityContents");
		/// <summary>
		/// Both function calls use "/backend-function/base/v1". Listing appends "/functions", while
		/// invoking POSTs to the bare root.
		/// </summary>
		internal static readonly ApiRequest GetFunctionList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/backend-function/base/v1/functions", "Backend.Function.GetFunctionList");
		internal static readonly ApiRequest InvokeFunction = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/backend-function/base/v1", "Backend.Function.InvokeFunction");
		/// <summary>
		/// These two are mutable, unlike the request entries, so any code with internal access can
		/// change them at run time. As ushort values they must stay within 0 to 65535; with these
		/// defaults the two ends are 10,000 apart.
		/// </summary>
		internal static ushort PortRangeStart = 40000;
		internal static ushort PortRangeEnd = 50000;
		/// <summary>
		/// Six slots: four path segments, then limit and offset. There is a '/' before the '?', so
		/// the last path segment is followed by an empty one.
		/// </summary>
		internal static readonly ApiRequest GetMatchRecord = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/matchmake/v2/{0}/{1}/{2}/{3}/?limit={4}&offset={5}", "Backend.Match.GetMatchRecord");
		/// <summary>
		/// IsGameRoomActivate uses v1.1, while the two match list calls use v2.
		/// </summary>
		internal static readonly ApiRequest IsGameRoomActivate = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/matchmake/v1.1/room", "Backend.Match.IsGameRoomActivate");
		internal static readonly ApiRequest GetMatchList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/data/matchmake/v2", "Backend.Match.GetMatchList");
		/// <summary>
		/// The chat calls use the Api group, not the chat address returned by GetChatUrl.
		/// </summary>
		internal static readonly ApiRequest ChatStatus = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/chat/v1", "Backend.Chat.GetChatStatus");
		internal static readonly ApiRequest ChatGroupChannelList = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/chat/v3/channel/{0}", "Backend.Chat.GetGroupChannelList");
		/// <summary>
		/// The filter version read and the filter list read share the same last argument and differ
		/// only in path.
		/// </summary>
		internal static readonly ApiRequest ChatFilterDataVersion = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/chat/v1/filterVersion", "Backend.Chat.SetFilterUse");
		internal static readonly ApiRequest ChatFilterData = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/chat/v1/filterList", "Backend.Chat.SetFilterUse");
		internal static readonly ApiRequest ChatReport = new ApiRequest(HttpMethod2.POST, RequestOptions.Api, "/chat/v1.1/report", "Backend.Chat.ReportUser");
		/// <summary>Channel type number, channel inDate, then "?limit=n" or nothing.</summary>
		internal static readonly ApiRequest ChatRecent = new ApiRequest(HttpMethod2.GET, RequestOptions.Api, "/chat/v1.2/recentChat/{0}/{1}{2}", "Backend.Chat.GetRecentChat");

		/// <summary>
		/// A read-only view of environmentSuffix that GetLogUrl and the other getters test with
		/// StartsWith. GetChatUrl and GetDefaultServiceBaseUrl read the field directly instead.
		/// </summary>
		internal static string EnvironmentSuffix => environmentSuffix;

		/// <summary>
		/// Works out the base address for a service group. A worked example: with ServerAddress set
		/// to an address ending in '/', Gamer's default path "/data" is kept, so the result is that
		/// address without its final '/' followed by "/data". For Api the default path is "/",
		/// which TrimEnd empties, so the result is just the trimmed ServerAddress.
		/// </summary>
		internal static string GetServiceBaseUrl(RequestOptions option)
		{
			string url = GetDefaultServiceBaseUrl(option);
			// A null or empty ServerAddress keeps the default. An empty default, from None or an
			// unlisted option, is returned unchanged whatever ServerAddress holds. This check also
			// keeps the Uri constructor below from receiving an empty string, which it would
			// reject with an exception.
			if (string.IsNullOrEmpty(ServerAddress) || string.IsNullOrEmpty(url))
			{
				return url;
			}
			// Keeps the service's path (such as "/data") on the set address.
			return ServerAddress.TrimEnd('/') + new System.Uri(url).AbsolutePath.TrimEnd('/');
		}

		/// <summary>
		/// Set by Backend.Initialize from BackendCustomSetting.serverAddress; empty keeps the hosts
		/// below.
		/// </summary>
		internal static string ServerAddress = string.Empty;

		/// <summary>
		/// Maps each RequestOptions value to its default base, splicing environmentSuffix in
		/// between the service label and the domain. With the empty suffix, every case gives the
		/// unlabelled host.
		/// </summary>
		private static string GetDefaultServiceBaseUrl(RequestOptions option)
		{
			switch (option)
			{
				// None yields an empty base, and GetServiceBaseUrl passes that through untouched.
				// Requests in this group therefore have to carry a full address in their path, as
				// GetGpgsAccessTokenForGoogle does.
				case RequestOptions.None:
					return string.Empty;
				// The Auth and Api bases have no path part, so a custom ServerAddress takes their
				// place entirely.
				case RequestOptions.Auth:
					return "https://auth." + environmentSuffix + "galrirex.io";
				case RequestOptions.Api:
					return "https://api." + environmentSuffix + "galrirex.io";
				// Gamer, GameInfo, Post and Social bases end in "/data". That path is what
				// GetServiceBaseUrl keeps when it moves a request onto ServerAddress.
				case RequestOptions.Gamer:
					return "https://gamer." + environmentSuffix + "galrirex.io/data";
				case RequestOptions.GameInfo:
					return "https://gameinfo." + environmentSuffix + "galrirex.io/data";
				case RequestOptions.Post:
					return "https://post." + environmentSuffix + "galrirex.io/data";
				case RequestOptions.Social:
					return "https://social." + environmentSuffix + "galrirex.io/data";
				case RequestOptions.Storage:
					// Only a suffix starting with "alpha" is spliced into the storage host. A
					// "beta" suffix, or any other, gets the same unlabelled storage host as
					// production, and with the empty suffix storagePrefix is empty.
					string storagePrefix = environmentSuffix.StartsWith("alpha") ? environmentSuffix : string.Empty;
					return "https://storage." + storagePrefix + "galrirex.io";
				case RequestOptions.WebCoupon:
					// A fixed host with no environment label, so it is the same in every
					// environment. Because its path is just "/", GetServiceBaseUrl still replaces
					// it with ServerAddress when one is set.
					return "https://webcoupon-api.example";
				// Any value not listed above, including an integer cast to RequestOptions that
				// matches no member, gets an empty base, just like None.
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// A plain read and write over the hidden field, with no checks. Null and empty both count
		/// as "no override" in GetLogUrl.
		/// </summary>
		internal static string LogServerOverride
		{
			get => logServerOverride;
			set => logServerOverride = value;
		}

		internal static string GetLogUrl
		{
			get
			{
				// The override wins whenever it is non-empty, and it is returned as is, without
				// the suffix checks below.
				if (!string.IsNullOrEmpty(LogServerOverride))
				{
					return LogServerOverride;
				}

				// Both the alpha and beta suffixes go to the one alpha log host. Only the
				// remaining suffixes, including the empty one, reach the production host.
				if (EnvironmentSuffix.StartsWith("alpha") || EnvironmentSuffix.StartsWith("beta"))
				{
					return "https://sdk-log.alpha.galrirex.io/log/v1";
				}

				// With the read-only empty suffix, this is the host returned whenever no override
				// is set.
				return "https://sdk-log.galrirex.io/log/v1";
			}
		}

		/// <summary>
		/// This is the only getter with separate alpha, beta and production hosts. A suffix
		/// matching neither prefix falls through to production.
		/// </summary>
		/// <summary>
		/// Set by Backend.Initialize from BackendCustomSetting.notificationServerAddress; empty
		/// keeps the hosts below.
		/// </summary>
		internal static string NotificationServerAddress = string.Empty;

		/// <summary>
		/// Checks its override first, like GetLogUrl, but gives beta its own host instead of
		/// sending it to alpha.
		/// </summary>
		internal static string GetNotificationUrl
		{
			get
			{
				// A non-empty NotificationServerAddress is returned verbatim, with no scheme or
				// path added.
				if (!string.IsNullOrEmpty(NotificationServerAddress))
				{
					return NotificationServerAddress;
				}

				// The prefixes are tested in order and the first match wins. Any suffix that
				// starts with neither reaches the production return.
				if (EnvironmentSuffix.StartsWith("alpha"))
				{
					return "https://game.notification.alpha.galrirex.io";
				}

				if (EnvironmentSuffix.StartsWith("beta"))
				{
					return "https://game.notification.beta.galrirex.io";
				}

				return "https://game.notification.galrirex.io";
			}
		}

		/// <summary>
		/// Returns a bare host name with no scheme or path, unlike the other getters, so callers
		/// must add any scheme or port themselves. Anything other than alpha, including beta, goes
		/// to the "r6" host.
		/// </summary>
		/// <summary>
		/// Set by Backend.Initialize from BackendCustomSetting.matchServerAddress; empty keeps the
		/// hosts below.
		/// </summary>
		internal static string MatchMakingHostOverride = string.Empty;

		/// <summary>
		/// Checks MatchMakingHostOverride first. A set override is returned verbatim, so to match
		/// the defaults it should also be a bare host with no scheme.
		/// </summary>
		internal static string GetMatchMakingHost
		{
			get
			{
				if (!string.IsNullOrEmpty(MatchMakingHostOverride))
				{
					return MatchMakingHostOverride;
				}

				// Only an "alpha" prefix is tested here, so a beta suffix gets the same host as
				// production.
				if (EnvironmentSuffix.StartsWith("alpha"))
				{
					return "match-making.alpha.galrirex.io";
				}

				// With the read-only empty suffix, this branch is the one taken whenever no
				// override is set.
				return "match-making.r6.galrirex.io";
			}
		}

		/// <summary>
		/// Has no override field, so only the suffix decides: alpha gets its own host, and every
		/// other value, beta included, gets production.
		/// </summary>
		internal static string GetMatchUrl
		{
			get
			{
				// Uses the same prefix test as GetMatchMakingHost, but returns a full address with
				// a scheme instead of a bare host.
				if (EnvironmentSuffix.StartsWith("alpha"))
				{
					return "https://match.alpha.galrirex.io";
				}

				return "https://match.galrirex.io";
			}
		}

		/// <summary>
		/// Same rule as GetMatchUrl: alpha gets its own host, and beta and everything else use
		/// production.
		/// </summary>
		/// <summary>The chat server's address, which chat joins are signed with.</summary>
		internal static string GetChatUrl => "https://chat." + environmentSuffix + "galrirex.io";

		/// <summary>
		/// Same shape as GetMatchUrl: no override, an alpha host, and production for everything
		/// else, beta included.
		/// </summary>
		internal static string GetRelayUrl
		{
			get
			{
				if (EnvironmentSuffix.StartsWith("alpha"))
				{
					return "https://relay.alpha.galrirex.io";
				}

				// With the read-only empty suffix, this is always the address returned.
				return "https://relay.galrirex.io";
			}
		}
	}
}
