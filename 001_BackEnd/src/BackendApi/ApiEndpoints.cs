/*
 * Builds a fixed catalogue of ApiDescriptor values, one per remote call the client can make. Each
 * is held in an internal static readonly field and built from three strings: a dotted call name
 * that always starts with "Backend.", a broad Korean category label, and a narrower Korean label.
 * All values are created once, in the static constructor, and the runtime runs that constructor
 * before any field of the class is first read. So every field is already set when code elsewhere
 * in the assembly reads it, and nothing needs to be called first. The class has no methods and
 * holds no other state: callers only read the fields.
 */
using DZURtLvC9ZHi0oIr2Dn;

namespace BackendApi
{
    /// <summary>
    /// Being static, the class cannot be created or subclassed, and being internal, its fields are
    /// visible only inside this assembly. Every field below is readonly, so the C# compiler only
    /// lets the static constructor assign it. Once that constructor has finished, the set of
    /// descriptors cannot change while the program runs. Adding a call means two edits: declare a
    /// field here, and assign it in the static constructor. A field that is declared but never
    /// assigned stays null.
    /// </summary>
    internal static class ApiEndpoints
    {
        /// <summary>
        /// Fields are declared in the same order as they are assigned in the static constructor, so
        /// the two lists can be read side by side. Some fields differ from their call name: for
        /// example FindCustomId is built with "FindCustomID", and UpdateGuildCountryCodeV3 is built
        /// with "UpdateCountryCodeV3". So the call name should be read from the constructor, not
        /// inferred from the field name.
        /// </summary>
        internal static readonly ApiDescriptor FirstLogin;
        internal static readonly ApiDescriptor Initialize;
        internal static readonly ApiDescriptor GetServerTime;
        internal static readonly ApiDescriptor GetServerStatus;
        internal static readonly ApiDescriptor GetLatestVersion;
        internal static readonly ApiDescriptor UpdateLocationProperties;
        /// <summary>
        /// These sign-in fields all receive the same pair of labels, "유저 관리" and "회원가입/로그인". Only
        /// the last segment of their call names sets them apart. FirstLogin, declared first, uses a
        /// different pair and a different spelling of the broad label.
        /// </summary>
        internal static readonly ApiDescriptor AuthorizeFederation;
        internal static readonly ApiDescriptor GetGoogleAuthInfo;
        internal static readonly ApiDescriptor CustomSignUp;
        internal static readonly ApiDescriptor CustomLogin;
        internal static readonly ApiDescriptor GuestLogin;
        internal static readonly ApiDescriptor UpdateEmail;
        internal static readonly ApiDescriptor LoginWithBackendToken;
        internal static readonly ApiDescriptor RefreshBackendToken;
        internal static readonly ApiDescriptor ChangeCustomToFederation;
        internal static readonly ApiDescriptor Logout;
        internal static readonly ApiDescriptor CheckUserInBackend;
        internal static readonly ApiDescriptor GetUserInfo;
        internal static readonly ApiDescriptor SignOut;
        internal static readonly ApiDescriptor WithdrawAccount;
        internal static readonly ApiDescriptor UpdateNickname;
        internal static readonly ApiDescriptor IsAccessTokenAlive;
        internal static readonly ApiDescriptor ResetPassword;
        internal static readonly ApiDescriptor UpdatePassword;
        internal static readonly ApiDescriptor UpdateCustomEmail;
        internal static readonly ApiDescriptor CheckNicknameDuplication;
        internal static readonly ApiDescriptor ConfirmCustomPassword;
        internal static readonly ApiDescriptor FindCustomId;
        internal static readonly ApiDescriptor RevokeAppleToken;
        /// <summary>
        /// These eight fields map to the "Backend.MultiCharacter" calls, which carry an extra
        /// Account or Character segment before the final name. That gives four segments after
        /// "Backend.", against two for the BMember calls.
        /// </summary>
        internal static readonly ApiDescriptor CreateAccount;
        internal static readonly ApiDescriptor LoginAccount;
        internal static readonly ApiDescriptor LogoutAccount;
        /// <summary>
        /// WithdrawCharacterAccount and WithdrawAccount point to call names that both end in
        /// "WithdrawAccount". One sits under "Backend.MultiCharacter.Account" and the other under
        /// "Backend.BMember", so the middle segments are what tell the two calls apart.
        /// </summary>
        internal static readonly ApiDescriptor WithdrawCharacterAccount;
        internal static readonly ApiDescriptor CreateCharacter;
        internal static readonly ApiDescriptor GetCharacterList;
        internal static readonly ApiDescriptor SelectCharacter;
        internal static readonly ApiDescriptor DeleteCharacter;
        internal static readonly ApiDescriptor UpdateCountryCode;
        internal static readonly ApiDescriptor GetMyCountryCode;
        internal static readonly ApiDescriptor GetCountryCodeByIndate;
        internal static readonly ApiDescriptor GetGamerIndateByNickname;
        internal static readonly ApiDescriptor GetUserInfoByNickName;
        internal static readonly ApiDescriptor GetUserInfoByInDate;
        internal static readonly ApiDescriptor GetRandomUserInfo;
        internal static readonly ApiDescriptor GetRandomDataTableList;
        internal static readonly ApiDescriptor SetRandomData;
        internal static readonly ApiDescriptor GetRandomData;
        internal static readonly ApiDescriptor DeleteRandomData;
        /// <summary>
        /// The friend and message fields are built with names under "Backend.Social.Friend" and
        /// "Backend.Social.Message". Each group shares one broad label, "친구" for friends and "쪽지"
        /// for messages.
        /// </summary>
        internal static readonly ApiDescriptor GetFriendList;
        internal static readonly ApiDescriptor GetReceivedRequestList;
        internal static readonly ApiDescriptor GetSentRequestList;
        internal static readonly ApiDescriptor RequestFriend;
        internal static readonly ApiDescriptor RevokeSentRequest;
        internal static readonly ApiDescriptor AcceptFriend;
        internal static readonly ApiDescriptor RejectFriend;
        internal static readonly ApiDescriptor BreakFriend;
        internal static readonly ApiDescriptor GetReceivedMessageList;
        internal static readonly ApiDescriptor GetReceivedMessage;
        /// <summary>
        /// GetMessageInboxList is built with the same call name as GetReceivedMessageList. Its
        /// third label is "쪽지 보내기" rather than "쪽지 받기", so the two descriptors differ only in that
        /// label.
        /// </summary>
        internal static readonly ApiDescriptor GetMessageInboxList;
        internal static readonly ApiDescriptor GetSentMessage;
        internal static readonly ApiDescriptor SendMessage;
        internal static readonly ApiDescriptor DeleteReceivedMessage;
        internal static readonly ApiDescriptor GetSentMessageList;
        /// <summary>
        /// The guild fields up to GetGuildIndateByGuildName have no version suffix. The V2, V3 and
        /// V4 fields that follow each get a call name that ends in the same suffix. Older and newer
        /// forms of one operation therefore live side by side as separate fields.
        /// </summary>
        internal static readonly ApiDescriptor CreateGuild;
        internal static readonly ApiDescriptor ModifyGuild;
        internal static readonly ApiDescriptor GetGuildList;
        internal static readonly ApiDescriptor ApplyGuild;
        internal static readonly ApiDescriptor WithdrawGuild;
        internal static readonly ApiDescriptor GetGuildMemberList;
        internal static readonly ApiDescriptor NominateMaster;
        internal static readonly ApiDescriptor NominateViceMaster;
        internal static readonly ApiDescriptor ReleaseViceMaster;
        internal static readonly ApiDescriptor GetApplicants;
        internal static readonly ApiDescriptor ApproveApplicant;
        internal static readonly ApiDescriptor RejectApplicant;
        internal static readonly ApiDescriptor ExpelMember;
        internal static readonly ApiDescriptor GetGuildIndateByGuildName;
        internal static readonly ApiDescriptor CreateGuildV2;
        internal static readonly ApiDescriptor GetGuildInfoV2;
        internal static readonly ApiDescriptor GetMyGuildInfoV2;
        internal static readonly ApiDescriptor ContributeGoodsV2;
        internal static readonly ApiDescriptor UseGoodsV2;
        internal static readonly ApiDescriptor CreateGuildV3;
        internal static readonly ApiDescriptor ModifyGuildV3;
        /// <summary>
        /// ModifyGuildV4, ContributeGoodsV4 and UseGoodsV4 sit next to their V3 forms rather than
        /// replacing them. Both forms of each are built in the constructor and can be read
        /// independently.
        /// </summary>
        internal static readonly ApiDescriptor ModifyGuildV4;
        internal static readonly ApiDescriptor GetGuildInfoV3;
        internal static readonly ApiDescriptor GetGuildListV3;
        internal static readonly ApiDescriptor GetRandomGuildInfoV3;
        internal static readonly ApiDescriptor GetMyGuildInfoV3;
        internal static readonly ApiDescriptor ApplyGuildV3;
        internal static readonly ApiDescriptor SetRegistrationValueV3;
        internal static readonly ApiDescriptor WithdrawGuildV3;
        internal static readonly ApiDescriptor GetGuildMemberListV3;
        internal static readonly ApiDescriptor NominateMasterV3;
        internal static readonly ApiDescriptor NominateViceMasterV3;
        internal static readonly ApiDescriptor ReleaseViceMasterV3;
        internal static readonly ApiDescriptor GetApplicantsV3;
        internal static readonly ApiDescriptor ApproveApplicantV3;
        internal static readonly ApiDescriptor RejectApplicantV3;
        internal static readonly ApiDescriptor ExpelMemberV3;
        internal static readonly ApiDescriptor ContributeGoodsV3;
        internal static readonly ApiDescriptor ContributeGoodsV4;
        internal static readonly ApiDescriptor UseGoodsV3;
        internal static readonly ApiDescriptor UseGoodsV4;
        internal static readonly ApiDescriptor GetGuildIndateByGuildNameV3;
        internal static readonly ApiDescriptor GetMyGuildGoodsV3;
        internal static readonly ApiDescriptor GetGuildGoodsByIndateV3;
        internal static readonly ApiDescriptor UpdateGuildCountryCodeV3;
        /// <summary>
        /// ModifyGuildForRTRankV3 and UseGoodsForRTRankV3 take their call names from the guild
        /// namespace, "Backend.Social.Guild". Their labels, however, are the ranking pair "랭킹" /
        /// "실시간 랭킹", so grouping by label and grouping by call name give different results for
        /// these two.
        /// </summary>
        internal static readonly ApiDescriptor ModifyGuildForRTRankV3;
        internal static readonly ApiDescriptor UseGoodsForRTRankV3;
        /// <summary>
        /// The notice, policy, event and question fields all share the broad label "운영 관리". Their
        /// call names are spread across five different segments after "Backend.": Notice, Policy,
        /// Event and Question.
        /// </summary>
        internal static readonly ApiDescriptor NoticeList;
        internal static readonly ApiDescriptor NoticeOne;
        /// <summary>
        /// GetNoticePolicy and GetPolicy both map to call names ending in "GetPolicy". The middle
        /// segment decides which one is meant: "Backend.Notice" for the first, "Backend.Policy" for
        /// the second.
        /// </summary>
        internal static readonly ApiDescriptor GetNoticePolicy;
        internal static readonly ApiDescriptor GetPolicy;
        internal static readonly ApiDescriptor EventList;
        internal static readonly ApiDescriptor GetQuestionAuthorize;
        internal static readonly ApiDescriptor GetDefaultQuestionForm;
        internal static readonly ApiDescriptor GetQuestionList;
        internal static readonly ApiDescriptor GetQuestionOne;
        internal static readonly ApiDescriptor SendQuestion;
        internal static readonly ApiDescriptor UploadQuestionImage;
        /// <summary>
        /// From here to UseGuildGoods the fields map to "Backend.URank" calls. Most of these add a
        /// User or Guild segment, while GetRankList and GetRankRewardList sit directly under
        /// "Backend.URank".
        /// </summary>
        internal static readonly ApiDescriptor GetUserRankTableList;
        internal static readonly ApiDescriptor GetRankList;
        /// <summary>
        /// GetMyUserRank and GetMyRank both end in "GetMyRank". The first is built under
        /// "Backend.URank.User" and the second under "Backend.Rank", which is why their field names
        /// differ.
        /// </summary>
        internal static readonly ApiDescriptor GetMyUserRank;
        internal static readonly ApiDescriptor GetMyGuildRank;
        internal static readonly ApiDescriptor GetUserRank;
        internal static readonly ApiDescriptor GetGuildRank;
        internal static readonly ApiDescriptor GetUserRankListByScore;
        internal static readonly ApiDescriptor GetGuildRankListByScore;
        internal static readonly ApiDescriptor GetRankRewardList;
        internal static readonly ApiDescriptor UpdateUserScore;
        internal static readonly ApiDescriptor UpdateGuildMetaData;
        internal static readonly ApiDescriptor ContributeGuildGoods;
        internal static readonly ApiDescriptor UseGuildGoods;
        internal static readonly ApiDescriptor GetPastRankList;
        /// <summary>
        /// These fields cover the "Backend.Rank" calls. GetUserRankRewardList maps to
        /// "Backend.Rank.GetRankRewardList", which shares its final segment with the URank call
        /// held in GetRankRewardList.
        /// </summary>
        internal static readonly ApiDescriptor RankList;
        internal static readonly ApiDescriptor GetRankByUuid;
        internal static readonly ApiDescriptor GetMyRank;
        internal static readonly ApiDescriptor GetRankByScore;
        internal static readonly ApiDescriptor GetRankByGamerIndate;
        internal static readonly ApiDescriptor GetUserRankRewardList;
        internal static readonly ApiDescriptor ReceiveRankReward;
        internal static readonly ApiDescriptor DeleteRankReward;
        internal static readonly ApiDescriptor GetRankRewardInfo;
        internal static readonly ApiDescriptor GuildRankList;
        internal static readonly ApiDescriptor GetGuildRankByUuid;
        /// <summary>
        /// GetGuildRankList is built with exactly the same three strings as GuildRankList. The two
        /// fields hold separate instances with equal arguments.
        /// </summary>
        internal static readonly ApiDescriptor GetGuildRankList;
        internal static readonly ApiDescriptor GetGuildRankByIndate;
        /// <summary>
        /// These fields cover the "Backend.RTRank" calls. Every one of them is labelled "랭킹" / "실시간
        /// 랭킹", as are the two RTRankTable update fields declared among them.
        /// </summary>
        internal static readonly ApiDescriptor RTRankList;
        internal static readonly ApiDescriptor GetRTRankByUuid;
        internal static readonly ApiDescriptor GetRTRankByScore;
        internal static readonly ApiDescriptor GetRTRankByGamerIndate;
        internal static readonly ApiDescriptor GetMyRTRank;
        /// <summary>
        /// UpdateGameInfoRTRankTable and UpdateSchemaRTRankTable both end in "UpdateRTRankTable".
        /// One comes from "Backend.GameInfo" and the other from "Backend.GameSchemaInfo", and both
        /// carry ranking labels rather than the game-data labels their namespaces get elsewhere.
        /// </summary>
        internal static readonly ApiDescriptor UpdateGameInfoRTRankTable;
        internal static readonly ApiDescriptor UpdateSchemaRTRankTable;
        internal static readonly ApiDescriptor RTGuildRankList;
        internal static readonly ApiDescriptor GetRTGuildRankByUuid;
        internal static readonly ApiDescriptor GetRTGuildRankByIndate;
        internal static readonly ApiDescriptor GetRTGuildRankByScore;
        /// <summary>
        /// These fields cover "Backend.GameInfo", and the ones that follow cover
        /// "Backend.GameSchemaInfo". Several call names end in just Insert, Update, Get or Delete,
        /// so the field name carries the context that the last segment alone lacks.
        /// </summary>
        internal static readonly ApiDescriptor GetTableList;
        internal static readonly ApiDescriptor GetContentsByIndate;
        internal static readonly ApiDescriptor GetMyPublicContents;
        internal static readonly ApiDescriptor GetPublicContentsByGamerIndate;
        internal static readonly ApiDescriptor GetPrivateContents;
        internal static readonly ApiDescriptor GetPublicContents;
        internal static readonly ApiDescriptor InsertGameInfo;
        internal static readonly ApiDescriptor DeleteGameInfo;
        internal static readonly ApiDescriptor UpdateGameInfo;
        internal static readonly ApiDescriptor UpdateGameInfoWithCalculation;
        internal static readonly ApiDescriptor TransactionReadGameInfo;
        internal static readonly ApiDescriptor TransactionWriteGameInfo;
        internal static readonly ApiDescriptor InsertGameSchema;
        internal static readonly ApiDescriptor UpdateGameSchema;
        internal static readonly ApiDescriptor GetGameSchema;
        internal static readonly ApiDescriptor DeleteGameSchema;
        internal static readonly ApiDescriptor TransactionGameSchema;
        /// <summary>
        /// These fields cover "Backend.GameData". GetGameDataTableList ends in "GetTableList", as
        /// GetTableList under GameInfo does. The V2 fields added after them use "V2" call names and
        /// keep the same labels as the unversioned ones.
        /// </summary>
        internal static readonly ApiDescriptor GetGameDataTableList;
        internal static readonly ApiDescriptor InsertGameData;
        internal static readonly ApiDescriptor GetGameData;
        internal static readonly ApiDescriptor GetMyGameData;
        internal static readonly ApiDescriptor UpdateGameData;
        internal static readonly ApiDescriptor UpdateGameDataWithCalculation;
        internal static readonly ApiDescriptor DeleteGameData;
        internal static readonly ApiDescriptor TransactionReadGameData;
        internal static readonly ApiDescriptor TransactionWriteGameData;
        internal static readonly ApiDescriptor GetGameDataV2;
        internal static readonly ApiDescriptor GetMyGameDataV2;
        internal static readonly ApiDescriptor UpdateGameDataV2;
        internal static readonly ApiDescriptor UpdateGameDataWithCalculationV2;
        internal static readonly ApiDescriptor DeleteGameDataV2;
        internal static readonly ApiDescriptor TransactionReadGameDataV2;
        internal static readonly ApiDescriptor TransactionWriteGameDataV2;
        /// <summary>
        /// The compressed game-data fields take their call names from "Backend.GameDataCompress".
        /// Most of them use the broad label "게임 정보 관리 상세", which differs from the plain "게임 정보 관리"
        /// used by the GameData group.
        /// </summary>
        internal static readonly ApiDescriptor InsertCompressedGameData;
        internal static readonly ApiDescriptor GetCompressedGameDataV2;
        internal static readonly ApiDescriptor GetMyCompressedGameDataV2;
        internal static readonly ApiDescriptor UpdateCompressedGameDataV2;
        internal static readonly ApiDescriptor UpdateCompressedGameDataWithCalculationV2;
        internal static readonly ApiDescriptor DeleteCompressedGameDataV2;
        internal static readonly ApiDescriptor TransactionReadCompressedGameDataV2;
        internal static readonly ApiDescriptor TransactionWriteCompressedGameDataV2;
        /// <summary>
        /// InsertGameInfoLog comes from "Backend.GameInfo", while InsertGameLog and InsertGameLogV2
        /// come from "Backend.GameLog". All three carry the log labels "로그" / "게임 로그 저장".
        /// </summary>
        internal static readonly ApiDescriptor InsertGameInfoLog;
        internal static readonly ApiDescriptor InsertGameLog;
        internal static readonly ApiDescriptor InsertGameLogV2;
        internal static readonly ApiDescriptor GetGameLog;
        /// <summary>
        /// GetChartContents, GetChartContentsB and GetChartContentsC are all built with identical
        /// strings. GetChartList and GetChartListByFolder each have a V2 field built with a "V2"
        /// call name.
        /// </summary>
        internal static readonly ApiDescriptor GetChartContents;
        internal static readonly ApiDescriptor GetChartList;
        internal static readonly ApiDescriptor GetChartContentsB;
        internal static readonly ApiDescriptor GetChartListByFolder;
        internal static readonly ApiDescriptor GetChartContentsC;
        internal static readonly ApiDescriptor GetChartListV2;
        internal static readonly ApiDescriptor GetChartListByFolderV2;
        internal static readonly ApiDescriptor CouponList;
        internal static readonly ApiDescriptor UseCoupon;
        /// <summary>
        /// The push fields separate platforms by the segment after "Backend.": "iOS" or "Android".
        /// AgreeNightPushNotification exists only under "Backend.Android".
        /// </summary>
        internal static readonly ApiDescriptor PutIosDeviceToken;
        internal static readonly ApiDescriptor DeleteIosDeviceToken;
        internal static readonly ApiDescriptor PutAndroidDeviceToken;
        internal static readonly ApiDescriptor DeleteAndroidDeviceToken;
        internal static readonly ApiDescriptor AgreeNightPushNotification;
        /// <summary>
        /// The three receipt fields share both labels, "영수증 검증" twice. They differ only in the
        /// store named in their last segment.
        /// </summary>
        internal static readonly ApiDescriptor IsValidateGooglePurchase;
        internal static readonly ApiDescriptor IsValidateApplePurchase;
        internal static readonly ApiDescriptor IsValidateOneStorePurchase;
        /// <summary>
        /// ChargeTbc and ChargeTbcPurchase are built with identical strings, so the two fields hold
        /// equal but separate descriptors.
        /// </summary>
        internal static readonly ApiDescriptor GetTbcProductList;
        internal static readonly ApiDescriptor GetTbc;
        internal static readonly ApiDescriptor ChargeTbc;
        internal static readonly ApiDescriptor ChargeTbcPurchase;
        /// <summary>
        /// The post fields up to ReceiveUserPostAllV2 come from "Backend.Social.Post". The UPost
        /// fields that follow come from "Backend.UPost" and share their labels, such as "우편 수령".
        /// </summary>
        internal static readonly ApiDescriptor SendUserPost;
        internal static readonly ApiDescriptor ReceiveUserPostItem;
        internal static readonly ApiDescriptor DeleteUserPostItem;
        internal static readonly ApiDescriptor GetPostListV2;
        internal static readonly ApiDescriptor ReceiveAdminPostItemV2;
        internal static readonly ApiDescriptor ReceiveAdminPostAllV2;
        internal static readonly ApiDescriptor ReceiveUserPostAllV2;
        internal static readonly ApiDescriptor GetUPostList;
        internal static readonly ApiDescriptor ReceiveUPostItem;
        internal static readonly ApiDescriptor ReceiveUPostItemAll;
        /// <summary>
        /// GetUPostListB, ReceiveUPostItemB and ReceiveUPostItemAllB are each built with the same
        /// strings as the field of the same name without the B suffix.
        /// </summary>
        internal static readonly ApiDescriptor GetUPostListB;
        internal static readonly ApiDescriptor ReceiveUPostItemB;
        internal static readonly ApiDescriptor ReceiveUPostItemAllB;
        /// <summary>
        /// The probability fields share the broad label "확률". Four of them also share "뽑기 리스트 조회"
        /// as the narrower label, while GetProbabilityContents has a label of its own.
        /// </summary>
        internal static readonly ApiDescriptor GetProbabilityContents;
        internal static readonly ApiDescriptor GetProbabilityCardList;
        internal static readonly ApiDescriptor GetProbabilityCardListV2;
        internal static readonly ApiDescriptor GetProbability;
        internal static readonly ApiDescriptor GetProbabilities;
        /// <summary>
        /// The chat and match fields come from "Backend.Chat" and "Backend.Match". The call names
        /// of the chat group's three setting and reporting fields drop a word that the field name
        /// adds: SetChatFilterUse, for example, maps to "SetFilterUse".
        /// </summary>
        internal static readonly ApiDescriptor GetChatStatus;
        internal static readonly ApiDescriptor SetChatFilterUse;
        internal static readonly ApiDescriptor UpdateChatFilter;
        internal static readonly ApiDescriptor ReportChatUser;
        internal static readonly ApiDescriptor GetRecentChat;
        internal static readonly ApiDescriptor GetChatGroupChannelList;
        internal static readonly ApiDescriptor GetMatchRecord;
        internal static readonly ApiDescriptor IsGameRoomActivate;
        internal static readonly ApiDescriptor GetMatchList;
        /// <summary>
        /// The final two fields come from "Backend.BFunc". Both carry the broad label "펑션", and the
        /// narrower labels tell the list call from the invoke call.
        /// </summary>
        internal static readonly ApiDescriptor GetFunctionList;
        internal static readonly ApiDescriptor InvokeFunction;

        /// <summary>
        /// Because this constructor is written out, the runtime runs it exactly once, before the
        /// first access to any field of the class. Each field is assigned here once, in declaration
        /// order, and no assignment reads another field. So the order of these lines affects no
        /// value, and a new entry can go anywhere in the body.
        /// </summary>
        static ApiEndpoints()
        {
            // Each call passes three strings in a fixed order. In this line they are the dotted
            // call name "Backend.BMember.FirstLogin", the broad label "유저정보" and the narrower
            // label "회원가입 로그인". Entries that belong together, for example all the guild calls,
            // repeat the same broad label, so the second argument groups lines across the whole
            // constructor.
            FirstLogin = new ApiDescriptor("Backend.BMember.FirstLogin", "유저정보", "회원가입 로그인");
            // Initialize is one of the few call names with only one segment after "Backend.". The
            // status-check entries that follow add a "Utils" or "LocationProperties" segment.
            Initialize = new ApiDescriptor("Backend.Initialize", "상태 조회", "기타(초기화)");
            GetServerTime = new ApiDescriptor("Backend.Utils.GetServerTime", "상태 조회", "서버 시간 조회");
            GetServerStatus = new ApiDescriptor("Backend.Utils.GetServerStatus", "상태 조회", "프로젝트 상태 조회");
            GetLatestVersion = new ApiDescriptor("Backend.Utils.GetLatestVersion", "상태 조회", "버전 조회");
            // UpdateLocationProperties shares the broad label "상태 조회" with the Utils entries
            // above. Its call name sits under "Backend.LocationProperties", not "Backend.Utils".
            UpdateLocationProperties = new ApiDescriptor("Backend.LocationProperties.UpdateLocationProperties", "상태 조회", "국가 정보 조회");
            AuthorizeFederation = new ApiDescriptor("Backend.BMember.AuthorizeFederation", "유저 관리", "회원가입/로그인");
            GetGoogleAuthInfo = new ApiDescriptor("Backend.BMember.GetGoogleAuthInfo", "유저 관리", "회원가입/로그인");
            CustomSignUp = new ApiDescriptor("Backend.BMember.CustomSignUp", "유저 관리", "회원가입/로그인");
            CustomLogin = new ApiDescriptor("Backend.BMember.CustomLogin", "유저 관리", "회원가입/로그인");
            GuestLogin = new ApiDescriptor("Backend.BMember.GuestLogin", "유저 관리", "회원가입/로그인");
            UpdateEmail = new ApiDescriptor("Backend.BMember.UpdateEmail", "유저 관리", "유저정보 수정");
            // The public name reads "LoginWithGalriRexToken" while the field is
            // LoginWithBackendToken. Callers use the field, and the string is what goes out as the
            // name, so renaming the field does not change the call name.
            LoginWithBackendToken = new ApiDescriptor("Backend.BMember.LoginWithGalriRexToken", "유저 관리", "유저 인증 토큰");
            // As with the entry above, the public name contains "GalriRexToken" and the field
            // name does not.
            RefreshBackendToken = new ApiDescriptor("Backend.BMember.RefreshGalriRexToken", "유저 관리", "유저 인증 토큰");
            ChangeCustomToFederation = new ApiDescriptor("Backend.BMember.ChangeCustomToFederation", "유저 관리", "회원가입/로그인");
            Logout = new ApiDescriptor("Backend.BMember.Logout", "유저 관리", "로그아웃");
            CheckUserInBackend = new ApiDescriptor("Backend.BMember.CheckUserInBackend", "유저 관리", "가입 여부 확인");
            GetUserInfo = new ApiDescriptor("Backend.BMember.GetUserInfo", "유저 관리", "유저 정보 조회");
            SignOut = new ApiDescriptor("Backend.BMember.SignOut", "유저 관리", "회원 탈퇴");
            WithdrawAccount = new ApiDescriptor("Backend.BMember.WithdrawAccount", "유저 관리", "회원 탈퇴");
            UpdateNickname = new ApiDescriptor("Backend.BMember.UpdateNickname", "유저 관리", "닉네임");
            IsAccessTokenAlive = new ApiDescriptor("Backend.BMember.IsAccessTokenAlive", "유저 관리", "유저 인증 토큰");
            ResetPassword = new ApiDescriptor("Backend.BMember.ResetPassword", "유저 관리", "비밀번호 변경");
            UpdatePassword = new ApiDescriptor("Backend.BMember.UpdatePassword", "유저 관리", "비밀번호 변경");
            UpdateCustomEmail = new ApiDescriptor("Backend.BMember.UpdateCustomEmail", "유저 관리", "유저 정보 수정");
            CheckNicknameDuplication = new ApiDescriptor("Backend.BMember.CheckNicknameDuplication", "유저 관리", "닉네임");
            ConfirmCustomPassword = new ApiDescriptor("Backend.BMember.ConfirmCustomPassword", "유저 관리", "비밀번호 변경");
            // The call name ends in "FindCustomID", with a capital D, while the field is named
            // FindCustomId. The string, not the field name, is what this descriptor holds.
            FindCustomId = new ApiDescriptor("Backend.BMember.FindCustomID", "유저 관리", "유저 정보 조회");
            RevokeAppleToken = new ApiDescriptor("Backend.BMember.RevokeAppleToken", "유저 관리", "회원 탈퇴");
            // These eight MultiCharacter entries all use the same label pair, "유저 관리" / "유저 정보
            // 조회". Their call names differ in both the Account-or-Character segment and the last
            // segment.
            CreateAccount = new ApiDescriptor("Backend.MultiCharacter.Account.CreateAccount", "유저 관리", "유저 정보 조회");
            LoginAccount = new ApiDescriptor("Backend.MultiCharacter.Account.LoginAccount", "유저 관리", "유저 정보 조회");
            LogoutAccount = new ApiDescriptor("Backend.MultiCharacter.Account.LogoutAccount", "유저 관리", "유저 정보 조회");
            WithdrawCharacterAccount = new ApiDescriptor("Backend.MultiCharacter.Account.WithdrawAccount", "유저 관리", "유저 정보 조회");
            CreateCharacter = new ApiDescriptor("Backend.MultiCharacter.Character.CreateCharacter", "유저 관리", "유저 정보 조회");
            GetCharacterList = new ApiDescriptor("Backend.MultiCharacter.Character.GetCharacterList", "유저 관리", "유저 정보 조회");
            SelectCharacter = new ApiDescriptor("Backend.MultiCharacter.Character.SelectCharacter", "유저 관리", "유저 정보 조회");
            DeleteCharacter = new ApiDescriptor("Backend.MultiCharacter.Character.DeleteCharacter", "유저 관리", "유저 정보 조회");
            // UpdateCountryCode, GetMyCountryCode and GetCountryCodeByIndate come from
            // "Backend.BMember" and share the label "국가 관리". The guild country entry further down
            // uses a different label and namespace.
            UpdateCountryCode = new ApiDescriptor("Backend.BMember.UpdateCountryCode", "유저 관리", "국가 관리");
            GetMyCountryCode = new ApiDescriptor("Backend.BMember.GetMyCountryCode", "유저 관리", "국가 관리");
            GetCountryCodeByIndate = new ApiDescriptor("Backend.BMember.GetCountryCodeByIndate", "유저 관리", "국가 관리");
            // These user lookups come from "Backend.Social", not "Backend.BMember", but keep the
            // "유저 관리" broad label. GetRandomUserInfo switches to the "유저 랜덤 조회" broad label, which
            // it shares with the RandomInfo entries.
            GetGamerIndateByNickname = new ApiDescriptor("Backend.Social.GetGamerIndateByNickname", "유저 관리", "닉네임으로 정보 조회");
            GetUserInfoByNickName = new ApiDescriptor("Backend.Social.GetUserInfoByNickName", "유저 관리", "닉네임으로 정보 조회");
            GetUserInfoByInDate = new ApiDescriptor("Backend.Social.GetUserInfoByInDate", "유저 관리", "닉네임으로 정보 조회");
            GetRandomUserInfo = new ApiDescriptor("Backend.Social.GetRandomUserInfo", "유저 랜덤 조회", "유저 랜덤 조회");
            GetRandomDataTableList = new ApiDescriptor("Backend.RandomInfo.GetRandomDataTableList", "유저 랜덤 조회", "랜덤 데이터 테이블 조회");
            SetRandomData = new ApiDescriptor("Backend.RandomInfo.SetRandomData", "유저 랜덤 조회", "랜덤 데이터 삽입");
            GetRandomData = new ApiDescriptor("Backend.RandomInfo.GetRandomData", "유저 랜덤 조회", "랜덤 데이터 조회");
            DeleteRandomData = new ApiDescriptor("Backend.RandomInfo.DeleteRandomData", "유저 랜덤 조회", "랜덤 데이터 삭제");
            GetFriendList = new ApiDescriptor("Backend.Social.Friend.GetFriendList", "친구", "친구 목록 조회");
            GetReceivedRequestList = new ApiDescriptor("Backend.Social.Friend.GetReceivedRequestList", "친구", "친구 요청");
            GetSentRequestList = new ApiDescriptor("Backend.Social.Friend.GetSentRequestList", "친구", "친구 요청");
            RequestFriend = new ApiDescriptor("Backend.Social.Friend.RequestFriend", "친구", "친구 요청");
            RevokeSentRequest = new ApiDescriptor("Backend.Social.Friend.RevokeSentRequest", "친구", "친구 요청");
            AcceptFriend = new ApiDescriptor("Backend.Social.Friend.AcceptFriend", "친구", "친구 요청");
            RejectFriend = new ApiDescriptor("Backend.Social.Friend.RejectFriend", "친구", "친구 요청");
            BreakFriend = new ApiDescriptor("Backend.Social.Friend.BreakFriend", "친구", "친구 삭제");
            GetReceivedMessageList = new ApiDescriptor("Backend.Social.Message.GetReceivedMessageList", "쪽지", "쪽지 받기");
            GetReceivedMessage = new ApiDescriptor("Backend.Social.Message.GetReceivedMessage", "쪽지", "쪽지 받기");
            // The first argument repeats the call name built for GetReceivedMessageList two lines
            // up. Only the third argument differs.
            GetMessageInboxList = new ApiDescriptor("Backend.Social.Message.GetReceivedMessageList", "쪽지", "쪽지 보내기");
            GetSentMessage = new ApiDescriptor("Backend.Social.Message.GetSentMessage", "쪽지", "쪽지 보내기");
            SendMessage = new ApiDescriptor("Backend.Social.Message.SendMessage", "쪽지", "쪽지 보내기");
            DeleteReceivedMessage = new ApiDescriptor("Backend.Social.Message.DeleteReceivedMessage", "쪽지", "쪽지 삭제하기");
            GetSentMessageList = new ApiDescriptor("Backend.Social.Message.GetSentMessageList", "쪽지", "쪽지 삭제하기");
            CreateGuild = new ApiDescriptor("Backend.Social.Guild.CreateGuild", "길드", "길드 생성/가입");
            ModifyGuild = new ApiDescriptor("Backend.Social.Guild.ModifyGuild", "길드", "메타 데이터 기능");
            GetGuildList = new ApiDescriptor("Backend.Social.Guild.GetGuildList", "길드", "정보 조회");
            ApplyGuild = new ApiDescriptor("Backend.Social.Guild.ApplyGuild", "길드", "길드 생성/가입");
            WithdrawGuild = new ApiDescriptor("Backend.Social.Guild.WithdrawGuild", "길드", "길드 탈퇴");
            GetGuildMemberList = new ApiDescriptor("Backend.Social.Guild.GetGuildMemberList", "길드", "정보 조회");
            NominateMaster = new ApiDescriptor("Backend.Social.Guild.NominateMaster", "길드", "길드 마스터 기능");
            NominateViceMaster = new ApiDescriptor("Backend.Social.Guild.NominateViceMaster", "길드", "길드 마스터 기능");
            ReleaseViceMaster = new ApiDescriptor("Backend.Social.Guild.ReleaseViceMaster", "길드", "길드 마스터 기능");
            GetApplicants = new ApiDescriptor("Backend.Social.Guild.GetApplicants", "길드", "길드 마스터 기능");
            ApproveApplicant = new ApiDescriptor("Backend.Social.Guild.ApproveApplicant", "길드", "길드 마스터 기능");
            RejectApplicant = new ApiDescriptor("Backend.Social.Guild.RejectApplicant", "길드", "길드 마스터 기능");
            ExpelMember = new ApiDescriptor("Backend.Social.Guild.ExpelMember", "길드", "길드 마스터 기능");
            GetGuildIndateByGuildName = new ApiDescriptor("Backend.Social.Guild.GetGuildIndateByGuildName", "길드", "정보 기능");
            // CreateGuildV2 through UseGoodsV2 are the V2 guild entries. Each call name is the
            // unversioned name with "V2" appended, and each keeps the same labels as its
            // unversioned counterpart where one exists.
            CreateGuildV2 = new ApiDescriptor("Backend.Social.Guild.CreateGuildV2", "길드", "길드 생성/가입");
            GetGuildInfoV2 = new ApiDescriptor("Backend.Social.Guild.GetGuildInfoV2", "길드", "정보 조회");
            GetMyGuildInfoV2 = new ApiDescriptor("Backend.Social.Guild.GetMyGuildInfoV2", "길드", "정보 조회");
            ContributeGoodsV2 = new ApiDescriptor("Backend.Social.Guild.ContributeGoodsV2", "길드", "굿즈 기능");
            UseGoodsV2 = new ApiDescriptor("Backend.Social.Guild.UseGoodsV2", "길드", "굿즈 기능");
            // From here the V3 entries follow the same pattern with "V3". SetRegistrationValueV3,
            // GetRandomGuildInfoV3 and the goods lookups have no unversioned or V2 form among
            // these fields.
            CreateGuildV3 = new ApiDescriptor("Backend.Social.Guild.CreateGuildV3", "길드", "길드 생성/가입");
            ModifyGuildV3 = new ApiDescriptor("Backend.Social.Guild.ModifyGuildV3", "길드", "메타 데이터 기능");
            // ModifyGuildV4 is built right after ModifyGuildV3 with the same labels. The "V4"
            // ending is the only difference in its strings.
            ModifyGuildV4 = new ApiDescriptor("Backend.Social.Guild.ModifyGuildV4", "길드", "메타 데이터 기능");
            GetGuildInfoV3 = new ApiDescriptor("Backend.Social.Guild.GetGuildInfoV3", "길드", "정보 조회");
            GetGuildListV3 = new ApiDescriptor("Backend.Social.Guild.GetGuildListV3", "길드", "정보 조회");
            GetRandomGuildInfoV3 = new ApiDescriptor("Backend.Social.Guild.GetRandomGuildInfoV3", "길드", "길드 랜덤 조회");
            GetMyGuildInfoV3 = new ApiDescriptor("Backend.Social.Guild.GetMyGuildInfoV3", "길드", "정보 조회");
            ApplyGuildV3 = new ApiDescriptor("Backend.Social.Guild.ApplyGuildV3", "길드", "길드 생성/가입");
            SetRegistrationValueV3 = new ApiDescriptor("Backend.Social.Guild.SetRegistrationValueV3", "길드", "길드 마스터 기능");
            WithdrawGuildV3 = new ApiDescriptor("Backend.Social.Guild.WithdrawGuildV3", "길드", "길드 탈퇴 기능");
            GetGuildMemberListV3 = new ApiDescriptor("Backend.Social.Guild.GetGuildMemberListV3", "길드", "정보 조회");
            NominateMasterV3 = new ApiDescriptor("Backend.Social.Guild.NominateMasterV3", "길드", "길드 마스터 기능");
            NominateViceMasterV3 = new ApiDescriptor("Backend.Social.Guild.NominateViceMasterV3", "길드", "길드 마스터 기능");
            ReleaseViceMasterV3 = new ApiDescriptor("Backend.Social.Guild.ReleaseViceMasterV3", "길드", "길드 마스터 기능");
            GetApplicantsV3 = new ApiDescriptor("Backend.Social.Guild.GetApplicantsV3", "길드", "길드 마스터 기능");
            ApproveApplicantV3 = new ApiDescriptor("Backend.Social.Guild.ApproveApplicantV3", "길드", "길드 마스터 기능");
            RejectApplicantV3 = new ApiDescriptor("Backend.Social.Guild.RejectApplicantV3", "길드", "길드 마스터 기능");
            ExpelMemberV3 = new ApiDescriptor("Backend.Social.Guild.ExpelMemberV3", "길드", "길드 마스터 기능");
            ContributeGoodsV3 = new ApiDescriptor("Backend.Social.Guild.ContributeGoodsV3", "길드", "굿즈 기능");
            ContributeGoodsV4 = new ApiDescriptor("Backend.Social.Guild.ContributeGoodsV4", "길드", "굿즈 기능");
            UseGoodsV3 = new ApiDescriptor("Backend.Social.Guild.UseGoodsV3", "길드", "굿즈 기능");
            UseGoodsV4 = new ApiDescriptor("Backend.Social.Guild.UseGoodsV4", "길드", "굿즈 기능");
            GetGuildIndateByGuildNameV3 = new ApiDescriptor("Backend.Social.Guild.GetGuildIndateByGuildNameV3", "길드", "정보 조회");
            GetMyGuildGoodsV3 = new ApiDescriptor("Backend.Social.Guild.GetMyGuildGoodsV3", "길드", "굿즈 기능");
            GetGuildGoodsByIndateV3 = new ApiDescriptor("Backend.Social.Guild.GetGuildGoodsByIndateV3", "길드", "굿즈 기능");
            // The call name here is "Backend.Social.Guild.UpdateCountryCodeV3", without the word
            // Guild that the field name adds. It is labelled "길드" / "길드 국가 코드".
            UpdateGuildCountryCodeV3 = new ApiDescriptor("Backend.Social.Guild.UpdateCountryCodeV3", "길드", "길드 국가 코드");
            // Both of these guild-namespace calls are labelled as real-time ranking, "랭킹" / "실시간
            // 랭킹", rather than with the "길드" broad label the surrounding guild entries use.
            ModifyGuildForRTRankV3 = new ApiDescriptor("Backend.Social.Guild.ModifyGuildForRTRankV3", "랭킹", "실시간 랭킹");
            UseGoodsForRTRankV3 = new ApiDescriptor("Backend.Social.Guild.UseGoodsForRTRankV3", "랭킹", "실시간 랭킹");
            NoticeList = new ApiDescriptor("Backend.Notice.NoticeList", "운영 관리", "공지사항");
            NoticeOne = new ApiDescriptor("Backend.Notice.NoticeOne", "운영 관리", "공지사항");
            // GetNoticePolicy is built with "Backend.Notice.GetPolicy". The next line builds
            // GetPolicy with "Backend.Policy.GetPolicy", so the two differ in the middle segment
            // and in the narrower label.
            GetNoticePolicy = new ApiDescriptor("Backend.Notice.GetPolicy", "운영 관리", "게임운영 정책");
            GetPolicy = new ApiDescriptor("Backend.Policy.GetPolicy", "운영 관리", "이벤트");
            EventList = new ApiDescriptor("Backend.Event.EventList", "운영 관리", "이벤트");
            // All six question entries share the labels "운영 관리" / "1대1문의". Only the last segment
            // of their call names differs.
            GetQuestionAuthorize = new ApiDescriptor("Backend.Question.GetQuestionAuthorize", "운영 관리", "1대1문의");
            GetDefaultQuestionForm = new ApiDescriptor("Backend.Question.GetDefaultQuestionForm", "운영 관리", "1대1문의");
            GetQuestionList = new ApiDescriptor("Backend.Question.GetQuestionList", "운영 관리", "1대1문의");
            GetQuestionOne = new ApiDescriptor("Backend.Question.GetQuestionOne", "운영 관리", "1대1문의");
            SendQuestion = new ApiDescriptor("Backend.Question.SendQuestion", "운영 관리", "1대1문의");
            UploadQuestionImage = new ApiDescriptor("Backend.Question.UploadQuestionImage", "운영 관리", "1대1문의");
            // GetUserRankTableList maps to "Backend.URank.User.GetRankTableList". The word User
            // appears in the call name as a segment, not in the final name.
            GetUserRankTableList = new ApiDescriptor("Backend.URank.User.GetRankTableList", "랭킹", "공통 랭킹");
            GetRankList = new ApiDescriptor("Backend.URank.GetRankList", "랭킹", "공통 랭킹");
            // GetMyUserRank maps to "Backend.URank.User.GetMyRank", while GetMyRank further down
            // maps to "Backend.Rank.GetMyRank". The field names are what keep the two apart in
            // code.
            GetMyUserRank = new ApiDescriptor("Backend.URank.User.GetMyRank", "랭킹", "유저 랭킹");
            GetMyGuildRank = new ApiDescriptor("Backend.URank.Guild.GetMyGuildRank", "랭킹", "길드 랭킹");
            GetUserRank = new ApiDescriptor("Backend.URank.User.GetUserRank", "랭킹", "유저 랭킹");
            GetGuildRank = new ApiDescriptor("Backend.URank.Guild.GetGuildRank", "랭킹", "길드 랭킹");
            // The user and guild score lookups share the final segment "GetRankListByScore". The
            // User or Guild segment before it, and the label "유저 랭킹" or "길드 랭킹", separate the two.
            GetUserRankListByScore = new ApiDescriptor("Backend.URank.User.GetRankListByScore", "랭킹", "유저 랭킹");
            GetGuildRankListByScore = new ApiDescriptor("Backend.URank.Guild.GetRankListByScore", "랭킹", "길드 랭킹");
            GetRankRewardList = new ApiDescriptor("Backend.URank.GetRankRewardList", "랭킹", "랭크 보상");
            UpdateUserScore = new ApiDescriptor("Backend.URank.User.UpdateUserScore", "랭킹", "유저 랭킹");
            UpdateGuildMetaData = new ApiDescriptor("Backend.URank.Guild.UpdateGuildMetaData", "랭킹", "길드 랭킹");
            ContributeGuildGoods = new ApiDescriptor("Backend.URank.Guild.ContributeGuildGoods", "랭킹", "길드 랭킹");
            UseGuildGoods = new ApiDescriptor("Backend.URank.Guild.UseGuildGoods", "랭킹", "길드 랭킹");
            GetPastRankList = new ApiDescriptor("Backend.URank.User.GetPastRankList", "랭킹", "길드 랭킹");
            RankList = new ApiDescriptor("Backend.Rank.RankList", "랭킹", "유저 랭킹");
            GetRankByUuid = new ApiDescriptor("Backend.Rank.GetRankByUuid", "랭킹", "유저 랭킹");
            GetMyRank = new ApiDescriptor("Backend.Rank.GetMyRank", "랭킹", "유저 랭킹");
            GetRankByScore = new ApiDescriptor("Backend.Rank.GetRankByScore", "랭킹", "유저 랭킹");
            GetRankByGamerIndate = new ApiDescriptor("Backend.Rank.GetRankByGamerIndate", "랭킹", "유저 랭킹");
            // GetUserRankRewardList is built with "Backend.Rank.GetRankRewardList", whereas
            // GetRankRewardList above uses "Backend.URank.GetRankRewardList". Both share the final
            // segment, so the namespace segment is the distinguishing part.
            GetUserRankRewardList = new ApiDescriptor("Backend.Rank.GetRankRewardList", "랭킹", "유저 랭킹");
            ReceiveRankReward = new ApiDescriptor("Backend.Rank.ReceiveRankReward", "랭킹", "유저 랭킹");
            DeleteRankReward = new ApiDescriptor("Backend.Rank.DeleteRankReward", "랭킹", "유저 랭킹");
            GetRankRewardInfo = new ApiDescriptor("Backend.Rank.GetRankRewardInfo", "랭킹", "유저 랭킹");
            GuildRankList = new ApiDescriptor("Backend.Rank.GuildRankList", "랭킹", "길드 랭킹");
            GetGuildRankByUuid = new ApiDescriptor("Backend.Rank.GetGuildRankByUuid", "랭킹", "길드 랭킹");
            // The strings here are identical to those passed for GuildRankList two lines earlier:
            // "Backend.Rank.GuildRankList", "랭킹", "길드 랭킹".
            GetGuildRankList = new ApiDescriptor("Backend.Rank.GuildRankList", "랭킹", "길드 랭킹");
            GetGuildRankByIndate = new ApiDescriptor("Backend.Rank.GetGuildRankByIndate", "랭킹", "길드 랭킹");
            // Every RTRank entry from here down, and the two UpdateRTRankTable entries, is
            // labelled "랭킹" / "실시간 랭킹". The user forms carry RTRank in the name, and the guild
            // forms carry RTGuildRank.
            RTRankList = new ApiDescriptor("Backend.RTRank.RTRankList", "랭킹", "실시간 랭킹");
            GetRTRankByUuid = new ApiDescriptor("Backend.RTRank.GetRTRankByUuid", "랭킹", "실시간 랭킹");
            GetRTRankByScore = new ApiDescriptor("Backend.RTRank.GetRTRankByScore", "랭킹", "실시간 랭킹");
            GetRTRankByGamerIndate = new ApiDescriptor("Backend.RTRank.GetRTRankByGamerIndate", "랭킹", "실시간 랭킹");
            GetMyRTRank = new ApiDescriptor("Backend.RTRank.GetMyRTRank", "랭킹", "실시간 랭킹");
            // This call name is "Backend.GameInfo.UpdateRTRankTable". The next line uses the same
            // final segment under "Backend.GameSchemaInfo", so both are needed to address each
            // table kind.
            UpdateGameInfoRTRankTable = new ApiDescriptor("Backend.GameInfo.UpdateRTRankTable", "랭킹", "실시간 랭킹");
            UpdateSchemaRTRankTable = new ApiDescriptor("Backend.GameSchemaInfo.UpdateRTRankTable", "랭킹", "실시간 랭킹");
            RTGuildRankList = new ApiDescriptor("Backend.RTRank.RTGuildRankList", "랭킹", "실시간 랭킹");
            GetRTGuildRankByUuid = new ApiDescriptor("Backend.RTRank.GetRTGuildRankByUuid", "랭킹", "실시간 랭킹");
            GetRTGuildRankByIndate = new ApiDescriptor("Backend.RTRank.GetRTGuildRankByIndate", "랭킹", "실시간 랭킹");
            GetRTGuildRankByScore = new ApiDescriptor("Backend.RTRank.GetRTGuildRankByScore", "랭킹", "실시간 랭킹");
            // GameInfo lookup entries share the broad label "게임 정보 관리" and differ in the narrower
            // label. GetTableList gets "테이블 조회", while the content lookups get "게임 정보 조회".
            GetTableList = new ApiDescriptor("Backend.GameInfo.GetTableList", "게임 정보 관리", "테이블 조회");
            GetContentsByIndate = new ApiDescriptor("Backend.GameInfo.GetContentsByIndate", "게임 정보 관리", "게임 정보 조회");
            GetMyPublicContents = new ApiDescriptor("Backend.GameInfo.GetMyPublicContents", "게임 정보 관리", "게임 정보 조회");
            GetPublicContentsByGamerIndate = new ApiDescriptor("Backend.GameInfo.GetPublicContentsByGamerIndate", "게임 정보 관리", "게임 정보 조회");
            GetPrivateContents = new ApiDescriptor("Backend.GameInfo.GetPrivateContents", "게임 정보 관리", "게임 정보 조회");
            GetPublicContents = new ApiDescriptor("Backend.GameInfo.GetPublicContents", "게임 정보 관리", "게임 정보 조회");
            // Insert, Delete and Update under GameInfo use single-word final segments. The
            // GameSchemaInfo and GameData groups below reuse the same words, for example
            // "Backend.GameData.Insert", so the full dotted name is needed to tell them apart.
            InsertGameInfo = new ApiDescriptor("Backend.GameInfo.Insert", "게임 정보 관리", "게임 정보 삽입");
            DeleteGameInfo = new ApiDescriptor("Backend.GameInfo.Delete", "게임 정보 관리", "게임 정보 삭제");
            UpdateGameInfo = new ApiDescriptor("Backend.GameInfo.Update", "게임 정보 관리", "게임 정보 수정");
            UpdateGameInfoWithCalculation = new ApiDescriptor("Backend.GameInfo.UpdateWithCalculation", "게임 정보 관리", "게임 정보 연산");
            // The two transaction entries per group, read and write, share the narrower label
            // "트랜잭션". That same label pattern repeats for GameData, GameData V2 and the compressed
            // V2 entries.
            TransactionReadGameInfo = new ApiDescriptor("Backend.GameInfo.TransactionRead", "게임 정보 관리", "트랜잭션");
            TransactionWriteGameInfo = new ApiDescriptor("Backend.GameInfo.TransactionWrite", "게임 정보 관리", "트랜잭션");
            InsertGameSchema = new ApiDescriptor("Backend.GameSchemaInfo.Insert", "게임 정보 관리", "게임 정보 삽입");
            UpdateGameSchema = new ApiDescriptor("Backend.GameSchemaInfo.Update", "게임 정보 관리", "게임 정보 수정");
            GetGameSchema = new ApiDescriptor("Backend.GameSchemaInfo.Get", "게임 정보 관리", "게임 정보 조회");
            DeleteGameSchema = new ApiDescriptor("Backend.GameSchemaInfo.Delete", "게임 정보 관리", "게임 정보 삭제");
            TransactionGameSchema = new ApiDescriptor("Backend.GameSchemaInfo.Transaction", "게임 정보 관리", "트랜잭션");
            // GetGameDataTableList is labelled "게임 테이블 조회", which differs from the "테이블 조회" used
            // for GameInfo's GetTableList, although both call names end in "GetTableList".
            GetGameDataTableList = new ApiDescriptor("Backend.GameData.GetTableList", "게임 정보 관리", "게임 테이블 조회");
            InsertGameData = new ApiDescriptor("Backend.GameData.Insert", "게임 정보 관리", "게임 정보 삽입");
            GetGameData = new ApiDescriptor("Backend.GameData.Get", "게임 정보 관리", "게임 정보 조회");
            GetMyGameData = new ApiDescriptor("Backend.GameData.GetMyData", "게임 정보 관리", "게임 정보 조회");
            UpdateGameData = new ApiDescriptor("Backend.GameData.Update", "게임 정보 관리", "게임 정보 수정");
            UpdateGameDataWithCalculation = new ApiDescriptor("Backend.GameData.UpdateWithCalculation", "게임 정보 관리", "게임 정보 연산");
            DeleteGameData = new ApiDescriptor("Backend.GameData.Delete", "게임 정보 관리", "게임 정보 삭제");
            TransactionReadGameData = new ApiDescriptor("Backend.GameData.TransactionRead", "게임 정보 관리", "트랜잭션");
            TransactionWriteGameData = new ApiDescriptor("Backend.GameData.TransactionWrite", "게임 정보 관리", "트랜잭션");
            // The GameData V2 entries reuse the labels of their unversioned counterparts.
            // GetGameDataV2, for example, carries "게임 정보 관리" / "게임 정보 조회", just as GetGameData
            // does.
            GetGameDataV2 = new ApiDescriptor("Backend.GameData.GetV2", "게임 정보 관리", "게임 정보 조회");
            GetMyGameDataV2 = new ApiDescriptor("Backend.GameData.GetMyDataV2", "게임 정보 관리", "게임 정보 조회");
            UpdateGameDataV2 = new ApiDescriptor("Backend.GameData.UpdateV2", "게임 정보 관리", "게임 정보 수정");
            UpdateGameDataWithCalculationV2 = new ApiDescriptor("Backend.GameData.UpdateWithCalculationV2", "게임 정보 관리", "게임 정보 연산");
            DeleteGameDataV2 = new ApiDescriptor("Backend.GameData.DeleteV2", "게임 정보 관리", "게임 정보 삭제");
            TransactionReadGameDataV2 = new ApiDescriptor("Backend.GameData.TransactionReadV2", "게임 정보 관리", "트랜잭션");
            TransactionWriteGameDataV2 = new ApiDescriptor("Backend.GameData.TransactionWriteV2", "게임 정보 관리", "트랜잭션");
            InsertCompressedGameData = new ApiDescriptor("Backend.GameDataCompress.INSERT", "게임 정보 관리 상세", "게임 정보 삽입");
            // The compressed V2 entries use "게임 정보 관리 상세" as their broad label, with the same
            // narrower labels as the uncompressed entries, such as "게임 정보 조회" for the lookups.
            GetCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.GetV2", "게임 정보 관리 상세", "게임 정보 조회");
            GetMyCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.GetMyDataV2", "게임 정보 관리 상세", "게임 정보 조회");
            UpdateCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.UpdateV2", "게임 정보 관리 상세", "게임 정보 수정");
            UpdateCompressedGameDataWithCalculationV2 = new ApiDescriptor("Backend.GameDataCompress.UpdateWithCalculationV2", "게임 정보 관리 상세", "게임 정보 연산");
            DeleteCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.DeleteV2", "게임 정보 관리", "게임 정보 관리 상세");
            TransactionReadCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.TransactionReadV2", "게임 정보 관리 상세", "트랜잭션");
            TransactionWriteCompressedGameDataV2 = new ApiDescriptor("Backend.GameDataCompress.TransactionWriteV2", "게임 정보 관리 상세", "트랜잭션");
            // This log entry comes from "Backend.GameInfo", while the next three come from
            // "Backend.GameLog". All four share the broad label "로그", and the narrower label
            // separates saving from lookup.
            InsertGameInfoLog = new ApiDescriptor("Backend.GameInfo.InsertLog", "로그", "게임 로그 저장");
            InsertGameLog = new ApiDescriptor("Backend.GameLog.InsertLog", "로그", "게임 로그 저장");
            InsertGameLogV2 = new ApiDescriptor("Backend.GameLog.InsertLog V2", "로그", "게임 로그 저장");
            GetGameLog = new ApiDescriptor("Backend.GameLog.GetLog", "로그", "게임 로그 조회");
            // The same three strings are passed here and again for GetChartContentsB and
            // GetChartContentsC below. The three fields therefore hold equal descriptors under
            // different names.
            GetChartContents = new ApiDescriptor("Backend.Chart.GetChartContents", "차트", "차트 조회");
            GetChartList = new ApiDescriptor("Backend.Chart.GetChartList", "차트", "차트 조회");
            GetChartContentsB = new ApiDescriptor("Backend.Chart.GetChartContents", "차트", "차트 조회");
            GetChartListByFolder = new ApiDescriptor("Backend.Chart.GetChartListByFolder", "차트", "차트 조회");
            GetChartContentsC = new ApiDescriptor("Backend.Chart.GetChartContents", "차트", "차트 조회");
            // GetChartListV2 and GetChartListByFolderV2 append "V2" to the call names built for
            // GetChartList and GetChartListByFolder. They keep the same "차트" / "차트 조회" labels.
            GetChartListV2 = new ApiDescriptor("Backend.Chart.GetChartListV2", "차트", "차트 조회");
            GetChartListByFolderV2 = new ApiDescriptor("Backend.Chart.GetChartListByFolderV2", "차트", "차트 조회");
            CouponList = new ApiDescriptor("Backend.Coupon.CouponList", "쿠폰", "쿠폰 리스트 조회");
            UseCoupon = new ApiDescriptor("Backend.Coupon.UseCoupon", "쿠폰", "쿠폰 사용하기");
            // The device-token entries differ only in the platform segment, "iOS" or "Android".
            // Registering and removing a token share the broad label "푸시" but have separate
            // narrower labels, "푸시 등록" and "푸시 해제".
            PutIosDeviceToken = new ApiDescriptor("Backend.iOS.PutDeviceToken", "푸시", "푸시 등록");
            DeleteIosDeviceToken = new ApiDescriptor("Backend.iOS.DeleteDeviceToken", "푸시", "푸시 해제");
            PutAndroidDeviceToken = new ApiDescriptor("Backend.Android.PutDeviceToken", "푸시", "푸시 등록");
            DeleteAndroidDeviceToken = new ApiDescriptor("Backend.Android.DeleteDeviceToken", "푸시", "푸시 해제");
            AgreeNightPushNotification = new ApiDescriptor("Backend.Android.AgreeNightPushNotification", "푸시", "야간 푸시");
            IsValidateGooglePurchase = new ApiDescriptor("Backend.Receipt.IsValidateGooglePurchase", "영수증 검증", "영수증 검증");
            IsValidateApplePurchase = new ApiDescriptor("Backend.Receipt.IsValidateApplePurchase", "영수증 검증", "영수증 검증");
            IsValidateOneStorePurchase = new ApiDescriptor("Backend.Receipt.IsValidateOneStorePurchase", "영수증 검증", "영수증 검증");
            // The TBC entries use the broad label "캐시 관리". Their call names end in
            // "GetProductList", "GetTBC" and "ChargeTBC", and the last two are written in capitals
            // where the field names use Tbc.
            GetTbcProductList = new ApiDescriptor("Backend.TBC.GetProductList", "캐시 관리", "캐시 아이템 조회");
            GetTbc = new ApiDescriptor("Backend.TBC.GetTBC", "캐시 관리", "보유량 조회");
            ChargeTbc = new ApiDescriptor("Backend.TBC.ChargeTBC", "캐시 관리", "TBC 충전/구매");
            // Same strings as ChargeTbc on the line above.
            ChargeTbcPurchase = new ApiDescriptor("Backend.TBC.ChargeTBC", "캐시 관리", "TBC 충전/구매");
            // SendUserPost maps to "Backend.Social.Post.SendPost". The other Social.Post entries
            // keep their field name as the final segment, and three of them carry a "V2" ending.
            SendUserPost = new ApiDescriptor("Backend.Social.Post.SendPost", "우편", "유저 우편 보내기");
            ReceiveUserPostItem = new ApiDescriptor("Backend.Social.Post.ReceiveUserPostItem", "우편", "우편 수령");
            DeleteUserPostItem = new ApiDescriptor("Backend.Social.Post.DeleteUserPostItem", "우편", "우편 삭제하기");
            GetPostListV2 = new ApiDescriptor("Backend.Social.Post.GetPostListV2", "우편", "우편 리스트 불러오기");
            ReceiveAdminPostItemV2 = new ApiDescriptor("Backend.Social.Post.ReceiveAdminPostItemV2", "우편", "우편 수령");
            ReceiveAdminPostAllV2 = new ApiDescriptor("Backend.Social.Post.ReceiveAdminPostAllV2", "우편", "우편 수령");
            ReceiveUserPostAllV2 = new ApiDescriptor("Backend.Social.Post.ReceiveUserPostAllV2", "우편", "우편 수령");
            // The UPost entries have call names under "Backend.UPost", and the B-suffixed fields
            // below repeat these three sets of strings exactly.
            GetUPostList = new ApiDescriptor("Backend.UPost.GetPostList", "우편", "우편 리스트 불러오기");
            ReceiveUPostItem = new ApiDescriptor("Backend.UPost.ReceivePostItem", "우편", "우편 수령");
            ReceiveUPostItemAll = new ApiDescriptor("Backend.UPost.ReceivePostItemAll", "우편", "우편 수령");
            GetUPostListB = new ApiDescriptor("Backend.UPost.GetPostList", "우편", "우편 리스트 불러오기");
            ReceiveUPostItemB = new ApiDescriptor("Backend.UPost.ReceivePostItem", "우편", "우편 수령");
            ReceiveUPostItemAllB = new ApiDescriptor("Backend.UPost.ReceivePostItemAll", "우편", "우편 수령");
            // GetProbabilityContents has the label "확률 내용 조회". The remaining four probability
            // entries share "뽑기 리스트 조회", and the V2 list differs from the first list only by its
            // "V2" ending.
            GetProbabilityContents = new ApiDescriptor("Backend.Probability.GetProbabilityContents", "확률", "확률 내용 조회");
            GetProbabilityCardList = new ApiDescriptor("Backend.Probability.GetProbabilityCardList", "확률", "뽑기 리스트 조회");
            GetProbabilityCardListV2 = new ApiDescriptor("Backend.Probability.GetProbabilityCardListV2", "확률", "뽑기 리스트 조회");
            GetProbability = new ApiDescriptor("Backend.Probability.GetProbability", "확률", "뽑기 리스트 조회");
            GetProbabilities = new ApiDescriptor("Backend.Probability.GetProbabilitys", "확률", "뽑기 리스트 조회");
            // The chat entries all share a broad label and are told apart by the narrower label
            // and the final segment. In three of them the field name adds "Chat" to the call name:
            // SetFilterUse, UpdateFilter and ReportUser.
            GetChatStatus = new ApiDescriptor("Backend.Chat.GetChatStatus", "뒤끝챗", "채팅 활성화 여부 확인");
            SetChatFilterUse = new ApiDescriptor("Backend.Chat.SetFilterUse", "뒤끝챗", "채팅 필터 유무 설정");
            UpdateChatFilter = new ApiDescriptor("Backend.Chat.UpdateFilter", "뒤끝챗", "채팅 필터 수정");
            ReportChatUser = new ApiDescriptor("Backend.Chat.ReportUser", "뒤끝챗", "채팅 유저 신고");
            GetRecentChat = new ApiDescriptor("Backend.Chat.GetRecentChat", "뒤끝챗", "최근 채팅 내역 조회");
            GetChatGroupChannelList = new ApiDescriptor("Backend.Chat.GetGroupChannelList", "뒤끝챗", "채팅 그룹 리스트 조회");
            // The match entries share their broad label. Their narrower labels separate the result
            // list, the room access check and the match-card list.
            GetMatchRecord = new ApiDescriptor("Backend.Match.GetMatchRecord", "뒤끝매치", "뒤끝 매치 결과 리스트 조회");
            IsGameRoomActivate = new ApiDescriptor("Backend.Match.IsGameRoomActivate", "뒤끝매치", "접속 가능 여부 확인");
            GetMatchList = new ApiDescriptor("Backend.Match.GetMatchList", "뒤끝매치", "매치카드 리스트 조회");
            // GetFunctionList and InvokeFunction are the last two assignments. With them, every
            // field declared above has been set, and the constructor then returns.
            GetFunctionList = new ApiDescriptor("Backend.BFunc.GetFunctionList", "펑션", "펑션 리스트 조회");
            InvokeFunction = new ApiDescriptor("Backend.BFunc.InvokeFunction", "펑션", "펑션 호출");
        }
    }
}
