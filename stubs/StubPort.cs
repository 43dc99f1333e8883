// Stand-in for a serial driver's receive side, shared by the stand-ins for the LTE modem
// (ModemStub) and for a null-modem cable (NullModem). What is handed to deliver() is raised
// through fireDataReceive in order on the port's own thread, never inside the caller's write.
using ObveRo.COM;
using System.Collections.Concurrent;
using System.Threading;

namespace Stubs
{
    public abstract class StubPort : COMObject
    {
        BlockingCollection<byte[]> received;

        public override void open()
        {
            lock (this)
            {
                if (received != null) return;
                var queue = received = new BlockingCollection<byte[]>();
                var thread = new Thread(() =>
                {
                    foreach (var chunk in queue.GetConsumingEnumerable())
                    {
                        fireDataReceive(chunk, chunk.Length);
                    }
                });
                thread.IsBackground = true;
                thread.Name = GetType().Name;
                thread.Start();
            }
        }

        public override void close()
        {
            lock (this)
            {
                received?.CompleteAdding();
                received = null;
            }
        }

        public override bool ready()
        {
            return received != null;
        }

        /// <summary>
        /// Everything received is raised through dataReceived, so nothing is left to read.
        /// </summary>
        public override int read(byte[] buffer, int offset, int length)
        {
            return 0;
        }

        public override void Dispose()
        {
            close();
        }

        /// <summary>
        /// Dropped while the port is closed, as a closed serial port drops what arrives.
        /// </summary>
        protected void deliver(byte[] chunk)
        {
            lock (this)
            {
                received?.Add(chunk);
            }
        }
    }
}
