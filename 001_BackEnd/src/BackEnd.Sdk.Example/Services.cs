using BackEnd;
using BackEnd.Functions;
using LitJson;
using static BackEnd.Example.Game;

namespace BackEnd.Example;

/// <summary>
/// Each HTTP service called as a game calls it, with more than one item and once with a mistake
/// that the service's code checks; each step prints what came back and says whether it was
/// what the step expects.
/// </summary>
public static partial class Services
{
    private static int failed;

    public static int RunAll(string nickname)
    {
        failed = 0;
        Run(() => Accounts(nickname));
        Run(Utilities);
        Run(PlayerData);
        RealTime();
        Run(Accounts2);
        return failed;
    }

    /// <summary>Real-time services (chat, matching, notifications), in a file of their own.</summary>
    static partial void RealTime();

    /// <summary>Runs one service's steps; an exception counts as a failure and the next service runs.</summary>
    private static void Run(Action steps)
    {
        try { steps(); }
        catch (Exception e)
        {
            failed++;
            Console.WriteLine($"{steps.Method.Name}: {e.GetType().Name} {e.Message}");
        }
    }

    /// <summary>Prints the answer and counts it as failed when it is not what was expected.</summary>
    private static BackendReturnObject Expect(string call, BackendReturnObject bro, bool success = true)
    {
        Print(call, bro);
        if (bro.IsSuccess() != success)
        {
            failed++;
            Console.WriteLine($"  ^ expected {(success ? "success" : "an error")}");
        }
        return bro;
    }

    private static void Check(string what, bool ok)
    {
        Console.WriteLine($"{what}: {(ok ? "ok" : "NOT as expected")}");
        if (!ok)
            failed++;
    }

    public static void Accounts(string nickname)
    {
        Expect("UpdateNickname", Backend.BMember.UpdateNickname(nickname));
        Expect("UpdateNickname (empty)", Backend.BMember.UpdateNickname(""), false);
        Expect("CheckNicknameDuplication", Backend.BMember.CheckNicknameDuplication(nickname), false);
        var info = Expect("GetUserInfo", Backend.BMember.GetUserInfo());
        Check("GetUserInfo nickname", info.GetReturnValuetoJSON()["row"]["nickname"].ToString() == nickname);
        Expect("GetUserInfoByInDate", Backend.Social.GetUserInfoByInDate(Backend.PlayerInDate));
        Expect("GetUserInfoByInDate (unknown)", Backend.Social.GetUserInfoByInDate("2000-01-01T00:00:00.000Z"), false);
    }

    public static void PlayerData()
    {
        var first = Expect("InsertData", Backend.PlayerData.InsertData("character", new Param().Add("name", "sword").Add("level", 1).Add("bag", new[] { "potion", "map" })));
        string inDate = first.GetReturnValuetoJSON()["inDate"].ToString();
        Expect("InsertData (second)", Backend.PlayerData.InsertData("character", new Param().Add("name", "shield").Add("level", 2)));
        Expect("InsertData (no such table)", Backend.PlayerData.InsertData("nothing", new Param().Add("name", "x")), false);
        var mine = Expect("GetMyData", Backend.PlayerData.GetMyData("character"));
        Check("GetMyData rows", mine.GetUnmarshalledJsonRows().Count == 2);
        Expect("UpdateMyData", Backend.PlayerData.UpdateMyData("character", inDate, new Param().Add("level", 5)));
        var one = Expect("GetMyData (one)", Backend.PlayerData.GetMyData("character", inDate));
        Check("GetMyData level", (int)one.GetUnmarshalledJsonRows()[0]["level"] == 5);
        Expect("GetMyData (empty inDate)", Backend.PlayerData.GetMyData("character", ""), false);
        var read = new PlayerDataTransactionRead();
        read.AddGetMyData("character", inDate);
        read.AddGetMyLatestData("character");
        Expect("TransactionRead", Backend.PlayerData.TransactionRead(read));
        var write = new PlayerDataTransactionWrite();
        write.AddUpdateMyData("character", inDate, new Param().Add("name", "great sword"));
        write.AddInsert("character", new Param().Add("name", "bow").Add("level", 3));
        Expect("TransactionWrite", Backend.PlayerData.TransactionWrite(write));
        // The inventory's items column is stored compressed and read back as it was written.
        Expect("InsertData (compressed column)", Backend.PlayerData.InsertData("inventory", new Param().Add("items", new[] { "gold", "gem" })));
        Check("GetMyData (compressed column)", Backend.PlayerData.GetMyData("inventory").GetUnmarshalledJsonRows()[0]["items"][1].ToString() == "gem");
        Expect("DeleteMyData", Backend.PlayerData.DeleteMyData("character", inDate));
        Check("GetMyData after delete", Backend.PlayerData.GetMyData("character").GetUnmarshalledJsonRows().Count == 2);
    }

    public static void Utilities()
    {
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
        Print("GetGuestID (from backend.dat)", Backend.BMember.GetGuestID());
        Expect("GuestLogin again", Backend.BMember.GuestLogin());
    }
}
