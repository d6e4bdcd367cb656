/*
 * Runs the admin web app in-process through the AppFactory fixture and drives its pages and
 * endpoints over HTTP. It checks both the JSON replies and the rows left in the database, which
 * are read through app.Db. Most endpoints answer an object with a code string and a data element,
 * read by Code and Data. Form posts go through AppFactory's Post and Form, and file uploads
 * through Multipart with AddFile. One fixture serves the whole class, so each test uses its own
 * building tags, accounts and names to keep its rows apart from the others'.
 */
using Xunit;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using Backend.Jwt;
using Backend.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using static Backend.Tests.AppFactory;

namespace Backend.Tests;

/// <summary>
/// xUnit builds one AppFactory for all tests here, so the database and uploaded files carry over
/// between tests in whatever order they run.
/// </summary>
public class AppTests : IClassFixture<AppFactory>
{
    private readonly AppFactory app;

    public AppTests(AppFactory app) => this.app = app;

    /// <summary>
    /// GetProperty throws when the reply has no code, which fails the test.
    /// </summary>
    private static string Code(JsonElement reply) => reply.GetProperty("code").GetString()!;
    private static JsonElement Data(JsonElement reply) => reply.GetProperty("data");
    /// <summary>
    /// Returns null when the query yields no row or a null value, so a missing row can be asserted
    /// directly.
    /// </summary>
    private string? Value(string sql) => app.Db.Scalar(sql)?.ToString();

    /// <summary>
    /// Each pair becomes a text part named by its key, as the model binder reads form fields.
    /// </summary>
    private static MultipartFormDataContent Multipart(params (string Key, string Value)[] fields)
    {
        var content = new MultipartFormDataContent();
        foreach (var (key, value) in fields) content.Add(new StringContent(value), key);
        return content;
    }

    /// <summary>
    /// Adds a file part, giving the form field name and the file name the server sees.
    /// </summary>
    private static void AddFile(MultipartFormDataContent content, string name, string fileName, byte[] bytes) =>
        content.Add(new ByteArrayContent(bytes), name, fileName);

    [Fact]
    public async Task Login_checks_the_password_and_logout_ends_the_session()
    {
        // A client that is not signed in, as the redirect of /Home/Index below shows.
        var client = app.Client(false);
        var wrong = await client.PostAsync("/Login/Index", Form(("Account", "admin"), ("Password", "nope")));
        Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
        // The page HTML-encodes its message, so the expected text is encoded the same way.
        Assert.Contains(HtmlEncoder.Default.Encode("帳號或密碼輸入錯誤"), await wrong.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Index")).StatusCode);

        // A client that is signed in as the admin.
        client = await app.Admin();
        var home = await client.GetStringAsync("/Home/Index");
        Assert.Contains(HtmlEncoder.Default.Encode("管理員"), home);
        Assert.Contains("/UserInfo", home);

        await client.GetAsync("/Login/SignOut");
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Index")).StatusCode);
        // After sign-out, an AJAX request marked by X-Requested-With is not redirected.
        var ajax = new HttpRequestMessage(HttpMethod.Post, "/UserInfo/UserManagerList");
        ajax.Headers.Add("X-Requested-With", "XMLHttpRequest");
        var denied = await client.SendAsync(ajax);
        // It gets status 499 and an empty body instead.
        Assert.Equal(499, (int)denied.StatusCode);
        Assert.Empty(await denied.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Forgot_password_replaces_the_stored_password_of_a_known_email()
    {
        // A user is seeded with a known email and a known old password.
        app.Db.Scalar("INSERT INTO userinfo (userinfo_guid, account, password, email) VALUES ('u-forgot', 'forgot', 'old', 'forgot@example.com')");
        var client = app.Client(false);
        var unknown = await client.PostAsync("/Login/ForgotPassword", Form(("Email", "none@example.com")));
        // An unknown email keeps the page and shows its message.
        Assert.Contains(HtmlEncoder.Default.Encode("查無此信箱"), await unknown.Content.ReadAsStringAsync());

        var known = await client.PostAsync("/Login/ForgotPassword", Form(("Email", "forgot@example.com")));
        Assert.Equal(HttpStatusCode.Redirect, known.StatusCode);
        // A known email redirects, and the stored password has been replaced.
        Assert.NotEqual("old", Value("SELECT password FROM userinfo WHERE account = 'forgot'"));
    }

    [Fact]
    public async Task Buildings_and_floors_are_added_ordered_and_kept_while_in_use()
    {
        var client = await app.Admin();
        Assert.Equal("0000", Code(await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "T1"), ("Full_name", "一號"), ("Ip_address", "10.0.0.1"), ("Ip_port", "80"))));
        // A second building on the same address and port answers 0001 instead of 0000.
        Assert.Equal("0001", Code(await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "T2"), ("Full_name", "二號"), ("Ip_address", "10.0.0.1"), ("Ip_port", "80"))));

        var floor = Multipart(("Building_tag", "T1"), ("Full_name", "1F"), ("InitMapName", "1f.svg"));
        // The floor's map is uploaded with the floor.
        AddFile(floor, "MapFile", "1f.svg", "<svg/>"u8.ToArray());
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/BuildInfo/SaveBuildFloor", floor))));
        var floor2 = Multipart(("Building_tag", "T1"), ("Full_name", "2F"), ("InitMapName", "2F"));
        // This map's extension is upper case, which the existence check below covers.
        AddFile(floor2, "MapFile", "2F.SVG", "<svg/>"u8.ToArray());
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/BuildInfo/SaveBuildFloor", floor2))));

        var floors = Data(await Post(client, "/BuildInfo/BuildFloorList", ("build_tag", "T1")));
        Assert.Equal(new[] { "1F", "2F" }, floors.EnumerateArray().Select(f => f.GetProperty("full_name").GetString()));
        string guid1 = floors[0].GetProperty("floor_guid").GetString()!, guid2 = floors[1].GetProperty("floor_guid").GetString()!;
        // The priorities are swapped so that 2F lists before 1F.
        await Post(client, "/BuildInfo/ChangeFloorPriority", ("FloorPriorities[0].Floor_guid", guid1), ("FloorPriorities[0].Priority", "2"),
            ("FloorPriorities[1].Floor_guid", guid2), ("FloorPriorities[1].Priority", "1"));
        floors = Data(await Post(client, "/BuildInfo/BuildFloorList", ("build_tag", "T1")));
        Assert.Equal("2F", floors[0].GetProperty("full_name").GetString());

        // The map is read back from the file the upload wrote, whatever the case of its extension.
        foreach (var guid in new[] { guid1, guid2 })
        {
            var map = Data(await Post(client, "/BuildInfo/GetOneBuildFloor", ("guid", guid))).GetProperty("mapUrl").GetString()!;
            // mapUrl starts from the web root, so it is appended to wwwroot.
            Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot" + map)));
        }

        // A building tag that ends in a backslash takes floors too.
        await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", @"T3\"), ("Full_name", "三號"), ("Ip_address", "10.0.0.9"), ("Ip_port", "80"));
        // The floor is accepted for the tag ending in a backslash.
        Assert.Equal("0000", Code(await Post(client, "/BuildInfo/SaveBuildFloor", ("Building_tag", @"T3\"), ("Full_name", "1F"))));

        // A building that still has floors answers 9997.
        Assert.Equal("9997", Code(await Post(client, "/BuildInfo/DeleteOneBuild", ("tag", "T1"))));
        Assert.Equal("0000", Code(await Post(client, "/BuildInfo/DeleteOneFloor", ("guid", guid2))));
        // Deleting a floor marks it deleted and keeps the row.
        Assert.Equal("1", Value($"SELECT deleted FROM floor WHERE floor_guid = '{guid2}'"));
    }

    [Fact]
    public async Task A_building_keeps_its_3D_model_when_an_edit_sends_no_file()
    {
        var client = await app.Admin();
        (string, string)[] fields = { ("building_tag", "G1"), ("Full_name", "模型"), ("Ip_address", "10.0.0.8"), ("Ip_port", "80"), ("orgName_3D", "tower"), ("extName_3D", "glb") };
        var add = Multipart(fields);
        AddFile(add, "Map3dFile", "tower.glb", "glTF"u8.ToArray());
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/BuildInfo/SaveBuildInfo", add))));
        // The name under which the model file was stored.
        var saved = Value("SELECT saveName_3D FROM building WHERE building_tag = 'G1'");
        var model = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "build_map", saved + ".glb");
        Assert.True(File.Exists(model));

        // The edit repeats the same fields but sends no file.
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/BuildInfo/EditBuildInfo", Multipart(fields)))));

        // The stored name is unchanged and the file still exists.
        Assert.Equal(saved, Value("SELECT saveName_3D FROM building WHERE building_tag = 'G1'"));
        Assert.True(File.Exists(model));
    }

    [Fact]
    public async Task A_building_menu_adds_its_page_for_the_admin_roles()
    {
        var client = await app.Admin();
        await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "M1"), ("Full_name", "選單"), ("Ip_address", "10.0.0.2"), ("Ip_port", "80"));
        // Saving a building menu creates an auth_page row for that building.
        var save = await Post(client, "/BuildMenu/SavebuildMenuModal", ("building_tag", "M1"), ("main_system_tag", "ME"), ("sub_system_tag", "AHU"), ("left_drawing", "1"), ("right_drawing", "1"));
        Assert.Equal("0000", Code(save));
        var code = Value("SELECT AuthCode FROM auth_page WHERE building_tag = 'M1'");
        Assert.StartsWith("F", code);
        // The new page code starts with F and is granted to the role with the fixed guid.
        Assert.Equal("1", Value($"SELECT COUNT(*) FROM role_auth WHERE AuthCode = '{code}' AND role_guid = 'B0556AD7-C1E1-47A1-A1F1-802E22714B33'"));

        // Another role keeps the same page when a menu of a building listed before it renumbers the pages.
        await Post(client, "/UserInfo/SaveRole", ("Id", "0"), ("Name", "選單檢視"));
        var role = Value("SELECT role_guid FROM role WHERE full_name = '選單檢視'")!;
        // The second role is granted the M1 page under its current code.
        await Post(client, "/UserInfo/SaveRoleAuth", ("SelectedRoleId", role), ("SaveCheckAuth[0]", code!));
        await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "L1"), ("Full_name", "前棟"), ("Ip_address", "10.0.0.7"), ("Ip_port", "80"));
        // The menu of the L1 building shifts the page codes.
        Assert.Equal("0000", Code(await Post(client, "/BuildMenu/SavebuildMenuModal", ("building_tag", "L1"), ("main_system_tag", "ME"), ("sub_system_tag", "AHU"), ("left_drawing", "1"), ("right_drawing", "1"))));
        // M1's page code changes after that.
        Assert.NotEqual(code, Value("SELECT AuthCode FROM auth_page WHERE building_tag = 'M1'"));
        // The role's grant follows the renumbering and still points at M1's page.
        Assert.Equal("M1", Value($"SELECT ap.building_tag FROM role_auth ra JOIN auth_page ap ON ap.AuthCode = ra.AuthCode WHERE ra.role_guid = '{role}'"));
    }

    [Fact]
    public async Task System_categories_and_points_refuse_a_duplicate_point_name()
    {
        var client = await app.Admin();
        Assert.Equal("0000", Code(await Post(client, "/SystemCategory/SaveSystemMain", ("id", "0"), ("System_key", "消防"), ("system_value", "FS"))));
        // The ME main category and the AHU sub-category come from the fixture's seeded data, not
        // from this test.
        var main = Value("SELECT id FROM variable WHERE system_value = 'ME' AND system_type = 'device_system_category_layer2'")!;
        var sub = Value("SELECT id FROM variable WHERE system_value = 'AHU'")!;
        Assert.Equal("0000", Code(await Post(client, "/SystemCategory/Savedevice_item", ("id", "0"), ("device_system_tag", main), ("device_name_tag", sub), ("full_name", "溫度"), ("points", "Temp"))));
        // A point name already used under the same sub-category is reported as a duplicate, and a
        // new one is not.
        Assert.True(Data(await Post(client, "/SystemCategory/HaveSamePoints", ("id", "0"), ("subId", sub), ("points", "Temp"))).GetBoolean());
        Assert.False(Data(await Post(client, "/SystemCategory/HaveSamePoints", ("id", "0"), ("subId", sub), ("points", "Hum"))).GetBoolean());
        // The device item table for the sub-category lists the saved point.
        Assert.Equal("Temp", Data(await Post(client, "/SystemCategory/DeviceItemTable", ("id", sub)))[0].GetProperty("points").GetString());
    }

    [Fact]
    public async Task A_sub_category_is_kept_while_a_point_uses_it_and_deleted_when_free()
    {
        var client = await app.Admin();
        var main = Value("SELECT id FROM variable WHERE system_value = 'ME' AND system_type = 'device_system_category_layer2'")!;
        Assert.Equal("0000", Code(await Post(client, "/SystemCategory/SaveSystemSub", ("id", "0"), ("system_parent_id", main), ("System_key", "照明"), ("system_value", "LT"))));
        var sub = Value("SELECT id FROM variable WHERE system_value = 'LT'")!;
        // A non-zero id edits the existing sub-category instead of adding another.
        Assert.Equal("0000", Code(await Post(client, "/SystemCategory/SaveSystemSub", ("id", sub), ("system_parent_id", main), ("System_key", "燈光"), ("system_value", "LT"))));
        await Post(client, "/SystemCategory/Savedevice_item", ("id", "0"), ("device_system_tag", main), ("device_name_tag", sub), ("full_name", "開關"), ("points", "SW"));
        // A sub-category still used by a point answers 9997.
        Assert.Equal("9997", Code(await Post(client, "/SystemCategory/DeleteOneSystemSub", ("id", sub))));

        var item = Value("SELECT id FROM device_item WHERE points = 'SW'")!;
        await Post(client, "/SystemCategory/DeleteOneSystemSubDeviceItem", ("id", item));
        Assert.Equal("0000", Code(await Post(client, "/SystemCategory/DeleteOneSystemSub", ("id", sub))));
        // Once its point is deleted, the sub-category is removed by marking it deleted.
        Assert.Equal("1", Value($"SELECT deleted FROM variable WHERE id = {sub}"));
    }

    [Fact]
    public async Task The_verify_password_is_the_admin_roles_password()
    {
        var client = await app.Admin();
        // admin123 is accepted and any other password is refused.
        Assert.True(Data(await Post(client, "/EmergencySetting/CheckVerifybool", ("pass", "admin123"))).GetBoolean());
        Assert.False(Data(await Post(client, "/EmergencySetting/CheckVerifybool", ("pass", "nope"))).GetBoolean());
    }

    [Fact]
    public async Task Variables_are_saved_listed_and_deleted()
    {
        var client = await app.Admin();
        Assert.Equal("0000", Code(await Post(client, "/Variable/SaveVariable", ("id", "0"), ("System_type", "test_type"), ("System_key", "k"), ("system_value", "v"))));
        var list = Data(await Post(client, "/Variable/VariableInfoList", ("SelectedSystemType", "test_type")));
        var id = list[0].GetProperty("id").GetInt32().ToString();
        await Post(client, "/Variable/DeleteOneVariable", ("id", id));
        // After the delete, the type lists nothing.
        Assert.Equal(0, Data(await Post(client, "/Variable/VariableInfoList", ("SelectedSystemType", "test_type"))).GetArrayLength());
    }

    [Fact]
    public async Task Devices_their_kind_and_master_are_added_and_edited()
    {
        var client = await app.Admin();
        await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "D1"), ("Full_name", "設備棟"), ("Ip_address", "10.0.0.3"), ("Ip_port", "80"));
        await Post(client, "/BuildInfo/SaveBuildFloor", ("Building_tag", "D1"), ("Full_name", "1F"));
        var add = Multipart(("Building_tag", "D1"), ("Main_system_tag", "ME"), ("Sub_system_tag", "AHU"), ("Floor_tag", "1F"));
        // The uploaded JSON lists one device with two disaster values.
        AddFile(add, "SelectedDevicesFile", "devices.json",
            """[{"Device_number":"TPE_D1_ME_1F_AHU_N1_A_01","Device_system_category_layer3":"AHU","Device_disasters":"1,2"}]"""u8.ToArray());
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/DeviceManage/SaveDeviceInfoAdd", add))));

        (string, string)[] filter = { ("building_tag", "D1"), ("device_system_tag", "ME"), ("device_name_tag", "AHU"), ("device_floor_tag", "1F") };
        var device = Data(await Post(client, "/DeviceManage/DeviceTableList", filter))[0];
        var guid = device.GetProperty("device_guid").GetString()!;
        // Adding a device also creates a device kind row for its building.
        Assert.Equal("D1", Value("SELECT device_building_tag FROM device_kind WHERE device_building_tag = 'D1'"));

        Assert.Equal("0000", Code(await Post(client, "/DeviceManage/SaveDeviceInfoEdit", ("Device_guid", guid), ("Full_name", "空調箱"), ("Device_disasters[0]", "2"))));
        // An edit naming only disaster 2 replaces the earlier 1,2 instead of adding to it.
        Assert.Equal("2", Value($"SELECT GROUP_CONCAT(device_system_value) FROM device_disaster WHERE device_guid = '{guid}'"));

        Assert.Equal("0000", Code(await Post(client, "/DeviceManage/SaveDeviceMaster", ("Device_building_tag", "D1"), ("Device_name_tag", "AHU"), ("Device_master_number", "M1"), ("Device_master_full_name", "主機"))));
        var masters = Data(await Post(client, "/DeviceManage/GetDeviceMasterTableList", filter));
        // The saved master appears in the master list for the same filter.
        Assert.Equal("主機", masters[0].GetProperty("device_master_full_name").GetString());

        // A device kind's icon must be an image (the app's folder ships upload/device_icon).
        Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "device_icon"));
        // A text file answers 9999 and a PNG answers 0000.
        foreach (var (file, expected) in new[] { ("notes.txt", "9999"), ("icon.png", "0000") })
        {
            var kind = Multipart(("Device_building_tag", "D2"), ("Device_system_tag", "ME"), ("Device_name_tag", "AHU"));
            AddFile(kind, "Device_image_file", file, "icon"u8.ToArray());
            Assert.Equal(expected, Code(await Json(await client.PostAsync("/DeviceManage/SaveDeviceKind", kind))));
        }
        var icon = Value("SELECT device_image FROM device_kind WHERE device_building_tag = 'D2'")!;
        // The stored icon name keeps the .png extension and the file exists under device_icon.
        Assert.EndsWith(".png", icon);
        Assert.True(File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "upload", "device_icon", icon)));
    }

    [Fact]
    public async Task Device_coordinates_are_imported_from_json()
    {
        var client = await app.Admin();
        // The device must exist beforehand, since the import matches rows by device_number.
        app.Db.Scalar("INSERT INTO device (device_guid, device_number) VALUES ('d-3d', 'X_3D_01')");
        var body = new StringContent("""[{"device_number":"X_3D_01","device_coordinate_3d":"1,2,3","forge_dbid":7}]""");
        // The endpoint reads a JSON body, so the content type is set.
        body.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/DeviceImport/ImportDevForCor", body))));
        // The import wrote forge_dbid onto the matching device.
        Assert.Equal("7", Value("SELECT forge_dbid FROM device WHERE device_guid = 'd-3d'"));
    }

    [Fact]
    public async Task Users_and_roles_with_their_pages()
    {
        var client = await app.Admin();
        Assert.Equal("0000", Code(await Post(client, "/UserInfo/SaveRole", ("Id", "0"), ("Name", "操作員"))));
        var role = Value("SELECT role_guid FROM role WHERE full_name = '操作員'")!;
        (string, string)[] user = { ("Id", "0"), ("Name", "小明"), ("Account", "ming"), ("Email", "m@example.com"), ("Phone", "1"), ("RoleId", role) };
        // A new user saved with an existing role.
        Assert.Equal("0000", Code(await Post(client, "/UserInfo/SaveUser", user)));
        // Saving the same account again answers 9986.
        Assert.Equal("9986", Code(await Post(client, "/UserInfo/SaveUser", user)));

        // The role is granted two pages, and then one of them is removed.
        await Post(client, "/UserInfo/SaveRoleAuth", ("SelectedRoleId", role), ("SaveCheckAuth[0]", "A1"), ("SaveCheckAuth[1]", "A8"));
        await Post(client, "/UserInfo/DeleteOneRoleAuth", ("RoleId", role), ("AuthCode", "A1"));
        var pages = Data(await Post(client, "/UserInfo/RoleAuthList", ("SelectedRoleId", role)));
        // Only A8 remains.
        Assert.Equal("A8", Assert.Single(pages.EnumerateArray()).GetProperty("authCode").GetString());

        // A role that still has a user answers 9997.
        Assert.Equal("9997", Code(await Post(client, "/UserInfo/DeleteOneRole", ("guid", role))));
    }

    [Fact]
    public async Task Emergency_groups_settings_and_a_simulated_event()
    {
        var client = await app.Admin();
        Assert.Equal("0000", Code(await Post(client, "/EmergencyGrouping/SaveGrouping", ("id", "0"), ("priority", "1"), ("name", "消防班"), ("disaster", "1"))));
        // Emergency groups are stored as variable rows of type grouping.
        var group = Value("SELECT id FROM variable WHERE system_type = 'grouping'")!;
        Assert.Equal("0000", Code(await Post(client, "/EmergencyGrouping/SaveMember", ("grouping", group), ("full_name", "張三"), ("department", "1"), ("phone", "0912"))));
        var member = Value("SELECT emergency_member_guid FROM emergency_member")!;
        Assert.Equal("張三", Data(await Post(client, "/EmergencyGrouping/GetOneMember", ("guid", member))).GetProperty("full_name").GetString());

        Assert.Equal("0000", Code(await Post(client, "/EmergencySetting/SaveSettingModal", ("id", "0"), ("priority", "1"), ("name", "通報"), ("disaster", "1"), ("verify", "0"))));
        // The main setting is likewise a variable row, of type DisasterSetting.
        var big = Value("SELECT id FROM variable WHERE system_type = 'DisasterSetting'")!;
        Assert.Equal("0000", Code(await Post(client, "/EmergencySetting/SaveSubSetting", ("priority", "1"), ("big_setting", big), ("full_name", "撥打119"))));

        // Starting the exercise returns the new event's guid as its data.
        var simulation = await Post(client, "/EmergencySetting/SaveAndOpenSimulationExercise", ("disaster", "1"), ("build", "E1"), ("type", "0"));
        var records = await Post(client, "/EmergencyRecord/EmergencyRecordTable", ("selectaDisaster", "1"), ("selectaBuild", "E1"), ("selectaType", "0"));
        // The record table for the same disaster, building and type lists that event first.
        Assert.Equal(Data(simulation).GetString(), Data(records.GetProperty("apiResult"))[0].GetProperty("emergency_event_guid").GetString());
    }

    [Fact]
    public async Task Rescue_devices_are_imported_located_and_exported()
    {
        var client = await app.Admin();
        await Post(client, "/BuildInfo/SaveBuildInfo", ("building_tag", "R1"), ("Full_name", "救災棟"), ("Ip_address", "10.0.0.4"), ("Ip_port", "80"));
        await Post(client, "/BuildInfo/SaveBuildFloor", ("Building_tag", "R1"), ("Full_name", "1F"));
        // Builds a one-sheet workbook with a header row and one device row, and then posts it as
        // an import.
        async Task<JsonElement> Import(string deviceNumber)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("設備");
            string[][] rows = { new[] { "樓層", "設備編號", "位置" }, new[] { "1F", deviceNumber, "樓梯口" } };
            // The first cell of each row creates the row, and the following cells reuse it.
            for (int i = 0; i < rows.Length; i++) for (int c = 0; c < 3; c++) (sheet.GetRow(i) ?? sheet.CreateRow(i)).CreateCell(c).SetCellValue(rows[i][c]);
            using var xlsx = new MemoryStream();
            book.Write(xlsx);
            var import = Multipart(("kind", "0"), ("building", "R1"));
            AddFile(import, "import_file", "rescue.xlsx", xlsx.ToArray());
            return await Json(await client.PostAsync("/RescueDevice/ImportRescueDevice", import));
        }
        Assert.Equal("0000", Code(await Import("FE-01")));

        var guid = Value("SELECT rescue_device_guid FROM rescue_device WHERE rescue_device_id = 'FE-01'")!;
        // A file whose rows can't be stored (a device number past its column) keeps the devices there.
        Assert.Equal("9999", Code(await Import(new string('X', 101))));
        // The failed import left the earlier device and its guid in place.
        Assert.Equal(guid, Value("SELECT rescue_device_guid FROM rescue_device WHERE rescue_device_id = 'FE-01'"));
        await Post(client, "/RescueDevice/SaveFireExtinguisher", ("guid", guid), ("location", "大門"));
        Assert.Equal("大門", Data(await Post(client, "/RescueDevice/GetLocation", ("guid", guid))).GetProperty("location").GetString());

        // The export takes its filter as a JSON string in the post field.
        var export = await client.PostAsync("/RescueDevice/ExportExcel", Form(("post", """{"kind":0,"build":"R1","buildname":"救災棟"}""")));
        var sheetOut = new XSSFWorkbook(await export.Content.ReadAsStreamAsync()).GetSheetAt(0);
        // Some row of the exported sheet holds the imported device number.
        Assert.Contains(Enumerable.Range(0, sheetOut.LastRowNum + 1), r => sheetOut.GetRow(r)?.Cells.Any(c => c.ToString() == "FE-01") == true);
    }

    [Fact]
    public async Task Service_plans_are_saved_and_listed_with_their_name()
    {
        var client = await app.Admin();
        // The plan is saved with Execution_time 1 and Execution_type 2.
        Assert.Equal("0000", Code(await Post(client, "/ServicePlan/SavePlan", ("Id", "0"), ("Plan_name", "備份"), ("building_guid", "P1"), ("Target_table", "device"),
            ("Execution_time", "1"), ("Execution_type", "2"), ("Start_time", "2026-01-01 00:00:00"), ("status", "1"))));
        var plan = Data(await Post(client, "/ServicePlan/GetPlanTable"))[0];
        Assert.Equal("備份", plan.GetProperty("plan_name").GetString());
        // The listing builds its execution text from those two fields, giving the text asserted
        // here.
        Assert.Equal("每1天", plan.GetProperty("execution").GetString());
    }

    [Fact]
    public async Task The_device_api_renames_with_a_token_and_refuses_without_one()
    {
        // Seeds the device the API renames by its number.
        app.Db.Scalar("INSERT INTO device (device_guid, device_number, full_name) VALUES ('d-api', 'API_01', 'old')");
        var client = app.Client();
        var change = Form(("TagName", "API_01"), ("ChangeN", "new"), ("ChooseTable", "0"));
        // Without a bearer token the API answers 5000.
        Assert.Equal("5000", Code(await JsonDocument.ParseAsync(await (await client.PostAsync("/api/Device/SaveChangeName", change)).Content.ReadAsStreamAsync()).ContinueWith(t => t.Result.RootElement)));

        // The token is signed from the app's own configuration, so the app accepts it.
        var token = new JwtHelpers(app.Services.GetRequiredService<IConfiguration>()).GenerateToken(new JwtLogin
        {
            userinfo_guid = "00000000-0000-0000-0000-000000000001", account = "admin", full_name = "管理員", email = "admin@example.com"
        });
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.token);
        Assert.Equal("0000", Code(await Json(await client.PostAsync("/api/Device/SaveChangeName", Form(("TagName", "API_01"), ("ChangeN", "new"), ("ChooseTable", "0"))))));
        // With the token, the device is renamed.
        Assert.Equal("new", Value("SELECT full_name FROM device WHERE device_guid = 'd-api'"));
        // The rename is written to the operation log under the device's guid.
        Assert.Equal("d-api", Value("SELECT device_guid FROM operation_log WHERE action_name = '修改名稱'"));
    }
}
