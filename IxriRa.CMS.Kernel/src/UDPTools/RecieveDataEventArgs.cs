/*
 * Carries one received payload as an object to RecievedData handlers; UdpSocketHoster passes the
 * datagram buffer.
 */
using System;

namespace IxriRa.CMS.Kernel.Common.UDPTools
{
    public class RecieveDataEventArgs : EventArgs
    {
        private object mData;
        public RecieveDataEventArgs(object data)
        {
            this.mData = data;
        }
        public object Data { get { return this.mData; } }
    }
}
