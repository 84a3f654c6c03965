/*
 * Holds the 92-byte command frame shared by the command classes, together with the helpers that
 * fill and send it. Each set method parses its argument as text bytes, decimal or hexadecimal,
 * stores it in a matching field and copies it to a fixed offset of SendData: ACK 0, serial 1–4,
 * MacType 5, source MAC 6–13, destination MAC 14–21, types and sub-IDs 22–25, length 26, command
 * 27–28, machine type 29–30 and Data_Cmd 31. Nothing clears SendData between calls, so bytes
 * persist from earlier setters and sends on the same instance. Subclasses set port, then call
 * setHeader and cmdSend to broadcast the frame over UDP; ConnectService probes the TCP service at
 * WS_IP:WS_Port.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Configuration;
using System.Web.Configuration;
using System.Net.NetworkInformation;
using System.Web;

namespace IxriRa.CMS.Cmd
{
    public class CmdInit
    {
        /// <summary>
        /// UDP destination port read by cmdSend; subclasses set it before sending.
        /// </summary>
        public int port;
        private Socket SckSPort;
        /// <summary>
        /// Offsets from 35 onward hold the command data written by the subclasses.
        /// </summary>
        public byte[] SendData =new byte[92];//远程指令
        public byte[] ACK=new byte[1];//本次通信是否需要响应
        public byte[] SerialNo =new byte[4];//远程指令流水号
        public byte[] MacType = new byte[1];//网络类型(0x08为Ethernet)
        public byte[] SrcMac_ID = new byte[8];//本机MAC ID
        public byte[] DestMac_ID=new byte[8];//远方终点目的MAC ID
        public byte[] SrcMtype = new byte[1];//本机类型(0x00为IP-BOX;0x01为监控办公室或监控终端;0x02为门禁办公室或监控终端)
        public byte[] DestMtype = new byte[1];//远方终点目的类型(0x00为IP-BOX)
        public byte[] SrcSubID = new byte[1];//本机次ID
        public byte[] DestSubID=new byte[1];//远方终点目的次ID
        public byte[] Data_Len = new byte[1];//遥控动作参数长度
        public byte[] Port = new byte[2];//指令类型(简易控制:0xA400;IPbox监控UI相关(即使用IPbox搜寻功能):0x0D01)
        public byte[] MachType = new byte[1];//机种编码(0x00为通用机种)
        public byte[] MachSubType = new byte[1];//机种的下一级编码(机种: 门禁机=0x0A)
        public byte[] Data_Cmd = new byte[1];//遥控动作参数连续类型
        public byte[] SubData_Len = new byte[1];//遥控动作参数连续类型控制
        public byte[] Data_Addr = new byte[2];//Data_Val地址
        public byte[] Data_Val = new byte[20];//Data_Val实际数据参数内容
        private utility util = new utility();

        public string WS_IP = "127.0.0.1";//Web服务器IP
        public int WS_Port = 9998;//Socket服务器监听port
             
        
        public void setACK(string ACK)
        {
            // Uses the string's encoded bytes, so "N" writes one byte at 0, while a longer string
            // would run into the serial number at 1.
            this.ACK = System.Text.Encoding.Default.GetBytes(ACK);
            Array.Copy(this.ACK, 0, SendData, 0, this.ACK.Length);
        }
        public void setSerialNo(string SerialNo)
        {
            // With "0000", as setHeader passes, this writes four character '0' bytes at 1–4, not
            // zero bytes.
            this.SerialNo = System.Text.Encoding.Default.GetBytes(SerialNo);
            Array.Copy(this.SerialNo, 0, SendData, 1, this.SerialNo.Length);
        }
        public void setMacType(string MacType)
        {
            try
            {
                // The hex text is padded by fillFrontzero to two digits before parsing into the
                // byte at 5; setDestMac_ID reads this byte, so it must be set first.
                this.MacType = HexStr2HexByte(util.fillFrontzero(MacType,2));
                Array.Copy(this.MacType, 0, this.SendData, 5, this.MacType.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setSrcMac_ID(string SrcMac_ID)
        {
            this.SrcMac_ID = System.Text.Encoding.Default.GetBytes(SrcMac_ID);
            Array.Copy(this.SrcMac_ID, 0, this.SendData, 6, this.SrcMac_ID.Length);
        }
        public void setSrcMac_ID(byte[] SrcMac_ID)
        {
            // Copies the current SrcMac_ID field rather than the argument; setHeader fills that
            // field before calling this.
            Array.Copy(this.SrcMac_ID, 0, this.SendData, 6, this.SrcMac_ID.Length);
        }
        public void setDestMac_ID(string DestMac_ID)
        {
            this.DestMac_ID = System.Text.Encoding.Default.GetBytes(DestMac_ID);
            // MacType 0x00, which is also the value before setMacType runs, means the text is
            // hexadecimal, so "001122334455" gives six bytes at 14–19. Otherwise the text bytes
            // are used as they are, with each '*' turned into 0x00.
            if (MacType[0] == 0x00)
            {//以太网
                this.DestMac_ID = HexStr2HexByte(DestMac_ID);
            }
            else
            {
                for (int i = 0; i < this.DestMac_ID.Length; i++)
                {
                    if (this.DestMac_ID[i] == 0x2A) this.DestMac_ID[i] = 0x00;
                }
            }
            Array.Copy(this.DestMac_ID, 0, this.SendData, 14, this.DestMac_ID.Length); 
        }
        public void setSrcMtype(string SrcMtype)
        {
            try
            {
                this.SrcMtype = HexStr2HexByte(util.fillFrontzero(SrcMtype,2));
                Array.Copy(this.SrcMtype, 0, this.SendData, 22, this.SrcMtype.Length); 
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setDestMtype(string DestMtype)
        {
            try
            {
                // Decimal text cut to its low byte; parse errors are caught and leave the offset
                // unchanged, the same as in setSrcSubID and setDestSubID.
                this.DestMtype[0] = (byte)Convert.ToInt16(DestMtype);
                Array.Copy(this.DestMtype, 0, this.SendData, 23, this.DestMtype.Length); 
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setSrcSubID(string SrcSubID)
        {
            try
            {
                this.SrcSubID[0] = (byte)Convert.ToInt16(SrcSubID);
                Array.Copy(this.SrcSubID, 0, this.SendData, 24, this.SrcSubID.Length); 
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setDestSubID(string DestSubID)
        {
            try
            {
                this.DestSubID[0] = (byte)Convert.ToInt16(DestSubID);
                Array.Copy(this.DestSubID, 0, this.SendData, 25, this.DestSubID.Length); 
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setData_Len(int Data_Len)
        {
            this.Data_Len[0] = (byte)Data_Len;
            Array.Copy(this.Data_Len, 0, this.SendData, 26, this.Data_Len.Length); 
        }
        public void setCmd(string Port)
        {
            // The hex command text becomes two bytes: "A200" gives 0xA2, 0x00 at 27–28.
            this.Port = HexStr2HexByte(Port); 
            Array.Copy(this.Port, 0, this.SendData, 27, this.Port.Length); 
        }
        public void setMachType(string MachType)
        {
            // Parsed as decimal, unlike setData_Cmd, and with no catch, so non-numeric text throws
            // to the caller; setMachSubType behaves the same way.
            this.MachType[0] = (byte)Convert.ToInt16(MachType);
            Array.Copy(this.MachType, 0, this.SendData, 29, this.MachType.Length);
        }
        public void setMachSubType(string MachSubType)
        {
            this.MachSubType[0] = (byte)Convert.ToInt16(MachSubType);
            Array.Copy(this.MachSubType, 0, this.SendData, 30, this.MachSubType.Length);
        }
        
        public void setData_Cmd(string Data_Cmd)
        {
            // Parsed as hexadecimal, so "01" gives 0x01 at 31; the subclasses test this byte to
            // choose how to encode the data.
            this.Data_Cmd = HexStr2HexByte(Data_Cmd);
            Array.Copy(this.Data_Cmd, 0, this.SendData, 31, this.Data_Cmd.Length); 
        }
        public void setData_Val(string Data_Val)
        {
            this.Data_Val.Initialize();
            // Only replaces the Data_Val field; callers copy it into SendData themselves, as
            // Cmd4Time does at 32.
            this.Data_Val = HexStr2HexByte(Data_Val);
        }

        public void setHeader()
        {
            setACK("N");
            setSerialNo("0000");
            // The length 30 matches the 30-byte data area at 35–64.
            setData_Len(30);
            //Get LocalMac IP Address
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface fNetwork in fNetworkInterfaces)
            {
                // Every Ethernet interface is visited and each overwrites SrcMac_ID, so the last
                // one listed wins; with none, the field keeps its previous bytes.
                if (fNetwork.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                   byte[] mac=fNetwork.GetPhysicalAddress().GetAddressBytes();
                   // Right-aligns the address in the 8-byte field: a 6-byte MAC fills field bytes
                   // 2–7, which is SendData 8–13, and leaves the first two bytes as they were.
                   Array.Copy(mac, 0, this.SrcMac_ID, 8-mac.Length, mac.Length);
                   setSrcMac_ID(this.SrcMac_ID);
                }
            }
        }

        public void cmdSend(byte[] inData)
        {
            try
            {
                string BroadcastIP = "255.255.255.255";
                try
                {
                    // ConfigurationManager is tried first. An empty or default value falls through
                    // to WebConfigurationManager, and if that is empty too, the global broadcast
                    // address is used.
                    BroadcastIP = System.Configuration.ConfigurationManager.AppSettings["BroadcastIP"];
                }
                catch (Exception e) { }
                if (string.IsNullOrEmpty(BroadcastIP) || BroadcastIP == "255.255.255.255")
                {
                    try
                    {
                        BroadcastIP = System.Web.Configuration.WebConfigurationManager.AppSettings["BroadcastIP"];
                    }
                    catch (Exception e) { }
                }
                if (string.IsNullOrEmpty(BroadcastIP)) BroadcastIP = "255.255.255.255";

                // IPAddress.Parse throws on a malformed configured address; that error and any
                // send error end in the outer catch, so the caller gets no signal of failure.
                IPEndPoint clientEndPoint = new IPEndPoint(IPAddress.Parse(BroadcastIP), port);
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                //1. fix for  IN *.*.*.255 can't Broadcast
                clientSocket.EnableBroadcast = true;
                //2. Tell OS,I enable Broadcast
                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast,true);
                clientSocket.SendTo(inData,clientEndPoint);  
                clientSocket.Close();
            }
            catch (Exception exp) { }
        }

        public byte[] HexStr2HexByte(string HexStr)
        {
            // Uppercases first so a–f parse like A–F. An odd length is padded with a trailing "0",
            // so "ABC" gives 0xAB, 0xC0 rather than 0x0A, 0xBC.
            HexStr = HexStr.ToUpper();
            if (HexStr.Length % 2 == 1) HexStr = HexStr + "0";
            byte[] strByte = System.Text.Encoding.Default.GetBytes(HexStr);
            byte[] bytmp = new byte[HexStr.Length / 2];

            for (int i = 0; i < strByte.Length / 2; i++)
            {
                //判断奇数位
                if (strByte[i * 2] >= 0x41)
                    bytmp[i] += (byte)(((strByte[i * 2] - 0x41) + 0x0a) << 4);
                else
                    bytmp[i] += (byte)((strByte[i * 2] - 0x30) << 4);
                //判断偶数位
                if (strByte[(i * 2) + 1] >= 0x41)
                    bytmp[i] += (byte)((strByte[(i * 2) + 1] - 0x41) + 0x0a);
                else
                    bytmp[i] += (byte)(strByte[(i * 2) + 1] - 0x30);
            }
            return bytmp;
        }
        public string HexByte2HexStr(byte[] HexByte)
        {
            string str = "";
            for (int i = 0; i < HexByte.Length; i++)
            {
                // Each byte is formatted as hexadecimal and padded by fillFrontzero to width 2
                // before being appended, so {0xA2} yields "A2".
                str += util.fillFrontzero(string.Format("{0:X}", HexByte[i]).ToUpper(), 2);
            }
            return str;
        }
        public void printHexData(string Title, byte[] inStrbyte, int start, int end)
        {
            Console.Write("{0}", Title);
            // Prints indices start to end minus one without padding, so 0x05 appears as "5".
            for (int i = start; i < end; i++)
            {
                String showStr = String.Format("{0:X}", inStrbyte[i]);
                Console.Write("{0}", showStr + " ");
            }
            Console.WriteLine();
        }
        public void Tran2HexData(byte[] inStrbyte, int start)
        {
            for (int i = 0; i < inStrbyte.Length; i++)
            {
                // (byte)(b - 0x100) in the default unchecked context yields b again, so both
                // branches copy the byte unchanged into SendData from start.
                if (inStrbyte[i] > 0x7F)
                    SendData[start + i] = (byte)(inStrbyte[i] - 0x100);
                else
                    SendData[start + i] = inStrbyte[i];
            }
            Console.WriteLine("");
        }
        public bool ConnectService()
        {
            try
            {
                // Opens a fresh TCP connection on each call, sends the probe text and closes it;
                // true means only that connecting and sending did not throw, since no reply is
                // read.
                SckSPort = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SckSPort.Connect(new IPEndPoint(IPAddress.Parse(WS_IP), WS_Port));
                bool IsConnected = SckSPort.Connected;
                SckSPort.Send(Encoding.ASCII.GetBytes("ARE YOU OK"));
                SckSPort.Close();
                return true;
            }
            catch (Exception eeee)
            {
                string msg= eeee.Message;
                return false;
            }
        }
        //byte[]转换成10进制数时用
        public int HexData2Int(byte[] inStrbyte, int start,int end)
        {
            int ret = 0;
            for (int i = start; i <= end; i++)
            {
                // Big-endian and inclusive of end: bytes 0x01, 0x2C read from 0 to 1 give 1*256 +
                // 44 = 300.
                ret += (int)(inStrbyte[i] * Math.Pow(0x100, (end - i)));
            }
            return ret;
        }
    }

}
