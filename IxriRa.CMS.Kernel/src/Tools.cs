namespace IxriRa.CMS.Kernel.Common
{
    using IxriRa.CMS.Kernel.DataAccess;
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.IO;
    using MySql.Data.MySqlClient;
    using System.Web.Configuration;
    using System.Web;
    using System.IO.Compression;
    using System.Security.Cryptography;


    public sealed class Tools
    {
        /// <summary>
        /// Copies src to dest in 4 KB chunks until Read returns 0, which marks the end of src; a
        /// short read is written as it is. Neither stream is flushed, closed or rewound here.
        /// </summary>
        public static void CopyTo(Stream src, Stream dest)
        {
            byte[] buffer = new byte[4 * 1024];
            int bytesRead;
            while ((bytesRead = src.Read(buffer, 0, buffer.Length)) != 0)
            {
                dest.Write(buffer, 0, bytesRead);
            }
        }
#pragma warning disable CA1416 // 檢閱是否有僅適用於特定平台的 API，才是安全用法
        /// <summary>
        /// Encodes str as UTF-8 and gzips it, returning the complete gzip bytes that Unzip turns
        /// back into the same text. A null str makes GetBytes throw ArgumentNullException.
        /// </summary>
        public static byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                // The GZipStream must be disposed before mso.ToArray, because disposal writes the
                // last compressed block and the gzip trailer. Disposal also closes mso, and a
                // closed MemoryStream still allows ToArray.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopyTo(msi, gs);
                }

                return mso.ToArray();
            }
        }

        /// <summary>
        /// Gunzips bytes and decodes the result as UTF-8. Input that is not gzip data makes
        /// decompression throw InvalidDataException, and nothing here catches it.
        /// </summary>
        public static string Unzip(byte[] bytes)
        {
            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                {
                    CopyTo(gs, mso);
                }

                return Encoding.UTF8.GetString(mso.ToArray());
            }
        }
#pragma warning restore CA1416 // 檢閱是否有僅適用於特定平台的 API，才是安全用法

        /// <summary>
        /// Writes msg as UTF-8 in a single Write with no length prefix or terminator, so the peer
        /// sees only the raw bytes. If the stream is not writable, nothing is sent and no error is
        /// raised.
        /// </summary>
        private static void SendMsg(string msg, TcpClient tmpTcpClient)
        {
            NetworkStream ns = tmpTcpClient.GetStream();
            if (ns.CanWrite)
            {
                Byte[] writebuff = Encoding.UTF8.GetBytes(msg);
                ns.Write(writebuff, 0, writebuff.Length);
            }
        }

        /// <summary>
        /// 接受TCPClient端資訊。
        /// </summary>
        /// <param name="tmpTcpClient"></param>
        /// <returns>Receive Message</returns>
        private static string ReceiveMsg(TcpClient tmpTcpClient)
        {
            string receiveMessage = string.Empty;
            Byte[] bytReceiveMessage = new Byte[tmpTcpClient.ReceiveBufferSize];
            int bCount = 0;
            NetworkStream ns = tmpTcpClient.GetStream();
            // The first Read blocks for up to 2000 ms. If no byte arrives in that time it throws
            // IOException, which passes out to the caller's catch.
            ns.ReadTimeout = 2000;
            if (ns.CanRead)
            {
                // Every read is kept, and the whole reply is decoded at once, so a reply over
                // several reads or a character split between two reads comes back whole.
                MemoryStream received = new MemoryStream();
                do
                {
                    // A Read that returns 0 means the peer closed the connection; DataAvailable is
                    // then false, so the loop ends and whatever was already kept is returned.
                    bCount = ns.Read(bytReceiveMessage, 0, tmpTcpClient.ReceiveBufferSize);
                    received.Write(bytReceiveMessage, 0, bCount);
                }
                while (ns.DataAvailable);
                receiveMessage = System.Text.Encoding.UTF8.GetString(received.ToArray());
            }
            return receiveMessage;
        }

        /// <summary>
        /// Works like ReceiveMsg except that the first Read waits timeoutMilliseconds instead of
        /// 2000; SendCommandToIOTMquerylinkstate passes 60000, which is one minute.
        /// </summary>
        private static string ReceiveMsgWaitTimeout(TcpClient tmpTcpClient,int timeoutMilliseconds)
        {
            string receiveMessage = string.Empty;
            Byte[] bytReceiveMessage = new Byte[tmpTcpClient.ReceiveBufferSize];
            int bCount = 0;
            NetworkStream ns = tmpTcpClient.GetStream();
            ns.ReadTimeout = timeoutMilliseconds;
            if (ns.CanRead)
            {
                // Every read is kept, and the whole reply is decoded at once, so a reply over
                // several reads or a character split between two reads comes back whole.
                MemoryStream received = new MemoryStream();
                do
                {
                    bCount = ns.Read(bytReceiveMessage, 0, tmpTcpClient.ReceiveBufferSize);
                    received.Write(bytReceiveMessage, 0, bCount);
                }
                while (ns.DataAvailable);
                receiveMessage = System.Text.Encoding.UTF8.GetString(received.ToArray());
            }
            return receiveMessage;
        }
        /// <summary>
        /// IOTM Link Network
        /// </summary>
        /// <param name="id"></param>
        /// <param name="Code"></param>
        /// <param name="port"></param>
        public static void SendCommandToIOTMlinkNetwork(string id,string Code,string subCode,int port=0)
        {
            // Fire-and-forget: the message is written and the connection closed without reading a
            // reply. Every failure, from a bad port setting to a refused connection, is written to
            // the console and not rethrown.
            TcpClient IOTMClient = new TcpClient();
            try
            {
                // Port 0 means the port comes from the IOTMPortPortNo app setting. A missing or
                // non-numeric value makes int.Parse throw inside the try, so the failure is only
                // logged.
                if (port == 0)
                    port = int.Parse(WebConfigurationManager.AppSettings["IOTMPortPortNo"]);

                // The IOTM service is always reached on the loopback address, so it must run on
                // the same machine.
                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                IPEndPoint ipe = new IPEndPoint(ipa, port);

                IOTMClient.ReceiveBufferSize = 8192;

                IOTMClient.Connect(ipe);

                if (IOTMClient.Connected)
                {
                    //SendMsg 一次送一筆語法
                    //JSON 結構
                    // The JSON is built by plain concatenation, so id, Code or subCode containing
                    // a quote or backslash produces invalid JSON.
                    string rt = "{\"ID\":\"" + id + "\",\"ModelID\":\"" + Code + "\",\"ModelSubID\":\"" + subCode + "\"}";
                    // For id "7", Code "M1" and subCode "S2", the text sent is
                    // {"action":"linkNetwork","data":{"ID":"7","ModelID":"M1","ModelSubID":"S2"}}.
                    SendMsg("{\"action\":\"linkNetwork\",\"data\":" + rt + "}", IOTMClient);
                    IOTMClient.GetStream().Close();
                    IOTMClient.Close();
                }
            }
            catch (Exception ex)
            {
                // Connected is checked first because GetStream throws on a client that never
                // connected; Close alone releases an unconnected client.
                if (IOTMClient.Connected)
                    IOTMClient.GetStream().Close();
                IOTMClient.Close();
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// IOTM Link state
        /// </summary>
        /// <param name="id"></param>
        /// <param name="Code"></param>
        /// <param name="port"></param>
        public static string SendCommandToIOTMquerylinkstate(string id, string Code, string subCode, int port = 0)
        {
            // Sends a linkStateQuery and returns the service's reply text, waiting up to 60
            // seconds for its first bytes. On any exception, including the read timeout or a bad
            // port setting, it returns a JSON object with success false and the exception message
            // as data instead of throwing.
            string result = "";
            TcpClient IOTMClient = new TcpClient();
            try
            {
                if (port == 0)
                    port = int.Parse(WebConfigurationManager.AppSettings["IOTMPortPortNo"]);

                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                IPEndPoint ipe = new IPEndPoint(ipa, port);

                IOTMClient.ReceiveBufferSize = 8192;

                IOTMClient.Connect(ipe);

                if (IOTMClient.Connected)
                {
                    //SendMsg 一次送一筆語法
                    //JSON 結構
                    string rt = "{\"ID\":\"" + id + "\",\"ModelID\":\"" + Code + "\",\"ModelSubID\":\"" + subCode + "\"}";
                    SendMsg("{\"action\":\"linkStateQuery\",\"data\":" + rt + "}", IOTMClient);
                    // The reply is read before the connection is closed, a step the other IOTM
                    // commands do not take. It is returned exactly as received, without parsing.
                    result = ReceiveMsgWaitTimeout(IOTMClient, 60000);

                    IOTMClient.GetStream().Close();
                    IOTMClient.Close();
                }
                else
                {
                    result = "{\"success\":false,\"data\":\"Connecton fail!!\"}";
                }
            }
            catch (Exception ex)
            {
                if (IOTMClient.Connected)
                    IOTMClient.GetStream().Close();
                IOTMClient.Close();
                Console.WriteLine(ex.Message);
                result = "{\"success\":false,\"data\":\"" + ex.Message + "\"}";
            }

            return result;
        }
        /// <summary>
        /// unlink Network
        /// </summary>
        /// <param name="id"></param>
        /// <param name="Code"></param>
        /// <param name="port"></param>
        public static void SendCommandToIOTMunlinkNetwork(string id, string Code, string subCode, int port = 0)
        {
            // Follows the same connect, send and close sequence as SendCommandToIOTMlinkNetwork,
            // with the action unlinkNetwork and no reply read.
            TcpClient IOTMClient = new TcpClient();
            try
            {
                if (port == 0)
                    port = int.Parse(WebConfigurationManager.AppSettings["IOTMPortPortNo"]);

                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                IPEndPoint ipe = new IPEndPoint(ipa, port);

                IOTMClient.ReceiveBufferSize = 8192;

                IOTMClient.Connect(ipe);

                if (IOTMClient.Connected)
                {
                    //SendMsg 一次送一筆語法
                    //JSON 結構
                    string rt = "{\"ID\":\"" + id + "\",\"ModelID\":\"" + Code + "\",\"ModelSubID\":\"" + subCode + "\"}";
                    SendMsg("{\"action\":\"unlinkNetwork\",\"data\":" + rt + "}", IOTMClient);
                    IOTMClient.GetStream().Close();
                    IOTMClient.Close();
                }
            }
            catch (Exception ex)
            {
                if (IOTMClient.Connected)
                    IOTMClient.GetStream().Close();
                IOTMClient.Close();
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// IOTM開、關、暫停等指令
        /// </summary>
        /// <param name="command"></param>
        /// <param name="port"></param>
        public static void SendCommandToIOTMAction(string command, string id, string Code, string subCode, int port = 0)
        {
            // Maps command to an action name before sending. Only the exact lowercase strings
            // turnon, turnoff and iotdevicestop are recognised, and they become TrunOn, TrunOff
            // and DeviceStop.
            TcpClient IOTMClient = new TcpClient();
            try
            {
                if (port == 0)
                    port = int.Parse(WebConfigurationManager.AppSettings["IOTMPortPortNo"]);

                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                IPEndPoint ipe = new IPEndPoint(ipa, port);

                IOTMClient.ReceiveBufferSize = 8192;

                IOTMClient.Connect(ipe);

                if (IOTMClient.Connected)
                {
                    //SendMsg 一次送一筆語法
                    //JSON 結構
                    string action = "";
                    string rt = "{\"ID\":\"" + id + "\",\"ModelID\":\"" + Code + "\",\"ModelSubID\":\"" + subCode + "\"}";

                    // The comparison is case-sensitive. Any other command, "TurnOn" for example,
                    // leaves action empty; SendMsg then writes zero bytes, so the connection opens
                    // and closes with nothing sent.
                    if (command == "turnon")
                        action = "{\"action\":\"TrunOn\",\"data\":" + rt + "}";
                    else if (command == "turnoff")
                        action = "{\"action\":\"TrunOff\",\"data\":" + rt + "}";
                    else if (command == "iotdevicestop")
                        action = "{\"action\":\"DeviceStop\",\"data\":" + rt + "}";

                    SendMsg(action, IOTMClient);
                    IOTMClient.GetStream().Close();
                    IOTMClient.Close();
                }
            }
            catch (Exception ex)
            {
                if (IOTMClient.Connected)
                    IOTMClient.GetStream().Close();
                IOTMClient.Close();
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// "deviceRelease"  "IOTDevicePair" 兩種
        /// </summary>
        /// <param name="command"></param>
        /// <param name="port"></param>
        public static void SendCommandToIOTM(string command, int port = 0)
        {
            // Sends a fixed message with an empty data string for deviceRelease or IOTDevicePair.
            // Any other command connects and disconnects without sending anything.
            TcpClient IOTMClient = new TcpClient();
            try
            {
                if (port == 0)
                    port = int.Parse(WebConfigurationManager.AppSettings["IOTMPortPortNo"]);

                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                IPEndPoint ipe = new IPEndPoint(ipa, port);

                IOTMClient.ReceiveBufferSize = 8192;

                IOTMClient.Connect(ipe);

                if (IOTMClient.Connected)
                {
                    //SendMsg 一次送一筆語法
                    //JSON 結構

                    if (command == "deviceRelease")
                    {
                        SendMsg("{\"action\":\"deviceRelease\",\"data\":\"\"}", IOTMClient);
                    }

                    if (command == "IOTDevicePair")
                    {
                        SendMsg("{\"action\":\"IOTDevicePair\",\"data\":\"\"}", IOTMClient);
                    }
                }
                // The close sits after the if, so the connection is released whatever command was
                // given.
                IOTMClient.GetStream().Close();
                IOTMClient.Close();
            }
            catch (Exception ex)
            {
                if (IOTMClient.Connected)
                    IOTMClient.GetStream().Close();
                IOTMClient.Close();
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// 「CardSystem」送指令給卡片服務
        /// </summary>
        public static void SendCommandToService(string command, int port = 0)
        {
            // Unlike in the IOTM methods, the CardServicePort lookup and parse run before the try,
            // so a missing or non-numeric setting throws to the caller.
            if (port == 0)
                port = int.Parse(WebConfigurationManager.AppSettings["CardServicePort"]);

            IPAddress ipa = IPAddress.Parse("127.0.0.1");
            IPEndPoint ipe = new IPEndPoint(ipa, port);
            TcpClient tcpClient = new TcpClient();

            tcpClient.ReceiveBufferSize = 8192;
            try
            {
                tcpClient.Connect(ipe);
                // The command text is sent unchanged, with no JSON wrapping, and no reply is read.
                if (tcpClient.Connected)
                    SendMsg(command, tcpClient);

                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                if (tcpClient.Connected)
                    tcpClient.GetStream().Close();
                tcpClient.Close();
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Sends command to the card service and returns its reply, read with ReceiveMsg's 2000 ms
        /// wait. A connection or read failure is written to the console and leaves result as an
        /// empty string, so an empty reply and a failure both return "".
        /// </summary>
        public static string SendCommandToServiceGetResult(string command, int port = 0)
        {
            string result = "";
            if (port == 0)
                port = int.Parse(WebConfigurationManager.AppSettings["CardServicePort"]);

            IPAddress ipa = IPAddress.Parse("127.0.0.1");
            IPEndPoint ipe = new IPEndPoint(ipa, port);
            TcpClient tcpClient = new TcpClient();

            tcpClient.ReceiveBufferSize = 8192;
            try
            {
                tcpClient.Connect(ipe);
                if (tcpClient.Connected)
                {
                    SendMsg(command, tcpClient);
                    result = ReceiveMsg(tcpClient);
                }

                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                if (tcpClient.Connected)
                    tcpClient.GetStream().Close();
                tcpClient.Close();
                Console.WriteLine(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Seeds default rows on first run. Each block counts existing rows and inserts only when
        /// the count is zero, so a repeated run adds nothing and never overwrites a value changed
        /// later. It needs the CMSResource global resources and, for BuildCardKey, a current HTTP
        /// request, because several names and the card key file depend on them.
        /// </summary>
        public static void SystemInit()
        {
            // The count comes back as an object and is read through ToString and int.Parse. The
            // GUID is created once and then kept for the life of the database.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='SYSTEM_GUID'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_setting (Name,Value) Values('SYSTEM_GUID',@value);", false, new MySqlParameter[] { new MySqlParameter("@value", Guid.NewGuid().ToString()) });

            // The first administrator password comes from the SysadmInitialPassword setting and is stored encrypted through EncryptDecrypt.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='SYSADM_PWD'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_setting (Name,Value) Values('SYSADM_PWD',@value);", false, new MySqlParameter[] { new MySqlParameter("@value", EncryptDecrypt.Encrypt(WebConfigurationManager.AppSettings["SysadmInitialPassword"])) });

            // EnableCaptch and CheckPWD start as '0' and SMTPPort as '25'; these three rows get
            // GroupType 1, while the Area and CMSNW rows use 0.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='EnableCaptch'").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('EnableCaptch','0',1)");

            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='CheckPWD'").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('CheckPWD','0',1)");

            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='SMTPPort'").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPPort','25',1)");

            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='Area@CN'").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('Area@CN','beijing',0)");

            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='Area@ZH'").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('Area@ZH','taipei',0)");

            #region 判斷在 system_setting 塞入用戶端 IP
            // Only Wireless80211 and Ethernet adapters that have an IPv4 unicast address are used.
            // The break leaves only the inner loop, so when several adapters qualify, ipstring
            // holds the value from the last one enumerated; when none qualify it stays empty and
            // an empty value is stored.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_setting Where Name='CMSNW'").ToString()) == 0)
            {
                string ipstring = "";
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // The stored text is the adapter's IPv4 interface Index passed
                                // through HostToNetworkOrder and written in decimal.
                                ipstring = IPAddress.HostToNetworkOrder(adapter.GetIPProperties().GetIPv4Properties().Index).ToString();
                                break;
                            }
                        }
                    }
                }
                SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('CMSNW',@value,0)", false, new MySqlParameter[] { new MySqlParameter("@value", ipstring) });
            }
            #endregion
            #region 建立 第一層 行為數位化 樹根 ROOT
            // The root is found by Ident=ParentIdent. The subquery reads the table's next
            // AUTO_INCREMENT value as ParentIdent, so the new row passes that test when its Ident
            // is given that same value.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_apps Where Ident=ParentIdent And IsFolder=1").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_apps (Id,Name,ParentIdent,IsFolder,EditorID,EditorName) Values('ROOT',@name,(SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME='system_apps'),1,'sysadm','sysadm');", false, new MySqlParameter[] { new MySqlParameter("@name", System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "FunctionMenuRoot").ToString()) });
            #endregion

            #region 建立 第一層 使用者、系統管理員、系統權限管理者、群組
            // PowerAdmins and Admins get Permission '@ALL', while Users is inserted without a
            // Permission value. Display names come from CMSResource, so they follow the resource
            // culture in effect on the first run.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_group Where Id='Users'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_group(Id,Name,EditorId,EditorName) Values('Users',@name,'sysadm','sysadm')", false, new MySqlParameter[] { new MySqlParameter("@name", System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "Resident").ToString()) });

            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_group Where Id='PowerAdmins'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_group(Id,Name,Permission,EditorId,EditorName) Values('PowerAdmins',@name,'@ALL','sysadm','sysadm')", false, new MySqlParameter[] { new MySqlParameter("@name", System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "CMC").ToString()) });
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_group Where Id='Admins'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_group(Id,Name,Permission,EditorId,EditorName) Values('Admins',@name,'@ALL','sysadm','sysadm')", false, new MySqlParameter[] { new MySqlParameter("@name", System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "SecurityOfficer").ToString()) });
            #endregion

            #region 卡片系統預設設定
            //管理伺服器取得卡片紀錄時間(吋)
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From card_setting Where Name='GetCardLogInterval'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into card_setting(Name,Value,EditorId,EditorName) Values('GetCardLogInterval','3600','sysadm','sysadm')");
            //管理伺服器發送特殊名單時間(秒)
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From card_setting Where Name='SendSpecialListInterval'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into card_setting(Name,Value,EditorId,EditorName) Values('SendSpecialListInterval','1800','sysadm','sysadm')");
            //管理伺服器發送通行碼時間(時:分)
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From card_setting Where Name='SendCardKeyInterval'").ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into card_setting(Name,Value,EditorId,EditorName) Values('SendCardKeyInterval','12:00','sysadm','sysadm')");
            #endregion
            #region 預設建立行為數位化測速樹
            // Enum.GetValues yields the NumEnum values 1 to 15 in order, so CheckArea makes sure
            // area rows with Id 1 through 15 exist.
            foreach (NumEnum enumIndex in Enum.GetValues(typeof(NumEnum)))
            {
                CheckArea((int)enumIndex);
            }
            #endregion
            #region 自動產生卡片通行碼
            // A card key is generated only when no CardKey row exists, so an existing key and its
            // ck.txt are left untouched.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From card_setting Where Name='CardKey'").ToString()) == 0)
                BuildCardKey();
            #endregion
            #region 建立 第一層 物件樹根 ROOT
            // Uses the same self-parent pattern as the system_apps root: ParentIdent is taken from
            // the table's next AUTO_INCREMENT value, and Level is 0.
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_building_tree Where Ident=ParentIdent").ToString()) == 0)
                SqlHelper.ExecuteNonQuery("Insert Into system_building_tree(Name,ParentIdent,Level,EditorId,EditorName) Values(@name,(SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME='system_building_tree'),0,'sysadm','sysadm')", false, new MySqlParameter[] { new MySqlParameter("@name", System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "AllArea1").ToString()) });
            #endregion
        }



        /// <summary>
        /// Creates a CardKey row from GetRandomString, encrypted by EncryptDecrypt, then reads the
        /// stored Value back and writes it to /Apps/CardSystem/ck.txt under the site root. It
        /// inserts without checking for an existing row, so the caller decides when a new key is
        /// due, as SystemInit does. trans is passed through to both SqlHelper calls.
        /// </summary>
        public static void BuildCardKey(bool trans=false)
        {
            string ck = EncryptDecrypt.Encrypt(GetRandomString());
            SqlHelper.ExecuteNonQuery("Insert Into card_setting(Name,Value,EditorId,EditorName) Values('CardKey',@value,'sysadm','sysadm')", trans, new MySqlParameter[] { new MySqlParameter("@value", ck) });
            // The file gets the value read back from the table, not the local ck.
            string new_value = SqlHelper.ExecuteScalar("Select Value From card_setting Where Name='CardKey'",trans).ToString();
            // MapPath goes through HttpContext.Current, so this must run inside a request. Outside
            // one, Current is null and the call throws NullReferenceException after the row has
            // already been inserted.
            File.WriteAllText(HttpContext.Current.Server.MapPath("/Apps/CardSystem/ck.txt"), new_value);
        }

        /// <summary>
        /// 寫Debug記錄
        /// </summary>
        /// <param name="logInfo"></param>
        public static void WriteDebugLog(string logInfo)
        {
            // Each call also deletes log rows whose LogTime is more than one month old, so the
            // table keeps about a month of entries. Any database failure is swallowed, so logging
            // never throws to the caller.
            try
            {
                MySqlParameter[] param = {
                    new MySqlParameter("@logInfo",logInfo)
                };
                SqlHelper.ExecuteNonQuery("Insert Into system_debug_log (LogInfo) Values(@logInfo)", false, param);
                SqlHelper.ExecuteScalar("Delete From system_debug_log Where DATE_ADD(LogTime, INTERVAL 1 Month)<Now();");
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 取得隨機碼
        /// </summary>
        /// <returns></returns>
        public static string GetRandomString()
        {
            // Seven bytes from the cryptographic generator, each written as two uppercase hex
            // digits, give a 14-character string; for example, bytes 0x0A and 0xFF become "0AFF".
            byte[] data = new byte[7];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(data);
            return string.Concat(data.Select(b => b.ToString("X2")));
        }
        /// <summary>
        /// Values run from A = 1 to O = 15; CheckArea uses each name as the prefix of an area name.
        /// </summary>
        enum NumEnum
        {
            A = 1,
            B,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            J,
            K,
            L,
            M,
            N,
            O
        }
        /// <summary>
        /// Inserts area Id if it is absent, named by its NumEnum name, a space and the localised
        /// Zone resource, so id 2 gives "B " followed by the Zone text. Ids 1 to 3 are created with
        /// Enable 1 and ids 4 to 15 with Enable 0; an existing row keeps its name and Enable value.
        /// </summary>
        private static void CheckArea(int id)
        {
            string areaName = System.Enum.GetName(typeof(NumEnum), id) + " " + System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "Zone").ToString();
            if (int.Parse(SqlHelper.ExecuteScalar("Select Count(*) From system_building_area Where Id=" + id).ToString()) == 0)
                SqlHelper.ExecuteScalar("Insert Into system_building_area(Id,Name,Enable,EditorId,EditorName) Values(" + id + ",@name," + (id <= 3 ? "1" : "0") + ",'sysadm','sysadm')", false, new MySqlParameter[] { new MySqlParameter("@name", areaName) });
        }
    }
}
