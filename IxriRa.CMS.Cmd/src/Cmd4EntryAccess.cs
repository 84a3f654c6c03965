/*
 * Builds an entry-access record in the SendData frame inherited from CmdInit and broadcasts it
 * over UDP to port 41488, and separately sends text commands over TCP to the service at
 * WS_IP/WS_Port. Callers set fields through the set methods. Each writes bytes at fixed offsets of
 * SendData: card number or key at 43, timestamp at 53–58, action or name at 60, reason at 61, and
 * single-byte values at 86, 88 and 90. They then call send2Divce, which fills the header and
 * broadcasts. Setters that fail to parse, or whose bytes would run past the buffer, catch the
 * exception and leave SendData as it was. send does not use the frame, and setWait decides whether
 * it waits for an "OK" reply.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace IxriRa.CMS.Cmd
{
    public class Cmd4EntryAccess:CmdInit
    {
        /// <summary>
        /// When true, send reads one reply and requires it to be "OK"; when false, which is the
        /// default, send returns true as soon as the command is written.
        /// </summary>
        private bool isWait = false;
        private utility util = new utility();
        private string Language = "";
        //Constructor
        public Cmd4EntryAccess() { }

        /// <summary>
        /// Sets the inherited WS_IP and WS_Port that send connects to; the parameterless
        /// constructor keeps CmdInit's defaults.
        /// </summary>
        public Cmd4EntryAccess(string IP, int PORT)
        {
            WS_IP = IP;
            WS_Port = PORT;
        }
        public bool send(string JsonCmd)
        {
            bool ret = false;
            // Connect and Send run outside the try, so a refused connection or a send error
            // reaches the caller as an exception rather than a false result.
            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Connect(new IPEndPoint(IPAddress.Parse(WS_IP), WS_Port));
            sck.Send(Encoding.ASCII.GetBytes(JsonCmd));
            byte[] buffer = new byte[1024];
            int len = 0;
            try
            {
                if (isWait == true)
                {
                    // Only the bytes of this single Receive, at most 1024, are compared, so the
                    // reply must arrive in one piece and be exactly "OK" with nothing after it.
                    len = sck.Receive(buffer);
                    byte[] buffer1 = new byte[len];
                    Array.Copy(buffer, 0, buffer1, 0, len);
                    string ReceiveData = System.Text.Encoding.Default.GetString(buffer1);
                    if (ReceiveData == "OK")
                        ret = true;
                    else
                        ret = false;
                }
                else
                    ret = true;
                sck.Close();
            }
            catch (Exception e)
            {
                string msg = e.Message;
                ret = false;
            }
            return ret;
        }
        public void setWait(bool inWait)
        {
            isWait = inWait;
        }
        public void setLanguage(string inLanguage)
        {
            Language = inLanguage;
        }
        public void setSubData_Len(int SubData_Len)
        {
            this.SubData_Len[0] = (byte)SubData_Len;
            Array.Copy(this.SubData_Len, 0, SendData, 32, this.SubData_Len.Length);
        }
        public void setCardNo(string CardNo)
        {
            try
            {
                // The number is copied without clearing first, so a shorter one leaves earlier
                // bytes after it; text too long for SendData makes Array.Copy throw before
                // copying, and the catch leaves the buffer unchanged.
                byte[] byteCode = System.Text.Encoding.Default.GetBytes(CardNo);
                Array.Copy(byteCode, 0, SendData, 43, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setActionDateTime(string ActionDateTime)
        {
            try
            {
                // Parsing happens before any write, so an unparsable string leaves 53–58
                // untouched. Each part is one byte: year minus 2000, then month, day, hour, minute
                // and second; a time of 13:45:30 writes 13, 45 and 30 at 56, 57 and 58.
                DateTime actionTime = Convert.ToDateTime(ActionDateTime);
                byte[] byteCode = new byte[1];
                int iYear = actionTime.Year - 2000;
                byteCode[0] = (byte)iYear;
                Array.Copy(byteCode, 0, SendData, 53, byteCode.Length);
                int iMonth = actionTime.Month;
                byteCode[0] = (byte)iMonth;
                Array.Copy(byteCode, 0, SendData, 54, byteCode.Length);
                int iDay = actionTime.Day;
                byteCode[0] = (byte)iDay;
                Array.Copy(byteCode, 0, SendData, 55, byteCode.Length);
                int iHour = actionTime.Hour;
                byteCode[0] = (byte)iHour;
                Array.Copy(byteCode, 0, SendData, 56, byteCode.Length);
                int iMinute = actionTime.Minute;
                byteCode[0] = (byte)iMinute;
                Array.Copy(byteCode, 0, SendData, 57, byteCode.Length);
                int iSecond = actionTime.Second;
                byteCode[0] = (byte)iSecond;
                Array.Copy(byteCode, 0, SendData, 58, byteCode.Length);

            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setAction(string Action)
        {
            try
            {
                byte[] byteCode = System.Text.Encoding.Default.GetBytes(Action);
                Array.Copy(byteCode, 0, SendData, 60, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setReason(string Reason)
        {
            try
            {
                byte[] byteCode = System.Text.Encoding.Default.GetBytes(Reason);
                Array.Copy(byteCode, 0, SendData, 61, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setName(string Name)
        {
            try
            {
                byte[] byteCode = System.Text.Encoding.Default.GetBytes(Name);
                // Starts at offset 60, the same place as setAction, so whichever of the two runs
                // last decides those bytes.
                Array.Copy(byteCode, 0, SendData, 60, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setOL(string OL)
        {
            try
            {
                byte[] byteCode = new byte[1];
                // The text is parsed as a decimal Int16 and cut to its low byte, so "300" stores
                // 44; non-numeric text is caught and writes nothing. setRL and setPK work the same
                // way at 88 and 90.
                byteCode[0] = (byte)Convert.ToInt16(OL);
                Array.Copy(byteCode, 0, SendData, 86, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setRL(string RL)
        {
            try
            {
                byte[] byteCode = new byte[1];
                byteCode[0] = (byte)Convert.ToInt16(RL);
                Array.Copy(byteCode, 0, SendData, 88, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setPK(string PK)
        {
            try
            {
                byte[] byteCode = new byte[1];
                byteCode[0] = (byte)Convert.ToInt16(PK);
                Array.Copy(byteCode, 0, SendData, 90, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void setCardKey(string CardKey)
        {
            try
            {
                // The key is hexadecimal text, parsed two digits per byte, and lands at offset 43,
                // the same place setCardNo writes.
                byte[] byteCode = HexStr2HexByte(CardKey);
                Array.Copy(byteCode, 0, SendData, 43, byteCode.Length);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        public void send2Divce()
        {
            // setHeader runs first so the ACK, serial number, length and local MAC bytes are
            // current in the frame.
            setHeader();

            // UDP destination port read by cmdSend.
            port = 41488;
            byte[] Data_Val = HexStr2HexByte("FFFFFFFFFFFFFFFFFFFFFFFF");
            // Fills bytes 31 through 42 with twelve 0xFF bytes, ending just before the card number
            // at 43.
            Array.Copy(Data_Val, 0, SendData, 31, Data_Val.Length);
            // Logs bytes 0 to 89 to the console before the broadcast.
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);
        }

    }
}
