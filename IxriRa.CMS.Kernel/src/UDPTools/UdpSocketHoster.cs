/*
 * Listens for IPv4 UDP datagrams on Port and raises RecievedData once for each datagram, from a
 * background thread. Start raises StartListening and then starts the thread, which creates and
 * binds the socket and loops on ReceiveFrom. Stop raises StopListening, closes the socket and
 * aborts the thread. Port must be set before Start, while the buffer size is read again on each
 * receive.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace IxriRa.CMS.Kernel.Common.UDPTools
{
    public class UdpSocketHoster
    {
        /// <summary>
        /// Size of the fresh buffer allocated for each receive. It is read on every loop pass, so a
        /// change applies from the next datagram.
        /// </summary>
        private int mRecieverBuffer = 1024;
        private System.Threading.Thread mListenThread;
        public int Port { get; set; }
        public int RecieverBuffer { get { return mRecieverBuffer; } set { mRecieverBuffer = value; } }
        /// <summary>
        /// 收到資料事件
        /// </summary>
        public event EventHandler<RecieveDataEventArgs> RecievedData;
        /// <summary>
        /// 開始鍵聽
        /// </summary>
        public event EventHandler StartListening;
        /// <summary>
        /// 停止鍵聽
        /// </summary>
        public event EventHandler StopListening;
        /// <summary>
        /// 啟動服務並開始聆聽
        /// </summary>
        public void Start()
        {
            if (this.StartListening != null)
                this.StartListening(this, new EventArgs());
            this.mListenThread = new Thread(new ParameterizedThreadStart(startListen));
            // IsBackground lets the process exit while this thread is still blocked in
            // ReceiveFrom.
            this.mListenThread.IsBackground = true;
            this.mListenThread.Start();
        }

        private Socket mSocket;
        public void Start(int port)
        {
            this.Port = port;
            this.Start();
        }
        /// <summary>
        /// 停止服務
        /// </summary>
        public void Stop()
        {
            // Stop expects Start to have run and the thread to have created mSocket; before that,
            // mSocket is null.
            if (this.StopListening != null)
                this.StopListening(this, new EventArgs());
            this.mSocket.Close();
            this.mListenThread.Abort();
        }
        private void startListen(object sender)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Any, this.Port);
            this.mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Binding to IPAddress.Any listens on every local IPv4 interface. A port already in
            // use is traced, and the listener ends without taking the process with it.
            try
            {
                this.mSocket.Bind(ipep);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("UdpSocketHoster.startListen: " + ex.Message);
                return;
            }
            //取回資料的端點
            EndPoint fromRemote = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    // A new array for each datagram lets handlers keep it after the next receive.
                    // The whole array is handed over, not trimmed to the received length, so bytes
                    // past the end of the datagram stay zero.
                    byte[] getdata = new byte[this.mRecieverBuffer];
                    this.mSocket.ReceiveFrom(getdata, ref fromRemote);
                    //如果有註冊事件則呼叫收到資料的事件

                    if (this.RecievedData != null)
                        this.RecievedData(this, new RecieveDataEventArgs(getdata));
                }
                catch (Exception ex)
                {
                    // Errors go to the Windows event log under the source
                    // "UdpSocketHoster.startListen", and the loop moves on to the next receive.
                    EventLog.WriteEntry("UdpSocketHoster.startListen", ex.Message, System.Diagnostics.EventLogEntryType.Warning);
                }
            }
        }
    }
}
