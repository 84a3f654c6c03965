/*
 * Drives the site's .ashx handlers and plain pages over HTTP, and checks their effects in three
 * places: the response text, rows in the database, and lines the card and weather stubs append to
 * their logs. Tests make their own rows, files and names from Tag and Num, so repeated runs and
 * leftovers from earlier runs do not collide. Log checks take the log length before a request with
 * LogEnd, then read only what was appended after it with LogSince. The class sits in one
 * non-parallel collection because the single-mode test rewrites Web.config.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>singlemode.aspx rewrites Web.config, which restarts the site and ends every session: these tests run alone.</summary>
    [CollectionDefinition("Web.config", DisableParallelization = true)]
    public class WebConfigCollection { }

    /// <summary>The handlers (.ashx) and plain pages over HTTP, with rows and files the tests make.</summary>
    [Collection("Web.config")]
    public class WebHandlerTests
    {
        /// <summary>
        /// Returns the first 8 hex digits of a new Guid, for example "3f9a0c12", which keeps the
        /// names made in one run apart.
        /// </summary>
        static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }
        /// <summary>
        /// Returns a six-digit number from 100000 to 999998, since the upper bound of Next is
        /// exclusive. It is seeded from a Guid so that calls made in the same instant still differ.
        /// </summary>
        static int Num() { return new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999); }

        static Site SignedIn()
        {
            var site = new Site();
            site.SignIn("sysadm", "sysadm");
            return site;
        }

        /// <summary>
        /// Pairs alternate name and value: F("action","SaveData","ident","") gives action=SaveData
        /// and ident empty. A repeated name keeps the later value, and an odd count throws on the
        /// last index.
        /// </summary>
        static Dictionary<string, string> F(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        static List<Dictionary<string, object>> Nodes(string json)
        {
            // Expects a JSON array of objects, as the tree handlers return; any other top-level
            // shape fails the cast.
            return ((object[])new JavaScriptSerializer().DeserializeObject(json)).Cast<Dictionary<string, object>>().ToList();
        }

        static long LogEnd(string stub)
        {
            var f = new FileInfo(Path.Combine(Env.StubLogDir, stub + ".log"));
            // A missing log counts as length 0, so LogSince then reads it from the start.
            return f.Exists ? f.Length : 0;
        }

        /// <summary>The lines the stand-in logged after the offset, once one equals expected (or after 8 s).</summary>
        static List<string> LogSince(string stub, long from, string expected)
        {
            var lines = new List<string>();
            // Rereads from the offset every 100 ms, up to 80 times, until one whole line equals
            // expected. The last read is returned even if the line never came, so the caller's
            // Contains assertion reports the failure. The file must exist by the first read, since
            // FileMode.Open throws otherwise.
            for (int i = 0; i < 80 && !lines.Contains(expected); i++, Thread.Sleep(100))
                using (var fs = new FileStream(Path.Combine(Env.StubLogDir, stub + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Seeking to the length taken before the request skips every line already
                    // there, so an older identical line cannot satisfy the wait.
                    fs.Seek(from, SeekOrigin.Begin);
                    lines = new StreamReader(fs, Encoding.UTF8).ReadToEnd().Split('\n').ToList();
                }
            return lines;
        }

        /// <summary>
        /// The insert and LAST_INSERT_ID run in one command on one connection, which the id needs
        /// because MySQL keeps it per connection. The new auto-increment key is returned as text.
        /// </summary>
        static string Insert(string sql, params object[] args) { return Db.Scalar(sql + ";Select LAST_INSERT_ID()", args).ToString(); }

        /// <summary>Posts a file as multipart over a connection opened from the given local address (the site sees it as REMOTE_ADDR).</summary>
        static string UploadFrom(string localIp, string path, string content)
        {
            // The boundary carries a random tag so that it cannot occur in the uploaded content.
            string b = "----b" + Tag();
            byte[] body = Encoding.UTF8.GetBytes("--" + b + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"gateway.json\"\r\nContent-Type: application/json\r\n\r\n" + content + "\r\n--" + b + "--\r\n");
            var url = new Uri(Env.SiteUrl + path);
            // The client socket is bound to localIp, with port 0 for any free port, so the
            // connection comes from that loopback address, such as 127.0.0.3. This is how the
            // tests appear as a known or an unknown device.
            using (var client = new TcpClient(new IPEndPoint(IPAddress.Parse(localIp), 0)))
            {
                client.Connect(url.Host, url.Port);
                var stream = client.GetStream();
                // An HTTP/1.0 request without keep-alive has the server close the connection after
                // the reply, which lets ReadToEnd below return.
                byte[] head = Encoding.ASCII.GetBytes("POST " + url.PathAndQuery + " HTTP/1.0\r\nHost: " + url.Authority + "\r\nContent-Type: multipart/form-data; boundary=" + b + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
                string response = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                // Drops the status line and headers, since the body starts after the first blank
                // line.
                return response.Substring(response.IndexOf("\r\n\r\n") + 4);
            }
        }

        static string Upload(Site site, byte[] content, string name)
        {
            // The bytes are sent as one part named file, carrying the given file name.
            var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
            return site.Http.PostAsync(Env.SiteUrl + "/Common/DataSource/MD5UploadFile.ashx", form).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Three levels under the building root (level texts 棟, 第 before the name, 號): building, floor 05, houses 03 and 01.</summary>
        static string[] BuildingBranch(string building)
        {
            // Replace Into sets the texts for levels 1 to 3 whatever was stored before, so the
            // expected labels do not depend on earlier data.
            Db.Exec("Replace Into system_id_rule (Level,Text) Values(1,'棟'),(2,'第'),(3,'號')");
            // The building root is the row that is its own parent.
            object root = Db.Scalar("Select Ident From system_building_tree Where Ident=ParentIdent");
            string sql = "Insert Into system_building_tree (Name,ParentIdent,Level,IsLeaf) Values(@p0,@p1,@p2,@p3)";
            string b = Insert(sql, building, root, 1, 0), floor = Insert(sql, "05", b, 2, 0);
            // Returns the Idents in the order building, floor, house 03, house 01. House 03 is
            // inserted before 01, so a listing that shows 01 first proves the handler's own
            // ordering rather than insertion order.
            return new[] { b, floor, Insert(sql, "03", floor, 3, 1), Insert(sql, "01", floor, 3, 1) };
        }

        [Fact]
        public void Empty_returns_the_server_time_as_text()
        {
            using (var site = new Site())
            {
                // The body must be exactly a time in yyyy/MM/dd HH:mm:ss; ParseExact throws on any
                // other text.
                var t = DateTime.ParseExact(site.Get("/Common/Empty.aspx"), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                // Allows a minute either way between the site's clock and the test's clock.
                Assert.InRange((t - DateTime.Now).TotalSeconds, -60, 60);
            }
        }

        [Fact]
        public void GetMifare_lists_only_active_cards_as_json()
        {
            string id = "M" + Tag();
            // The same ID gets two SubIDs: sub 01 with State 1 and sub 02 with State 0, so only
            // the first may be listed.
            Db.Exec("Insert Into system_device_Mifare (ID,SubID,Mifare,State) Values(@p0,'01','A1B2C3D4',1),(@p0,'02','E5F6A7B8',0)", id);
            using (var site = new Site())
            {
                var r = site.GetResponse("/Apps/Common/DMZ/GetMifare.ashx");
                string json = r.Content.ReadAsStringAsync().Result;
                Assert.Equal("application/json", r.Content.Headers.ContentType.MediaType);
                Assert.StartsWith("{ \"success\":true,\"data\":[", json);
                // The listed ID joins ID and SubID with an underscore, for example M3f9a0c12_01.
                Assert.Contains("{\"ID\":\"" + id + "_01\",\"Mifare\":\"A1B2C3D4\"}", json);
                Assert.DoesNotContain(id + "_02", json);
            }
        }

        [Fact]
        public void NotifyGetCardInfo_and_NotifyRefreshDB_send_their_commands_to_the_card_service()
        {
            using (var site = new Site())
            {
                // The offset is taken right before each request, so each command is looked for
                // only among the lines written after that request.
                long from = LogEnd("card");
                Assert.Equal("{success:true}", site.Get("/Apps/Common/DMZ/NotifyGetCardInfo.ashx"));
                Assert.Contains("CallGETCardInfo", LogSince("card", from, "CallGETCardInfo"));
                from = LogEnd("card");
                Assert.Equal("{success:true}", site.Get("/Apps/Common/DMZ/NotifyRefreshDB.ashx"));
                Assert.Contains("refreshDB", LogSince("card", from, "refreshDB"));
            }
        }

        [Fact]
        public void Setting_SetData_stores_the_settings_area_and_interface_and_asks_for_new_weather()
        {
            const string H = "/Common/SystemAdmin/Setting/Handler.ashx";
            var kept = new List<string[]>();
            using (var rd = new MySql.Data.MySqlClient.MySqlConnection(Env.Db))
            {
                rd.Open();
                // Saves the settings the handler may change before touching them: every GroupType
                // 1 row, plus CMSNW and Area@ZH. The finally block puts them back from this list.
                using (var r = new MySql.Data.MySqlClient.MySqlCommand("Select Name,Value,GroupType From system_setting Where GroupType=1 Or Name In ('CMSNW','Area@ZH')", rd).ExecuteReader())
                    while (r.Read()) kept.Add(new[] { r.GetString(0), r.IsDBNull(1) ? null : r.GetString(1), r.GetInt32(2).ToString() });
            }
            try
            {
                using (var site = SignedIn())
                {
                    long from = LogEnd("card");
                    Assert.Equal("{ \"success\": true }", site.Post(H, F("action", "SetData", "enable_captch", "on", "pwd_mix", "", "pwd_length", "9",
                        "smtp_ip", "10.1.2.3", "smtp_port", "2525", "smtp_auth-checkbox", "on", "smtp_id", "mailer", "smtp_pwd", "sec'ret", "system_area", "kaohsiung", "system_ip", "3232235777")));
                    // Saving the area makes the site send UpdateWeatherInfo to the card stub.
                    Assert.Contains("UpdateWeatherInfo", LogSince("card", from, "UpdateWeatherInfo"));
                    Assert.Equal("{ \"success\": true, \"data\":{'enable_captch':'on','check_pwd-checkbox':'','pwd_length':'9','pwd_mix':'','smtp_ip':'10.1.2.3','smtp_port':'2525','smtp_auth-checkbox':'on','smtp_id':'mailer','smtp_pwd':'sec\\u0027ret'}}",
                        site.Get(H + "?action=GetData"));
                    // system_ip is stored in CMSNW unchanged, and system_area is stored in
                    // Area@ZH.
                    Assert.Equal("3232235777", Db.Scalar("Select Value From system_setting Where Name='CMSNW'"));
                    Assert.Equal("kaohsiung", Db.Scalar("Select Value From system_setting Where Name='Area@ZH'"));
                }
            }
            finally
            {
                // GroupType 1 rows are deleted and reinserted as saved, so any such row the
                // handler added is gone. CMSNW and Area@ZH, when they are not GroupType 1, are
                // updated back in place.
                Db.Exec("Delete From system_setting Where GroupType=1");
                foreach (var k in kept)
                    if (k[2] == "1") Db.Exec("Insert Into system_setting (Name,Value,GroupType) Values(@p0,@p1,1)", k[0], k[1]);
                    else Db.Exec("Update system_setting Set Value=@p1 Where Name=@p0", k[0], k[1]);
            }
        }

        [Fact]
        public void SelectTarget_tree_shows_each_level_with_its_text_and_folders_to_load()
        {
            string name = "S" + Num();
            string[] n = BuildingBranch(name);
            // The root Ident is read again here so that its children can be requested.
            object root = Db.Scalar("Select Ident From system_building_tree Where Ident=ParentIdent");
            const string H = "/Apps/Common/DMZ/SelectTargetHandler.ashx?action=GetStructureTree&node=";
            using (var site = new Site())
            {
                // The building node's text joins its name and the level-1 text with a space. Its
                // realId is the plain name, and its children are null because it is a folder not
                // yet loaded.
                Assert.Contains("{\"id\":\"" + n[0] + "\",\"realId\":\"" + name + "\",\"text\":\"" + name + " 棟\",\"leaf\":false,\"url\":\"\",\"icon\":\"\",\"expanded\":false,\"checked\":false,\"children\":null}", site.Get(H + root));
                var floor = Nodes(site.Get(H + n[0])).Single();
                // The level-2 text goes before the name, giving 第 05.
                Assert.Equal("第 05", floor["text"]);
                Assert.Null(floor["children"]);
                var houses = Nodes(site.Get(H + n[1]));
                // The houses come back ordered 01 before 03, although 03 was inserted first. The
                // level-3 text follows the name.
                Assert.Equal(new[] { "01 號", "03 號" }, houses.Select(h => h["text"]));
                // A leaf gets an empty children array, not null.
                Assert.Empty((object[])houses[0]["children"]);
            }
            // The string array binds as the params array, so its four Idents fill @p0 to @p3.
            Db.Exec("Delete From system_building_tree Where Ident In (@p0,@p1,@p2,@p3)", n);
        }

        [Fact]
        public void DeviceFiles_modify_loads_the_file_into_the_row_and_delete_removes_it()
        {
            // The file is written into the site's Upload folder under the source tree. A copy with
            // the same name goes to /tmp, to try a path outside that folder.
            string file = "devicefile_" + Tag() + ".bin", path = Path.Combine(Env.Root, "IxriRa.CMS.Web", "src", "Upload", file), outside = "/tmp/" + file;
            const string H = "/Apps/IOTDeviceSystem/DeviceFiles.ashx?ACTION=";
            try
            {
                using (var site = new Site())
                {
                    File.WriteAllBytes(path, new byte[] { 1, 2, 3, 0xFF });
                    // The first modify stores the four bytes just written.
                    Assert.Equal("{\"success\":true}", site.Get(H + "modify&FILENAME=" + file));
                    File.WriteAllText(path, "second version");
                    // A second modify after the content changed must replace the row rather than
                    // add one, which the count of 1 below confirms.
                    Assert.Equal("{\"success\":true}", site.Get(H + "modify&FILENAME=" + file));
                    Assert.Equal(1L, Db.Scalar("Select Count(*) From iot_device_files Where filename=@p0", file));
                    // The content column comes back as bytes, which must equal the ASCII bytes of
                    // the second version.
                    Assert.Equal(Encoding.ASCII.GetBytes("second version"), Db.Scalar("Select content From iot_device_files Where filename=@p0", file));
                    Assert.Equal("{\"success\":true}", site.Get(H + "delete&FILENAME=" + file));
                    Assert.Equal(0L, Db.Scalar("Select Count(*) From iot_device_files Where filename=@p0", file));
                    // A file outside the site's Upload folder is not read.
                    File.WriteAllText(outside, "outside");
                    site.Get(H + "modify&FILENAME=" + outside);
                    // A missing row gives null from Scalar, which is mapped to DBNull, so either
                    // no row or a null content passes.
                    Assert.Equal(DBNull.Value, Db.Scalar("Select content From iot_device_files Where filename=@p0", outside) ?? DBNull.Value);
                    site.Get(H + "delete&FILENAME=" + outside);
                }
            }
            finally { File.Delete(path); File.Delete(outside); }
        }

        [Fact]
        public void MailSystem_GetAddrList_lists_the_houses_below_with_address_device_id_and_mail_counts()
        {
            string name = "A" + Num();
            string[] n = BuildingBranch(name);
            // Mail counts are keyed by the building name followed by floor and house: name A123456
            // with floor 05 and house 03 gives A1234560503.
            Db.Exec("Replace Into user_mail (UserID,OL,RL,PK) Values(@p0,2,5,1)", name + "0503");
            using (var site = new Site())
            {
                // whereValue is the building's Ident, and only the houses below it are listed.
                string list = site.Get("/Apps/MailSystem/Handler.ashx?action=GetAddrList&whereValue=" + n[0]);
                // The address joins the level texts: the name and 棟, then 第 05, then 03 號. The
                // stored counts 2, 5 and 1 are shown.
                Assert.Contains("{Ident:'" + n[2] + "',device_id:'" + name + "0503',name:'',addr:'" + name + " 棟 第 05 03 號',ol:2,rl:5,pk:1}", list);
                // House 01 has no user_mail row, so all its counts show as 0.
                Assert.Contains("{Ident:'" + n[3] + "',device_id:'" + name + "0501',name:'',addr:'" + name + " 棟 第 05 01 號',ol:0,rl:0,pk:0}", list);
                // The floor row between building and houses is not listed.
                Assert.DoesNotContain("Ident:'" + n[1] + "'", list);
                // An Ident with nothing below it, -1, gives an empty items list.
                Assert.Equal("{items:[]}", site.Get("/Apps/MailSystem/Handler.ashx?action=GetAddrList&whereValue=-1"));
            }
            Db.Exec("Delete From system_building_tree Where Ident In (@p0,@p1,@p2,@p3)", n);
        }

        [Fact]
        public void MailSystem_SaveUserMailInfo_inserts_then_updates_and_tells_the_card_service()
        {
            string user = "U" + Num();
            const string H = "/Apps/MailSystem/Handler.ashx?action=SaveUserMailInfo&UserID=";
            using (var site = new Site())
            {
                long from = LogEnd("card");
                site.Get(H + user + "&OL=1&RL=2&PK=3");
                // The card message carries the UserID with a 0 appended, followed by OL, RL and
                // PK, all separated by @.
                Assert.Contains("userMailInfo@" + user + "0@1@2@3", LogSince("card", from, "userMailInfo@" + user + "0@1@2@3"));
                Assert.Equal("1,2,3", Db.Scalar("Select Concat_WS(',',OL,RL,PK) From user_mail Where UserID=@p0", user));
                // A second save for the same user updates the row. The RL of 0 checks that a zero
                // is stored rather than skipped.
                site.Get(H + user + "&OL=4&RL=0&PK=6");
                // from is not renewed, so this wait reads from before the first save; the expected
                // line differs, so the earlier message cannot match it.
                Assert.Contains("userMailInfo@" + user + "0@4@0@6", LogSince("card", from, "userMailInfo@" + user + "0@4@0@6"));
                Assert.Equal("4,0,6", Db.Scalar("Select Concat_WS(',',OL,RL,PK) From user_mail Where UserID=@p0", user));
                // Still one row: the second save did not insert another.
                Assert.Equal(1L, Db.Scalar("Select Count(*) From user_mail Where UserID=@p0", user));
            }
        }

        /// <summary>
        /// Builds a gateway settings upload: gateway IP and SNID, then one scene with its index and
        /// name. The scene has two lighting entries (endpoints 01 and 02) and one curtain entry
        /// (endpoint 03) on the same short address, plus an empty switching list.
        /// </summary>
        static string Gateway(string ip, string snid, int scene, string addr)
        {
            return "{\"FeibitInfo\":{\"IP\":\"" + ip + "\",\"SNID\":\"" + snid + "\"},\"content\":[{\"sceneModeIndex\":\"" + scene + "\",\"sceneModeName\":\"回家\"," +
                "\"lightingLink\":[{\"deviceType\":\"0x0100\",\"shortAddr\":\"" + addr + "\",\"endPoint\":\"01\",\"name\":\"燈\",\"lineState\":\"1\",\"switchState\":\"1\",\"color\":\"FF0000\",\"action\":\"1\"}," +
                "{\"deviceType\":\"0x0100\",\"shortAddr\":\"" + addr + "\",\"endPoint\":\"02\",\"lineState\":\"1\",\"switchState\":\"0\",\"color\":\"\",\"action\":\"0\"}]," +
                "\"switchingLink\":[],\"curtainLink\":[{\"deviceType\":\"0x0202\",\"shortAddr\":\"" + addr + "\",\"endPoint\":\"03\",\"lineState\":\"0\",\"switchState\":\"50\",\"color\":\"\",\"action\":\"1\"}]}]}";
        }

        [Fact]
        public void UploadFile_ehomesetting_from_a_known_device_replaces_its_gateway_scenes_and_devices()
        {
            string house = "H" + Tag(), addr = "A" + Num();
            int scene = Num(), scene2 = scene + 1;
            const string H = "/Common/DMZ/Device/AddOrModifyDevice.ashx?option=ehomesetting";
            Db.Exec("Delete From system_device_tree Where IP='127.0.0.3'");
            Db.Exec("Insert Into system_device_tree (ID,IP) Values(@p0,'127.0.0.3')", house);
            long from = LogEnd("card");
            Assert.Equal("SUCCESS", UploadFrom("127.0.0.3", H, Gateway("192.168.7.10", "SN-1", scene, addr)));
            // The wait ends once the ProcessingScene@N line for this house is logged.
            var log = LogSince("card", from, "ProcessingScene@N@" + house);
            // Both lines must be present, with the Y line before the N line.
            Assert.True(log.IndexOf("ProcessingScene@Y@" + house) >= 0 && log.IndexOf("ProcessingScene@Y@" + house) < log.IndexOf("ProcessingScene@N@" + house));
            // One gateway row is stored for the house, with Enable 1.
            Assert.Equal("192.168.7.10 SN-1 1", Db.Scalar("Select Group_Concat(Concat_WS(' ',IP,SNID,Enable)) From ehome_gateway Where HouseID=@p0", house));
            // The scene's Ident is the sceneModeIndex sent, and Sort equals that same index.
            Assert.Equal("回家 " + scene, Db.Scalar("Select Group_Concat(Concat_WS(' ',Name,Sort)) From ehome_scene Where HouseID=@p0 And Ident=@p1", house, scene));
            // Device ids join shortAddr and endpoint. Endpoint 02, sent with action 0, is not
            // stored. The curtain's empty color leaves two spaces, because Concat_WS skips only
            // NULL and not empty text. Its lineState of 0 gives Online 0.
            Assert.Equal(addr + "_01 0x0100 1 FF0000 1;" + addr + "_03 0x0202 50  0", Db.Scalar("Select Group_Concat(Concat_WS(' ',DeviceId,DeviceType,SettingStatus1,SettingStatus2,Online) Order By DeviceId Separator ';') From ehome_scene_device Where SceneIdent=@p0", scene));

            // A second upload from the same address, with a new SNID and scene index, must replace
            // the earlier data rather than add to it.
            Assert.Equal("SUCCESS", UploadFrom("127.0.0.3", H, Gateway("192.168.7.10", "SN-2", scene2, addr)));
            Assert.Equal("SN-2", Db.Scalar("Select Group_Concat(SNID) From ehome_gateway Where HouseID=@p0", house));
            Assert.Equal(scene2.ToString(), Db.Scalar("Select Group_Concat(Ident) From ehome_scene Where HouseID=@p0", house));
            // The first scene's devices are gone along with that scene.
            Assert.Equal(0L, Db.Scalar("Select Count(*) From ehome_scene_device Where SceneIdent=@p0", scene));
            // A scene without its switching list is not reported as stored.
            Assert.NotEqual("SUCCESS", UploadFrom("127.0.0.3", H, Gateway("192.168.7.10", "SN-3", scene, addr).Replace("\"switchingLink\":[],", "")));
            // Only the device mapping is removed here; the ehome rows for the house stay.
            Db.Exec("Delete From system_device_tree Where IP='127.0.0.3'");
        }

        [Fact]
        public void UploadFile_test_saves_the_uploaded_file_on_the_host()
        {
            // C:\cms_file.txt lands in the C: folder that scripts/start.sh gives the site's process for the drive.
            string content = "device test " + Tag(), saved = Path.Combine(Env.Root, ".run", "host", "C:", "cms_file.txt");
            Db.Exec("Delete From system_device_tree Where IP='127.0.0.3'");
            Db.Exec("Insert Into system_device_tree (ID,IP) Values('T1','127.0.0.3')");
            Assert.Equal("SUCCESS", UploadFrom("127.0.0.3", "/Common/DMZ/Device/AddOrModifyDevice.ashx?option=test", content));
            // The whole posted content must be written to the file unchanged.
            Assert.Equal(content, File.ReadAllText(saved));
            Db.Exec("Delete From system_device_tree Where IP='127.0.0.3'");
        }

        [Fact]
        public void UploadFile_refuses_an_unknown_device_address()
        {
            Db.Exec("Delete From system_device_tree Where IP='127.0.0.2'");
            string snid = "SN" + Tag();
            // The upload is refused with the handler's fixed text, and nothing is stored for the
            // SNID.
            Assert.Equal("非法IP！", UploadFrom("127.0.0.2", "/Common/DMZ/Device/AddOrModifyDevice.ashx?option=ehomesetting", Gateway("192.168.7.20", snid, Num(), "B1")));
            Assert.Equal(0L, Db.Scalar("Select Count(*) From ehome_gateway Where SNID=@p0", snid));
        }

        [Fact]
        public void ShowMsgContent4Device_opens_links_in_a_new_window_sizes_the_font_and_serves_images()
        {
            // One link has no target and the other has target _self; both must come out with
            // target _blank.
            string html = "<p>Hi <a href=\"http://a.example/\">a</a> <a href=\"/b\" target=\"_self\">b</a></p>";
            string msg = Insert("Insert Into message_post (Subject,Content,MsgType) Values('news',@p0,1)", html);
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0, 1, 2, 0xFF };
            // An image message keeps its bytes and content type in the row and has MsgType 2.
            string img = Insert("Insert Into message_post (Subject,MsgType,ImgContent,ImgContentType) Values('pic',2,@p0,'image/png')", png);
            const string H = "/Common/DMZ/Device/ShowMsgContent4Device.ashx?msgID=";
            using (var site = new Site())
            {
                string shown = "<p>Hi <a href=\"http://a.example/\" target=\"_blank\">a</a> <a href=\"/b\" target=\"_blank\">b</a></p>";
                Assert.Equal(shown, site.Get(H + msg));
                // A numeric fontSize adds a style that sets html to that size in px and makes font
                // tags inherit it.
                Assert.Equal("<style>html{font-size:24px;}html font{font-size:inherit;}</style>" + shown, site.Get(H + msg + "&fontSize=24"));
                // A fontSize that is not numeric must not be echoed into the page.
                Assert.DoesNotContain("large", site.GetResponse(H + msg + "&fontSize=large").Content.ReadAsStringAsync().Result);
                var r = site.GetResponse(H + img);
                Assert.Equal("image/png", r.Content.Headers.ContentType.MediaType);
                // Image messages are served as their stored bytes with their stored content type.
                Assert.Equal(png, r.Content.ReadAsByteArrayAsync().Result);
                // msgID 0 matches no message and gives an empty body.
                Assert.Equal("", site.Get(H + "0"));
            }
        }

        [Fact]
        public void ShowTextMsgContent4Device_returns_the_message_as_plain_text()
        {
            string msg = Insert("Insert Into message_post (Subject,Content,MsgType) Values('t',@p0,1)", "<style>p{}</style><p>第一行&amp;</p><div>二 <b>粗</b></div>");
            using (var site = new Site())
                Assert.Equal("第一行&\n二 粗", site.Get("/Common/DMZ/Device/ShowTextMsgContent4Device.ashx?msgID=" + msg));
        }

        [Fact]
        public void WeatherInfo_returns_the_stored_weather_as_json()
        {
            // All weather rows are deleted first, so the handler can only find this one.
            Db.Exec("Delete From weather_info");
            Db.Exec("Insert Into weather_info Values('Taichung','57','{\"main\":{\"temp\":21.5}}','2026-03-05 14:22:33')");
            using (var site = new Site())
                Assert.Equal("{\"cityName\":\"Taichung\",\"pm25\":\"57\",\"openweathermap\":{\"main\":{\"temp\":21.5}},\"updateTime\":\"2026/03/05 14:22:33\"}", site.Get("/Common/DMZ/Device/WeatherInfo.ashx"));
        }

        [Fact]
        public void WeekWeatherInfo_relays_the_seven_day_forecast_of_the_city()
        {
            string city = "city" + Tag();
            using (var site = new Site())
            {
                var forecast = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(site.Get("/Common/DMZ/Device/WeekWeatherInfo.ashx?q=" + city));
                Assert.Equal(city, ((Dictionary<string, object>)forecast["city"])["name"]);
                // The reply must name the city asked for and hold seven list entries.
                Assert.Equal(7, ((object[])forecast["list"]).Length);
            }
            // The weather stub's log must show the request the site made: the daily forecast for
            // this city, with cnt=7 and JSON mode.
            Assert.NotNull(Env.WaitForLog("weather", l => l == "http://api.openweathermap.org/data/2.5/forecast/daily?q=" + city + "&cnt=7&mode=json"));
        }

        [Fact]
        public void MD5UploadFile_stores_the_file_under_its_md5_and_FileDownload_returns_it_by_ident()
        {
            byte[] content = Encoding.UTF8.GetBytes("附件 " + Tag());
            // Lowercase hex MD5 of the bytes, 32 characters, in the same form the handler returns.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(content)).Replace("-", "").ToLower();
            using (var site = new Site())
            {
                Assert.Equal(md5, Upload(site, content, "a.txt"));
                // Uploading the same bytes under another file name returns the same MD5.
                Assert.Equal(md5, Upload(site, content, "again.txt"));
                // A post that carries no file gives an empty body.
                Assert.Equal("", site.Post("/Common/DataSource/MD5UploadFile.ashx", F("nofile", "1")));
                // The attachment row points at the stored file through its md5. FileDownload finds
                // the row by the new Ident and names the download after file_name.
                string ident = Insert("Insert Into system_attachment (obj_ident,uploader_id,url,file_name,size,md5) Values(@p0,'u','/Upload','note.txt',@p1,@p2)", "obj" + Tag(), content.Length, md5);
                var r = site.GetResponse("/Common/DataSource/FileDownload.ashx?file_ident=" + ident);
                // The header, including the three spaces after "attachment;", is compared as exact
                // text.
                Assert.Equal("attachment;   filename=note.txt;", r.Content.Headers.GetValues("Content-Disposition").Single());
                Assert.Equal(content, r.Content.ReadAsByteArrayAsync().Result);
            }
        }

        /// <summary>"name content" of each deflated entry, read from the zip's local headers.</summary>
        static List<string> ZipEntries(byte[] zip)
        {
            var entries = new List<string>();
            // Walks local headers while the 4 bytes at p are the ZIP local file header signature.
            // The first other record, such as the central directory, ends the loop.
            for (int p = 0; BitConverter.ToUInt32(zip, p) == 0x04034b50; )
            {
                // In a ZIP local header, the compressed size sits at offset 18, the name length at
                // 26 and the extra length at 28. The data starts after the 30-byte fixed part, the
                // name and the extra field, so a 7-byte name with no extra field puts it at p+37.
                int size = BitConverter.ToInt32(zip, p + 18), nameLength = BitConverter.ToUInt16(zip, p + 26), start = p + 30 + nameLength + BitConverter.ToUInt16(zip, p + 28);
                // Each entry is read as raw deflate data, so every entry must use the deflate
                // method.
                var data = new DeflateStream(new MemoryStream(zip, start, size), CompressionMode.Decompress);
                entries.Add(Encoding.UTF8.GetString(zip, p + 30, nameLength) + " " + new StreamReader(data, Encoding.UTF8).ReadToEnd());
                // The next header is taken to follow the compressed data directly, which relies on
                // the local header carrying the true size.
                p = start + size;
            }
            return entries;
        }

        [Fact]
        public void FileDownload_zips_every_attachment_of_an_object()
        {
            string obj = "obj" + Tag(), uploader = "u" + Tag();
            using (var site = SignedIn())
            {
                foreach (string name in new[] { "one.txt", "two.txt" })
                    Db.Exec("Insert Into system_attachment (obj_ident,uploader_id,url,file_name,md5) Values(@p0,@p1,'/Upload',@p2,@p3)", obj, uploader, name,
                        Upload(site, Encoding.UTF8.GetBytes(name + " " + obj), name));
                // file_ident=* asks for every attachment that matches obj_ident and uploader_id.
                var r = site.GetResponse("/Common/DataSource/FileDownload.ashx?file_ident=*&obj_ident=" + obj + "&uploader_id=" + uploader);
                // The zip is named with 14 digits, then an underscore and the object id.
                Assert.Matches("^attachment;   filename=\\d{14}_" + obj + ".zip;$", r.Content.Headers.GetValues("Content-Disposition").Single());
                // Each entry reads as "name content", and the content was "name obj", so the file
                // name appears twice. The entries are sorted so the zip's order does not matter.
                Assert.Equal(new[] { "one.txt one.txt " + obj, "two.txt two.txt " + obj }, ZipEntries(r.Content.ReadAsByteArrayAsync().Result).OrderBy(s => s));
                // Without uploader_id, nothing is zipped and the body is empty.
                Assert.Equal("", site.Get("/Common/DataSource/FileDownload.ashx?file_ident=*&obj_ident=" + obj));
            }
        }

        [Fact]
        public void DBAccess_lists_the_ids_of_Table1()
        {
            // Two rows are inserted so that there are ids to list.
            Db.Exec("Insert Into Table1 (Name) Values(@p0),(@p0)", "row " + Tag());
            // All ids in ascending order run together with no separator, so 1, 2 and 3 give "123".
            // The page must print this before its doctype.
            string ids = Db.Scalar("Select Group_Concat(ID Order By ID Separator '') From Table1").ToString();
            using (var site = new Site())
                Assert.StartsWith(ids + "<!DOCTYPE html>", site.Get("/Sample/DBAccess.aspx"));
        }

        static string SaveSingleMode(Site site, string value)
        {
            const string P = "/Apps/Common/DMZ/singlemode.aspx";
            string page = site.Get(P);
            // Reads a hidden field's value from the page and decodes HTML entities, because a
            // WebForms post must send __VIEWSTATE and __EVENTVALIDATION back. A missing field
            // gives empty text.
            Func<string, string> hidden = n => System.Net.WebUtility.HtmlDecode(Regex.Match(page, "id=\"" + n + "\" value=\"([^\"]*)\"").Groups[1].Value);
            // ButtonSave is sent with its caption as its value, together with the chosen IsAllow
            // value.
            return site.Post(P, F("__VIEWSTATE", hidden("__VIEWSTATE"), "__EVENTVALIDATION", hidden("__EVENTVALIDATION"), "IsAllow", value, "ButtonSave", "儲存"));
        }

        [Fact]
        public void Singlemode_switches_SingleMode_in_Web_config_and_stops_the_card_service()
        {
            string config = Path.Combine(Env.Root, "IxriRa.CMS.Web", "src", "Web.config");
            // The file's bytes are kept so that finally restores Web.config exactly.
            byte[] original = File.ReadAllBytes(config);
            try
            {
                using (var site = new Site())
                {
                    long from = LogEnd("card");
                    // Saving shows an OK alert and sends StopSelf to the card stub.
                    Assert.Contains("<script>alert('OK')</script>", SaveSingleMode(site, "Y"));
                    Assert.Contains("StopSelf", LogSince("card", from, "StopSelf"));
                    // The SingleMode app setting in Web.config is rewritten to Y.
                    Assert.Contains("<add key=\"SingleMode\" value=\"Y\" />", File.ReadAllText(config));
                    string page = site.Get("/Apps/Common/DMZ/singlemode.aspx");
                    // The reloaded page states the mode and checks the matching radio button.
                    Assert.StartsWith("單機系統模式 = Y</br>", page);
                    Assert.Contains("value=\"Y\" checked=\"checked\"", page);

                    from = LogEnd("card");
                    // Switching back to N must repeat both the stop message and the rewrite.
                    SaveSingleMode(site, "N");
                    Assert.Contains("StopSelf", LogSince("card", from, "StopSelf"));
                    Assert.Contains("<add key=\"SingleMode\" value=\"N\" />", File.ReadAllText(config));
                    Assert.StartsWith("單機系統模式 = N</br>", site.Get("/Apps/Common/DMZ/singlemode.aspx"));
                }
            }
            finally { File.WriteAllBytes(config, original); }
        }

        [Fact]
        public void Apps_handler_saves_sorts_reads_and_deletes_a_menu_branch()
        {
            // The menu root is the system_apps row that is its own parent.
            string t = Tag(), root = Db.Scalar("Select Ident From system_apps Where Ident=ParentIdent").ToString();
            const string H = "/Common/SystemAdmin/Apps/Handler.ashx";
            Func<string, string> ident = name => Db.Scalar("Select Ident From system_apps Where Name=@p0", name).ToString();
            using (var site = SignedIn())
            {
                // An empty ident makes SaveData insert a new row. The URL is built from the name,
                // for example /L3f9a0c12.aspx.
                Func<string, string, string, string, string> save = (parent, name, id, folder) =>
                    site.Post(H, F("action", "SaveData", "ident", "", "parentId", parent, "name", name, "id", id, "isFolder", folder, "icon", "i.png", "url", "/" + name + ".aspx"));
                Assert.Equal("{\"success\":true}", save(root, "F" + t, "", "1"));
                string top = ident("F" + t);
                // A folder saved with an empty id gets its own Ident as its Id, and the signed-in
                // sysadm as its editor.
                Assert.Equal(top + " sysadm", Db.Scalar("Select Concat_WS(' ',Id,EditorID) From system_apps Where Ident=@p0", top));
                save(top, "L" + t, "l" + t, "0");
                save(top, "S" + t, "s" + t, "1");
                string leaf = ident("L" + t), sub = ident("S" + t);
                // A grandchild is added under the subfolder, so deleting top must remove two
                // levels.
                save(sub, "G" + t, "", "0");

                // SortData takes the new order as a comma-separated Ident list, here sub before
                // leaf.
                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "SortData", "list", sub + "," + leaf)));
                var tree = Nodes(site.Get(H + "?action=GetTree&node=" + top));
                // GetTree lists the children in the sorted order.
                Assert.Equal(new object[] { sub, leaf }, tree.Select(n => n["id"]));
                // The folder keeps its id as realId and has children null.
                Assert.Equal(new object[] { "s" + t, false, null }, new[] { tree[0]["realId"], tree[0]["leaf"], tree[0]["children"] });
                // The leaf carries its url and icon, and has an empty children array.
                Assert.Equal(new object[] { true, "/L" + t + ".aspx", "i.png" }, new[] { tree[1]["leaf"], tree[1]["url"], tree[1]["icon"] });
                Assert.Empty((object[])tree[1]["children"]);

                Assert.Equal("{\"success\":true,\"data\":{\"parentId\":\"" + top + "\",\"ident\":\"" + leaf + "\",\"isFolder\":\"0\",\"name\":\"L" + t + "\",\"id\":\"l" + t + "\",\"icon\":\"i.png\",\"url\":\"/L" + t + ".aspx\"}}",
                    site.Get(H + "?action=GetData&ident=" + leaf));
                // An Ident with no row gives an empty body.
                Assert.Equal("", site.Get(H + "?action=GetData&ident=0"));

                site.Post(H, F("action", "SaveData", "ident", leaf, "parentId", root, "name", "R" + t, "id", "r" + t, "isFolder", "1", "icon", "", "url", "/r.aspx"));
                // Saving an existing ident changes Id, Name and URL, but ParentIdent and IsFolder
                // stay as they were despite the new parentId and isFolder sent.
                Assert.Equal("r" + t + " R" + t + " /r.aspx " + top + " 0", Db.Scalar("Select Concat_WS(' ',Id,Name,URL,ParentIdent,IsFolder) From system_apps Where Ident=@p0", leaf));
                // SortData without a list fails with success false and a message.
                Assert.StartsWith("{ \"success\": false, \"msg\":", site.Post(H, F("action", "SortData")));

                // Deleting top removes every row tagged by this test, down to the grandchild,
                // while the root remains.
                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "DelData", "ident", top)));
                Assert.Equal(0L, Db.Scalar("Select Count(*) From system_apps Where Name Like @p0", "%" + t));
                Assert.Equal(1L, Db.Scalar("Select Count(*) From system_apps Where Ident=@p0", root));
            }
        }

        [Fact]
        public void Group_handler_saves_groups_their_permissions_and_shows_them_on_the_menu_tree()
        {
            string t = Tag(), root = Db.Scalar("Select Ident From system_apps Where Ident=ParentIdent").ToString();
            // Id and Name both take @p0.
            string sql = "Insert Into system_apps (Id,Name,ParentIdent,IsFolder) Values(@p0,@p0,@p1,@p2)";
            // The branch is folder top holding leaf a and subfolder b, and b holds leaf c.
            string top = Insert(sql, "GF" + t, root, 1), a = Insert(sql, "GA" + t, top, 0), b = Insert(sql, "GB" + t, top, 1), c = Insert(sql, "GC" + t, b, 0);
            const string H = "/Common/SystemAdmin/Group/Handler.ashx";
            string g;
            using (var site = SignedIn())
            {
                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "SaveData", "ident", "", "id", "g" + t, "name", "組" + t)));
                g = Db.Scalar("Select Ident From system_group Where Id=@p0", "g" + t).ToString();
                // Updating keeps the old Id, ignoring the new id sent, while the name does change.
                site.Post(H, F("action", "SaveData", "ident", g, "id", "ignored", "name", "新組" + t));
                Assert.Equal("g" + t + " 新組" + t + " sysadm", Db.Scalar("Select Concat_WS(' ',Id,Name,EditorID) From system_group Where Ident=@p0", g));

                // Permissions are a comma-separated Ident list; only leaves a and c are granted.
                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "SavePermission", "groupIdent", g, "list", a + "," + c)));
                var tree = Nodes(site.Get(H + "?action=GetTree&node=" + top + "&groupIdent=" + g));
                // Leaf a is checked; folder b is not checked, although its leaf is.
                Assert.Equal(new object[] { a, true, true, b, false, false }, new[] { tree[0]["id"], tree[0]["checked"], tree[0]["leaf"], tree[1]["id"], tree[1]["checked"], tree[1]["leaf"] });
                var inner = ((object[])tree[1]["children"]).Cast<Dictionary<string, object>>().Single();
                // b comes with its child already listed in children; c is checked and expanded.
                Assert.Equal(new object[] { c, true, true }, new[] { inner["id"], inner["checked"], inner["expanded"] });
                object all = Db.Scalar("Select Ident From system_group Where Permission='@ALL' Limit 1");
                // A group whose Permission is @ALL shows every node checked.
                Assert.DoesNotContain("\"checked\":false", site.Get(H + "?action=GetTree&node=" + top + "&groupIdent=" + all));
                // Without groupIdent the tree is empty text.
                Assert.Equal("", site.Get(H + "?action=GetTree&node=" + top));

                // Two made-up user Idents, the second one higher by one, are linked to the group.
                // Num()*1000 stays below int's maximum.
                Db.Exec("Insert Into system_user_group (UserIdent,GroupIdent) Values(@p0,@p1),(@p0+1,@p1)", Num() * 1000, g);
                var group = Nodes(site.Get(H + "?action=GetTreeGroup")).Single(n => (string)n["id"] == g);
                // GetTreeGroup shows the group's id as realId and its name as text, and reports
                // its member count of 2 in url.
                Assert.Equal(new object[] { "g" + t, "新組" + t, "2" }, new[] { group["realId"], group["text"], group["url"] });

                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "DelData", "Ident", g)));
                Assert.Equal(0L, Db.Scalar("Select Count(*) From system_group Where Ident=@p0", g));
            }
            Db.Exec("Delete From system_user_group Where GroupIdent=@p0", g);
            // The pattern G_ plus the tag matches GF, GA, GB and GC, since _ matches any single
            // character.
            Db.Exec("Delete From system_apps Where Name Like @p0", "G_" + t);
        }

        [Fact]
        public void TreeHandler_lists_adds_renames_and_deletes_a_folder_with_everything_below()
        {
            string t = Tag();
            const string H = "/Sample/Tree/TreeHandler.ashx";
            using (var site = SignedIn())
            {
                site.Get("/Sample/Tree/Main.aspx");
                // Min picks the smallest FolderID if several rows have no parent.
                object root = Db.Scalar("Select Min(FolderID) From SampleTree Where ParentFolderID IS Null");
                // NEW posts the parent's id and the new folder's name.
                Func<object, string, string> add = (parent, name) => site.Post(H, F("action", "NEW", "parentID", parent.ToString(), "text", name));
                Func<string, object> id = name => Db.Scalar("Select FolderID From SampleTree Where FolderName=@p0", name);
                Assert.Equal("{\"success\":true}", add(root, "T" + t));
                add(id("T" + t), "C" + t);
                add(id("C" + t), "G" + t);
                // Folder C has a child and comes back with children null. Folder G, with none, has
                // an empty array. Both are leaf false.
                Assert.Equal("[{\"children\":null,\"expanded\":false,\"id\":\"" + id("C" + t) + "\",\"leaf\":false,\"text\":\"C" + t + "\"}]", site.Get(H + "?node=" + id("T" + t)));
                Assert.Equal("[{\"children\":[],\"expanded\":false,\"id\":\"" + id("G" + t) + "\",\"leaf\":false,\"text\":\"G" + t + "\"}]", site.Get(H + "?node=" + id("C" + t)));
                // A parentID that is not a number gives success false.
                Assert.Equal("{\"success\":false}", add("not a number", "X" + t));

                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "UPDATE", "folderID", id("C" + t).ToString(), "text", "D" + t)));
                // UPDATE renames the folder with that folderID, so T's child now reads D plus the
                // tag.
                Assert.Equal("D" + t, Db.Scalar("Select FolderName From SampleTree Where ParentFolderID=@p0", id("T" + t)));
                Assert.Equal("{\"success\":true}", site.Post(H, F("action", "DEL", "folderID", id("T" + t).ToString())));
                // DEL on T removes D and G below it as well, while the root stays.
                Assert.Equal(0L, Db.Scalar("Select Count(*) From SampleTree Where FolderName Like @p0", "%" + t));
                Assert.Equal(1L, Db.Scalar("Select Count(*) From SampleTree Where FolderID=@p0", root));
            }
        }
    }
}
