/*
 * Builds and sends command frames to devices over UDP, and forwards JSON text to a local socket
 * service over TCP. The frame methods fill the 92-byte SendData buffer inherited from CmdInit
 * through its setters, then send it either by broadcast through cmdSend or to one IP. SendData
 * persists across calls, so any field a method does not set keeps its earlier value; search_IPbox
 * fills a full header that the other two frame methods reuse. send is separate from the frame and
 * depends only on setWait and the constructor's address.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace IxriRa.CMS.Cmd
{
    public class Cmd4Device:CmdInit
    {
        /// <summary>
        /// With the default false, send reports success as soon as the text is written, without
        /// reading any reply.
        /// </summary>
        private bool isWait = false;
        private utility util = new utility();
        private string Language = "";
        public Cmd4Device() { }
        /// <summary>
        /// The address and port given here are where send connects; the parameterless constructor
        /// keeps the CmdInit defaults.
        /// </summary>
        public Cmd4Device(string IP,int PORT)
        {
            WS_IP = IP;
            WS_Port = PORT;
        }
        public bool send(string JsonCmd)
        {
            // Connection and write errors happen before the try and reach the caller as
            // exceptions; only failures while reading the reply become false.
            bool ret=false;
            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Connect(new IPEndPoint(IPAddress.Parse(WS_IP), WS_Port));
            sck.Send(Encoding.ASCII.GetBytes(JsonCmd));
            byte[] buffer = new byte[1024];
            int len = 0;
            try
            {
                if (isWait == true)
                {
                    // One Receive of up to 1024 bytes is compared as a whole, so a reply split
                    // across reads or with extra characters such as a trailing newline gives
                    // false.
                    len = sck.Receive(buffer);
                    byte[] buffer1 = new byte[len];
                    Array.Copy(buffer, 0, buffer1, 0, len);
                    string ReceiveData = System.Text.Encoding.Default.GetString(buffer1);
                    if (ReceiveData == "OK")
                        ret = true;
                    else
                        ret = false;
                }
                else
                    ret = true;
                sck.Close();
            }
            catch(Exception e)
            {
                string msg = e.Message;
                ret = false;
            }
            return ret;
        }
        public void setWait(bool inWait)
        {
            isWait = inWait;
        }
        public void setCardNo(string CardNo)
        {
            try
            {
                // Text is copied unpadded from offset 43, so a shorter number leaves bytes of an
                // earlier longer one in place; a number running past the 92-byte frame makes the
                // copy throw before writing, which is caught, leaving SendData unchanged.
                byte[] byteCode = System.Text.Encoding.Default.GetBytes(CardNo);
                Array.Copy(byteCode, 0, SendData, 43, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        /// <summary>
        /// Same as the EntryAccess send, but it sets ACK to "C" instead of "N" and does not reset
        /// MAC type or the IDs.
        /// </summary>
        public void send2Divce()
        {
            setACK("C");//本次通信是否需要响应
            setSerialNo("0000");//远程指令流水号
            setData_Len(30);

            //Get LocalMac IP Address
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface fNetwork in fNetworkInterfaces)
            {
                // Only Ethernet adapters count; with several, the last one listed wins, and a
                // 6-byte MAC lands right-aligned at frame offsets 8-13.
                if (fNetwork.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    byte[] mac=fNetwork.GetPhysicalAddress().GetAddressBytes();
                    Array.Copy(mac, 0, this.SrcMac_ID, 8-mac.Length, mac.Length);
                    setSrcMac_ID(this.SrcMac_ID);
                }
            }

            // 41488 is 0xA210; cmdSend sends to this port at the configured broadcast address.
            port = 41488;//固定写死
            // Twelve 0xFF bytes fill offsets 31-42, overwriting any data command or address set
            // earlier.
            byte[] Data_Val = HexStr2HexByte("FFFFFFFFFFFFFFFFFFFFFFFF");
            Array.Copy(Data_Val, 0, SendData, 31, Data_Val.Length);
            // Bytes 0-89 are printed in hex without leading zeros, so 0x05 shows as 5.
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);
        }
        //搜寻IP-BOX
        public void search_IPbox()
        {
            setACK("C");//本次通信是否需要响应
            setSerialNo("0000");//远程指令流水号
            // This must run before setDestMac_ID, because that method branches on MacType[0].
            setMacType("08");//04为Modem,08为Ethernet
            // MachType and MachSubType are parsed as decimal while SrcMtype is parsed as hex; for
            // these small values, such as "1", both give the same byte.
            setMachType("00");//机种编码
            setMachSubType("0");//机种的下一级编码
            setSrcMtype("1");//本机类型
            setDestMtype("00");//远方终点目的类型
            setDestSubID("0");//远方终点目的次ID
            setSrcSubID("1");//本机次ID
            // Written big-endian at offsets 27-28 as bytes 0D 01.
            setCmd("0D01");
            // With MacType 0x08, each '*' becomes 0x00, giving an all-zero destination.
            setDestMac_ID("********");
            setData_Len(30);//固定写死
            //Get LocalMac IP Address
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface fNetwork in fNetworkInterfaces)
            {
                if (fNetwork.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    byte[] mac = fNetwork.GetPhysicalAddress().GetAddressBytes();
                    Array.Copy(mac, 0, this.SrcMac_ID, 8 - mac.Length, mac.Length);
                    setSrcMac_ID(this.SrcMac_ID);
                }
            }
            port = 41488;//固定写死
            byte[] Data_Val = HexStr2HexByte("FFFFFFFFFFFFFFFFFFFFFFFF");
            Array.Copy(Data_Val, 0, SendData, 31, Data_Val.Length);
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);
        }

        /// <summary>
        /// Sends the current frame straight to one IP on port 41488 instead of broadcasting; the
        /// header fields come from earlier calls.
        /// </summary>
        public void search_DeviceFromIPbox(string IP)
        {
            try
            {
                setACK("C");//本次通信是否需要响应
                setData_Len(30);//固定写死
                //Get LocalMac IP Address
                NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface fNetwork in fNetworkInterfaces)
                {
                    if (fNetwork.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        byte[] mac = fNetwork.GetPhysicalAddress().GetAddressBytes();
                        Array.Copy(mac, 0, this.SrcMac_ID, 8 - mac.Length, mac.Length);
                        setSrcMac_ID(this.SrcMac_ID);
                    }
                }
                port = 41488;//固定写死
                byte[] Data_Val = HexStr2HexByte("FFFFFFFFFFFFFFFFFFFFFFFF");
                Array.Copy(Data_Val, 0, SendData, 31, Data_Val.Length);
                printHexData("SendData=", SendData, 0, 90);
                // A malformed IP makes IPAddress.Parse throw; the catch below swallows it, so
                // nothing is sent and the caller is not told.
                IPEndPoint clientEndPoint = new IPEndPoint(IPAddress.Parse(IP), port);
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                //1. fix for  IN *.*.*.255 can't Broadcast
                clientSocket.EnableBroadcast = true;
                //2. Tell OS,I enable Broadcast
                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                clientSocket.SendTo(SendData, clientEndPoint);
                clientSocket.Close();
            }
            catch (Exception e) 
            {
                string msg = e.Message;
            }
        }
    }
}
