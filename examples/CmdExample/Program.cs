using System;
using System.IO;
using IxriRa.CMS.Cmd;

namespace CmdExample
{
    /// <summary>
    /// A caller of the device-command library: sets a clock, writes a parameter, shows a message,
    /// searches for IP-BOXes, sends a file to a device and fetches it back, and keeps a value in an INI file.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Cmd4Time time = new Cmd4Time();
            time.setNowTime();
            time.send();

            Cmd4Parameter parameter = new Cmd4Parameter();
            parameter.setData_Cmd("01");
            parameter.setSubData_Len(2);
            parameter.setData_Addr("300");
            parameter.setData_Val("1200");
            parameter.send();

            Cmd4Message message = new Cmd4Message();
            message.setTitle("公告");
            message.setContent("今晚停水\r\n請儲水");
            message.send();

            new Cmd4Device().search_IPbox();

            string file = Path.Combine(Path.GetTempPath(), "CmdExample.txt");
            File.WriteAllText(file, "Sent to a device and fetched back: " + DateTime.Now.ToString("s") + new string('.', 120));
            Cmd4Filetransfer sender = new Cmd4Filetransfer();
            sender.setFileName(file);
            Console.WriteLine("File sent: {0}", sender.send());

            Cmd4FileReceiver receiver = new Cmd4FileReceiver();
            receiver.setFileName(file);
            Console.WriteLine("File received: {0}, {1}", receiver.receive(), File.ReadAllText(file));

            IniFile ini = new IniFile(Path.Combine(Path.GetTempPath(), "CmdExample.ini"));
            ini.IniWriteValue("Device", "LastSync", DateTime.Now.ToString("s"));
            Console.WriteLine("INI LastSync: {0}", ini.IniReadValue("Device", "LastSync"));
        }
    }
}
