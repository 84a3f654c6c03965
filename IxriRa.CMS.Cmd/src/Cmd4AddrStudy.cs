/*
 * Builds a command in the shared SendData buffer and sends it to three target types in turn, 010,
 * 011 and 012, each with sub type 01. Each target gets the same one-byte payload after its header
 * is rebuilt.
 */
using System;
using System.Net.Sockets;

namespace IxriRa.CMS.Cmd
{
    public class Cmd4AddrStudy:CmdInit
    {
        /// <summary>
        /// Clears the 30 bytes from offset 31 of SendData before copying inData there, so a shorter
        /// payload is never followed by bytes left over from an earlier command.
        /// </summary>
        public void setCmd(byte[] inData)
        {
            byte[] abyte = new byte[30];
            Array.Copy(abyte, 0, SendData, 31, abyte.Length);

            Array.Copy(inData, 0, SendData, 31, inData.Length);
        }
        utility util=new utility();
        public void IPBoxScan()
        {
            setDestSubID("1");  //inSub
            setMacType("08");   //byMacType
            setSrcMtype("1");   //inSrcMtype
            setSrcSubID("1");   //inSrcSubID
            //目標子機型態？
            setMachType("010");
            setMachSubType("01");
            setDestMtype("010");

            setHeader();
            port = 40960;
            base.setCmd("A000");

            setHeader();

            byte[] cmd = new byte[1] { 01 };
            setCmd(cmd);
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);

            // Only the type fields change between sends, so setHeader runs again after them and
            // before the payload is copied.
            setMachType("011");
            setMachSubType("01");
            setDestMtype("011");

            setHeader();

            cmd = new byte[1] { 01 };
            setCmd(cmd);
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);

            setMachType("012");
            setMachSubType("01");
            setDestMtype("012");

            setHeader();

            cmd = new byte[1] { 01 };
            setCmd(cmd);
            printHexData("SendData=", SendData, 0, 90);
            cmdSend(SendData);

        }
        public Cmd4AddrStudy()
        { }
    }
}
