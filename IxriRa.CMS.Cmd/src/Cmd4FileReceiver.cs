/*
 * Receives a file from a device over UDP and writes it to FileName. doReceive only posts a JSON
 * FileReceive request to WS_IP:WS_Port over TCP and checks for an OK reply. receive drives the
 * transfer itself: reqFile sends an A110 request, receive_start waits on port 45312 for a header
 * with the package count and file length, and receive_data collects 53-byte packages from port
 * 45313 into b_filedata. send_lost then reports missing package numbers with A105, and this
 * repeats until nothing is missing or the retries run out. The two UDP sockets and the file and
 * serial counters are static and shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Web;
using System.Web.Security;
using System.Net.Sockets;

using System.Net;
using System.Web.Script.Serialization;
using System.Security.AccessControl;

using System.Threading;
namespace IxriRa.CMS.Cmd
{
    public class Cmd4FileReceiver: CmdInit
    {
         StreamWriter WS_sw = null;
        /// <summary>
        /// Binds the two static listening sockets only the first time any instance is built, and
        /// later instances reuse them. WS_sw is still null in this constructor, so a failure here
        /// is swallowed without a log line.
        /// </summary>
        public Cmd4FileReceiver()
       {
           try
           {
               int port = 45312;
               if (Client_0xB100 == null)
               {
                   //create udp connection
                   Client_0xB100 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                   var ipep = new IPEndPoint(IPAddress.Any, port); // 本機上任意通訊端
                   //送出buffer必須加上此段程式碼
                   if (!Client_0xB100.IsBound)
                       Client_0xB100.Bind(ipep); //進行 Bind
               }
               port = 45313;
               if (Client_0xB101 == null)
               {
                   //create udp connection
                   Client_0xB101 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                   var ipep = new IPEndPoint(IPAddress.Any, port); // 本機上任意通訊端
                   //送出buffer必須加上此段程式碼
                   if (!Client_0xB101.IsBound)
                       Client_0xB101.Bind(ipep); //進行 Bind
               }
           }
           catch (Exception e)
           {
               string ErrMsg = e.Message;
               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver create:{0}", ErrMsg);
           }
       }
         public Cmd4FileReceiver(StreamWriter sw)
        {
            // WS_sw is set before binding so that the catch below can log a failure.
            WS_sw = sw;
            try
            {
                int port = 45312;
                if (Client_0xB100 == null)
                {
                    //create udp connection
                    Client_0xB100 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    var ipep = new IPEndPoint(IPAddress.Any, port); // 本機上任意通訊端
                    //送出buffer必須加上此段程式碼
                    if (!Client_0xB100.IsBound)
                        Client_0xB100.Bind(ipep); //進行 Bind
                }
                port = 45313;
                if (Client_0xB101 == null)
                {
                    //create udp connection
                    Client_0xB101 = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    var ipep = new IPEndPoint(IPAddress.Any, port); // 本機上任意通訊端
                    //送出buffer必須加上此段程式碼
                    if (!Client_0xB101.IsBound)
                        Client_0xB101.Bind(ipep); //進行 Bind
                }
            }
            catch (Exception e)
            {
                string ErrMsg = e.Message;
                if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver create:{0}", ErrMsg);
            }
        }
        /// <summary>
        /// Static, so every instance reads from the same two bound ports: 0xB100 is read for file
        /// headers and 0xB101 for data packages.
        /// </summary>
        private static Socket Client_0xB100;
        private static Socket Client_0xB101;

        /// <summary>
        /// Incremented before each request in reqFile, so the first request made by the process
        /// sends file number 2.
        /// </summary>
        private static int iFileNo = 1;
        /// <summary>
        /// Post-incremented for every outgoing datagram and shared across instances, so the first
        /// one uses serial 1.
        /// </summary>
        private static int SerialNo = 1;
        FileStream myFile;

        private bool isWait = true;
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
        string FileNo = "";
        string FileName = "";
        int total_Package = 0;
        int file_Length = 0;
        /// <summary>
        /// Payload bytes per package. Package n lands at offset (n-1)*53 in b_filedata, so package
        /// 3 starts at 106, and a file of L bytes needs (L+52)/53 packages.
        /// </summary>
        int READ_SIZE = 53;

        int retry_count = 0;
        /// <summary>
        /// Replaced by a zero-filled buffer of file_Length bytes once a valid header arrives, so
        /// any package that never arrives stays as zeros.
        /// </summary>
        byte[] b_filedata = new byte[1];
       /// <summary>
       /// Holds the package numbers already stored. It is reset at the start of receive and kept
       /// across retry rounds, so each retry only has to fill the gaps. Hashtable.Add throws on a
       /// repeated number, and receive_data relies on that to drop duplicate packages.
       /// </summary>
       Hashtable ht_getList = new Hashtable();
       /// <summary>
       /// JavaScriptSerializer turns these public fields into a JSON object with Type and a nested
       /// Content holding ReaderID and FileLocation.
       /// </summary>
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
       public bool doReceive()
       {
           string cmdstr = "";
           // ReaderID joins, in this order, the decimal MachType, the decimal MachSubType, the
           // DestMac_ID bytes with every zero byte shown as '*', and the decimal DestSubID.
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
           cmdlist.Type = "FileReceive";
           cmdlist.Content.ReaderID = cmdstr;
           cmdlist.Content.FileLocation = FileName;
           JavaScriptSerializer cmdjson = new JavaScriptSerializer();
           string cmdvalue = cmdjson.Serialize(cmdlist);


           bool ret = false;

           // Connect and Send sit outside the try block, so a refused connection or a send error
           // reaches the caller instead of returning false.
           Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

           sck.Connect(new IPEndPoint(IPAddress.Parse(WS_IP), WS_Port));
           sck.Send(System.Text.Encoding.Default.GetBytes(cmdvalue));

           Byte[] ByteBuf = new Byte[1024];
           int CommCount = 0;
           try
           {

               // Only one Receive of up to 1024 bytes is read, and the reply must be exactly OK. A
               // reply such as OK followed by a newline, or one split over two TCP segments, gives
               // false.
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
           catch (Exception ee)
           {
               string ErrMsg = ee.Message;
               ret = false;
           }


           return ret;
       }
    void reqFile()
       {
           try
           {
               // Truncates FileName to an empty file first, so a transfer that fails leaves an
               // empty file rather than earlier content.
               setHeader();

               //建立檔案
               myFile = File.Create(FileName);
               myFile.Close();


               FileInfo worker = new FileInfo(FileName);
               string filename = worker.Name;

               port = 41232;
               setCmd("A110");
               setSerialNo(util.fillFrontzero((SerialNo++).ToString(), 4));
               // Zeroes 59 bytes from offset 33 (33 to 91), so no bytes from an earlier command
               // remain after the file name.
               byte[] abyte = new byte[59];
               Array.Copy(abyte, 0, SendData, 33, abyte.Length);
               //file number 2 byte
               iFileNo++;
               // iFileNo is sent in hexadecimal as the two-byte file number at offset 31. The file
               // name follows at offset 33 in the system default encoding.
               byte[] b_iFileNo = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", iFileNo), 4));
               Array.Copy(b_iFileNo, 0, SendData, 31, b_iFileNo.Length);

               byte[] b_filename = System.Text.Encoding.Default.GetBytes(filename);
               Array.Copy(b_filename, 0, SendData, 33, b_filename.Length);

               // The request is sent twice, 100 ms apart, and then 300 ms pass before receive
               // starts listening for the header.
               cmdSend(SendData);
               Thread.Sleep(100);
               cmdSend(SendData);
               Thread.Sleep(300);
           }
           catch (Exception ee)
           {
               string ErrMsg = ee.ToString();
               if (WS_sw != null)  WS_sw.WriteLine("Cmd4FileReceiver reqFile:{0}", ErrMsg);
           }
       }
       bool receive_start()
       {
           try
           {
               lock (this)
               {
                   // ipep only seeds senderRemote; ReceiveFrom overwrites it with the address of
                   // whoever sent the datagram.
                   IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 45312); // 本機上任意通訊端

                   // Each ReceiveFrom gives up after 200 ms with an exception that the inner catch
                   // logs, so the loop keeps checking the deadline. The deadline is never moved
                   // here, so the wait ends 2 s after the call however many bad datagrams arrive.
                   Client_0xB100.ReceiveTimeout = 200;

                   EndPoint senderRemote = ipep;

                   int bytesRead = 0;
                   byte[] ByteBuf = new Byte[1024];


                   DateTime sleepTime = DateTime.Now;//用來計算TIME OUT
                   while (true)
                   {

                       try
                       {
                           TimeSpan timespan = DateTime.Now.Subtract(sleepTime);//用來計算TIME OUT
                           if (timespan.TotalSeconds > 2)
                           {
                               break;
                           }


                           bytesRead = Client_0xB100.ReceiveFrom(ByteBuf, ref senderRemote);
                           byte[] tmpB = new byte[bytesRead];
                           Array.Copy(ByteBuf, 0, tmpB, 0, bytesRead);	//將有效長度之陣例取出

                           byte[] tmp2B = new byte[2];
                           // Header layout: file number at bytes 31-32, package count at 33-36,
                           // file length at 37-40. A datagram shorter than 33 bytes throws in this
                           // Array.Copy and is skipped like any other bad one.
                           Array.Copy(tmpB, 31, tmp2B, 0, 2);	//將有效長度之陣例取出
                           FileNo = HexByte2HexStr(tmp2B);

                           int packageCount = HexData2Int(tmpB, 33, 36);
                           int fileLength = HexData2Int(tmpB, 37, 40);
                           // The count must equal the length divided by 53, rounded up. For 120
                           // bytes that is (120+52)/53 = 3, so only a count of 3 is accepted. A
                           // length of 0 with a count of 0 passes and gives an empty buffer. The
                           // long arithmetic keeps the sum from overflowing for lengths near
                           // int.MaxValue.
                           if (packageCount < 0 || fileLength < 0 ||
                               (long)packageCount != ((long)fileLength + READ_SIZE - 1) / READ_SIZE)
                               throw new InvalidDataException("File header does not match package count.");

                           total_Package = packageCount;
                           file_Length = fileLength;
                           b_filedata = new byte[file_Length];

                           if (WS_sw != null)
                           {
                               WS_sw.WriteLine("Cmd4FileReceiver total_Package:{0}", total_Package);
                               WS_sw.WriteLine("Cmd4FileReceiver file_Length:{0}", file_Length);
                           }
                           return true;
                       }
                       catch (Exception er)
                       {
                           string ErrMsg_inner = er.ToString();
                           if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_start inner:{0}", ErrMsg_inner);
                       }
                   }

               }

           }
           catch (Exception er)
           {
               string ErrMsg = er.ToString();
               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_start:{0}", ErrMsg);
           }
           // Reached only when no header was accepted before the deadline or the outer block
           // threw. file_Length then still holds whatever an earlier call left, which is 0 on a
           // new instance, so the result is false.
           if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_start file_Length:{0}", file_Length);

           if (file_Length > 0)
               return true;
           else
               return false;

       }
       Hashtable receive_data()
       {
           Hashtable ht_LostList = new Hashtable();

           try{
               lock (this)
               {

                   IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 45313); // 本機上任意通訊端

                   Client_0xB101.ReceiveTimeout = 200;

                   EndPoint senderRemote = ipep;

                   int bytesRead = 0;
                   byte[] ByteBuf = new Byte[1024];
                   byte[] tmp2B = new byte[2];

                   // Unlike receive_start, the deadline moves forward after each accepted package.
                   // The loop therefore ends 2 s after the last good package, or as soon as the
                   // package numbered total_Package arrives, even if earlier packages are missing.
                   DateTime sleepTime = DateTime.Now;//用來計算TIME OUT

                   int datano = 0;
                   int dataLength = 0;

                   while (true)
                   {
                       try
                       {
                           TimeSpan timespan = DateTime.Now.Subtract(sleepTime);//用來計算TIME OUT
                           if (timespan.TotalSeconds > 2)
                           {
                               break;
                           }
                            bytesRead = Client_0xB101.ReceiveFrom(ByteBuf, ref senderRemote);
                            byte[] tmpB = new byte[bytesRead];
                            Array.Copy(ByteBuf, 0, tmpB, 0, bytesRead);	//將有效長度之陣例取出
                            if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_data :{0}", HexByte2HexStr(tmpB));
                            // Data layout: file number at 31-32, package number at 33-36, payload
                            // length in byte 37, and the payload from byte 38.
                            Array.Copy(tmpB, 31, tmp2B, 0, 2);	//將有效長度之陣例取出
                            FileNo = HexByte2HexStr(tmp2B);
                           datano=HexData2Int(tmpB,33,36);

                           dataLength=HexData2Int(tmpB,37,37);
                           if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_data dataLength:{0}", dataLength);

                           // Rejects package numbers outside 1..total_Package, lengths over 53,
                           // and payloads that run past the datagram or past b_filedata. For a
                           // 120-byte file, package 3 with length 14 writes bytes 106 to 119 and
                           // passes, while length 15 would reach byte 121 and is rejected. A
                           // rejected datagram does not move the deadline.
                           if (datano < 1 || datano > total_Package ||
                               dataLength < 0 || dataLength > READ_SIZE ||
                               38 + dataLength > tmpB.Length ||
                               (long)(datano - 1) * READ_SIZE + dataLength > b_filedata.Length)
                               throw new InvalidDataException("Data package out of range.");

                           // Recorded before the copy, so a repeated package number throws here
                           // and its payload never overwrites the first copy.
                           ht_getList.Add(datano,datano);

                           Array.Copy(tmpB, 38, b_filedata, (datano - 1) * READ_SIZE, dataLength);

                           sleepTime = DateTime.Now;//用來計算TIME OUT

                           if (datano == total_Package)
                           {
                               break;
                           }


                       }
                       catch (Exception er)
                       {
                           string ErrMsg = er.ToString();
                           if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_data error:{0}", ErrMsg);
                       }


                   }
                   // Every number from 1 to total_Package that is not in ht_getList is returned as
                   // missing, so an empty table means the buffer is complete.
                   for (int i = 1; i <= total_Package; i++)
                   {
                       if (!ht_getList.Contains(i))
                       {
                           ht_LostList.Add(i, i);
                       }
                   }
               }
           }
		   catch(Exception er) {
               string ErrMsg = er.ToString();
               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive_data:{0}", ErrMsg);
		   }
           return ht_LostList;



       }
        /// <summary>send lost data list</summary>
        /// <param name="ht_LostList">data list</param>
       void send_lost(Hashtable ht_LostList)
       {
           try
           {
               // FileName is truncated to an empty file here as well, before the losses are
               // reported.
               setHeader();
               //Create file with zero Length
               myFile = File.Create(FileName);
               myFile.Close();

               FileInfo worker = new FileInfo(FileName);
               string filename = worker.Name;

               port = 41221;
               setCmd("A105");

               byte[] abyte = new byte[59];
               Array.Copy(abyte, 0, SendData, 33, abyte.Length);

               // FileNo is the hex string from the last header or data datagram, so the loss
               // report carries the file number the device used.
               byte[] bFileNo = HexStr2HexByte(FileNo);
               Array.Copy(bFileNo, 0, SendData, 31, bFileNo.Length);

               // The list is rebuilt from ht_getList, so it holds every package still missing at
               // this point.
               Hashtable ht_sendLost = new Hashtable();
               for (int j = 1; j <= total_Package; j++)
               {
                   if (!ht_getList.Contains(j))
                   {
                       ht_sendLost.Add(j, j);
                   }
               }
               int countList = 0;
               int curCount = 0;
               for (int j = 1; j <= total_Package; j++)
               {
                   // Each datagram carries a count byte at 33 and up to 14 four-byte package
                   // numbers from 34; the last slot ends at byte 89. The count is fixed when a
                   // batch starts, as the smaller of the remaining total and 14. With 20 missing,
                   // the first datagram says 14 and the second says 6, and slots 6 to 13 of the
                   // second still hold numbers from the first, beyond its count.
                   if (curCount == 0)
                   {
                       if (ht_sendLost.Count < 14)
                           countList = ht_sendLost.Count;
                       else
                           countList = 14;

                       setSerialNo(util.fillFrontzero((SerialNo++).ToString(), 4));

                       byte[] bytetmp = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", countList), 2));
                       Array.Copy(bytetmp, 0, SendData, 33, bytetmp.Length);
                   }
                   if (ht_sendLost.Contains(j))
                   {
                       byte[] bytetmpdata = HexStr2HexByte(util.fillFrontzero(string.Format("{0:X}", j), 8));
                       Array.Copy(bytetmpdata, 0, SendData, 34 + 4 * curCount, bytetmpdata.Length);
                       ht_sendLost.Remove(j);
                       curCount++;

                       // A full batch is sent at once and followed by a 300 ms pause. A final
                       // partial batch is sent after the loop, with the pause coming first.
                       if (curCount >= 14)
                       {
                           curCount = 0;

                           cmdSend(SendData);
                           Thread.Sleep(300);
                       }

                   }
                   if (ht_sendLost.Count == 0)
                   {
                       break;
                   }
               }
               if (curCount != 0)
               {
                   Thread.Sleep(300);
                   cmdSend(SendData);
               }
           }
           catch (Exception er)
           {
               string ErrMsg = er.ToString();
               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver send_lost:{0} FileNo:{1}", ErrMsg, FileNo);
           }
       }
       public bool receive()
       {
           bool ret = false;
           try
           {
               // Cleared for each transfer so that packages from an earlier file are not counted
               // as received.
               ht_getList = new Hashtable();
               reqFile();//udp reply request
               Hashtable ht_LostList = new Hashtable();
               // When no header arrives, the file stays as the empty file reqFile created, and the
               // result is false.
               if (receive_start())
               {
					   // retry_count is incremented before each round, and the loop continues
					   // while it is at most 5. So receive_data runs at most six times, and
					   // send_lost follows every incomplete round, including the sixth.
					   retry_count = 0;
                   lock (this)
                   {
                       do
                       {
						   retry_count++;
                           ht_LostList = receive_data();
                           if (ht_LostList.Count > 0)
                           {
                               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver NOT break ht_LostList.Count:{0} retry_count:{1}", ht_LostList.Count, retry_count);
                               send_lost(ht_LostList);//send list of lost data
                           }
                           else
                           {
                               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver break ht_LostList.Count:{0} retry_count:{1}", ht_LostList.Count, retry_count);
                               break;
                           }
                       }
                       while (retry_count <= 5);
                   }

				   	// The buffer is written even when packages are still missing. The missing
				   	// ranges stay zero, and only the return value reports the gap.
				   	if(ht_LostList.Count > 0)
				       ret = false;  
				   	else
				   	   ret = true;  
				   	   

                   myFile = File.Open(FileName, FileMode.Create, FileAccess.Write);
                   myFile.Write(b_filedata, 0, file_Length);
                   myFile.Close();
               }
               else
                   ret = false;
           }
           catch (Exception er)
           {
               ret = false;
               string ErrMsg = er.Message;
               if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver receive:{0}", ErrMsg);
           }
           
           if (WS_sw != null) WS_sw.WriteLine("Cmd4FileReceiver 接收檔案:{0}", ret);
           return ret;
       }
    }
}
