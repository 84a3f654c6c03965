/*
 * Sends datagrams to the endpoint given in the constructor, either as raw bytes or as an object
 * serialized with BinaryFormatter. Only Ip and Port are kept between sends, and they are parsed
 * again on each call.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace IxriRa.CMS.Kernel.Common.UDPTools
{
    /// <summary>
    /// Sends single UDP datagrams to Ip:Port. A new socket is created for every send and closed
    /// after it.
    /// </summary>
    public class UdpSocketSender
    {
        private int mPackageBuffer = 1024;
        public UdpSocketSender(string ip, int port)
        {
            this.Ip = ip;
            this.Port = port;
        }
        public string Ip { get; set; }
        public int PackageBuffer { get { return this.mPackageBuffer; } set { this.mPackageBuffer = value; } }
        public int Port { get; set; }
        /// <summary>
        /// Sends package unchanged as one datagram. Ip must be IPv4 text, since IPAddress.Parse
        /// runs on each call and the socket is InterNetwork.
        /// </summary>
        public void Send(byte[] package)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(this.Ip), this.Port);
            Socket so = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            so.SendTo(package, package.Length, SocketFlags.None, ipep);
            so.Close();
        }
        /// <summary>
        /// The receiver must deserialize with BinaryFormatter. data's type must be serializable, or
        /// Serialize throws SerializationException before anything is sent.
        /// </summary>
        public void Send(object data)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(this.Ip), this.Port);
            Socket so = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, data);
            byte[] package = ms.ToArray();
            so.SendTo(package, package.Length, SocketFlags.None, ipep);
            so.Close();
        }
    }
}
