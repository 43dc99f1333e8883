// Stand-in for a null-modem serial cable: two COMObjects, each the end of the other. What one
// end writes, the other end raises through fireDataReceive, in order, on its own thread.
using System;

namespace Stubs
{
    public class NullModem : StubPort
    {
        NullModem peer;

        public NullModem()
        {
        }

        /// <summary>
        /// Plugs this end into the other end of the cable.
        /// </summary>
        public NullModem(NullModem peer)
        {
            this.peer = peer;
            peer.peer = this;
        }

        public override int write(byte[] buffer, int offset, int length)
        {
            byte[] chunk = new byte[length];
            Array.Copy(buffer, offset, chunk, 0, length);
            peer?.deliver(chunk);
            return length;
        }
    }
}
