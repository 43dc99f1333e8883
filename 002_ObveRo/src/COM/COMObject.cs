/*
 * Defines a byte transport with open, close, read and write, plus a serial port implementation of
 * it. Callers either read and write directly or subscribe to dataReceived, which SerialCom raises
 * from the port's receive callback. SerialCom runs each port operation under a lock on the
 * instance, so the callback, reads, writes, open and close never overlap.
 */
using System;
using System.IO.Ports;
using System.Management;

namespace ObveRo.COM {
    #region COMRecvEventArgs class

    /// <summary>
    /// Only the first len bytes of buf are meaningful, and buf is passed on as is, not copied.
    /// </summary>
    public class COMRecvEventArgs : EventArgs {
        public byte[] buf;
        public int len;

        public COMRecvEventArgs(byte[] buf, int len) {
            this.buf = buf;
            this.len = len;
        }
    }

    #endregion

    #region COMObject class

    public abstract class COMObject : IDisposable {

        public event EventHandler<COMRecvEventArgs> dataReceived;
        public void fireDataReceive(byte[] buffer, int length) {
            if (dataReceived != null) dataReceived(this, new COMRecvEventArgs(buffer, length));
        }

        #region Common Impl.s

        /// <summary>
        /// Accepts null and swallows any exception from close, for use in cleanup paths.
        /// </summary>
        public static void safe_close(COMObject com) {
            try {
                if (com != null) com.close();
            } catch { }
        }

        #endregion

        #region Abstract Functions

        public abstract void open();
        public abstract void close();
        public abstract bool ready();
        public abstract int read(byte[] buffer, int offset, int length);
        public abstract int write(byte[] buffer, int offset, int length);
        public abstract void Dispose();

        #endregion
    }

    #endregion

    #region SerialCom class

    public class SerialCom : COMObject {

        SerialPort port;
        SerialDataReceivedEventHandler recv_handler = null;
        /// <summary>
        /// Reused for every receive callback, so a dataReceived handler must copy out the first len
        /// bytes before the next callback overwrites them.
        /// </summary>
        byte[] readBuffer = new byte[0x2800];

        public SerialCom(SerialPort port) {
            this.port = port;
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
            lock (this) {
                if (!port.IsOpen || port.BytesToRead <= 0) return;
                int len = port.Read(readBuffer, 0, readBuffer.Length);
                if (len > 0) {
                    fireDataReceive(readBuffer, len);
                }
            }
        }

        public override int read(byte[] buffer, int offset, int length) {
            lock (this) {
                return port.Read(buffer, offset, length);
            }
        }

        public override int write(byte[] buffer, int offset, int length) {            
            lock (this) {
                port.Write(buffer, offset, length);
            }
            // Returns the requested length, since Write reports no count.
            return length;
        }

        public override bool ready() {
            return port != null && port.IsOpen;
        }

        public override void open() {
            lock (this) {
                // Attached before Open so the handler is in place once the port receives, and kept
                // in a field so close can detach this same delegate.
                recv_handler = new SerialDataReceivedEventHandler(port_DataReceived);
                port.DataReceived += recv_handler;
                port.Open();
            }
        }

        public override void close() {
            lock (this) {
                try {
                    // Closing a port that is already closed does nothing, and any exception from
                    // Close is dropped.
                    if (port.IsOpen) {
                        port.DataReceived -= recv_handler;
                        port.Close();
                    }
                } catch { }
            }
        }

        public override void Dispose() {
            port.Dispose();            
            port = null;
        }
    }
    #endregion
}
