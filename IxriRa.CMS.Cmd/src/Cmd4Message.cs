/*
 * Formats a title and message body as rows of 15 full-width characters. Each row is encoded into a
 * 32-byte slot after a 32-byte header taken from SendData, and the result is sent on port 41729.
 * With an empty title and content, send still produces one row of spaces.
 */
using System;
using System.Text;

namespace IxriRa.CMS.Cmd
{
    public class Cmd4Message:CmdInit
    {
        public byte[] sendMessage;
        public void setLanguage(string inLanguage)
        {
            Language = inLanguage;
        }
        public void setTitle(string inTitle)
        {
            Title = inTitle;
            Title = Microsoft.VisualBasic.Strings.StrConv(Title, Microsoft.VisualBasic.VbStrConv.Wide, 0x804);
            // Centres the title in 15 characters, with the odd space on the left: a 4-character
            // title gets 6 spaces before it and 5 after. Titles of 15 characters or more are left
            // unchanged.
            Title = Title.PadLeft(Title.Length + (15 - Title.Length) / 2 + (15 - Title.Length) % 2, '　');
            Title = Title.PadRight(15, '　');
        }
        public void setContent(string inContent)
        {
            Content = inContent;

            //ASCII轉換成全形
            Content = Microsoft.VisualBasic.Strings.StrConv(Content, Microsoft.VisualBasic.VbStrConv.Wide, 0x804);
        }
        utility util = new utility();
        string Language = "";
        string Title = "";
        string Content = "";
        /// <summary>Set Message data</summary>
        /// <param name="inData">message data</param>
        private void setData_Val(string inData)
        {
            setHeader();
            inData = inData.Replace("\r\n", "｜");

            //讓訊息每一行都變成15字的倍數
            int lineLength = 0;
            // Every segment becomes a multiple of 15 characters: a 20-character line becomes 30,
            // and an empty line becomes 15 spaces. Data_Len therefore equals the row count.
            string Rtn = "";
            string[] lines = inData.Split('｜');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line.Length != 0)
                {
                    if (line.Length > 15)
                        lineLength = line.Length + (15 - line.Length % 15) % 15;
                    else
                        lineLength = 15;
                    Rtn = Rtn + line.PadRight(lineLength, '　');
                }
                else
                    Rtn = Rtn + line.PadRight(15, '　');
            }
            inData = Rtn;

            int Data_Len = inData.Length / 15;
            if (inData.Length % 15 > 1)
                Data_Len++;

            setData_Len(Data_Len);

            // The array holds 32 header bytes plus 32 bytes per row, so two rows need 96 bytes.
            // The header is copied only after setHeader and setData_Len have run.
            sendMessage = new byte[32 + inData.Length * 2 + Data_Len * 2];

            ///把A10標頭抵置陣列起始處
            Array.Copy(SendData, 0, sendMessage, 0, 32);


            //按照每32bytes分段送字元
            for (int j = 0; j < Data_Len; j++)
            {
                // Rows are GB2312 bytes for zh_CN; any other language goes through
                // util.ConvertT2S.
                if (Language == "zh_CN")
                    Data_Val = Encoding.GetEncoding("GB2312").GetBytes(inData.Substring(j * 15, 15));
                else
                    Data_Val = util.ConvertT2S(inData.Substring(j * 15, 15));

                Array.Copy(Data_Val, 0, sendMessage, 32 + j * 32, Data_Val.Length);	//將有效長度之陣例取出

            }
        }
        public void send()
        {
            setData_Val(Title + Content);
            port = 41729;
            printHexData("sendMessage=", sendMessage, 0, sendMessage.Length);
            cmdSend(sendMessage);
        }
    }
}
