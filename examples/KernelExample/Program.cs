/*
 * Console run-through of kernel helpers. It zips and unzips a string, sends commands to the IoT
 * and card services, and prints an object as JSON. It then sends a text datagram and a
 * binary-serialized object to a local UDP hoster. The hoster's handler tells the two apart by
 * their first byte and signals a countdown, which the main thread waits on before stopping the
 * hoster.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Kernel.Common.UDPTools;

namespace KernelExample
{
    [Serializable]
    public class Reading
    {
        public string Device { get; set; }
        public double Value { get; set; }
        public string Note { get; set; }
    }

    class Program
    {
        static void Main()
        {
            byte[] packed = Tools.Zip("大樓管理 building management");
            Console.WriteLine("Zip: " + packed.Length + " bytes; Unzip: " + Tools.Unzip(packed));

            // IOTM service and card service: their ports come from App.config
            Tools.SendCommandToIOTMlinkNetwork("DEV001", "M10", "S1");
            Console.WriteLine("IOTM link state: " + Tools.SendCommandToIOTMquerylinkstate("DEV001", "M10", "S1"));
            Tools.SendCommandToIOTMAction("turnon", "DEV001", "M10", "S1");
            Console.WriteLine("Card service: " + Tools.SendCommandToServiceGetResult("CallGETCardInfo"));

            Console.WriteLine("JSON: " + new MyJavaScriptSerializer().Serialize(new Reading { Device = "DEV001", Value = 21.5 }));

            int port;
            // Binding port 0 lets the OS pick a free port, which is read back and released for the
            // hoster.
            using (var free = new UdpClient(0)) port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            // One signal per datagram sent below, so Wait returns once both are handled.
            var done = new CountdownEvent(2);
            var hoster = new UdpSocketHoster();
            hoster.RecievedData += (s, e) =>
            {
                byte[] data = (byte[])e.Data;
                // a BinaryFormatter stream starts with a 0 byte (its header record); text does not
                if (data[0] == 0)
                {
                    var r = (Reading)new BinaryFormatter().Deserialize(new MemoryStream(data));
                    Console.WriteLine("UDP object: " + r.Device + " = " + r.Value);
                }
                else
                    Console.WriteLine("UDP datagram: " + Encoding.UTF8.GetString(data).TrimEnd('\0'));
                done.Signal();
            };
            hoster.Start(port);
            Thread.Sleep(300); // the hoster binds on its own thread

            var sender = new UdpSocketSender("127.0.0.1", port);
            sender.Send(Encoding.UTF8.GetBytes("hello hoster"));
            // The cast picks the object overload of Send. The handler decodes that datagram with
            // BinaryFormatter, which is why Reading is marked Serializable.
            sender.Send((object)new Reading { Device = "DEV002", Value = 3.5 });
            // Wait gives up after five seconds, and Stop runs either way.
            done.Wait(5000);
            hoster.Stop();
        }
    }
}
