using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Kernel.Common.UDPTools;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>The kernel's Tools, UDPTools and MyJavaScriptSerializer as a caller uses them, against the card and IOTM stand-ins.</summary>
    public class KernelToolsTests
    {
        [Serializable]
        public class Reading { public string Device; public double Value; }

        static int Count(string stub, string line)
        {
            string path = Path.Combine(Env.StubLogDir, stub + ".log");
            if (!File.Exists(path)) return 0;
            using (var sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return sr.ReadToEnd().Split('\n').Count(l => l == line);
        }

        /// <summary>Runs send and checks that the stand-in logged line once more.</summary>
        static void AssertLogged(string stub, string line, Action send)
        {
            int before = Count(stub, line);
            send();
            // Stops as soon as the count rises or after about 5 s.
            for (int waited = 0; Count(stub, line) == before && waited < 5000; waited += 100) Thread.Sleep(100);
            Assert.True(Count(stub, line) > before, stub + ".log lacks " + line);
        }

        static int FreePort()
        {
            // Binds an ephemeral loopback port and releases it at once.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void Zip_then_Unzip_gives_the_text_back_and_Unzip_rejects_other_data()
        {
            const string text = "大樓管理 building management";
            Assert.Equal(text, Tools.Unzip(Tools.Zip(text)));
            // Bytes that were never compressed must make Unzip throw rather than return text.
            Assert.ThrowsAny<Exception>(() => Tools.Unzip(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void Each_IOTM_call_sends_its_json_action()
        {
            // A fresh id makes each expected line unique to this run.
            string id = Guid.NewGuid().ToString("N"), data = "{\"ID\":\"" + id + "\",\"ModelID\":\"M10\",\"ModelSubID\":\"S1\"}";
            // Calls without data send an empty string; calls with data send the object inline.
            AssertLogged("iotm", "{\"action\":\"deviceRelease\",\"data\":\"\"}", () => Tools.SendCommandToIOTM("deviceRelease"));
            AssertLogged("iotm", "{\"action\":\"IOTDevicePair\",\"data\":\"\"}", () => Tools.SendCommandToIOTM("IOTDevicePair"));
            AssertLogged("iotm", "{\"action\":\"linkNetwork\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMlinkNetwork(id, "M10", "S1"));
            AssertLogged("iotm", "{\"action\":\"TrunOn\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMAction("turnon", id, "M10", "S1"));
            AssertLogged("iotm", "{\"action\":\"TrunOff\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMAction("turnoff", id, "M10", "S1"));
            AssertLogged("iotm", "{\"action\":\"DeviceStop\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMAction("iotdevicestop", id, "M10", "S1"));
            AssertLogged("iotm", "{\"action\":\"unlinkNetwork\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMunlinkNetwork(id, "M10", "S1"));
            AssertLogged("iotm", "{\"action\":\"linkStateQuery\",\"data\":" + data + "}", () => Tools.SendCommandToIOTMquerylinkstate(id, "M10", "S1"));
        }

        [Fact]
        public void IOTM_querylinkstate_answers_the_state_that_link_and_unlink_left()
        {
            string id = Guid.NewGuid().ToString("N");
            Tools.SendCommandToIOTMlinkNetwork(id, "M10", "S1");
            JObject linked = JObject.Parse(Tools.SendCommandToIOTMquerylinkstate(id, "M10", "S1"));
            Tools.SendCommandToIOTMunlinkNetwork(id, "M10", "S1");
            JObject unlinked = JObject.Parse(Tools.SendCommandToIOTMquerylinkstate(id, "M10", "S1"));
            Assert.Equal(id, (string)linked["data"]["ID"]);
            Assert.True((bool)linked["data"]["linked"]);
            Assert.False((bool)unlinked["data"]["linked"]);
        }

        [Fact]
        public void IOTM_querylinkstate_answers_failure_json_when_nothing_listens()
        {
            // With no listener on the given port, the query returns failure JSON with a non-empty
            // data string instead of throwing.
            JObject answer = JObject.Parse(Tools.SendCommandToIOTMquerylinkstate("D1", "M10", "S1", FreePort()));
            Assert.False((bool)answer["success"]);
            Assert.NotEmpty((string)answer["data"]);
        }

        [Fact]
        public void Card_service_gets_the_command_and_GetResult_returns_its_answer()
        {
            string scene = "ProcessingScene@Y@/Upload/" + Guid.NewGuid().ToString("N") + ".json";
            AssertLogged("card", scene, () => Tools.SendCommandToService(scene));
            string result = null;
            AssertLogged("card", "CallGETCardInfo", () => result = Tools.SendCommandToServiceGetResult("CallGETCardInfo"));
            Assert.Equal("OK CallGETCardInfo", result);
            string longCommand = new string('x', 9000);   // an answer longer than one 8192-byte read
            // A 9000-character command makes the answer longer than one 8192-byte read, so the
            // whole answer must be gathered across reads.
            Assert.Equal("OK " + longCommand, Tools.SendCommandToServiceGetResult(longCommand));
        }

        [Fact]
        public void GetRandomString_gives_14_uppercase_hex_characters()
        {
            Assert.Matches("^[0-9A-F]{14}$", Tools.GetRandomString());
        }

        [Fact]
        public void UdpSocketHoster_raises_RecievedData_for_bytes_and_for_a_serialised_object()
        {
            int port;
            // The UdpClient binds a free port and releases it on dispose, so the hoster can take
            // that port.
            using (var free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            var received = new BlockingCollection<byte[]>();
            var hoster = new UdpSocketHoster();
            hoster.RecievedData += (s, e) => received.Add((byte[])e.Data);
            hoster.Start(port);
            // Gives the listener time to start before anything is sent.
            Thread.Sleep(300);
            var second = new UdpSocketHoster();
            second.Start(0xA320);   // the device stand-in holds this port: this listener ends, and the process goes on
            Thread.Sleep(300);
            try
            {
                var sender = new UdpSocketSender("127.0.0.1", port);
                sender.Send(Encoding.UTF8.GetBytes("hello"));
                Assert.True(received.TryTake(out byte[] datagram, 5000));
                // The datagram can arrive in a larger zero-filled buffer, so trailing NULs are
                // trimmed before comparing.
                Assert.Equal("hello", Encoding.UTF8.GetString(datagram).TrimEnd('\0'));

                // Casting to object picks the overload that binary-serialises the value, and the
                // receiver hands on the serialised bytes.
                sender.Send((object)new Reading { Device = "DEV002", Value = 3.5 });
                Assert.True(received.TryTake(out byte[] buffer, 5000));
                var r = (Reading)new BinaryFormatter().Deserialize(new MemoryStream(buffer));
                Assert.Equal("DEV002", r.Device);
                Assert.Equal(3.5, r.Value);
            }
            finally { hoster.Stop(); second.Stop(); }
        }

        [Fact]
        public void MyJavaScriptSerializer_leaves_null_members_out()
        {
            // The null Note is left out entirely rather than written as null.
            Assert.Equal("{\"Device\":\"DEV001\",\"Value\":3.5}", new MyJavaScriptSerializer().Serialize(new { Device = "DEV001", Note = (string)null, Value = 3.5 }));
        }
    }
}
