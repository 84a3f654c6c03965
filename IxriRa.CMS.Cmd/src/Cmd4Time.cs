/*
 * Sends a set-time command, code 0xA320 on UDP port 0xA320 with Data_Cmd 0x01, carrying a time
 * value written at SendData 32.
 */
using System;

namespace IxriRa.CMS.Cmd
{
    public class Cmd4Time:CmdInit
    {
        public void setNowTime(string Date_Time)
        {
            setData_Val(Date_Time);
            Array.Copy(Data_Val, 0, SendData, 32, Data_Val.Length);//远程访问起始地址为Index=32
        }
        public void setNowTime()
        {
            DateTime tmpDateTime = DateTime.Now;
            // Dropping the century leaves yyMMddHHmmss. Parsing those digits as hex pairs turns
            // each decimal field into one BCD-style byte, so minute 45 becomes 0x45, and six bytes
            // land at 32–37.
            string Date_Time = tmpDateTime.ToString("yyyyMMddHHmmss");
            Date_Time = Date_Time.Substring(2, 12);
            setData_Val(Date_Time);
            Array.Copy(Data_Val, 0, SendData, 32, Data_Val.Length);//远程访问起始地址为Index=32
        }
        /// <summary>
        /// Nothing here writes 32–37, so setNowTime may be called before or after send's setup
        /// steps.
        /// </summary>
        public void send()
        {
            setHeader();
            port = 0xA320;
            setCmd("A320");
            setMachType("00");//机种编码(0x00为通用机种)
            setMachSubType("00");//机种的下一级编码
            setData_Cmd("01");//遥控动作参数连续类型(设定时间=0x01)
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);
        }
    }
}
