/*
 * Pads strings with zeros, prints byte ranges as hex, and converts double-byte Chinese text in
 * both directions through two static lookup tables that every instance shares. ConvertS2T walks a
 * byte array and maps lead/trail pairs through the jagged table, and marker-prefixed ASCII through
 * a full-width character string. ConvertT2S encodes a string with Encoding.Default and finds each
 * pair by a linear search of the two-column table. Both tables must hold their mappings before
 * either conversion is called.
 */
using System;
using System.Text;

namespace IxriRa.CMS.Cmd
{
    public partial class utility
    {
        /// <summary>
        /// Each row is a pair of codes: column 0 is searched for a Big5 code and column 1 supplies
        /// the GB code, high byte first.
        /// </summary>
        private static readonly ushort[,] Big5_Convert_GB2312 = new ushort[13502, 2];
        /// <summary>
        /// Indexed by lead byte minus 129, with each row holding output byte pairs at trail*2;
        /// jagged rows start null until they are assigned.
        /// </summary>
        private static readonly byte[][] GB2312_Convert_Big5 = new byte[126][];

        #region 轉換
        /// <summary>
        /// 數字 0 填滿
        /// </summary>
        /// <param name="str_i"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public string fillFrontzero(string str_i, int len)
        {
            // When fillzero gets a null string, it returns null rather than throwing, so that null
            // comes back here.
            string tempS = "";
            try
            {
                tempS = fillzero(str_i, len, 0);
            }
            catch (Exception)
            {
            }
            return tempS;
        }
        /// <summary>
        /// 以任意字填滿指定長度
        /// </summary>
        /// <param name="str_i"></param>
        /// <param name="len"></param>
        /// <param name="flag">0:前填; 1:後填;</param>
        /// <returns></returns>
        public string fillzero(string str_i, int len, int flag)
        {
            string tempS = "";
            try
            {
                tempS = str_i;
                if (tempS.Length < len)
                {
                    // For example, fillzero("42", 5, 0) gives "00042" and flag 1 gives "42000";
                    // any nonzero flag pads at the back.
                    for (int i = 0; i < len - str_i.Length; i++)
                    {
                        if (flag == 0)
                            tempS = "0" + tempS;
                        else
                            tempS = tempS + "0";
                    }
                }
            }
            catch (Exception)
            {
            }
            return tempS;
        }
        public void printHexData(string Title, byte[] inStrbyte, int start, int end)
        {
            Console.Write("{0}", Title);

            for (int i = start; i < end; i++)
            {
                // Format X has no leading zero, so byte 0x0A prints as "A".
                string tempS = String.Format("{0:X}", inStrbyte[i]);
                Console.Write("{0}", tempS + " ");
            }
            Console.WriteLine();
        }
        /// <summary>
        /// 簡入轉繁
        /// </summary>
        /// <param name="Simplified"></param>
        /// <returns></returns>
        public byte[] ConvertS2T(byte[] Simplified)
        {
            int Loc;
            int T = 0;

            byte[] first = new byte[10];

            ushort S, S1;
            int offset;

            byte[] _BIG5_Half = System.Text.Encoding.Default.GetBytes("　！”＃＄％＆、（）＊＋，－。／０１２３４５６７８９：；＜＝＞？＠ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺ〔＼〕︿＿‵ａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚ｛｜｝～");

            // The output is as long as the input, and each branch writes no more bytes than it
            // reads, so it cannot overflow; positions left unwritten stay 0.
            byte[] traditional = new byte[Simplified.Length];
            first[2] = 0;
            try
            {
                for (Loc = 0; Loc < Simplified.Length; Loc++)
                {
                    first[0] = Simplified[Loc];
                    first[1] = (Loc + 1 < Simplified.Length) ? Simplified[Loc + 1] : (byte)0;
                    S = first[0];
                    S1 = first[1];
                    // A byte of 1 marks the next byte as ASCII to widen; for example, 'A' (65)
                    // gives offset 66 and copies the pair at 66 and 67.
                    if (S == 1)  // half-width char
                    {
                        Loc++;
                        if (S1 >= 32 && S1 <= 126)
                        {
                            // _BIG5_Half offset = 0 for Asc(32)
                            offset = (S1 - 32) * 2;
                            traditional[T++] = _BIG5_Half[offset];
                            traditional[T++] = _BIG5_Half[offset + 1];
                        }
                        else
                        {
                            // A code outside 32..126 falls back to the string's first pair.
                            traditional[T++] = _BIG5_Half[0];
                            traditional[T++] = _BIG5_Half[1];
                        }
                    }
                    else if (S > 128 && S1 >= 64)
                    {
                        Loc++;
                        // For example, the bytes 0xB0 0xA1 read row 47 at columns 322 and 323.
                        S = (ushort)(S - 129);
                        S1 = (ushort)(S1 * 2);
                        traditional[T++] = GB2312_Convert_Big5[S][S1];
                        traditional[T++] = GB2312_Convert_Big5[S][S1 + 1];
                    }
                    else
                    {
                        // This branch handles a single byte: 127 and above become a space, and
                        // anything else is copied.
                        if (S > '~')
                            traditional[T++] = 32;
                        else
                            traditional[T++] = (byte)S;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, so the bytes converted so far are returned.
                string message = e.Message;
            }
            return traditional;
        }

        public byte[] ConvertT2S(String inTraditional)
        {
            int sLoc;
            ushort idx;
            int Loc = 0;
            ushort big5Code;
            byte[] b = new byte[2];
            bool isOverPage;

            System.Text.Encoding big5 = System.Text.Encoding.Default;

            string codepage = big5.CodePage.ToString();

            byte[] traditional = System.Text.Encoding.Default.GetBytes(inTraditional);
            // The output length equals the input byte count; single-byte characters are copied,
            // and pairs shrink to one space when unmatched.
            byte[] chinaSimplified = new byte[traditional.Length];
            for (sLoc = 0; sLoc < traditional.Length; sLoc++)
            {
                isOverPage = false;
                b[0] = traditional[sLoc];
                if (b[0] < 128)
                {
                    if (b[0] > '~')
                        chinaSimplified[Loc++] = 32;
                    else
                        chinaSimplified[Loc++] = b[0];
                }
                else
                {
                    b[1] = traditional[sLoc + 1];
                    // For example, 0xA4 followed by 0x40 gives 0xA440 (42048), which is then
                    // looked up row by row in column 0.
                    big5Code = (ushort)(b[0] * 256 + b[1]);
                    for (idx = 0; idx < Big5_Convert_GB2312.GetLength(0); idx++)
                    {
                        if (Big5_Convert_GB2312[idx, 0] == big5Code)
                        {
                            isOverPage = true;
                            chinaSimplified[Loc++] = (byte)((Big5_Convert_GB2312[idx, 1] >> 8) & 0xff);
                            chinaSimplified[Loc++] = (byte)((Big5_Convert_GB2312[idx, 1]) & 0x00ff);
                            break;
                        }
                    }
                    // With no match one space stands for the character; either way its trail byte
                    // is consumed with it.
                    if (!isOverPage)
                    {
                        chinaSimplified[Loc++] = 32;
                    }
                    sLoc++;
                }
                //建構性  --> 建构性
            }
            // This method has no catch, so any exception reaches the caller.
            return chinaSimplified;
        }
        #endregion
    }
}
