/*
 * Drives each SDK service the way a game calls it and checks either the returned object or the
 * test server's own stored state. Every test starts from StandInTest's fresh server and signed-up
 * player. Calls that only offer a callback are turned into a blocking result through
 * GameHost.Wait. Tests that need a second player use AsOtherPlayer, which signs that player up or
 * in, runs the given steps and then signs the first player back in, so Backend.PlayerInDate read
 * afterwards names the first player again. Server.ForcedStatus makes the server fail requests, and
 * the tests that set it put it back to 0 before the calls that must succeed.
 */
using BackEnd.Content;
using BackEnd.Example;
using BackEnd.Functions;
using Xunit;

namespace BackEnd.Tests;

/// <summary>Each service called as a game calls it, after the example's start, against the stand-in.</summary>
public class ServicesTests : StandInTest
{
    [Fact]
    public void Nickname_and_user_info_read_back_what_was_set()
    {
        Assert.True(Backend.BMember.UpdateNickname("lancelot").IsSuccess());
        Assert.Equal("lancelot", Backend.BMember.GetUserInfo().GetReturnValuetoJSON()["row"]["nickname"].ToString());
        // Taking a nickname another player already holds answers 409, so nicknames are unique
        // across players and not only per account.
        AsOtherPlayer("other-1", () => Assert.Equal("409", Backend.BMember.UpdateNickname("lancelot").GetStatusCode()));
    }

    [Fact]
    public void Logout_ends_the_session_and_the_saved_guest_id_signs_the_same_guest_in_again()
    {
        Assert.True(Backend.BMember.Logout().IsSuccess());
        // Once logged out, a call that needs a signed-in player fails.
        Assert.False(Backend.BMember.GetUserInfo().IsSuccess());

        Assert.True(Backend.BMember.GuestLogin().IsSuccess());
        // Kept to prove that the later login reaches the same account rather than creating a new
        // guest.
        string guest = Backend.PlayerInDate;
        // backend.dat, read back by a new Initialize, keeps the guest id.
        Assert.True(GameHost.Wait<BackendReturnObject>(done => Backend.Initialize(Setting(Key), bro => done(bro))).IsSuccess());
        // The id read back from disk keeps the guest- prefix that GuestLogin gave it.
        Assert.StartsWith("guest-", Backend.BMember.GetGuestID());
        Assert.True(Backend.BMember.GuestLogin().IsSuccess());
        Assert.Equal(guest, Backend.PlayerInDate);
    }

    [Fact]
    public void A_guest_whose_sign_up_failed_keeps_no_guest_id_and_signs_up_on_the_next_login()
    {
        Assert.True(Backend.BMember.Logout().IsSuccess());
        // Clearing the stored guest id forces the next GuestLogin to sign up instead of logging
        // in.
        Backend.BMember.DeleteGuestInfo();
        // Every request now fails with 400, so the guest sign-up cannot complete.
        Server.ForcedStatus = 400;
        Assert.False(Backend.BMember.GuestLogin().IsSuccess());
        // No guest id is kept for an account that was never created. The callback form of
        // GuestLogin checked next leaves it empty as well.
        Assert.Equal("", Backend.BMember.GetGuestID());
        Assert.False(GameHost.Wait<BackendReturnObject>(done => Backend.BMember.GuestLogin(bro => done(bro))).IsSuccess());
        Assert.Equal("", Backend.BMember.GetGuestID());
        // Reset so that the last login signs the guest up normally, proving the failed attempts
        // left nothing behind that blocks it.
        Server.ForcedStatus = 0;

        Assert.True(Backend.BMember.GuestLogin().IsSuccess());
    }

    [Fact]
    public void Player_data_rows_are_inserted_updated_read_and_deleted_and_a_write_transaction_applies_all_steps()
    {
        // InsertData answers with the new row's inDate, which is the key the update, the read and
        // the transaction's delete all use.
        string inDate = Backend.PlayerData.InsertData("character", new Param().Add("name", "sword").Add("level", 1)).GetReturnValuetoJSON()["inDate"].ToString();
        Assert.True(Backend.PlayerData.UpdateMyData("character", inDate, new Param().Add("level", 4)).IsSuccess());
        // The row read back carries level as a number, so the cast to int gives 4 after the update
        // from 1.
        Assert.Equal(4, (int)Backend.PlayerData.GetMyData("character", inDate).GetUnmarshalledJsonRows()[0]["level"]);

        var write = new PlayerDataTransactionWrite();
        write.AddInsert("character", new Param().Add("name", "bow"));
        // The transaction holds an insert and a delete in one request.
        write.AddDeleteMyData("character", inDate);
        Assert.True(Backend.PlayerData.TransactionWrite(write).IsSuccess());
        var rows = Backend.PlayerData.GetMyData("character").GetUnmarshalledJsonRows();
        // One row is left and it is the inserted bow, so both steps of the transaction were
        // applied.
        Assert.Equal(1, rows.Count);
        Assert.Equal("bow", rows[0]["name"].ToString());
    }

    [Fact]
    public void The_older_game_data_api_reads_and_updates_the_same_rows()
    {
        string inDate = Backend.PlayerData.InsertData("character", new Param().Add("name", "staff").Add("level", 2)).GetReturnValuetoJSON()["inDate"].ToString();

        // The older update names the row's owner explicitly, here the signed-in player.
        Assert.True(Backend.GameData.UpdateV2("character", inDate, Backend.PlayerInDate, new Param().Add("level", 9)).IsSuccess());

        // The older read gives the raw rows, and the level written through UpdateV2 comes back as
        // 9.
        Assert.Equal("9", Backend.GameData.GetMyData("character", inDate).GetReturnValuetoJSON()["rows"][0]["level"].ToString());

        // A where value with the query's own characters reaches the server whole.
        Assert.True(Backend.PlayerData.InsertData("character", new Param().Add("name", "R&D+1 #2 100%")).IsSuccess());
        // Only an unchanged value matches the inserted row, so a match proves that no character
        // was split off or decoded on the way.
        var found = Backend.GameData.Get("character", new Where().Equal("name", "R&D+1 #2 100%"));
        // The reply's text is the assertion message, so a failure shows what the server answered.
        Assert.True(found.IsSuccess(), found.ToString());
        Assert.Equal("R&D+1 #2 100%", found.GetReturnValuetoJSON()["rows"][0]["name"].ToString());
    }

    [Fact]
    public void A_compressed_column_is_read_back_as_written()
    {
        // The array is written through the ordinary insert; any encoding of the column happens
        // inside the SDK.
        Backend.PlayerData.InsertData("inventory", new Param().Add("items", new[] { "gold", "gem" }));

        var row = Backend.PlayerData.GetMyData("inventory").GetUnmarshalledJsonRows()[0];

        // The second element reads back as gem after decoding.
        Assert.Equal("gem", row["items"][1].ToString());
        // The server's stored copy doesn't contain the plain word, so the column travelled and was
        // kept in a different form from what the game wrote.
        Assert.DoesNotContain("gem", Server.TableRows["inventory"][0]["items"].ToJsonString());
    }

    [Fact]
    public void Charts_come_from_the_cdn_and_the_local_store_reads_its_file_back()
    {
        // The table list comes first, and its items select which charts the next call downloads.
        var tables = Backend.CDN.Content.Table.Get().GetContentTableItemList();
        var charts = Backend.CDN.Content.Get(tables).GetContentList();
        // The weapons chart's content holds its three rows.
        Assert.Equal(3, charts.First(c => c.chartName == "weapons").contentJson["rows"].Count);

        // The charts are written to the local store. The out value is not needed here.
        Assert.True(Backend.CDN.Content.Local.Save(charts, out _));
        // A separate cache instance shares nothing in memory with the save, so it can only see
        // what the file holds.
        var fromDisk = new ContentCache.CdnContentCache();
        fromDisk.LoadFromDisk();
        // The ids are sorted because the order in which the file lists charts is not fixed.
        Assert.Equal(new[] { "1001", "1002" }, fromDisk.ToContentItems().Select(c => c.chartId).OrderBy(id => id));
    }

    [Fact]
    public void Probability_tables_are_downloaded_and_draws_come_from_the_table()
    {
        var tables = Backend.CDN.Probability.Table.Get().GetProbabilityTableItemList();
        // Both probability tables listed are downloaded.
        Assert.Equal(2, Backend.CDN.Probability.Get(tables).GetProbabilityContentList().Count);

        // Draws five times from table 60002.
        var drawn = Backend.Probability.GetProbabilitys("60002", 5).GetUnmarshalledJson()["elements"];

        Assert.Equal(5, drawn.Count);
        // Each of the five drawn items is one of the table's two items, ruby or emerald.
        Assert.All(Enumerable.Range(0, 5), i => Assert.Contains(drawn[i]["itemId"].ToString(), new[] { "ruby", "emerald" }));
    }

    [Fact]
    public void Notices_events_and_policy_are_read_page_by_page()
    {
        // The cast exposes the announcement list, which the base return type lacks. A page size of
        // 1 gives exactly one notice.
        var first = ((AnnouncementFunctions.BackendAnnouncementReturnObject)Backend.Notice.NoticeList(1)).GetReturnValueByAnnouncementList().Single();
        // Passing the first notice's inDate as the offset returns the page after it.
        var next = ((AnnouncementFunctions.BackendAnnouncementReturnObject)Backend.Notice.NoticeList(1, first.inDate)).GetReturnValueByAnnouncementList().Single();
        Assert.Equal(("Patch 1.2", "Server check"), (first.title, next.title));
        // One event is read by its inDate.
        Assert.Equal("Double gold", Backend.Event.EventOne("2026-02-02T10:00:00.000Z").GetUnmarshalledJson()["row"]["title"].ToString());
        // The policy call's return object likewise needs a cast to reach the policy item.
        Assert.Equal("https://example.com/terms", ((PolicyFunctions.BackendPolicyReturnObject)Backend.Policy.GetPolicyV2()).GetReturnValueByPolicyItem().termsURL);
    }

    [Fact]
    public void Random_lookup_finds_other_players_near_the_pivot()
    {
        // The other player's entry is scored 1050. Its inDate is what AsOtherPlayer returns.
        string other = AsOtherPlayer("other-2", () => Backend.RandomInfo.SetRandomData(RandomType.User, "arena", 1050));
        Backend.RandomInfo.SetRandomData(RandomType.User, "arena", 1000);

        // The lookup is pivoted at 1000.
        var found = Backend.RandomInfo.GetRandomData(RandomType.User, "arena", 1000, 10, 5).GetJsonRows();

        // Only the other player comes back. The caller's own entry at 1000 is not part of its own
        // result.
        Assert.Equal(1, found.Count);
        Assert.Equal(other, found[0]["gamerInDate"].ToString());
    }

    [Fact]
    public void A_friend_request_once_accepted_makes_both_friends()
    {
        // Without steps, AsOtherPlayer only makes sure the player exists and returns its inDate.
        string other = AsOtherPlayer("other-3");
        Assert.True(Backend.Friend.RequestFriend(other).IsSuccess());
        string me = Backend.PlayerInDate;

        // The other player accepts by naming the requester's inDate.
        AsOtherPlayer("other-3", () => Assert.True(Backend.Friend.AcceptFriend(me).IsSuccess()));

        // The requester's friend list now holds the other player.
        Assert.Equal(other, Backend.Friend.GetFriendList().GetUnmarshalledJsonRows()[0]["inDate"].ToString());
    }

    [Fact]
    public void A_message_reaches_the_receiver_and_is_gone_once_deleted()
    {
        string other = AsOtherPlayer("other-4");
        Assert.True(Backend.Message.SendMessage(other, "hello").IsSuccess());

        // The inbox is read and emptied as the receiver, because only that player sees the
        // message.
        AsOtherPlayer("other-4", () =>
        {
            var row = Backend.Message.GetReceivedMessageList().GetUnmarshalledJsonRows()[0];
            Assert.Equal("hello", row["content"].ToString());
            Assert.True(Backend.Message.DeleteReceivedMessage(row["inDate"].ToString()).IsSuccess());
            // After deleting its one message, the receiver's list is empty.
            Assert.Equal(0, Backend.Message.GetReceivedMessageList().GetUnmarshalledJsonRows().Count);
        });
    }

    [Fact]
    public void A_user_post_carries_the_item_from_the_senders_row_and_admin_posts_are_received_once()
    {
        string other = AsOtherPlayer("other-5");
        // The gift value lives in a row of the sender's own inventory table.
        string row = Backend.PlayerData.InsertData("inventory", new Param().Add("gift", "silver sword")).GetReturnValuetoJSON()["inDate"].ToString();
        // The post names the table, column and row instead of carrying the value, so the server
        // fetches the item from the sender's row.
        Assert.True(Backend.UPost.SendUserPost(other, new PostItem { Title = "gift", TableName = "inventory", Column = "gift", RowInDate = row }).IsSuccess());

        AsOtherPlayer("other-5", () =>
        {
            string post = Backend.UPost.GetPostList(PostType.User).GetReturnValuetoJSON()["postList"][0]["inDate"].ToString();
            // Receiving the post returns the value taken from the sender's row.
            Assert.Contains("silver sword", Backend.UPost.ReceivePostItem(PostType.User, post).GetReturnValue());
        });
        Assert.True(Backend.UPost.ReceivePostItemAll(PostType.Admin).IsSuccess());
        // After receiving all admin posts, none are listed, so each is received once.
        Assert.Equal(0, Backend.UPost.GetPostList(PostType.Admin).GetReturnValuetoJSON()["postList"].Count);
    }

    [Fact]
    public void An_approved_applicant_joins_the_guild_and_gives_goods_only_the_master_uses()
    {
        // The creator becomes the guild's master.
        string guild = Backend.Guild.CreateGuildV3("round table", 1).GetReturnValuetoJSON()["inDate"].ToString();
        // The applicant's inDate returned by AsOtherPlayer is what the master approves.
        string knight = AsOtherPlayer("other-6", () => Assert.True(Backend.Guild.ApplyGuildV3(guild).IsSuccess()));
        Assert.True(Backend.Guild.ApproveApplicantV3(knight).IsSuccess());

        AsOtherPlayer("other-6", () =>
        {
            Assert.True(Backend.Guild.ContributeGoodsV5(goodsType.goods1, 30).IsSuccess());
            // A member may contribute goods, but using them answers 403.
            Assert.Equal("403", Backend.Guild.UseGoodsV5(goodsType.goods1, 5).GetStatusCode());
        });

        // The master plus the approved applicant make two members.
        Assert.Equal(2, Backend.Guild.GetGuildMemberListV3(guild).GetUnmarshalledJsonRows().Count);
        Assert.True(Backend.Guild.UseGoodsV5(goodsType.goods1, 20).IsSuccess());
        // The member gave 30 and the master used 20, leaving 30 − 20 = 10.
        Assert.Equal("10", Backend.Guild.GetMyGuildGoodsV3().GetUnmarshalledJson()["goods"]["goods1"].ToString());
        Assert.True(Backend.Leaderboard.Guild.UpdateMyGuildGoodsAndRefreshLeaderboard("lb-guild-gold", goodsType.goods1, GoodsUse.Give, 5).IsSuccess());
        // Giving 5 more makes 10 + 5 = 15, and the guild leaderboard shows it.
        Assert.Equal("15", Backend.Leaderboard.Guild.GetLeaderboard("lb-guild-gold").GetReturnValueByGuildLeaderboardList().Single().score);
    }

    [Fact]
    public void A_player_joins_one_of_the_groups_and_is_listed_in_it()
    {
        // A group id that does not exist answers 404.
        Assert.Equal("404", Backend.Group.Update("g-9", "west").GetStatusCode());
        Assert.True(Backend.Group.Update("g-2", "south").IsSuccess());

        Assert.Equal("south", Backend.Group.Get().GetReturnValuetoJSON()["row"]["groupName"].ToString());
        // The player is listed as the first member of the group it joined.
        Assert.Equal(Backend.PlayerInDate, Backend.Group.Member.Get("south").GetReturnValuetoJSON()["rows"][0]["gamerInDate"].ToString());
    }

    [Fact]
    public void A_leaderboard_ranks_the_players_by_their_rows_column()
    {
        string mine = Backend.PlayerData.InsertData("character", new Param().Add("name", "paladin").Add("level", 3)).GetReturnValuetoJSON()["inDate"].ToString();
        // The update sets level from 3 to 5 and refreshes the leaderboard from the row.
        Assert.True(Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("lb-level", "character", mine, new Param().Add("level", 5)).IsSuccess());
        string other = AsOtherPlayer("other-7", () =>
        {
            string theirs = Backend.PlayerData.InsertData("character", new Param().Add("name", "squire").Add("level", 1)).GetReturnValuetoJSON()["inDate"].ToString();
            // The other player's row goes from 1 to 8.
            Backend.Leaderboard.User.UpdateMyDataAndRefreshLeaderboard("lb-level", "character", theirs, new Param().Add("level", 8));
        });

        var list = Backend.Leaderboard.User.GetLeaderboard("lb-level", 10).GetUserLeaderboardList();

        // Ranked by score, highest first: the other player's 8 is rank 1 and the caller's 5 is
        // rank 2.
        Assert.Equal(new[] { (other, "8", "1"), (Backend.PlayerInDate, "5", "2") }, list.Select(r => (r.gamerInDate, r.score, r.rank)));
        // The leaderboard's extra column takes the name column of the ranked player's row.
        Assert.Equal(("name", "squire"), (list[0].extraName, list[0].extraData));
    }

    [Fact]
    public void A_coupon_is_used_once_a_player()
    {
        Assert.Equal("c-1", Backend.Coupon.UseCoupon("WELCOME-2026").GetReturnValuetoJSON()["uuid"].ToString());
        // The same player using the same coupon a second time answers 409.
        Assert.Equal("409", Backend.Coupon.UseCoupon("WELCOME-2026").GetStatusCode());
    }

    [Fact]
    public void A_receipt_is_valid_only_once_the_store_was_paid_and_its_refund_is_listed()
    {
        // Before the store records a payment for the token, validation answers 402.
        Assert.Equal("402", Backend.Receipt.IsValidateGooglePurchase("gems_100", "token-1", "gems").GetStatusCode());
        Server.Pay("token-1", "gems_100");
        Assert.True(Backend.Receipt.IsValidateGooglePurchase("gems_100", "token-1", "gems").IsSuccess());
        // Validating an already used token again answers 409.
        Assert.Equal("409", Backend.Receipt.IsValidateGooglePurchase("gems_100", "token-1", "gems").GetStatusCode());

        Server.Refund("token-1");
        // The refund recorded by the server appears in the game's refund list.
        var refund = Backend.Refund.GetRefundList(10).GetUnmarshalledJsonRows()[0];
        Assert.Equal("REFUNDED", refund["refundStatus"].ToString());
        Assert.True(Backend.Refund.UpdateRefundStatus(refund["orderId"].ToString(), RefundStatus.REFUND_COMPLETED).IsSuccess());
    }

    [Fact]
    public void Game_cash_can_not_be_spent_beyond_the_balance()
    {
        // A new player starts with a cash balance of 0.
        Assert.Equal("0", Backend.TBC.GetTBC().GetReturnValuetoJSON()["amountTBC"].ToString());
        // Spending from an empty balance answers 412.
        Assert.Equal("412", Backend.TBC.UseTBC("p-1", "potion").GetStatusCode());
    }

    [Fact]
    public void Inquiries_are_listed_newest_first()
    {
        Backend.Question.SendQuestion(QuestionType.Bug, "first", "a");
        Backend.Question.SendQuestion(QuestionType.Bug, "second", "b");

        var rows = Backend.Question.GetQuestionList().GetJsonRows();

        // The second inquiry comes first, so the list is newest first.
        Assert.Equal(new[] { "second", "first" }, new[] { rows[0]["title"].ToString(), rows[1]["title"].ToString() });
    }

    [Fact]
    public void A_server_function_runs_on_the_body_sent()
    {
        // The server-side function named sum gets the body's a and b.
        var result = Backend.Function.InvokeFunction("sum", new Param().Add("a", 2).Add("b", 40));

        // It returns 2 + 40 = 42.
        Assert.Equal("42", result.GetReturnValuetoJSON()["result"].ToString());
    }

    [Fact]
    public void Game_logs_and_push_tokens_reach_the_server()
    {
        Assert.True(Backend.GameLog.InsertLogV2("battle", new Param().Add("won", true), 7).IsSuccess());
        Assert.True(Backend.PushNotification.Android.ActiveNotification("device-1").IsSuccess());

        // The server keeps exactly one log, typed battle.
        Assert.Equal("battle", (string)Assert.Single(Server.GameLogs)["logType"]);
        // The server keeps the push token under the player's inDate.
        Assert.Equal("device-1", (string)Server.PushTokens[Backend.PlayerInDate]["deviceToken"]);
    }

    [Fact]
    public void Server_time_status_and_location_are_read()
    {
        // The server time call only offers a callback, so GameHost.Wait blocks until it reports.
        var time = GameHost.Wait<BackendReturnObject>(done => Backend.Utils.GetServerTime(bro => done(bro)));
        // The parsed server time must be no more than a minute behind the local clock.
        Assert.True(DateTime.Parse(((UtilFunctions.GetServerTimeReturnObject)time).GetServerTimeByString()) > DateTime.UtcNow.AddMinutes(-1));
        Assert.True(Backend.Utils.GetServerStatus().IsSuccess());
        Assert.True(Backend.LocationProperties.UpdateLocationProperties().IsSuccess());
        // The city is filled in by the location update.
        Assert.Equal("Busan", Backend.LocationProperties.City);
    }

    [Fact]
    public void Cloud_save_collections_are_uploaded_listed_downloaded_and_deleted()
    {
        // One slot is uploaded as a JSON string and the other as a Param. Both forms are accepted.
        Assert.True(Backend.CloudSave.Upload("slot1", "{\"level\":3}").IsSuccess());
        Assert.True(Backend.CloudSave.Upload("slot2", new Param().Add("level", 7)).IsSuccess());

        // The collection names come back listed in this order.
        Assert.Equal(new[] { "slot1", "slot2" }, Backend.CloudSave.GetCollectionNames().GetCollectionNameList());
        // The downloaded text parses back to the uploaded level of 7.
        Assert.Equal(7, (int)LitJson.JsonMapper.ToObject(Backend.CloudSave.Download("slot2").GetReturnValue())["level"]);
        Assert.True(Backend.CloudSave.Delete("slot2").IsSuccess());
        // Once deleted, the slot can no longer be downloaded.
        Assert.False(Backend.CloudSave.Download("slot2").IsSuccess());
    }

    [Fact]
    public void A_selected_character_signs_the_calls_that_follow_and_another_is_deleted()
    {
        var character = Backend.Multi.Character;
        Assert.True(Backend.LocationProperties.UpdateLocationProperties().IsSuccess());
        Assert.True(character.CreateCharacter("rogue").IsSuccess());
        Assert.True(character.CreateCharacter("cleric").IsSuccess());
        var list = character.GetCharacterList().GetJsonRows();

        // Selecting the second character uses both its uuid and its inDate.
        Assert.True(character.SelectCharacter(list[1]["uuid"].ToString(), list[1]["inDate"].ToString()).IsSuccess());
        // The user info now reads back the selected character's nickname, so the calls after the
        // selection are signed as that character.
        Assert.Equal("cleric", Backend.BMember.GetUserInfo().GetReturnValuetoJSON()["row"]["nickname"].ToString());
        Assert.True(character.DeleteCharacter(list[0]["uuid"].ToString(), list[0]["inDate"].ToString()).IsSuccess());
        var left = character.GetCharacterList().GetJsonRows();
        // Deleting the other character leaves only the selected one.
        Assert.Equal(1, left.Count);
        Assert.Equal("cleric", left[0]["nickname"].ToString());
    }

    [Fact]
    public void Chat_loads_the_servers_word_filter_lists_channels_reports_and_blocks_a_player_by_nickname()
    {
        // The nickname must exist before it can be reported or blocked.
        AsOtherPlayer("other-chat", () => Assert.True(Backend.BMember.UpdateNickname("mordred").IsSuccess()));

        // Turning the filter on loads the server's word list and reports whether that worked.
        Assert.True(Backend.Chat.SetFilterUse(true));
        Assert.True(Backend.Chat.IsFilteredString("oh heck"));
        // The world group lists two channels.
        Assert.Equal(2, Backend.Chat.GetGroupChannelList("world").GetJsonRows().Count);
        Assert.True(Backend.Chat.ReportUser("mordred", "abuse", "swore").IsSuccess());
        // The block result arrives through a callback as a boxed bool, which is why it is waited
        // for as an object.
        Assert.Equal(true, GameHost.Wait<object>(done => Backend.Chat.BlockUser("mordred", ok => done(ok))));
        Assert.True(Backend.Chat.IsUserBlocked("mordred"));
        // Blocking a nickname nobody holds reports false.
        Assert.Equal(false, GameHost.Wait<object>(done => Backend.Chat.BlockUser("nobody", ok => done(ok))));
    }

    [Fact]
    public void A_word_list_whose_download_failed_is_downloaded_on_the_next_call()
    {
        // A new word list on the server (a version this process has not loaded), on a new device.
        string console = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N") + ".json");
        // The word list's version timestamp in a copy of the console file is replaced by the
        // current time, so the new server reports a version this process has not loaded.
        File.WriteAllText(console, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "console.json")).Replace("2026-02-01T00:00:00.000Z", DateTime.UtcNow.ToString("o")));
        // Port 0 lets the server take a free port.
        using var server = new GameServer.Server(0, AppId, Key, console);
        server.Run();
        var setting = Setting(Key);
        setting.serverAddress = server.Address;
        // A new data folder means no word list is cached from before.
        Assert.True(GameHost.Start(setting, Player, "pw-1", DataFolder + "-new").IsSuccess());
        // Once the filter version request is seen, every later request answers 400, so the
        // download fails.
        server.Log = line => { if (line.StartsWith("GET /chat/v1/filterVersion")) server.ForcedStatus = 400; };

        // The failed load reports false.
        Assert.False(Backend.Chat.SetFilterUse(true));
        server.Log = null;
        server.ForcedStatus = 0;

        // Once the server is back to normal, the same call downloads the list again instead of
        // keeping the failure.
        Assert.True(Backend.Chat.SetFilterUse(true));
        Assert.True(Backend.Chat.IsFilteredString("oh heck"));
        File.Delete(console);
    }
}
