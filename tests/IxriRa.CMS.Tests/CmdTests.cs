using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IxriRa.CMS.Cmd;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>The device-command library against the device stand-ins (run with LANG=zh_TW.BIG5: Encoding.Default is Big5).</summary>
    public class CmdTests
    {
        /// <summary>
        /// The expected bytes of every text test are built with these two encoders, so the runtime
        /// must have code pages 950 and 936 available.
        /// </summary>
        static readonly Encoding Big5 = Encoding.GetEncoding(950), GB = Encoding.GetEncoding(936);
        static readonly string DeviceStore = Path.Combine(Env.StubLogDir, "received");

        /// <summary>The frames the device stand-in logs on port while act runs (waits for count of them).</summary>
        static List<byte[]> Frames(int port, int count, Action act)
        {
            string path = Path.Combine(Env.StubLogDir, "devices.log");
            // The log's length before act runs is the offset the reads start from, so frames left
            // by earlier tests are never counted; a log that doesn't exist yet counts as length 0.
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            act();
            List<byte[]> frames = new List<byte[]>();
            // Polls every 100 ms for about 5 s, stopping as soon as at least count frames are
            // seen.
            for (int waited = 0; waited < 5000 && frames.Count < count; waited += 100)
            {
                Thread.Sleep(100);
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs))
                {
                    // Each pass rereads the whole tail from start, so frames is rebuilt rather
                    // than appended to.
                    fs.Seek(start, SeekOrigin.Begin);
                    // A line reads "<port> <hex>", with the port written in decimal by port + " ".
                    // The hex is parsed two characters per byte, so "A320" becomes { 0xA3, 0x20 }.
                    frames = sr.ReadToEnd().Split('\n').Where(l => l.StartsWith(port + " ")).Select(l => l.Split(' ')[1].Trim())
                        .Select(hex => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray()).ToList();
                }
            }
            // Too many or too few frames fail here, after the wait, instead of handing the test a
            // short list.
            Assert.Equal(count, frames.Count);
            return frames;
        }

        static byte[] At(byte[] frame, int offset, int length)
        {
            // A slice that runs past the end of the frame comes back shorter than length, which
            // then fails the caller's equality check.
            return frame.Skip(offset).Take(length).ToArray();
        }

        static int ClosedPort()
        {
            // Binds an ephemeral loopback port and releases it straight away, giving a port number
            // that nothing here listens on afterwards.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // ---- one test per job ----

        [Fact]
        public void TimeSetsTheDeviceClock()
        {
            // The twelve-digit time is packed two digits per byte. So "991231235958" becomes 99 12
            // 31 23 59 58, following the command bytes A3 20, two zero bytes and 01.
            byte[] f = Frames(0xA320, 1, () => { var cmd = new Cmd4Time(); cmd.setNowTime("991231235958"); cmd.send(); })[0];
            Assert.Equal(new byte[] { 0xA3, 0x20, 0, 0, 0x01, 0x99, 0x12, 0x31, 0x23, 0x59, 0x58 }, At(f, 27, 11));
            Assert.Equal((byte)'N', f[0]);
        }

        [Fact]
        public void ParameterWritesANumberAtAnAddress()
        {
            byte[] f = Frames(0xA200, 1, () =>
            {
                var cmd = new Cmd4Parameter();
                cmd.setData_Cmd("01");
                cmd.setSubData_Len(2);
                cmd.setData_Addr("300");
                cmd.setData_Val("1200");
                cmd.send();
            })[0];
            // Values are written big-endian in two bytes. Address "300" gives 01 2C (1×256 + 44),
            // and value "1200" gives 04 B0 (4×256 + 176). They follow command byte 01 and the
            // length 02 set by setSubData_Len.
            Assert.Equal(new byte[] { 0xA2, 0x00, 0, 0, 0x01, 0x02, 0x01, 0x2C, 0x04, 0xB0, 0 }, At(f, 27, 11));
        }

        [Fact]
        public void MessageShowsWideFifteenCharacterLinesInGB2312()
        {
            byte[] f = Frames(41729, 1, () =>
            {
                var cmd = new Cmd4Message();
                cmd.setLanguage("zh_CN");
                cmd.setTitle("公告");
                cmd.setContent("这是第一行\r\nAB 1");
                cmd.send();
            })[0];
            // Byte 26 holds the number of display lines: the title plus the two content lines.
            Assert.Equal(3, f[26]);
            // Each display line takes 32 bytes: 15 wide characters at 2 bytes each, plus 2 zero
            // bytes. With a 32-byte header, three lines give 32 + 90 + 6 = 128.
            Assert.Equal(32 + 45 * 2 + 3 * 2, f.Length);
            string[] lines = { "公告".PadLeft(9, '　'), "这是第一行", "ＡＢ　１" };
            for (int j = 0; j < 3; j++)
                Assert.Equal(GB.GetBytes(lines[j].PadRight(15, '　')).Concat(new byte[2]), At(f, 32 + j * 32, 32));
        }

        [Fact]
        public void EntryAccessSendsTheAccessRecord()
        {
            byte[] f = Frames(41488, 1, () =>
            {
                var cmd = new Cmd4EntryAccess();
                cmd.setCardNo("12345678");
                cmd.setActionDateTime("2024-01-31 23:59:58");
                cmd.setOL("1");
                cmd.setRL("2");
                cmd.setPK("300");
                cmd.send2Divce();
            })[0];
            // Twelve 0xFF bytes precede the card number, which follows as plain ASCII at offset
            // 43.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 12), At(f, 31, 12));
            Assert.Equal(Encoding.ASCII.GetBytes("12345678"), At(f, 43, 8));
            // The action time is six plain binary bytes: two-digit year, month, day, hour, minute,
            // second. This differs from the digit packing the time command uses.
            Assert.Equal(new byte[] { 24, 1, 31, 23, 59, 58 }, At(f, 53, 6));
            // OL and RL each take one byte followed by a zero. Only the low byte of PK "300" is
            // checked here: 300 & 0xFF = 44.
            Assert.Equal(new byte[] { 1, 0, 2, 0, 300 & 0xFF }, At(f, 86, 5));
        }

        [Fact]
        public void DeviceSearchesForIPBoxes()
        {
            // search_IPbox needs no setup; its single frame starts with 'C' rather than the 'N' of
            // the time command.
            byte[] f = Frames(41488, 1, () => new Cmd4Device().search_IPbox())[0];
            Assert.Equal((byte)'C', f[0]);
            Assert.Equal(0x08, f[5]);
            Assert.Equal(new byte[8], At(f, 14, 8));
            Assert.Equal(new byte[] { 0x0D, 0x01 }, At(f, 27, 2));
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 12), At(f, 31, 12));
        }

        [Fact]
        public void AddrStudyScansThreeKindsOfIPBox()
        {
            // IPBoxScan sends one frame per IP-box kind. Frame i carries 10 + i both in the
            // address 1.(10+i).1.1 at offset 22 and after the A0 00 command at offset 27. It is
            // followed by 29 zero bytes.
            List<byte[]> frames = Frames(40960, 3, () => new Cmd4AddrStudy().IPBoxScan());
            for (int i = 0; i < 3; i++)
            {
                byte[] f = frames[i];
                Assert.Equal(new byte[] { 0x08 }, At(f, 5, 1));
                Assert.Equal(new byte[] { 1, (byte)(10 + i), 1, 1 }, At(f, 22, 4));
                Assert.Equal(new byte[] { 0xA0, 0x00, (byte)(10 + i), 1, 1 }, At(f, 27, 5));
                Assert.Equal(new byte[29], At(f, 32, 29));
            }
        }

        [Fact]
        public void FiletransferResendsALostPacketAndTheFileArrivesWhole()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // 200 bytes at up to 53 bytes per packet need four packets, since 3 × 53 = 159 is
            // short of 200.
            byte[] data = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();   // 4 packets of up to 53 bytes
            File.WriteAllBytes(file, data);
            File.WriteAllText(Path.Combine(Env.StubLogDir, "devices.lose"), "2");
            var cmd = new Cmd4Filetransfer();
            cmd.setFileName(file);
            // The assert runs inside act, so send's own result is checked before the frames are
            // collected.
            List<byte[]> packets = Frames(41217, 10, () => Assert.True(cmd.send()));
            // Four frames carry 2 at offset 36, matching the four packets the file needs.
            Assert.Equal(4, packets.Count(p => p[36] == 2));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(DeviceStore, Path.GetFileName(file))));
        }

        [Fact]
        public void FileReceiverFetchesAFileFromTheDeviceWhole()
        {
            string name = Path.GetRandomFileName();
            byte[] data = Enumerable.Range(0, 300).Select(i => (byte)(i * 13)).ToArray();   // 6 packets
            Directory.CreateDirectory(DeviceStore);
            File.WriteAllBytes(Path.Combine(DeviceStore, name), data);
            // Packet 3 of the six is dropped, and receive must still rebuild the whole file.
            File.WriteAllText(Path.Combine(Env.StubLogDir, "devices.lose"), "3");
            string file = Path.Combine(Path.GetTempPath(), name);
            var cmd = new Cmd4FileReceiver();
            cmd.setFileName(file);
            Assert.True(cmd.receive());
            Assert.Equal(data, File.ReadAllBytes(file));
        }

        [Fact]
        public void IniFileWritesAndReadsValues()
        {
            var ini = new IniFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            ini.IniWriteValue("Device", "Name", "門口");
            ini.IniWriteValue("Other", "Name", "x");
            // Writing the same key twice keeps the last value, and the same key name in another
            // section doesn't interfere. A missing key reads as the empty string.
            ini.IniWriteValue("Device", "Name", "大門");
            Assert.Equal("大門", ini.IniReadValue("Device", "Name"));
            Assert.Equal("", ini.IniReadValue("Device", "Missing"));
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void ParameterTextIsBig5OrGB2312ByLanguage()
        {
            // An empty language encodes text in Big5 and "zh_CN" in GB2312. Both runs use the same
            // port, and each reads only the frame logged after its own start.
            foreach (var lang in new[] { "", "zh_CN" })
            {
                byte[] f = Frames(0xA200, 1, () =>
                {
                    var cmd = new Cmd4Parameter();
                    cmd.setLanguage(lang);
                    cmd.setData_Cmd("00");
                    cmd.setData_Addr("65535");
                    cmd.setData_Val("門禁");
                    cmd.send();
                })[0];
                // Address "65535" gives FF FF. The text value fills a 30-byte field at offset 35:
                // the 4 encoded bytes, then 26 zeros.
                Assert.Equal(new byte[] { 0xFF, 0xFF }, At(f, 33, 2));
                Assert.Equal((lang == "zh_CN" ? GB : Big5).GetBytes("門禁").Concat(new byte[26]), At(f, 35, 30));
            }
        }

        [Fact]
        public void ParameterTimeCommandTakesItsOwnBranch()
        {
            byte[] f = Frames(0xA200, 1, () =>
            {
                var cmd = new Cmd4Parameter();
                cmd.setData_Cmd("05");
                cmd.setSubData_Len(2);
                cmd.setData_Val("12:30:00");
                cmd.send();
            })[0];
            // Command "05" with a clock value leaves the 30-byte text field all zero, unlike the
            // text commands.
            Assert.Equal(new byte[30], At(f, 35, 30));
        }

        [Fact]
        public void MessageLineOfThirtyCharactersFillsTwoDisplayLines()
        {
            byte[] f = Frames(41729, 1, () =>
            {
                var cmd = new Cmd4Message();
                cmd.setLanguage("zh_CN");
                cmd.setContent(new string('一', 30));
                cmd.send();
            })[0];
            // Thirty wide characters are more than one 15-character line, so the single content
            // line becomes two display lines with no title: 32 + 60 + 4 = 96 bytes.
            Assert.Equal(2, f[26]);
            Assert.Equal(32 + 30 * 2 + 2 * 2, f.Length);
        }

        [Fact]
        public void MessageOutsideZhCNGoesThroughConvertT2S()
        {
            byte[] f = Frames(41729, 1, () =>
            {
                var cmd = new Cmd4Message();
                cmd.setLanguage("zh_TW");
                cmd.setContent("請儲水");
                cmd.send();
            })[0];
            // With "zh_TW" the content goes through ConvertT2S, so the bytes at offset 32 are that
            // conversion's GB2312 output rather than Big5.
            Assert.Equal(new byte[] { 0xC7, 0xEB, 0xB4, 0xA2, 0xCB, 0xAE }, At(f, 32, 6));
        }

        [Fact]
        public void ConvertT2SGivesTheSimplifiedCharactersInGB2312()
        {
            // ConvertT2S takes a string and returns GB2312 bytes; plain spaces pass through
            // unchanged.
            Assert.Equal(GB.GetBytes("建构性 请储水 大楼"), new utility().ConvertT2S("建構性 請儲水 大樓"));
            // 佔 (Big5 A6 FB) is not in GB2312: one space, and its trail byte goes with it.
            Assert.Equal(GB.GetBytes("大").Concat(new byte[] { 32, 0 }), new utility().ConvertT2S("大佔"));
            // The output always keeps the input's byte length. Mapped characters are packed first,
            // and the byte given up by the unmapped character ends up as a trailing zero, wherever
            // that character stood.
            Assert.Equal(new byte[] { 32 }.Concat(GB.GetBytes("大")).Concat(new byte[1]), new utility().ConvertT2S("佔大"));
        }

        [Fact]
        public void ConvertS2TGivesTheTraditionalCharactersInBig5()
        {
            // ConvertS2T goes the other way: GB2312 bytes in, Big5 bytes out.
            Assert.Equal(Big5.GetBytes("這個電梯"), new utility().ConvertS2T(GB.GetBytes("这个电梯")));
            byte[] simplified = GB.GetBytes("中文").Concat(new byte[] { 0x01, (byte)'A', (byte)'x', 0x80 }).Concat(GB.GetBytes("仫")).ToArray();
            byte[] expected = Big5.GetBytes("中文Ａx ").Concat(new byte[] { 0xA1, 0x40 }).ToArray();   // no 仫 in Big5: a Big5 space
            // The pair 0x01 'A' comes out as a full-width Ａ and 'x' stays as it is. The lone 0x80
            // becomes an ASCII space, and 仫 becomes the Big5 full-width space A1 40. The output
            // again keeps the input's 10-byte length.
            Assert.Equal(expected, new utility().ConvertS2T(simplified));
        }

        [Fact]
        public void JsonSendWaitsForTheAnswerOnlyWhenAsked()
        {
            var device = new Cmd4Device();
            device.setWait(true);
            // With waiting on, send reports the answer to the request: a complete OpenDoor message
            // gives true, and a truncated one false.
            Assert.True(device.send("{\"Type\":\"OpenDoor\",\"Content\":{\"ReaderID\":\"010001********001\"}}"));
            Assert.False(device.send("{\"Type\":\"OpenDoor\""));
            device.setWait(false);
            // With waiting off, send returns true even for text that isn't JSON, since no answer
            // is awaited.
            Assert.True(device.send("not json"));
            var access = new Cmd4EntryAccess();
            access.setWait(true);
            // On Cmd4EntryAccess, a message with no Type gives false.
            Assert.False(access.send("{\"Content\":{}}"));
        }

        [Fact]
        public void DoSendAndDoReceiveAskTheSocketService()
        {
            // The file name starts with non-ASCII characters, so the path must pass through the
            // service request intact.
            string file = Path.Combine(Path.GetTempPath(), "門禁" + Path.GetRandomFileName());
            var send = new Cmd4Filetransfer();
            send.setFileName(file);
            // doSend asks the socket service and returns its verdict, so it fails while the file
            // is missing and succeeds once it exists.
            Assert.False(send.doSend());   // the service has no such file to send
            File.WriteAllText(file, "x");
            Assert.True(send.doSend());
            // The service log must show a FileSend request with this fixed ReaderID that names the
            // path.
            Assert.NotNull(Env.WaitForLog("device_socket", l => l.StartsWith("OK\t{\"Type\":\"FileSend\",\"Content\":{\"ReaderID\":\"000000********000\"") && l.Contains(file)));
            var receive = new Cmd4FileReceiver();
            receive.setFileName(file);
            Assert.True(receive.doReceive());
        }

        [Fact]
        public void RefusedConnectionThrowsAndConnectServiceSaysSo()
        {
            // The default service port answers. A port with no listener makes ConnectService
            // return false, while send and doSend let the SocketException escape.
            Assert.True(new CmdInit().ConnectService());
            int port = ClosedPort();
            Assert.False(new CmdInit { WS_Port = port }.ConnectService());
            Assert.Throws<SocketException>(() => new Cmd4Device("127.0.0.1", port).send("{}"));
            Assert.Throws<SocketException>(() => new Cmd4Filetransfer { WS_Port = port }.doSend());
        }

        [Fact]
        public void HexHelpersOnOddLengthAndBoundaryInput()
        {
            var cmd = new CmdInit();
            // Odd-length input is padded with a zero nibble on the right, so "123" gives 12 30.
            // Hex digits are read in either case, and empty input gives an empty array.
            Assert.Equal(new byte[] { 0x12, 0x30 }, cmd.HexStr2HexByte("123"));
            Assert.Equal(new byte[] { 0x00, 0xFF, 0xAB }, cmd.HexStr2HexByte("00ffAb"));
            Assert.Equal(new byte[0], cmd.HexStr2HexByte(""));
            // The output uses uppercase letters and always two digits per byte.
            Assert.Equal("00050AFF", cmd.HexByte2HexStr(new byte[] { 0x00, 0x05, 0x0A, 0xFF }));
            byte[] b = { 0xFF, 0x7F, 0xFF, 0xFF, 0xFF };
            // The two indexes are inclusive and the bytes are read big-endian. (b, 0, 0) reads FF
            // alone, giving 255, and (b, 1, 4) reads 7F FF FF FF, giving int.MaxValue.
            Assert.Equal(0xFF, cmd.HexData2Int(b, 0, 0));
            Assert.Equal(int.MaxValue, cmd.HexData2Int(b, 1, 4));
        }
    }
}
