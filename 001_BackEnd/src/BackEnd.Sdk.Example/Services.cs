using BackEnd;
using BackEnd.Functions;
using LitJson;
using static BackEnd.Example.GameHost;

namespace BackEnd.Example;

/// <summary>
/// Each HTTP service called as a game calls it, with more than one item and once with a mistake
/// that the service's code checks; each step prints what came back and says whether it was
/// what the step expects.
/// </summary>
public static partial class Services
{
    /// <summary>
    /// Shared failure counter: Run, Expect and Check add to it, and RunAll resets it and returns
    /// it.
    /// </summary>
    internal static int failed;

    /// <summary>
    /// The order matters. Accounts sets the nickname that Social and Characters build on.
    /// PlayerData expects tables no other service has written to yet. Guilds creates the knight
    /// account that Leaderboards signs in as. Accounts2 logs out and ends as a guest, so it stays
    /// last.
    /// </summary>
    public static int RunAll(string nickname)
    {
        // Each run reports only its own failures.
        failed = 0;
        // A lambda, because Accounts takes the nickname; an exception here is printed under the
        // lambda's method name, not "Accounts".
        Run(() => Accounts(nickname));
        Run(Utilities);
        Run(PlayerData);
        Run(GameData);
        Run(Charts);
        Run(Probability);
        Run(NoticesEventsPolicy);
        Run(Social);
        Run(Guilds);
        Run(Groups);
        Run(Leaderboards);
        Run(Shop);
        Run(Operations);
        Run(CloudSaves);
        Run(Characters);
        Run(Accounts2);
        return failed;
    }

    /// <summary>Runs one service's steps; an exception counts as a failure and the next service runs.</summary>
    private static void Run(Action steps)
    {
        // An exception ends the remaining steps of this service only; the next service still runs.
        try { steps(); }
        catch (Exception e)
        {
            failed++;
            // For a method group, Method.Name is the service's name, which tells which service
            // stopped.
            Console.WriteLine($"{steps.Method.Name}: {e.GetType().Name} {e.Message}");
        }
    }

    /// <summary>Prints the answer and counts it as failed when it is not what was expected.</summary>
    internal static T Expect<T>(string call, T bro, bool success = true) where T : BackendReturnObject
    {
        Print(call, bro);
        // With success false the step expects an error, so a successful answer also counts as a
        // failure.
        if (bro.IsSuccess() != success)
        {
            failed++;
            Console.WriteLine($"  ^ expected {(success ? "success" : "an error")}");
        }
        // The same object is returned so the caller can read the answer's body.
        return bro;
    }

    /// <summary>
    /// For conditions on the returned data rather than on the call's success.
    /// </summary>
    internal static void Check(string what, bool ok)
    {
        Console.WriteLine($"{what}: {(ok ? "ok" : "NOT as expected")}");
        if (!ok)
            failed++;
    }

    public static void Accounts(string nickname)
    {
        Expect("UpdateNickname", Backend.BMember.UpdateNickname(nickname));
        Expect("UpdateNickname (empty)", Backend.BMember.UpdateNickname(""), false);
        // The nickname was just taken by this player, so the duplication check is expected to
        // answer an error.
        Expect("CheckNicknameDuplication", Backend.BMember.CheckNicknameDuplication(nickname), false);
        var info = Expect("GetUserInfo", Backend.BMember.GetUserInfo());
        // Confirms the update at the top reached the server.
        Check("GetUserInfo nickname", info.GetReturnValuetoJSON()["row"]["nickname"].ToString() == nickname);
        Expect("GetUserInfoByInDate", Backend.Social.GetUserInfoByInDate(Backend.PlayerInDate));
        // An inDate that no player has.
        Expect("GetUserInfoByInDate (unknown)", Backend.Social.GetUserInfoByInDate("2000-01-01T00:00:00.000Z"), false);
    }

    public static void PlayerData()
    {
        var first = Expect("InsertData", Backend.PlayerData.InsertData("character", new Param().Add("name", "sword").Add("level", 1).Add("bag", new[] { "potion", "map" })));
        // The first row's inDate addresses it in the update, the reads, the write transaction and
        // the delete below.
        string inDate = first.GetReturnValuetoJSON()["inDate"].ToString();
        Expect("InsertData (second)", Backend.PlayerData.InsertData("character", new Param().Add("name", "shield").Add("level", 2)));
        Expect("InsertData (no such table)", Backend.PlayerData.InsertData("nothing", new Param().Add("name", "x")), false);
        var mine = Expect("GetMyData", Backend.PlayerData.GetMyData("character"));
        // Two rows, from the two inserts; the refused insert into "nothing" adds none.
        Check("GetMyData rows", mine.GetUnmarshalledJsonRows().Count == 2);
        Expect("UpdateMyData", Backend.PlayerData.UpdateMyData("character", inDate, new Param().Add("level", 5)));
        var one = Expect("GetMyData (one)", Backend.PlayerData.GetMyData("character", inDate));
        // 5 comes from the UpdateMyData just before.
        Check("GetMyData level", (int)one.GetUnmarshalledJsonRows()[0]["level"] == 5);
        // An empty inDate is an error, not a request for every row.
        Expect("GetMyData (empty inDate)", Backend.PlayerData.GetMyData("character", ""), false);
        var read = new PlayerDataTransactionRead();
        read.AddGetMyData("character", inDate);
        read.AddGetMyLatestData("character");
        Expect("TransactionRead", Backend.PlayerData.TransactionRead(read));
        var write = new PlayerDataTransactionWrite();
        write.AddUpdateMyData("character", inDate, new Param().Add("name", "great sword"));
        // This insert makes a third character row.
        write.AddInsert("character", new Param().Add("name", "bow").Add("level", 3));
        Expect("TransactionWrite", Backend.PlayerData.TransactionWrite(write));
        // The inventory's items column is stored compressed and read back as it was written.
        Expect("InsertData (compressed column)", Backend.PlayerData.InsertData("inventory", new Param().Add("items", new[] { "gold", "gem" })));
        // Index 0 assumes this is the player's only inventory row; Social adds more later, so this
        // runs first.
        Check("GetMyData (compressed column)", Backend.PlayerData.GetMyData("inventory").GetUnmarshalledJsonRows()[0]["items"][1].ToString() == "gem");
        Expect("DeleteMyData", Backend.PlayerData.DeleteMyData("character", inDate));
        // Three rows (sword, shield, bow) minus the deleted one leaves 2.
        Check("GetMyData after delete", Backend.PlayerData.GetMyData("character").GetUnmarshalledJsonRows().Count == 2);
    }

    /// <summary>The older game-data API, on the same tables.</summary>
    public static void GameData()
    {
        var row = Expect("GameData.Insert", Backend.GameData.Insert("character", new Param().Add("name", "staff").Add("level", 2)));
        // The row's inDate is used by the update, the read and the delete.
        string inDate = row.GetReturnValuetoJSON()["inDate"].ToString();
        Expect("GameData.Insert (second)", Backend.GameData.Insert("character", new Param().Add("name", "wand").Add("level", 3)));
        Expect("GameData.Insert (no such table)", Backend.GameData.Insert("nothing", new Param().Add("name", "x")), false);
        // The V2 calls also take the owner's inDate.
        Expect("GameData.UpdateV2", Backend.GameData.UpdateV2("character", inDate, Backend.PlayerInDate, new Param().Add("level", 9)));
        var mine = Expect("GameData.GetMyData", Backend.GameData.GetMyData("character", inDate));
        // The level is compared as text: "9".
        Check("GameData level", mine.GetReturnValuetoJSON()["rows"][0]["level"].ToString() == "9");
        Expect("GameData.GetV2 (empty inDate)", Backend.GameData.GetV2("character", "", Backend.PlayerInDate), false);
        Expect("GameData.DeleteV2", Backend.GameData.DeleteV2("character", inDate, Backend.PlayerInDate));
    }

    /// <summary>Charts through the CDN, and the local chart store (saved, loaded, updated, deleted).</summary>
    public static void Charts()
    {
        var tables = Expect("CDN.Content.Table.Get", Backend.CDN.Content.Table.Get()).GetContentTableItemList();
        Check("chart list", tables.Count == 2);
        var charts = Expect("CDN.Content.Get", Backend.CDN.Content.Get(tables));
        // First throws if no chart is named "weapons"; Run then counts the failure.
        var weapons = charts.GetContentList().First(c => c.chartName == "weapons");
        Check("weapons chart rows", weapons.contentJson["rows"].Count == 3);
        Expect("CDN.Content.Table.Get (folder 2)", Backend.CDN.Content.Table.Get("2"));
        // A table item for a real chart that names a file the chart has not selected.
        var wrong = new Content.ContentTableItem(JsonMapper.ToObject("{\"chartId\":\"1001\",\"chartName\":\"weapons\",\"chartExplain\":\"\",\"selectedChartFileId\":\"99999\",\"createdDate\":\"\"}"));
        Expect("CDN.Content.Get (a file that is not the chart's)", Backend.CDN.Content.Get(new List<Content.ContentTableItem> { wrong }), false);
        // Save must both return true and leave its error null.
        Check("CDN.Content.Local.Save", Backend.CDN.Content.Local.Save(charts.GetContentList(), out var saveError) && saveError == null);
        var local = Expect("CDN.Content.Local.Load", Backend.CDN.Content.Local.Load());
        Check("local charts", local.GetContentList().Count == 2);
        Expect("CDN.Content.Local.Update", Backend.CDN.Content.Local.Update(tables));
        // Deleting chart "1002" leaves one of the two saved charts.
        Check("CDN.Content.Local.Delete", Backend.CDN.Content.Local.Delete(new List<string> { "1002" }, out _));
        Check("local charts after delete", Backend.CDN.Content.Local.Load().GetContentList().Count == 1);
    }

    /// <summary>Probability tables through the CDN, and draws the server makes.</summary>
    public static void Probability()
    {
        var tables = Expect("CDN.Probability.Table.Get", Backend.CDN.Probability.Table.Get()).GetProbabilityTableItemList();
        Check("probability tables", tables.Count == 2);
        var contents = Expect("CDN.Probability.Get", Backend.CDN.Probability.Get(tables));
        Check("probability contents", contents.GetProbabilityContentList().Count == 2);
        Expect("Probability.GetProbability", Backend.Probability.GetProbability("60001"));
        Expect("Probability.GetProbabilitys (10)", Backend.Probability.GetProbabilitys("60002", 10));
        // "0" names no table.
        Expect("Probability.GetProbability (no such table)", Backend.Probability.GetProbability("0"), false);
    }

    public static void NoticesEventsPolicy()
    {
        // The cast reaches the announcement list; any other answer type throws, and Run counts it.
        var notices = (AnnouncementFunctions.BackendAnnouncementReturnObject)Expect("Notice.NoticeList", Backend.Notice.NoticeList(1));
        // One notice per page, so index 0 is the newest.
        var newest = notices.GetReturnValueByAnnouncementList()[0];
        Check("newest notice", newest.title == "Patch 1.2");
        // Passing the newest notice's inDate asks for the page after it.
        var older = (AnnouncementFunctions.BackendAnnouncementReturnObject)Expect("Notice.NoticeList (next page)", Backend.Notice.NoticeList(1, newest.inDate));
        Check("older notice", older.GetReturnValueByAnnouncementList()[0].title == "Server check");
        Expect("Notice.NoticeOne", Backend.Notice.NoticeOne(newest.inDate));
        Expect("Notice.NoticeOne (no such notice)", Backend.Notice.NoticeOne("2000-01-01T00:00:00.000Z"), false);
        Expect("Event.EventList", Backend.Event.EventList(5));
        Expect("Event.EventOne", Backend.Event.EventOne("2026-02-02T10:00:00.000Z"));
        Expect("Event.EventOne (empty inDate)", Backend.Event.EventOne(""), false);
        var policy = (PolicyFunctions.BackendPolicyReturnObject)Expect("Policy.GetPolicyV2", Backend.Policy.GetPolicyV2());
        Check("terms", policy.GetReturnValueByPolicyItem().terms == "Play fair.");
        var branches = (PolicyFunctions.BackendPolicyReturnObjectV3)Expect("Policy.GetPolicyV3", Backend.Policy.GetPolicyV3());
        Check("policy branches", branches.GetReturnValueByPolicyItems().Count == 2);
    }

    /// <summary>
    /// Two players: a friend signs up, the player asks for friendship, writes to the friend and
    /// posts a sword from a player-data row; the friend answers each, then the player signs back in.
    /// </summary>
    public static void Social()
    {
        // Captured before the sign-up, because the sign-up switches the session to the friend.
        string me = Backend.PlayerInDate, myName = Backend.PlayerNickName;
        // The friend's id is built from the UID, so each player account gets its own friend.
        var (friendId, friendPassword) = ("friend-of-" + Backend.UID, "pw-friend");
        Expect("CustomSignUp (friend)", Backend.BMember.CustomSignUp(friendId, friendPassword));
        Expect("UpdateNickname (friend)", Backend.BMember.UpdateNickname("friend-" + myName));
        // PlayerInDate is the friend's now.
        string friend = Backend.PlayerInDate;
        // The friend enters the same "arena" pool, so the player's lookup has someone to find.
        Expect("RandomInfo.SetRandomData (friend)", Backend.RandomInfo.SetRandomData(RandomType.User, "arena", 1200));
        // Signs the player back in with GameHost's credentials.
        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));

        Expect("RandomInfo.SetRandomData", Backend.RandomInfo.SetRandomData(RandomType.User, "arena", 1000));
        Expect("RandomInfo.GetRandomData", Backend.RandomInfo.GetRandomData(RandomType.User, "arena", 1100, 200, 5));
        Expect("RandomInfo.GetRandomData (empty uuid)", Backend.RandomInfo.GetRandomData(RandomType.User, "", 1100, 200, 5), false);
        Expect("Friend.RequestFriend", Backend.Friend.RequestFriend(friend));
        // A second request to the same player is refused.
        Expect("Friend.RequestFriend (again)", Backend.Friend.RequestFriend(friend), false);
        Expect("Friend.GetSentRequestList", Backend.Friend.GetSentRequestList());
        Expect("Message.SendMessage", Backend.Message.SendMessage(friend, "see you at the arena"));
        Expect("Message.SendMessage (second)", Backend.Message.SendMessage(friend, "bring a potion"));
        Expect("Message.SendMessage (empty text)", Backend.Message.SendMessage(friend, ""), false);
        // The post names a table, column and row instead of carrying the item, so the row must
        // exist first.
        string row = Backend.PlayerData.InsertData("inventory", new Param().Add("gift", "silver sword")).GetReturnValuetoJSON()["inDate"].ToString();
        Expect("UPost.SendUserPost", Backend.UPost.SendUserPost(friend, new PostItem { Title = "a gift", Content = "for the arena", TableName = "inventory", Column = "gift", RowInDate = row }));
        // An inDate that no inventory row has.
        Expect("UPost.SendUserPost (no such row)", Backend.UPost.SendUserPost(friend, new PostItem { Title = "a gift", TableName = "inventory", Column = "gift", RowInDate = "2000-01-01T00:00:00.000Z" }), false);

        Expect("CustomLogin (friend)", Backend.BMember.CustomLogin(friendId, friendPassword));
        var asked = Expect("Friend.GetReceivedRequestList", Backend.Friend.GetReceivedRequestList());
        // The request's inDate is the sender's, which is the player captured at the top.
        Check("friend request from the player", asked.GetUnmarshalledJsonRows()[0]["inDate"].ToString() == me);
        Expect("Friend.AcceptFriend", Backend.Friend.AcceptFriend(me));
        var friends = Expect("Friend.GetFriendList", Backend.Friend.GetFriendList());
        Check("friend list", friends.GetUnmarshalledJsonRows().Count == 1);
        var messages = Expect("Message.GetReceivedMessageList", Backend.Message.GetReceivedMessageList());
        // Two messages, because the empty one was refused.
        Check("two messages", messages.GetUnmarshalledJsonRows().Count == 2);
        string message = messages.GetUnmarshalledJsonRows()[0]["inDate"].ToString();
        Expect("Message.GetReceivedMessage", Backend.Message.GetReceivedMessage(message));
        Expect("Message.DeleteReceivedMessage", Backend.Message.DeleteReceivedMessage(message));
        Expect("Message.GetReceivedMessage (deleted)", Backend.Message.GetReceivedMessage(message), false);
        var posts = Expect("UPost.GetPostList (user)", Backend.UPost.GetPostList(PostType.User));
        // Index 0 is the player's gift, the friend's only user post.
        string post = posts.GetReturnValuetoJSON()["postList"][0]["inDate"].ToString();
        var gift = Expect("UPost.ReceivePostItem (user)", Backend.UPost.ReceivePostItem(PostType.User, post));
        Check("gift received", gift.GetReturnValue().Contains("silver sword"));
        // A post can be received only once.
        Expect("UPost.ReceivePostItem (again)", Backend.UPost.ReceivePostItem(PostType.User, post), false);
        var adminPosts = Expect("UPost.GetPostList (admin)", Backend.UPost.GetPostList(PostType.Admin));
        Check("admin posts", adminPosts.GetReturnValuetoJSON()["postList"].Count == 2);
        Expect("UPost.ReceivePostItemAll (admin)", Backend.UPost.ReceivePostItemAll(PostType.Admin));
        // With nothing left to receive, ReceivePostItemAll answers an error.
        Expect("UPost.ReceivePostItemAll (admin, none left)", Backend.UPost.ReceivePostItemAll(PostType.Admin), false);
        // The friend ends the friendship, so the player's later friend list should be empty though
        // the call succeeds.
        Expect("Friend.BreakFriend", Backend.Friend.BreakFriend(me));

        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));
        Expect("Message.GetSentMessageList", Backend.Message.GetSentMessageList());
        // Expected to succeed even with no friends left.
        Expect("Friend.GetFriendList (after the break)", Backend.Friend.GetFriendList());
    }

    /// <summary>
    /// The player founds a guild that asks for approval; a second player applies, is approved and
    /// gives goods the master then uses; the second player leaves.
    /// </summary>
    public static void Guilds()
    {
        // The first six characters of the UID keep the name per account; a UID shorter than six
        // throws, and Run counts it.
        string guildName = "table-" + Backend.UID[..6];
        var created = Expect("Guild.CreateGuildV3", Backend.Guild.CreateGuildV3(guildName, 2));
        string guild = created.GetReturnValuetoJSON()["inDate"].ToString();
        // A player already in a guild cannot found another.
        Expect("Guild.CreateGuildV3 (already in a guild)", Backend.Guild.CreateGuildV3(guildName + "-2", 1), false);
        Expect("Guild.GetMyGuildInfoV3", Backend.Guild.GetMyGuildInfoV3());
        Expect("Guild.GetGuildListV3", Backend.Guild.GetGuildListV3(5));
        Expect("Guild.GetGuildIndateByGuildNameV3", Backend.Guild.GetGuildIndateByGuildNameV3(guildName));
        var (knightId, knightPassword) = ("knight-of-" + Backend.UID, "pw-knight");
        // The sign-up switches the session to the knight.
        Expect("CustomSignUp (knight)", Backend.BMember.CustomSignUp(knightId, knightPassword));
        // Captured while signed in as the knight, for the approval and nomination below.
        string knight = Backend.PlayerInDate;
        Expect("Guild.ApplyGuildV3 (knight)", Backend.Guild.ApplyGuildV3(guild));
        Expect("Guild.ApplyGuildV3 (no such guild)", Backend.Guild.ApplyGuildV3("2000-01-01T00:00:00.000Z"), false);

        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));
        var applicants = Expect("Guild.GetApplicantsV3", Backend.Guild.GetApplicantsV3());
        Check("one applicant", applicants.GetUnmarshalledJsonRows().Count == 1);
        Expect("Guild.ApproveApplicantV3", Backend.Guild.ApproveApplicantV3(knight));
        Expect("Guild.NominateViceMasterV3", Backend.Guild.NominateViceMasterV3(knight));
        var members = Expect("Guild.GetGuildMemberListV3", Backend.Guild.GetGuildMemberListV3(guild));
        Check("two members", members.GetUnmarshalledJsonRows().Count == 2);

        Expect("CustomLogin (knight)", Backend.BMember.CustomLogin(knightId, knightPassword));
        // The knight gives 30 of goods1.
        Expect("Guild.ContributeGoodsV5", Backend.Guild.ContributeGoodsV5(goodsType.goods1, 30));
        Expect("Guild.ContributeGoodsV5 (goods the guild has not)", Backend.Guild.ContributeGoodsV5(goodsType.goods5, 1), false);
        // The knight is only vice master, so using goods is refused.
        Expect("Guild.UseGoodsV5 (not the master)", Backend.Guild.UseGoodsV5(goodsType.goods1, 5), false);
        // The knight leaves; the goods the knight gave stay with the guild.
        Expect("Guild.WithdrawGuildV3", Backend.Guild.WithdrawGuildV3());

        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));
        // 30 given minus 20 used leaves 10.
        Expect("Guild.UseGoodsV5", Backend.Guild.UseGoodsV5(goodsType.goods1, 20));
        var goods = Expect("Guild.GetMyGuildGoodsV3", Backend.Guild.GetMyGuildGoodsV3());
        Check("goods left", goods.GetUnmarshalledJson()["goods"]["goods1"].ToString() == "10");
        // The guild leaderboard ranks guilds by their first goods.
        Expect("Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard", Backend.Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard("lb-guild-gold", goodsType.goods1, GoodsUse.Give, 15));
        Expect("Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard (goods the guild has not)", Backend.Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard("lb-guild-gold", goodsType.goods4, GoodsUse.Give, 1), false);
        var ranked = Expect("Leaderboard.Guild.GetLeaderboard", Backend.Leaderboard.Guild.GetLeaderboard("lb-guild-gold"));
        // 10 left plus 15 given makes 25; the score is compared as text.
        Check("the guild is ranked", ranked.GetReturnValueByGuildLeaderboardList().Any(g => g.guildInDate == guild && g.score == "25"));
    }

    /// <summary>The player joins one of the console's groups.</summary>
    public static void Groups()
    {
        var groups = Expect("Group.Table.Get", Backend.Group.Table.Get());
        Check("two groups", groups.GetReturnValuetoJSON()["rows"].Count == 2);
        // The player is in no group yet, so Get answers an error; on a second run this step
        // reports a failure.
        Expect("Group.Get (in none yet)", Backend.Group.Get(), false);
        Expect("Group.Update", Backend.Group.Update("g-1", "north"));
        Expect("Group.Update (no such group)", Backend.Group.Update("g-9", "west"), false);
        Expect("Group.Update (empty name)", Backend.Group.Update("g-1", ""), false);
        Expect("Group.Get", Backend.Group.Get());
        var members = Expect("Group.Member.Get", Backend.Group.Member.Get("north", 5));
        var rows = members.GetReturnValuetoJSON()["rows"];
        // The player must be among the five members returned.
        Check("the player is a member", Enumerable.Range(0, rows.Count).Any(i => rows[i]["gamerInDate"].ToString() == Backend.PlayerInDate));
    }

    /// <summary>Two players enter a leaderboard with a character's level; the better one leads.</summary>
    public static void Leaderboards()
    {
        var boards = Expect("Leaderboard.User.GetLeaderboards", Backend.Leaderboard.User.GetLeaderboards());
        Check("two leaderboards", boards.GetLeaderboardTableList().Count == 2);
        // A character row at level 10; the leaderboard call below raises it to 12.
        string mine = Backend.PlayerData.InsertData("character", new Param().Add("name", "paladin").Add("level", 10)).GetReturnValuetoJSON()["inDate"].ToString();
        Expect("Leaderboard.User.UpdateMyDataAndRefreshLeaderboard", Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("lb-level", "character", mine, new Param().Add("level", 12)));
        // "mine" is a character row, so under "inventory" it names no row.
        Expect("Leaderboard.User.UpdateMyDataAndRefreshLeaderboard (another table)", Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("lb-level", "inventory", mine, new Param().Add("level", 99)), false);
        Expect("Leaderboard.User.UpdateMyDataAndRefreshLeaderboard (no uuid)", Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("", "character", mine, new Param().Add("level", 99)), false);

        // The knight account that Guilds signs up; it exists only if Guilds has run.
        Expect("CustomLogin (knight)", Backend.BMember.CustomLogin("knight-of-" + Backend.UID, "pw-knight"));
        string theirs = Backend.PlayerData.InsertData("character", new Param().Add("name", "squire").Add("level", 3)).GetReturnValuetoJSON()["inDate"].ToString();
        Expect("Leaderboard.User.UpdateMyDataAndRefreshLeaderboard (knight)", Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("lb-level", "character", theirs, new Param().Add("level", 4)));
        // Captured before the player signs back in.
        string knight = Backend.PlayerInDate;
        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));

        var top = Expect("Leaderboard.User.GetLeaderboard", Backend.Leaderboard.User.GetLeaderboard("lb-level", 10));
        var list = top.GetUserLeaderboardList();
        // First throws if either player is missing from the top 10.
        var (mine2, theirs2) = (list.First(r => r.gamerInDate == Backend.PlayerInDate), list.First(r => r.gamerInDate == knight));
        // Ranks come as text; the smaller number is the higher place. extraData carries the row's
        // name, "paladin".
        Check("the player ranks above the knight", mine2.score == "12" && mine2.extraData == "paladin" && int.Parse(mine2.rank) < int.Parse(theirs2.rank));
        var near = Expect("Leaderboard.User.GetMyLeaderboard", Backend.Leaderboard.User.GetMyLeaderboard("lb-level", 1)).GetUserLeaderboardList();
        // Any runs first, so an empty list gives false before near[^1] could throw.
        Check("the player and the place below", near.Any(r => r.gamerInDate == Backend.PlayerInDate) && near[^1].gamerInDate != Backend.PlayerInDate);
    }

    /// <summary>
    /// Coupons, the game cash and its products, receipts and refunds. The store stand-in holds no
    /// payment the example could make, so each receipt is answered unpaid and the cash stays 0.
    /// </summary>
    public static void Shop()
    {
        var coupons = Expect("Coupon.CouponList", Backend.Coupon.CouponList());
        Check("coupons", coupons.GetUnmarshalledJsonRows().Count == 2);
        Expect("Coupon.UseCoupon", Backend.Coupon.UseCoupon("WELCOME-2026"));
        Expect("Coupon.UseCoupon (second code)", Backend.Coupon.UseCoupon("SORRY-0001"));
        // A code already used is refused.
        Expect("Coupon.UseCoupon (used again)", Backend.Coupon.UseCoupon("WELCOME-2026"), false);
        Expect("Coupon.UseCoupon (empty code)", Backend.Coupon.UseCoupon(""), false);
        var products = Expect("TBC.GetProductList", Backend.TBC.GetProductList());
        Check("products", products.GetUnmarshalledJsonRows().Count == 2);
        var cash = Expect("TBC.GetTBC", Backend.TBC.GetTBC());
        // The amount comes back as text, "0".
        Check("no cash yet", cash.GetReturnValuetoJSON()["amountTBC"].ToString() == "0");
        string product = products.GetUnmarshalledJsonRows()[0]["uuid"].ToString();
        // With 0 cash no product can be bought.
        Expect("TBC.UseTBC (not enough cash)", Backend.TBC.UseTBC(product, "a potion"), false);
        Expect("TBC.ChargeTBC (not on a phone)", Backend.TBC.ChargeTBC("gems_100", "token-unpaid-1", "100 gems"), false);
        Expect("Receipt.IsValidateGooglePurchase (unpaid)", Backend.Receipt.IsValidateGooglePurchase("gems_100", "token-unpaid-2", "100 gems"), false);
        Expect("Receipt.IsValidateApplePurchase (unpaid)", Backend.Receipt.IsValidateApplePurchase("{\"Store\":\"AppleAppStore\",\"Payload\":\"receipt-unpaid-3\"}", "100 gems"), false);
        Expect("Refund.GetRefundList", Backend.Refund.GetRefundList(10));
        Expect("Refund.UpdateRefundStatus (no such order)", Backend.Refund.UpdateRefundStatus("order-0", RefundStatus.REFUND_COMPLETED), false);
    }

    /// <summary>Inquiries, server functions, the game log, push tokens and the location.</summary>
    public static void Operations()
    {
        Expect("Question.GetQuestionAuthorize", Backend.Question.GetQuestionAuthorize());
        Expect("Question.GetDefaultQuestionForm", Backend.Question.GetDefaultQuestionForm());
        Expect("Question.SendQuestion", Backend.Question.SendQuestion(QuestionType.Bug, "stuck in a wall", "near the castle gate"));
        Expect("Question.SendQuestion (second)", Backend.Question.SendQuestion(QuestionType.Payment, "gems missing", "bought 100 gems"));
        Expect("Question.SendQuestion (no title)", Backend.Question.SendQuestion(QuestionType.Bug, "", "no title"), false);
        var asked = Expect("Question.GetQuestionList", Backend.Question.GetQuestionList());
        // Two inquiries, because the one without a title was refused.
        Check("two inquiries", asked.GetJsonRows().Count == 2);
        Expect("Question.GetQuestionOne", Backend.Question.GetQuestionOne(asked.GetJsonRows()[0]["inDate"].ToString()));
        Expect("Question.GetQuestionOne (empty inDate)", Backend.Question.GetQuestionOne(""), false);
        Expect("Function.GetFunctionList", Backend.Function.GetFunctionList());
        var sum = Expect("Function.InvokeFunction (sum)", Backend.Function.InvokeFunction("sum", new Param().Add("a", 2).Add("b", 40)));
        // 2 + 40 = 42.
        Check("sum", sum.GetReturnValuetoJSON()["result"].ToString() == "42");
        Expect("Function.InvokeFunction (greet)", Backend.Function.InvokeFunction("greet", new Param()));
        Expect("Function.InvokeFunction (no such function)", Backend.Function.InvokeFunction("nothing", new Param()), false);
        Expect("GameLog.InsertLogV2", Backend.GameLog.InsertLogV2("battle", new Param().Add("monster", "orc").Add("won", true)));
        Expect("GameLog.InsertLogV2 (second)", Backend.GameLog.InsertLogV2("shop", new Param().Add("bought", "potion"), 7));
        // A log with no fields is refused.
        Expect("GameLog.InsertLogV2 (no fields)", Backend.GameLog.InsertLogV2("battle", new Param()), false);
        Expect("PushNotification.Android.ActiveNotification", Backend.PushNotification.Android.ActiveNotification("device-token-1"));
        Expect("PushNotification.Android.EnableNightPushNotification", Backend.PushNotification.Android.EnableNightPushNotification(false));
        Expect("PushNotification.Android.DeleteNotification", Backend.PushNotification.Android.DeleteNotification());
        // With the token already deleted, a second delete is an error.
        Expect("PushNotification.Android.DeleteNotification (none left)", Backend.PushNotification.Android.DeleteNotification(), false);
        Expect("LocationProperties.UpdateLocationProperties", Backend.LocationProperties.UpdateLocationProperties());
        // Read from the properties the update just filled.
        Check("location", Backend.LocationProperties.City == "Busan" && Backend.LocationProperties.Country == "South Korea");
    }

    /// <summary>Two cloud-save collections uploaded, listed and downloaded; one deleted.</summary>
    public static void CloudSaves()
    {
        Expect("CloudSave.Upload", Backend.CloudSave.Upload("slot1", "{\"level\":3,\"bag\":[\"sword\",\"potion\"]}"));
        Expect("CloudSave.Upload (second)", Backend.CloudSave.Upload("slot2", new Param().Add("level", 7)));
        // Only a JSON object can be saved; an array is refused.
        Expect("CloudSave.Upload (not an object)", Backend.CloudSave.Upload("slot3", "[1,2]"), false);
        var names = Expect("CloudSave.GetCollectionNames", Backend.CloudSave.GetCollectionNames());
        // SequenceEqual also checks the order: slot1, then slot2.
        Check("two collections", names.GetCollectionNameList().SequenceEqual(new[] { "slot1", "slot2" }));
        var saved = Expect("CloudSave.Download", Backend.CloudSave.Download("slot1"));
        // The download is the saved text, parsed again to reach the bag's second item.
        Check("downloaded as uploaded", JsonMapper.ToObject(saved.GetReturnValue())["bag"][1].ToString() == "potion");
        Expect("CloudSave.Delete", Backend.CloudSave.Delete("slot1"));
        Expect("CloudSave.Download (deleted)", Backend.CloudSave.Download("slot1"), false);
    }

    /// <summary>Two characters of the player's account: one is selected and signs the next calls, the other is deleted.</summary>
    public static void Characters()
    {
        var character = Backend.Multi.Character;
        // The nickname Accounts set; both characters' names build on it.
        string name = Backend.PlayerNickName;
        Expect("Multi.Character.CreateCharacter", character.CreateCharacter(name + "-rogue"));
        Expect("Multi.Character.CreateCharacter (second)", character.CreateCharacter(name + "-cleric"));
        // The first character already holds this nickname.
        Expect("Multi.Character.CreateCharacter (nickname taken)", character.CreateCharacter(name + "-rogue"), false);
        var list = Expect("Multi.Character.GetCharacterList", character.GetCharacterList()).GetJsonRows();
        Check("two characters", list.Count == 2);
        // List order is taken as creation order; the check below fails if the rogue is not first.
        Expect("Multi.Character.SelectCharacter", character.SelectCharacter(list[0]["uuid"].ToString(), list[0]["inDate"].ToString()));
        var info = Expect("GetUserInfo (character)", Backend.BMember.GetUserInfo());
        // After the selection, calls carry the character's identity, so GetUserInfo shows its
        // nickname.
        Check("the character signs the calls", info.GetReturnValuetoJSON()["row"]["nickname"].ToString() == name + "-rogue");
        Expect("Multi.Character.SelectCharacter (no uuid)", character.SelectCharacter("", list[1]["inDate"].ToString()), false);
        Expect("Multi.Character.DeleteCharacter", character.DeleteCharacter(list[1]["uuid"].ToString(), list[1]["inDate"].ToString()));
        Expect("Multi.Character.DeleteCharacter (deleted)", character.DeleteCharacter(list[1]["uuid"].ToString(), list[1]["inDate"].ToString()), false);
        // Signs back in so the session belongs to the player account again.
        Expect("CustomLogin (player)", Backend.BMember.CustomLogin(PlayerId, PlayerPassword));
    }

    public static void Utilities()
    {
        // The callback form; Wait from GameHost turns the callback's answer into a return value.
        Expect("GetServerTime", Wait<BackendReturnObject>(done => Backend.Utils.GetServerTime(bro => done(bro))));
        Expect("GetServerStatus", Backend.Utils.GetServerStatus());
        Expect("GetLatestVersion (not a phone)", Backend.Utils.GetLatestVersion(), false);
    }

    /// <summary>Token refresh, logout, the saved login and a guest account.</summary>
    public static void Accounts2()
    {
        Expect("RefreshGalriRexToken", Backend.BMember.RefreshGalriRexToken());
        Expect("LoginWithGalriRexToken", Backend.BMember.LoginWithGalriRexToken());
        Expect("Logout", Backend.BMember.Logout());
        Expect("GetUserInfo (logged out)", Backend.BMember.GetUserInfo(), false);
        Expect("GuestLogin", Backend.BMember.GuestLogin());
        // Printed only; its result is neither expected nor counted.
        Print("GetGuestID (from backend.dat)", Backend.BMember.GetGuestID());
        // Signs in again as the guest that GetGuestID reports.
        Expect("GuestLogin again", Backend.BMember.GuestLogin());
    }
}
