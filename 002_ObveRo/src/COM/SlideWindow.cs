/*
 * Runs a sliding-window link over a serial port, with sequenced and acknowledged data frames, an
 * unsequenced datagram channel and a connect handshake. Bytes from the port go through the Packet
 * decoder, and each decoded frame goes to the current worker on the port's receive thread: Connect
 * for a client, Listen for a server, then Transfer for both. A separate thread started by start()
 * calls run() in a loop, so the current worker can write frames, check timeouts and fall back to
 * retry(). send() only queues data frames, and only the Transfer worker writes them, while command
 * frames go straight to the port. Both threads share the window indexes and buffers, guarded by
 * locking on the SlideWindow instance, and COMObject must be set before start().
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Runtime.InteropServices;
using ObveRo;
using ObveRo.Logger;

namespace ObveRo.COM
{
    public class SlideWindow
    {
        /// <summary>
        /// Retransmit timer shared by all workers. It is restarted after a handshake or data frame
        /// is written, and its timeout makes run() fall back to the worker's retry().
        /// </summary>
        private ComTimer timer = new ComTimer();
        /// <summary>
        /// Frames written or waiting to be written but not yet acknowledged, each already carrying
        /// its DAT header byte; index 0 is the frame numbered startWindow and the list stays in
        /// sequence order.
        /// </summary>
        private List<byte[]> sendBuffer = new List<byte[]>();
        /// <summary>
        /// Outgoing datagrams with their UDP header byte, written first-in first-out by the
        /// Transfer worker only while no data frame is outstanding.
        /// </summary>
        private List<byte[]> udpBuffer = new List<byte[]>();

        COMObject com = null;
        Packet packet = new Packet();
        bool connected = false;

        /// <summary>
        /// Send-side sequence numbers modulo windowSize: startWindow is the oldest unacknowledged
        /// frame, endWindow the number the next send() uses, and ackWindow the next frame the
        /// Transfer worker writes, which an RTR can move back. start == end means nothing is
        /// outstanding.
        /// </summary>
        int startWindow = 0;
        int ackWindow = 0;
        int endWindow = 0;
        int windowSize = defWindowSize;
        /// <summary>
        /// Receive side: the sequence number the next data frame from the peer must carry; it is
        /// also the value sent back in every ACK and RTR.
        /// </summary>
        int remoteAck = 0;

        const int defTimeout = 1000;
        /// <summary>
        /// With the default of 2 only one frame can be outstanding, since AvailableWindow keeps one
        /// slot free.
        /// </summary>
        const int defWindowSize = 2;

        ThreadBase thread = null;
        public enum RoleEnum{
            Client,
            Server
        }
        RoleEnum role;
        public SlideWindow()
        {
            // Workers must be registered before the Role assignment, because the Role setter calls
            // initState(), which looks them up in workerList; the field initializer has already
            // created the dictionary before this body runs.
            workerList.Add(MainStateEnum.Connect, new SlideWindow_Connect(this));
            workerList.Add(MainStateEnum.Listen, new SlideWindow_Listen(this));
            workerList.Add(MainStateEnum.Transfer, new SlideWindow_Transfer(this));

            Role = RoleEnum.Client;
            packet.PacketReceived += new EventHandler<PacketEventArgs>(packet_PacketReceived);

            timer.Timeout = defTimeout;
            initState();
        }

        /// <summary>
        /// Drops queued frames and datagrams, empties the send window and restarts the handshake: a
        /// client starts by sending SYN, a server waits for one. Callers include the Role setter,
        /// start(), a SYN or FIN during transfer, idle retries running out, and a retry() that
        /// returns false.
        /// </summary>
        private void initState()
        {
            Connected = false;
            timer.clearRetry();
            timer.reset();
            clearBuffer();

            // Making start and end equal marks the send window empty; ackWindow keeps its current
            // value and becomes the new start.
            startWindow = endWindow = ackWindow;
			if( Role == RoleEnum.Client ) setCurrentWorker(MainStateEnum.Connect);
			else setCurrentWorker(MainStateEnum.Listen);
        }

        /// <summary>
        /// init() is called on every switch, so re-entering a state always begins at its first
        /// sub-state or with a fresh idle timer.
        /// </summary>
        private void setCurrentWorker(MainStateEnum state)
        {
            currentWorker = workerList[state];
            currentWorker.init();
        }

        private void clearBuffer()
        {
            sendBuffer.Clear();
            udpBuffer.Clear();
        }

        /// <summary>
        /// The setter raises ConnectStateChange only when the value really changes; while it is
        /// false, AvailableWindow reports 0 and sendUDP throws.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            private set
            {
                if (connected == value) return;
                connected = value;

                fireConnectChange();
            }
        }

        public RoleEnum Role
        {
            get
            {
                return role;
            }
            // Any assignment, even of the current role, resets the link through initState() and
            // drops queued frames.
            set
            {
                role = value;
                initState();
            }
        }

        public COMObject COMObject
        {
            get
            {
                return com;
            }
            set
            {
                com = value;
                // Wires the port's data event to the Packet decoder; each assignment adds one more
                // handler on the assigned object.
                com.dataReceived += new EventHandler<COMRecvEventArgs>(com_dataReceived);
            }
        }

        public Packet PacketObject
        {
            get
            {
                return packet;
            }
        }

        public int WindowSize
        {
            get
            {
                return windowSize;
            }
            set
            {
                // The upper limit keeps every sequence number at 8 or below, so it fits in the low
                // nibble of a DAT header byte.
                if (value < 2 || value > 9)
                    throw new Exception("Invalid window size");
                windowSize = value;
            }
        }

        /// <summary>
        /// One sequence slot is always left unused so a full window never makes startWindow equal
        /// endWindow, which would read as empty. Example: windowSize 4 with 2 frames queued gives 4
        /// - 2 - 1 = 1 free slot.
        /// </summary>
        public int AvailableWindow
        {
            get
            {
                lock (this)
                {
                    if (!Connected) return 0;

                    return windowSize-sendBuffer.Count-1;
                }
            }
        }

        public ComTimer Timer
        {
            get
            {
                return timer;
            }
        }

        #region EventSet
        public event EventHandler<ValueEventArgs<bool>> ConnectStateChange;
        /// <summary>
        /// Reports true when the worker thread starts and false after it has stopped.
        /// </summary>
        public event EventHandler<ValueEventArgs<bool>> ThreadStateChange;

        public event EventHandler<ValueEventArgs<Log.LogObject>> LogMessage;
        /// <summary>
        /// Raised on the port's receive thread with the payload of each in-order data frame, header
        /// byte removed.
        /// </summary>
        public event EventHandler<ValueEventArgs<byte[]>> DataReceived;
        /// <summary>
        /// The type is the low nibble of the datagram's header byte and the buffer holds the rest
        /// of the frame.
        /// </summary>
        public event EventHandler<UDPPacket> UDPDataReceived;

        private void fireDataReceived(byte[] data)
        {
            if (DataReceived != null)
                DataReceived(this, new ValueEventArgs<byte[]>(data));
        }

        private void fireUDPReceived(int type, byte[] data)
        {
            if (UDPDataReceived != null)
                UDPDataReceived(this, new UDPPacket(type, data));
        }

        private void fireConnectChange()
        {
            if (ConnectStateChange != null)
                ConnectStateChange(this, new ValueEventArgs<bool>(Connected));
        }

        private void fireThreadState(bool state)
        {
            if (ThreadStateChange != null)
                ThreadStateChange(this, new ValueEventArgs<bool>(state));
        }

        private void fireLog(Object obj, Log.LogLevelEnum level)
        {
            if (LogMessage != null)
                LogMessage(this, new ValueEventArgs<Log.LogObject>(new Log.LogObject(level, obj)));
        }

        private void fireLog(Object obj)
        {
            fireLog(obj, Log.LogLevelEnum.Info);
        }

        private void fireLog(Exception ex)
        {
            fireLog(ex, Log.LogLevelEnum.Error);
        }
        #endregion

        #region RunningControl
		/// <summary>
		/// Does nothing while a worker thread is alive. Otherwise it resets state, opens the port
		/// and starts a thread running threadProc; com.open() is called directly, so COMObject must
		/// be set first.
		/// </summary>
		public void start()
        {
            if (thread != null && thread.Alive) return;

            initState();

            com.open();

            thread = new ThreadBase(new Parameterized_ThreadStart(threadProc), this);
            thread.ThreadStarted += thread_ThreadStarted;
            thread.ThreadStopped += thread_ThreadStopped;
            thread.StartThread();
        }
        /// <summary>
        /// Only asks the thread to stop; the port is disposed and cleared later in
        /// thread_ThreadStopped, so COMObject has to be assigned again before another start().
        /// </summary>
        public void stop()
        {
            try
            {
                if (thread == null) return;

                fireLog("Stopping slide-window thread!");
                thread.StopThread();
            }
            catch (Exception e)
            {
                fireLog(e.Message);
            }
        }

        /// <summary>
        /// Runs when the worker thread ends: disposes and detaches the port, clears the thread
        /// reference so start() can create a new thread, and reports the connection state and the
        /// stopped thread.
        /// </summary>
        private bool thread_ThreadStopped(Object sender, bool success)
        {
            try
            {
                fireLog("slide-window thread was stopped!");
                com.Dispose();
                com = null;
            }
            catch (Exception e)
            {
                fireLog(e);
            }
            thread = null;

            fireConnectChange();
            fireThreadState(false);
			return true;
        }

        private bool thread_ThreadStarted(Object sender, bool success)
        {
            fireLog("slie-window thread started!");
            fireThreadState(true);
			return true;
        }

        /// <summary>
        /// Worker-thread body: calls run() repeatedly with no wait between cycles until the thread
        /// is asked to close. An exception ends the loop and is logged, and in every case the port
        /// is closed and Connected cleared.
        /// </summary>
        private Boolean threadProc(Object sender, Object param)
        {
            try
            {
                while (thread.IsClosing == false)
                    run();
                return true;
            }
            catch (Exception e)
            {
                fireLog(e);
                return false;
            }
            finally
            {
                com.close();

                Connected = false;
            }
        }
        #endregion

        public void send(byte[] buffer)
        {
            send(buffer, 0, buffer.Length);
        }

        public void send(byte[] buffer, int offset, int count)
        {
            lock (this)
            {
                // The check runs inside the lock, so two callers cannot both take the last free slot.
                if (AvailableWindow == 0)
                    throw new Exception("Available window is 0");

				// The header byte holds DAT in the high nibble and the frame's sequence number in
				// the low nibble. Example: windowSize 4 and endWindow 3 give header 0x13, and
				// endWindow wraps to 0. The frame is only queued here; the Transfer worker writes
				// it on a later cycle.
				byte[] b = new byte[count+1];
				b[0] = (byte)(DAT | endWindow);
				Array.Copy(buffer, offset, b, 1, count);
				sendBuffer.Add(b);

                endWindow = (endWindow + 1) % windowSize;
            }
        }

        /// <summary>
        /// Datagrams are not sequenced or acknowledged: the header is UDP with a zero low nibble,
        /// and this method puts no limit on how many are queued.
        /// </summary>
        public void sendUDP(byte[] buffer, int offset, int count)
        {
            if (!Connected) throw new Exception("Not connected");

            lock (this)
            {
                byte[] b = new byte[count + 1];
                b[0] = UDP;
                Array.Copy(buffer, offset, b, 1, count);
                udpBuffer.Add(b);
            }
        }

        /// <summary>
        /// Removes and returns the oldest queued datagram, or returns null when none is waiting.
        /// </summary>
        protected byte [] getUDPData()
        {
            lock (this)
            {
                if (udpBuffer.Count == 0) return null;
                byte[] ret = udpBuffer[0];
                udpBuffer.RemoveAt(0);
                return ret;
            }
        }

        public class UDPPacket : EventArgs
        {
            public int type;
            public byte[] buffer;

            public UDPPacket(int type, byte[] buffer)
            {
                this.type = type;
                this.buffer = buffer;
            }
        }

        #region CommandPacket
        public enum SubStateEnum
        {
            None,
            Connect_Write_SYN,
            Connect_Wait_SYN,
            Listen_Wait_SYN,
            Listen_Wait_ACK,
            Transfer,
        }

        public enum MainStateEnum
        {
            None,
            Connect,
            Listen,
            Transfer,
        }
        /// <summary>
        /// The high nibble of a frame's first byte gives its kind; for DAT the low nibble is the
        /// sequence number, and for UDP it is a type value.
        /// </summary>
        const byte DAT = 0x10;
        const byte CMD = 0x20;
        const byte UDP = 0x30;
        /// <summary>
        /// A command frame is exactly five bytes: CMD, command, window, command2, window2.
        /// </summary>
        const int cmdPacketLen = 5;
        const byte
            POL = 0x50,    // POll
            PACK = 0x51,    // PollACK
            ACK = 0x41,    // ACKnowledge
            NAK = 0x4e,    // Nagative ACK
            RTR = 0x52,    // ReTRansmit
            SYN = 0x53,    // SYNchronous mode
            WIN = 0x57,    // WINdow
            FIN = 0x46;     // asynchronous mode;

        /// <summary>
        /// Sequential layout with 1-byte packing, so the five fields map one-to-one onto the five
        /// bytes of a command frame in ByteArrayToStruct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CommandPacket
        {
            public byte iop;
            public byte command;
            public byte window;
            public byte command2;
            public byte window2;
        }
        #endregion
        #region ThreadWork
        #region LowLevelProcess
        /// <summary>
        /// Drops the oldest unacknowledged frame; the ACK handler calls it once for each frame the
        /// ACK covers.
        /// </summary>
        public void removeHeadWindow()
        {
            lock (this)
            {
                sendBuffer.RemoveAt(0);
            }
        }

        #endregion

        #region EventProcess
        void com_dataReceived(object sender, COMRecvEventArgs e)
        {
            // Runs on the port's receive thread; the Packet object's PacketReceived event then
            // hands each complete frame to packet_PacketReceived.
            packet.addData(e.buf, e.len);
        }

        void packet_PacketReceived(object sender, PacketEventArgs e)
        {
            // The same frame means different things depending on whether the current worker is
            // Connect, Listen or Transfer.
            currentWorker.processPacket(e.data);
        }
        #endregion

#region OTHERS
        // ThreadWork : Run for cycle
        public void run()
        {
            // A false from run() means a timeout, and retry() gets a chance to recover. Only a
            // false from retry() resets the link, and every worker in this class returns true
            // there, so recovery stays inside the worker.
            if (!currentWorker.run())
            {
                if(!currentWorker.retry())
                    initState();
            }
        }
        #endregion
        #endregion

        #region WorkerClasses

        private  Dictionary<MainStateEnum, SlideWindow_Worker> workerList = new Dictionary<MainStateEnum, SlideWindow_Worker>();
        private SlideWindow_Worker currentWorker = null;

        /// <summary>
        /// Base for the per-state workers: processPacket runs on the receive thread, run() is
        /// polled on the worker thread and returns false on timeout, retry() follows such a false,
        /// and init() resets the worker when it becomes current.
        /// </summary>
        private  abstract class SlideWindow_Worker
        {
            protected SlideWindow slideWindow;

            public abstract void processPacket(byte[] data);

            public abstract bool run();

            public SlideWindow_Worker(SlideWindow slideWindow)
            {
                this.slideWindow = slideWindow;
                // The virtual init() runs here before the derived constructor body; derived field
                // initializers such as the Transfer idle timer have already run, so init() can use
                // them.
                init();
            }

            public virtual void init()
            {
            }

            public virtual  void idle()
            {
            }

            public virtual bool retry()
            {
                return true;
            }

            public static bool isCommandPacket(byte[] data)
            {
                // A frame with a CMD header but any length other than five bytes counts as neither
                // a command nor a data frame.
                return ((data[0] & 0xf0) == CMD) && (data.Length == cmdPacketLen);
            }

            public static bool isDataPacket(byte[] data)
            {
                return (data[0] & 0xf0) == DAT;
            }

            public static bool isUDPPacket(byte[] data)
            {
                return (data[0] & 0xf0) == UDP;
            }

            #region SendMethods
            public void sendCommand(int command)
            {
                sendCommand(command, 0, 0, 0);
            }

            public void sendCommand(int command, int data)
            {
                sendCommand(command, data, 0, 0);
            }

            public void sendCommand(int command, int data1, int command2, int data2)
			{
				byte[] buffer = new byte[cmdPacketLen];
				buffer[0] = CMD;
				buffer[1] = (byte)command;
				buffer[2] = (byte)data1;
                buffer[3] = (byte)command2;
                buffer[4] = (byte)data2;

                // Command frames are written straight to the port, bypassing sendBuffer, so the
                // window neither numbers nor retransmits them.
                byte[] f = Packet.encodePacket(buffer);

                slideWindow.com.write(f, 0, f.Length);
            }

            /// <summary>
            /// Writes a frame that already has its header byte, such as a queued data frame or
            /// datagram, through the same encoding.
            /// </summary>
            public void sendWindow(byte[] buf)
            {
                byte[] f = Packet.encodePacket(buf);
                slideWindow.com.write(f, 0, f.Length);
            }

            #endregion
        }

        #region ConnectState

        /* send  : SYN w0 . . . . FIN
         * 
         * recv  : . ACK . . SYN FIN
         */

        private class SlideWindow_Connect : SlideWindow_Worker
        {
            private ConnectState state;
        
            private enum ConnectState
            {
                Write_SYN,
                Wait_SYN
            }

            public SlideWindow_Connect(SlideWindow slideWindow)
                : base(slideWindow)
            {
            }

            public override void init()
            {
                state = ConnectState.Write_SYN;
            }

            /// <summary>
            /// Only a five-byte SYN/ACK reply is accepted. Anything else, and any frame received
            /// while still in Write_SYN, is ignored.
            /// </summary>
            public override void processPacket(byte[] data)
            {
                if (!isCommandPacket(data)) return;

                CommandPacket packet = ObveRo.Utility.ByteArrayToStruct<CommandPacket>(data);

                if (packet.command != SYN || packet.command2 != ACK) return;

                switch (state)
                {
                    case ConnectState.Write_SYN:
                        break;
                    case ConnectState.Wait_SYN:
                        #region Wait_SYN
                        int rem = packet.window;
                        if (rem < 0 || rem > 9)
                            break;

                        // window2 must echo the startWindow this client sent in its SYN. rem, the
                        // server's starting number, becomes remoteAck because the server's first
                        // data frame must carry it.
                        if (packet.window2 == slideWindow.startWindow)
                        { 
                            slideWindow.remoteAck = rem;
                            sendCommand(ACK, slideWindow.remoteAck);
                            slideWindow.setCurrentWorker(MainStateEnum.Transfer);

                            slideWindow.timer.clearRetry();
                            slideWindow.Connected = true;
                            slideWindow.fireLog("Connected to peer");
                        }
                        #endregion
                        break;
                }
            }

            public override bool run()
            {
                switch (state)
                {
                    // sender
                    case ConnectState.Write_SYN:
                        slideWindow.Connected = false;
                        slideWindow.fireLog("SYN");
                        // The SYN carries this side's starting sequence number and, in window2,
                        // its window size, which the server adopts.
                        sendCommand(SYN, slideWindow.startWindow, 0, slideWindow.WindowSize);      // SYN..
                        state = ConnectState.Wait_SYN;
                        slideWindow.timer.startTimer();
                        break;
                    case ConnectState.Wait_SYN:       // wait SYN..(0/2)..FIN, reply ACK..(0/2)
                        // A timeout returns false so SlideWindow.run() calls retry(), and the next
                        // cycle sends SYN again.
                        if(slideWindow.timer.IsTimeout)
                        {
                            slideWindow.fireLog("SYN timeout");
                            return false;
                        }
                        break;
                }
                return true;
            }

            public override bool retry()
            {
                switch (state)
                {
                    // sender
                    case ConnectState.Write_SYN:
                        break;
                    case ConnectState.Wait_SYN:       // wait SYN..(0/2)..FIN, reply ACK..(0/2)
                        {
                            // Going back to Write_SYN makes the next run() resend SYN; returning
                            // true keeps initState() from being called, so a client keeps retrying
                            // the handshake with no limit.
                            state = ConnectState.Write_SYN;
                        }
                        break;
                }
                return true;
            }
        }
        #endregion
        #region ListenState
        /// <summary>
        /// Server handshake: waits for SYN, answers with SYN/ACK, then waits for the client's ACK.
        /// Its run() always returns true, so a server stays in this state until a valid exchange
        /// arrives.
        /// </summary>
        private class SlideWindow_Listen : SlideWindow_Worker
        {
            ListenState state;

            private enum ListenState
            {
                Wait_SYN = 0,
                Wait_ACK
            }

            public SlideWindow_Listen(SlideWindow slideWindow)
                : base(slideWindow)
            { }

            public override void init()
            {
                state = ListenState.Wait_SYN;
            }

            public override void processPacket(byte[] data)
            {
                if (!isCommandPacket(data))
                {
                    // A non-command frame is answered with FIN, which a peer already in Transfer
                    // treats as a reset.
                    slideWindow.fireLog("FIN");
                    sendCommand(FIN);
                    return;
                }

                CommandPacket packet = ObveRo.Utility.ByteArrayToStruct<CommandPacket>(data);

                // A SYN while waiting for ACK means our SYN/ACK was lost and the client tried
                // again, so the handshake starts over and the SYN is answered once more.
                if (packet.command == SYN) state = ListenState.Wait_SYN;

                bool fin = false;

                switch (state)
                {
                    case ListenState.Wait_SYN:
                        #region Wait_SYN
                        if (packet.command != SYN)
                            fin = true;
                        else
                        {
                            int w = packet.window;
                            int w2 = packet.window2;
                            // Out-of-range numbers are dropped without a FIN: window must be a
                            // sequence number from 0 to 9 and window2 a window size from 2 to 9.
                            if (0 > w || 9 < w || 2 > w2 || 9 < w2)
                                break;

                            slideWindow.remoteAck = w;
                            // The server takes the client's window size, written to the field
                            // directly rather than through the WindowSize setter, with the same 2
                            // to 9 range.
                            slideWindow.windowSize = w2;
                            sendCommand(SYN, slideWindow.startWindow, ACK, slideWindow.remoteAck);      // SYN..(w/W)..ACK
                            state = ListenState.Wait_ACK;
                            slideWindow.timer.startTimer();
                            slideWindow.fireLog("RCV SYN");
                        }
                        #endregion
                        break;
                    case ListenState.Wait_ACK:
                        #region Wait_ACK
                        // Any other command, or an ACK whose number is out of range, gets a FIN;
                        // the ACK's value is not compared with anything else.
                        if (packet.command != ACK)
                            fin = true;
                        else
                        {
                            int w = packet.window;
                            if (0 > w || 9 < w)
                                fin = true;
                            else
                            {
                                slideWindow.timer.clearRetry();
                                slideWindow.setCurrentWorker(SlideWindow.MainStateEnum.Transfer);

                                slideWindow.fireLog("RCV ACK");
                                slideWindow.Connected = true;
                            }
                        }
                        #endregion
                        break;
                }

                if (fin)
                {
                    slideWindow.fireLog("FIN");
                    sendCommand(FIN, 0);
                }
            }

            public override bool run()
            {
                return true;
            }
        }
        #endregion
        #region TransferState
        /// <summary>
        /// Transfer state. The receive side accepts only the frame numbered remoteAck and asks for
        /// a resend of anything else, and the send side writes queued frames in order and moves
        /// ackWindow back when an RTR arrives.
        /// </summary>
        private class SlideWindow_Transfer : SlideWindow_Worker
        {
            const int defIdleTime = 2000;
            /// <summary>
            /// Link supervision separate from the shared retransmit timer; it is reset by init()
            /// and by each POL or PACK received.
            /// </summary>
            ComTimer idleTimer = new ComTimer(defIdleTime);

            public SlideWindow_Transfer(SlideWindow slideWindow)
                : base(slideWindow)
            {
            }

            public override void init()
            {
                idleTimer.reset();               
            }

            public override void processPacket(byte[] data)
            {
                if (isDataPacket(data))
                {
                    // The low nibble is the sender's sequence number; a value above 9 is dropped
                    // without any reply.
                    int w = (data[0] & 0x0f);

                    if (0 <= w && w <= 9)
                    {
                        if (w == slideWindow.remoteAck)
                        {
                            #region DAT
                            byte[] b = new byte[data.Length - 1];
                            Array.Copy(data, 1, b, 0, data.Length - 1);
                            slideWindow.fireDataReceived(b);

                            // An in-order frame is delivered and acknowledged with the next
                            // expected number. Example: windowSize 3 and remoteAck 2: frame 2 is
                            // delivered and ACK 0 is sent.
                            slideWindow.remoteAck = (slideWindow.remoteAck + 1) % slideWindow.windowSize;
                            sendCommand(ACK, slideWindow.remoteAck);
                            #endregion
                        }
                        else
                        {
                            // Any other number, such as a repeat or a frame that arrives after a
                            // missing one, gets an RTR with the expected number so the sender goes
                            // back to it.
                            sendCommand(RTR, slideWindow.remoteAck);
                            slideWindow.fireLog("RTR");
                        }
                    }
                }
                else if (isCommandPacket(data))
                {
                    CommandPacket packet = ObveRo.Utility.ByteArrayToStruct<CommandPacket>(data);

                    int start = slideWindow.startWindow;
                    int end = slideWindow.endWindow;
                    int ack = slideWindow.ackWindow;
                    int offset = 0;
                    int rem = packet.window;
                    
                    // Unwraps the indexes so plain comparisons work: when start > end, everything
                    // is shifted by windowSize - start, so start becomes 0. Example: windowSize 5,
                    // start 3, end 1 and peer value 0 give offset 2, start 0, end 3, rem 2.
                    if (start > end)
                    {
                        offset = slideWindow.windowSize - slideWindow.startWindow;
                        start = (start + offset) % slideWindow.windowSize;
                        end = (end + offset) % slideWindow.windowSize;
                        ack = (ack + offset) % slideWindow.windowSize;
                        rem = (rem + offset) % slideWindow.windowSize;
                    }

                    if (packet.command == ACK)
                    {
                        // The ACK must cover at least one outstanding frame. Every frame it
                        // covers is removed, as one ACK covers several when an earlier one is lost.
                        // The worker reads the indexes and the buffer under the same lock.
                        if (start < rem && rem <= end)
                        {
                            lock (slideWindow)
                            {
                                // startWindow takes the peer's unshifted number, while the loop
                                // removes rem - start frames. In the example above, frames 3 and 4
                                // are removed and startWindow becomes 0.
                                slideWindow.startWindow = packet.window;
                                for (int i = start; i < rem; i++) slideWindow.removeHeadWindow();
                            }

                            slideWindow.fireLog("RCV ACK : " + slideWindow.startWindow);

                            // A valid ACK clears the retry count and restarts the timeout for the
                            // frames still outstanding.
                            slideWindow.timer.clearRetry();
                            slideWindow.timer.startTimer();
                        }
                        else
                        {
                            slideWindow.fireLog(String.Format("Invalid ACK ({0}< ??? <={1}, {2}) rcv_window={3}"
                                , slideWindow.startWindow, slideWindow.endWindow, slideWindow.ackWindow, packet.window));
                        }
                    }
                    else if (packet.command == WIN)
                    {
#region WIN_CONVERT
                        // The peer's retry() sends WIN with its start, end and next-to-send
                        // numbers. They are unwrapped by the peer's start, and this side's
                        // remoteAck is shifted by the same offset.
                        start = packet.window;
                        end = packet.command2;
                        ack = packet.window2;
                        offset = 0;
                        
                        if (start > end)
                        {
                            offset = slideWindow.windowSize - start;
                            start = (start + offset) % slideWindow.windowSize;
                            end = (end + offset) % slideWindow.windowSize;
                            ack = (ack + offset) % slideWindow.windowSize;
                        }
                        rem = (slideWindow.remoteAck + offset) % slideWindow.windowSize;
#endregion

                        if (start <= rem && rem <= end)
                        {
                            // If the peer has already sent beyond the frame expected here (rem <
                            // ack), RTR sends it back to remoteAck. Otherwise the ACK is repeated.
                            if (rem < ack)
                            {       // wrong packet : RTR ack index
                                slideWindow.fireLog("REQ RTR : " + slideWindow.remoteAck);
                                sendCommand(RTR, slideWindow.remoteAck);
                            }
                            else
                            {
                                slideWindow.fireLog("ACK only : " + slideWindow.remoteAck);
                                sendCommand(ACK, slideWindow.remoteAck);
                            }
                        }
                        else
                        {
                            slideWindow.fireLog("Invalid range WIN");       // wrong packet : unexpected error
                        }
                    }
                    else if (packet.command == RTR)
                    {
                        if (start <= rem && rem < end)
                        {
                            // An RTR must name an outstanding frame (start <= rem < end).
                            // ackWindow is set to it so the following run() cycles resend from
                            // there, while sendBuffer and startWindow stay as they are.
                            slideWindow.ackWindow = packet.window;

                            slideWindow.fireLog("RCV RTR");
                            slideWindow.timer.startTimer();
                        }
                        else
                        {
                            slideWindow.fireLog (String.Format("Invalid RTR ({0}<= ??? <{1}, {2} rcv_window={3}"
                                , slideWindow.startWindow, slideWindow.endWindow, slideWindow.ackWindow, packet.window));
                        }
                    }
                    else if (packet.command == SYN || packet.command == FIN)
                    {
                        slideWindow.fireLog("SYN or FIN : 0x" + packet.command.ToString("X"));
                        // A SYN or FIN during transfer resets the link and restarts the handshake
                        // for this side's role.
                        slideWindow.initState();
                    }
                    else if (packet.command == POL)
                    {
                        slideWindow.fireLog("REQ POL");
                        sendCommand(PACK);
                        idleTimer.reset();   // the server hears the client's POL, as the client hears PACK
                    }
                    else if (packet.command == PACK)
                    {
                        idleTimer.reset();
                    }
                    else
                    {
                        slideWindow.fireLog("Unknown command : " + packet.command);
                    }
                }
                else if (isUDPPacket(data))
                {
                    byte[] b = new byte[data.Length - 1];
                    Array.Copy(data, 1, b, 0, data.Length - 1);

                    // The type is the header's low nibble, which sendUDP leaves at 0.
                    slideWindow.fireUDPReceived(data[0] & 0x0f, b);
                }
            }

            public override bool run()
            {
                int start, end, ack;
                int offset = 0;
                byte[] frame = null;

                // An ACK on the receive thread moves startWindow and drops the frames it covers
                // under the window's lock, so the indexes and the frame are read under it too. The
                // frame is written outside it, as the port's receive thread holds the port's lock
                // first.
                lock (slideWindow)
                {
                    start = slideWindow.startWindow;
                    end = slideWindow.endWindow;
                    ack = slideWindow.ackWindow;

                    if (start > end)
                    {
                        offset = slideWindow.windowSize - slideWindow.startWindow;
                        start = (start + offset) % slideWindow.windowSize;
                        end = (end + offset) % slideWindow.windowSize;
                        ack = (ack + offset) % slideWindow.windowSize;
                    }

                    if (start != end && (start<=ack && ack<end))
                    {
                        // An ackWindow inside [start, end) means a queued frame is still unsent,
                        // and its position in sendBuffer is its distance from start. Example:
                        // windowSize 5 with start 3, end 1 and ack 4 unwraps to 0, 3, 1, so
                        // sendBuffer[1], frame 4, is written.
                        int p = ack - start;
                        frame = slideWindow.sendBuffer[p];
                    }
                }
                if (frame != null)
                {
                    sendWindow(frame);

                    // At most one frame is written per cycle; ackWindow then moves on and the
                    // retransmit timer restarts.
                    slideWindow.ackWindow = (slideWindow.ackWindow + 1) % slideWindow.windowSize;

                    slideWindow.timer.startTimer();
                }
                // When nothing is outstanding, one queued datagram may go out and idle supervision
                // runs. The retransmit timer is not checked, so an empty window never leads to
                // retry().
                if (start == end)
                {
                    byte[] b = slideWindow.getUDPData();
                    if (b != null) sendWindow(b);
                    idle();
                    return true;
                }
                // While frames are outstanding, a timeout returns false and SlideWindow.run()
                // calls retry().
                return !slideWindow.timer.IsTimeout;
            }

            public override bool retry()
            {
                // Sends no data frame itself: WIN reports this side's start, end and ackWindow so
                // the peer answers with ACK or RTR. Returning true keeps the link from being
                // reset.
                sendCommand(WIN, slideWindow.startWindow, slideWindow.endWindow, slideWindow.ackWindow);
                slideWindow.timer.startTimer();

                return true;
            }

            public override void idle()
            {
                // Reached only while the send window is empty; each expiry adds one retry and
                // rearms the timer.
                if (idleTimer.IsTimeout)
                {
                    // Without PACK replies (client) or POL requests (server), the link resets
                    // after the idle retry limit. Only the client sends POL, and the server
                    // answers it.
                    if (idleTimer.IsRetrySoldOut())
                    {
                        slideWindow.fireLog("Connection closed.... set to initial state");
                        slideWindow.initState();
                    }
                    else
                    {
                        idleTimer.addRetry();
                        if (slideWindow.Role == RoleEnum.Client)
                        {
                            sendCommand(POL);
                        }
                        idleTimer.startTimer();
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
