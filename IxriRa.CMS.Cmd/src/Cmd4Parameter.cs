/*
 * Builds a parameter command in the inherited SendData frame and broadcasts it on UDP port 0xA200.
 * Callers set SubData_Len at 32, the address at 33–34 and the value at 35–64, then call send,
 * which adds the header and command bytes before cmdSend. The string value's encoding depends on
 * Data_Cmd, so setData_Cmd must run before setData_Val.
 */
using System;
using System.Text;

namespace IxriRa.CMS.Cmd
{
    public class Cmd4Parameter:CmdInit
    {
        private utility util = new utility();
        private string Language = "";

        public void setLanguage(string inLanguage)
        {
            Language = inLanguage;
        }
        public void setSubData_Len(int SubData_Len)
        {
            this.SubData_Len[0] = (byte)SubData_Len;
            Array.Copy(this.SubData_Len, 0, SendData, 32, this.SubData_Len.Length);
        }
        public void setData_Addr(string Data_Addr)
        {
            try
            {
                // The decimal address is formatted as hexadecimal and padded by fillFrontzero to
                // width 4 before parsing into the two bytes at 33–34; "300", for instance, becomes
                // the hex text "12C".
                this.Data_Addr = HexStr2HexByte(util.fillFrontzero(String.Format("{0:X}", Convert.ToInt32(Data_Addr)),4));
                Array.Copy(this.Data_Addr, 0, SendData, 33, this.Data_Addr.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setData_Val(string inData)
        {
            byte[] tmpData = new byte[30];//SendData[35]~SendData[64]
            // Clears 35–64 first so a shorter value leaves no bytes from an earlier one.
            Array.Copy(tmpData, 0, SendData, 35, tmpData.Length);
            // The shift is done in int, so only command 0x00 takes the string branch and only
            // command 0x05 the time-setting branch.
            if ((Data_Cmd[0] << 4) == 0x00)
            {  //访问芯片的地址加连续访问内容设置
                // Text is GB2312-encoded when either the server session language or this
                // instance's Language is zh_CN.
                if (IxriRa.CMS.Kernel.CurrentSession.GetLanguage(IxriRa.CMS.Kernel.Common.LanguageEnum.Server).ToString() == "zh_CN" || Language=="zh_CN")      //判断服务端语言环境
                    tmpData = System.Text.Encoding.GetEncoding("GB2312").GetBytes(inData);
                else
                    tmpData = System.Text.Encoding.Default.GetBytes(inData);

            }
            else if ((Data_Cmd[0] << 4) == 0x50)
            {//访问芯片的地址加连续访问内容时间设置
            }
            else
                for (int i = 0; i < SubData_Len[0]; i++) tmpData[i] = (byte)((int)(Convert.ToInt16(inData) / Math.Pow(0x100, (SubData_Len[0] - i - 1))) & 0xFF);

            // Text longer than the 30-byte data area is cut at its end.
            Array.Copy(tmpData, 0, SendData, 35, Math.Min(tmpData.Length, 30));
        }
        public void setData_Val(byte[] inData)
        {
            byte[] tmpData = new byte[30];//SendData[35]~SendData[64]
            Array.Copy(tmpData, 0, SendData, 35, tmpData.Length);
            // Unlike the string overload, the input is not limited to 30 bytes and is copied at 35
            // as given.
            Array.Copy(inData, 0, SendData, 35, inData.Length);
        }
        public void send()
        {
            setHeader();
            // 0xA200 serves both as the UDP port and, through setCmd, as the command bytes at
            // 27–28.
            port = 0xA200;
            setCmd("A200");
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);
        }

        
    }
}
