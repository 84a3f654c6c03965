/*
 * Sends the local file FileName to a device over UDP. doSend only posts a JSON FileSend request to
 * WS_IP:WS_Port over TCP and checks for an OK reply. send does the transfer: an A100 header on
 * port 41216 with the file number, package count, length and name, then rounds of sendData and
 * getLostRequest until a round reports no missing packages. sendData sends A101 packages of up to
 * 53 bytes on port 41217. getLostRequest sends an A102 query on port 41218 and reads the answers
 * on port 45317.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

using System.Web;
using System.Web.Security;

using System.Web.Script.Serialization;
using System.Collections;
using System.Threading;


namespace IxriRa.CMS.Cmd
{
    public class Cmd4Filetransfer : CmdInit
    {
        StreamWriter WS_sw = null;
        public Cmd4Filetransfer()
        { }
       public Cmd4Filetransfer(StreamWriter sw)
        {
            WS_sw = sw;
        }


        /// <summary>
        /// Static and incremented once per send, then copied into FileNo, which send increments
        /// again. The first transfer in a process therefore sends file number 2.
        /// </summary>
        private static int sFileNo = 0;
        FileStream myFile;

        public void setFileName(string FileName)
        {
            try
            {
                this.FileName = FileName;
            }
            catch (Exception ee)
            {
                string ErrMsg = ee.Message;
            }
        }
        utility util = new utility();
        /// <summary>
        /// Created and bound to port 45317 by the first getLostRequest call, then shared by all
        /// instances.
        /// </summary>
        private static Socket Client;
        int FileNo = 0;
        /// <summary>
        /// Per instance and post-incremented, so the first datagram from a new instance carries
        /// serial 0.
        /// </summary>
        int SerialNo = 0;
        string FileName = "";
        int READ_SIZE = 53;

        private bool isWait = true;
        int testcount = 0;
        class CmdContent
        {
            public string ReaderID = "";
            public string FileLocation = "";
        }
        class CmdList
        {
            public string Type = "";
            public CmdContent Content = new CmdContent();
        }
        /// <summary>
        /// Sends the same request as doReceive in the receiver, with Type FileSend. Connection
        /// errors happen outside the try and reach the caller, and the single reply read must be
        /// exactly OK.
        /// </summary>
        public bool doSend()
        {
            string cmdstr = "";
            string strMachType = util.fillFrontzero(string.Format("{0:d}", MachType[0]), 3);
            string strMachSubType = util.fillFrontzero(string.Format("{0:d}", MachSubType[0]), 3);

            string strMacID = "";
            for (int k = 0; k < DestMac_ID.Length; k++)
            {
                if (DestMac_ID[k] == 0x0)
                    strMacID += "*";
                else
                    strMacID += Encoding.Default.GetString(DestMac_ID, k, 1);
            }
            util.fillFrontzero(strMacID, 8);

            string strMachSubID = util.fillFrontzero(string.Format("{0:d}", DestSubID[0]), 3);
            cmdstr = strMachType + strMachSubType + strMacID + strMachSubID;

            CmdList cmdlist = new CmdList();
            cmdlist.Type = "FileSend";
            cmdlist.Content.ReaderID = cmdstr;
            cmdlist.Content.FileLocation = FileName;
            JavaScriptSerializer cmdjson = new JavaScriptSerializer();
            string cmdvalue = cmdjson.Serialize(cmdlist);


            bool ret = false;

            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            sck.Connect(new IPEndPoint(IPAddress.Parse(WS_IP), WS_Port));
            sck.Send(System.Text.Encoding.Default.GetBytes(cmdvalue));

            Byte[] ByteBuf = new Byte[1024];
            int CommCount = 0;
            try
            {

                if (isWait)
                {
                    CommCount = sck.Receive(ByteBuf);
                    byte[] ByteBufValue = new byte[CommCount];
                    Array.Copy(ByteBuf, 0, ByteBufValue, 0, CommCount);
                    string strReturn = Encoding.Default.GetString(ByteBufValue);

                    if (strReturn == "OK")
                        ret = true;
                    else
                        ret = false;
                }
                else
                    ret = true;
                sck.Close();
            }
            catch (Exception er)
            {
                string ErrMsg = er.Message;
                ret = false;
            }


            return ret;
        }
       public bool send()
       {
           bool ret = false;
           try
           {

               sFileNo++;
               FileNo = sFileNo;

               setHeader();
               setData_Len(64);

               FileInfo worker = new FileInfo(FileName);
               string filename = worker.Name;

               // The file is opened here only to read its length; sendData reopens it for every
               // round.
               myFile = File.Open(FileName, FileMode.Open, FileAccess.Read);
               long filelength = myFile.Length;
               myFile.Close();

               port = 41216;														//送至 port 41216
               setCmd("A100");
               setSerialNo(util.fillFrontzero((SerialNo++).ToString(), 4));
               byte[] abyte = new byte[59];
               Array.Copy(abyte, 0, SendData, 33, abyte.Length);
               //file number 2 byte
               FileNo++;
               byte[] b_FileNo = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", FileNo), 4));
               Array.Copy(b_FileNo, 0, SendData, 31, b_FileNo.Length);

               // A 120-byte file gives ceil(120/53) = 3 packages. Convert.ToInt32 throws
               // OverflowException for files over int.MaxValue bytes, and the catch turns that
               // into false.
               int total_Package = Convert.ToInt32(Math.Ceiling((double)filelength / (double)READ_SIZE));
               byte[] p_total_Package = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", total_Package), 8));

               // Header layout: file number at 31-32, package count at 33-36, file length at
               // 37-40, and the file name from byte 41 in the system default encoding.
               Array.Copy(p_total_Package, 0, SendData, 33, p_total_Package.Length);
               byte[] p_filelength = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", Convert.ToInt32(filelength)), 8));

               Array.Copy(p_filelength, 0, SendData, 37, p_filelength.Length);

               byte[] b_filename = System.Text.Encoding.Default.GetBytes(filename);
               Array.Copy(b_filename, 0, SendData, 41, b_filename.Length);	


               cmdSend(SendData);
               Thread.Sleep(100);
               cmdSend(SendData);
               Thread.Sleep(300);
               if (WS_sw != null) WS_sw.WriteLine("Cmd4Filetransfer send start2");
               //======================
               Hashtable tmpHash = new Hashtable();
               
               lock (this)
               {
                   // The first round passes an empty table, which sendData treats as "send
                   // everything". Later rounds resend only the numbers returned by getLostRequest.
                   // There is no round limit: the loop ends only when a query comes back empty or
                   // getLostRequest throws.
                   do
                   {
                       testcount++;
                       sendData(tmpHash);
                       Thread.Sleep(500);
                       tmpHash = getLostRequest();
                       ret = true;
                   }
                   while (tmpHash.Count != 0);


               }

           }
           catch (Exception ee)
           {
               string ErrMsg = ee.Message;
               ret = false;
               if (WS_sw != null) WS_sw.WriteLine("Cmd4Filetransfer send:{0}", ee.Message);
           }
           return ret;
       }
       void sendData(Hashtable ht_LostList)
       {
           int datanumber = 0;

            port = 41217;
            setCmd("A101");
           myFile = File.Open(FileName, FileMode.Open, FileAccess.Read);

           byte[] tmpdata;
           byte[] bytedatanumber = new byte[4];
           byte[] bytedatalength = new byte[1];

           BinaryReader myreader = new BinaryReader(myFile); 
           do
           {
               // Reads the file in order in 53-byte chunks numbered from 1. Only the last chunk
               // may be shorter; a 120-byte file gives 53, 53 and 14.
               tmpdata = myreader.ReadBytes(READ_SIZE);
               if (tmpdata.Length > 0)
               {
                   datanumber++;

                   if (ht_LostList.Count == 0 || ht_LostList.Contains(datanumber))
                   {

                       // Data_Val is copied first. The package number then overwrites bytes 33-36,
                       // the length goes in byte 37 and the chunk starts at byte 38, the same
                       // layout receive_data in Cmd4FileReceiver parses.
                       Array.Copy(Data_Val, 0, SendData, 33, Data_Val.Length);			//移動 Data_Val 128bytes至 SendData 33後,長度36=4+INT(128/4)

                       bytedatanumber = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", datanumber), 8));

                       Array.Copy(bytedatanumber, 0, SendData, 33, bytedatanumber.Length);

                       setSerialNo(util.fillFrontzero((SerialNo++).ToString(), 4));

                       bytedatalength = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", tmpdata.Length), 2));
                       Array.Copy(bytedatalength, 0, SendData, 37, bytedatalength.Length);
                       Array.Copy(tmpdata, 0, SendData, 38, tmpdata.Length);
                       // Every package is sent twice, 100 ms apart, with a 200 ms pause after. A
                       // full round of n packages therefore takes at least n times 300 ms.
                       cmdSend(SendData);
                       Thread.Sleep(100);
                       cmdSend(SendData);
                       Thread.Sleep(200);
                   }
               }

           } while (tmpdata.Length > 0);

           myreader.Close();
           myFile.Close();
       }
       Hashtable getLostRequest()
       {
           Hashtable ht_LostRequest = new Hashtable();
           try
           {
                port = 41218;
                setCmd("A102");

                setSerialNo(util.fillFrontzero((SerialNo++).ToString(), 4));
                Array.Copy(Data_Val, 0, SendData, 33, Data_Val.Length);			//移動 Data_Val 128bytes至 SendData 33後,長度36=4+INT(128/4)


               lock (this)
               {
                   int listenPort = 45317;
                   if (Client == null)
                       //create udp connection
                       Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                   var ipep = new IPEndPoint(IPAddress.Any, listenPort); // 本機上任意通訊端
                   //送出buffer必須加上此段程式碼
                   if (!Client.IsBound)
                       Client.Bind(ipep); //進行 Bind

                   // The query is sent twice, 300 ms apart, only after the socket is bound, so
                   // answers that arrive at once are held until ReceiveFrom reads them.
                   Client.ReceiveTimeout = 200;
                   cmdSend(SendData);
                   Thread.Sleep(300);
                   cmdSend(SendData);
                   Thread.Sleep(300);

                   EndPoint senderRemote = ipep;

                   int bytesRead = 0;
                   byte[] ByteBuf = new Byte[1024];

                   DateTime sleepTime = DateTime.Now;//用來計算TIME OUT
                   // The deadline is never moved, so this always listens for the full 5 s and
                   // collects lost numbers from every answer that arrives. Each ReceiveFrom times
                   // out after 200 ms, and the catch just loops.
                   while (true)
                   {

                       try
                       {
                           TimeSpan timespan = DateTime.Now.Subtract(sleepTime);//用來計算TIME OUT
                           if (timespan.TotalSeconds > 5)
                           {
                               break;
                           }


                           bytesRead = Client.ReceiveFrom(ByteBuf, ref senderRemote);
                           byte[] tmpB = new byte[bytesRead];
                           Array.Copy(ByteBuf, 0, tmpB, 0, bytesRead);	//將有效長度之陣例取出

                           int currentFileNo = HexData2Int(tmpB, 31, 32);
                           int datacount = HexData2Int(tmpB, 33, 33);

                           // Answers hold a count byte at 33 and that many four-byte package
                           // numbers from 34. A number already collected makes Hashtable.Add
                           // throw, which drops the rest of that answer's list.
                           for (int i = 0; i < datacount; i++)
                           {
                               ht_LostRequest.Add(HexData2Int(tmpB, 34 + i * 4, 37 + i * 4), HexData2Int(tmpB, 34 + i * 4, 37 + i * 4));
                           }

                       }
                       catch (Exception er)
                       {
                           string ErrMsg = er.ToString();
                       }


                   }
               }

              

           }
           catch (Exception er)
           {
               string ErrMsg = er.ToString();
               // Rethrown so that send reports false instead of taking an empty table as success.
               throw;
           }
           return ht_LostRequest;
       }
       
    }
}
