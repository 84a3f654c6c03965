using System;
using System.Text;

namespace IxriRa.CMS.Cmd
{
    public partial class utility
    {
        // 繁簡對照表: 由 Big5 (950) 與 GB2312 (936) 字碼頁算出, 只算一次, 各實例共用
        private static readonly ushort[,] Big5ToGB = new ushort[13502, 2];
        private static readonly byte[][] GBToBig5 = new byte[126][];

        static utility()
        {
            Encoding big5 = Encoding.GetEncoding(950), gb = Encoding.GetEncoding(936);
            byte[] big5Space = big5.GetBytes("　");
            int row = 0;
            for (int lead = 0x81; lead <= 0xFE; lead++)
            {
                GBToBig5[lead - 129] = new byte[512];
                for (int trail = 0; trail < 256; trail++)
                {
                    byte[] pair = { (byte)lead, (byte)trail };
                    byte[] gbPair = Recode(big5, gb, pair);
                    if (gbPair != null && row < 13502)
                    {
                        Big5ToGB[row, 0] = (ushort)(lead << 8 | trail);
                        Big5ToGB[row++, 1] = (ushort)(gbPair[0] << 8 | gbPair[1]);
                    }
                    Array.Copy(Recode(gb, big5, pair) ?? big5Space, 0, GBToBig5[lead - 129], trail * 2, 2);
                }
            }
        }

        public utility()
        {
            Big5_Convert_GB2313 = Big5ToGB;
            AscII_S2T = GBToBig5;
        }

        /// <summary>雙位元組字由 from 編碼轉為 to 編碼; 任一方不能編碼時傳回 null</summary>
        private static byte[] Recode(Encoding from, Encoding to, byte[] pair)
        {
            string c = from.GetString(pair);
            byte[] back = from.GetBytes(c);
            if (c.Length != 1 || back.Length != 2 || back[0] != pair[0] || back[1] != pair[1]) return null;
            byte[] result = to.GetBytes(c);
            return result.Length == 2 && to.GetString(result) == c ? result : null;
        }
    }
}
