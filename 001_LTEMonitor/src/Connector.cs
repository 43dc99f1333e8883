/*
 * Owns one COMObject, hands its received bytes to every registered listener, and runs a thread
 * that sends queued AT commands one at a time. start opens the port and starts the thread, and
 * stop undoes both. The thread takes the oldest queued command, writes it, then waits until a
 * reply through the AT3GPPParser marks it handled or command_timer expires before sending the
 * next. Two separate locks guard the listeners (this) and the queue (command_list).
 */
using ObveRo;
using ObveRo.COM;
using System;
using System.Collections.Generic;
using System.Text;

namespace LTEMonitor
{
    internal class Connector
    {
        COMObject comObject;
        /// <summary>
        /// Used as a set, so a listener is registered at most once.
        /// </summary>
        Dictionary<IConnectorListener, IConnectorListener> listenerList = new Dictionary<IConnectorListener, IConnectorListener>();
        List<AT3GPPCommand> command_list = new List<AT3GPPCommand>();
        /// <summary>
        /// Restarted with each command's own Timeout just before that command is written.
        /// </summary>
        ComTimer command_timer = new ComTimer();

        public event EventHandler<ValueEventArgs<AT3GPPCommand>> ATCommandBeginTx;
        public event EventHandler<ValueEventArgs<AT3GPPCommand>> ATCommandEndTx;
        public event EventHandler<ValueEventArgs<Exception>> ConnectorExceptionRaised;
        public event EventHandler<ValueEventArgs<AT3GPPCommand>> ATCommandHandled;

        ObveRo.ThreadBase command_thread;

        public void start(COMObject obj)
        {
            try
            {
                // Restarting closes the previous port and thread first, even when that port has
                // dropped, so two threads never compete for the queue.
                if (comObject != null)
                {
                    stop();
                }

                // Subscribes before open, so what the port raises as it opens is not lost.
                comObject = obj;
                comObject.dataReceived += ComObject_dataReceived;
                comObject.open();

                start_thread();
            }
            catch (Exception ex)
            {
                // Undoes a partial start, unsubscribing and closing the port if it was assigned,
                // before rethrowing to the caller.
                stop();
                throw ex;
            }
        }

        public void stop()
        {
            if (comObject == null)
            {
                return;
            }

            // The command thread is stopped before the port is unhooked and closed.
            stop_thread();

            comObject.dataReceived -= ComObject_dataReceived;
            comObject.close();
            comObject = null;
        }

        public bool Ready
        {
            get { return comObject != null && comObject.ready(); }
        }

        public void addListener(IConnectorListener listener)
        {
            lock (this)
            {
                if (listenerList.ContainsKey(listener))
                {
                    return;
                }
                listenerList[listener] = listener;
            }
        }

        public void removeListenner(IConnectorListener listener)
        {
            lock (this)
            {
                if (!listenerList.ContainsKey(listener))
                {
                    return;
                }
                listenerList.Remove(listener);
            }
        }

        /// <summary>
        /// Returns the first listener with that name in enumeration order, or null. Names must be
        /// unique for the result to be predictable.
        /// </summary>
        public IConnectorListener getParser(string name)
        {
            lock (this)
            {
                foreach (var listener in listenerList.Values)
                {
                    if (listener.Name == name)
                    {
                        return listener;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// IsInstanceOfType also matches subclasses of type.
        /// </summary>
        public IConnectorListener getParser(Type type)
        {
            lock (this)
            {
                foreach (var listener in listenerList.Values)
                {
                    if (type.IsInstanceOfType(listener))
                    {
                        return listener;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Bytes are dropped silently when the port is not ready. On a write failure, subscribers
        /// are told asynchronously and the exception still reaches the caller.
        /// </summary>
        internal void write(byte[] res)
        {
            try
            {
                if (!Ready) return;
                comObject.write(res, 0, res.Length);
            }
            catch (Exception ex)
            {
                ConnectorExceptionRaised?.BeginInvoke(this, new ValueEventArgs<Exception>(ex), null, null);
                throw ex;
            }
        }

        internal void write(string str)
        {
            write(Encoding.Default.GetBytes(str));
        }

        internal void write_line(string str)
        {
            write(Encoding.Default.GetBytes(str + "\r\n"));
        }

        /// <summary>
        /// Listeners run one after another on the port's receive thread while the listener lock is
        /// held, so addListener and removeListenner wait until delivery ends. The offset passed is
        /// always 0.
        /// </summary>
        private void ComObject_dataReceived(object sender, COMRecvEventArgs e)
        {
            lock (this)
            {
                foreach (var listener in listenerList.Keys)
                {
                    listener.onConnector_DataReceived(this, e.buf, 0, e.len);
                }
            }
        }

        void start_thread()
        {
            command_thread = new ThreadBase(command_thread_proc, null);
            command_thread.StartThread();
        }

        void stop_thread()
        {
            if (command_thread != null)
            {
                command_thread.StopThread();
                command_thread = null;
            }
        }

        /// <summary>
        /// Both events run synchronously around the write. If the write throws, ATCommandEndTx is
        /// not raised.
        /// </summary>
        void write_command(AT3GPPCommand cmd)
        {
            ATCommandBeginTx?.Invoke(this, new ValueEventArgs<AT3GPPCommand>(cmd));
            write(cmd.Command + "\r\n");
            ATCommandEndTx?.Invoke(this, new ValueEventArgs<AT3GPPCommand>(cmd));
        }

        /// <summary>
        /// Marks the command, stores the final element, links that element back to the command,
        /// then raises ATCommandHandled asynchronously.
        /// </summary>
        void set_command_handle_result(AT3GPPCommand cmd, bool success, AT3GPPParser.Element e = null)
        {
            cmd.set_handled(success);
            cmd.Result = e;
            if (e != null) { e.at_cmd = cmd; }
            ATCommandHandled?.BeginInvoke(this, new ValueEventArgs<AT3GPPCommand>(cmd), null, null);
        }

        /// <summary>
        /// cmd is shared between this loop and the response closure, which runs on the parser's
        /// thread. The closure copies it to c so the check and the updates use the same command
        /// even if the loop replaces it meanwhile.
        /// </summary>
        bool command_thread_proc(object thread_object, object param)
        {
            ThreadBase t = thread_object as ThreadBase;
            AT3GPPCommand cmd = null;
            AT3GPPParser.AT3GPPParserDelegate response_handler = delegate (object sender, AT3GPPParser.Element e)
            {
                var c = cmd;
                if (c != null && !c.Handled)
                {
                    if (e.evt == AT3GPPParser.event_type_t.evt_ok
                        || e.evt == AT3GPPParser.event_type_t.evt_error)
                    {
                        // OK and ERROR finish the command, and only OK counts as success.
                        set_command_handle_result(c, e.evt == AT3GPPParser.event_type_t.evt_ok, e);
                        return;
                    }
                    c?.add_response(e);
                    // A +CME ERROR notification is the command's final result: it marks the
                    // command as failed and is not sent again, so its answer cannot reach the next.
                    if (e.evt == AT3GPPParser.event_type_t.evt_notification && e.command == AT3GPPResponse.CME_ERROR)
                    {
                        c.set_handled(false);
                        set_command_handle_result(c, false, null);
                    }
                }
            };
            // The parser comes from Global.Connector, not from this instance, and must be
            // registered before the thread starts. Otherwise parser is null and the subscription
            // throws before the loop.
            var parser = Global.Connector.getParser(AT3GPPParser.ParserName) as AT3GPPParser;
            parser.ReceivedHandler += response_handler;

            try
            {
                while (!t.IsClosing)
                {
                    // The loop holds one command at a time: with none it takes the next one, with
                    // a handled one it clears it, and on timeout it reports failure.
                    if (cmd == null)
                    {
                        cmd = get_next_command();
                        if (cmd != null)
                        {
                            // The timer starts before the write, so write time counts toward the
                            // timeout.
                            command_timer.Timeout = cmd.Timeout;
                            command_timer.startTimer();
                            write_command(cmd);
                        }
                    }
                    else if (cmd.Handled)
                    {
                        cmd = null;
                    }
                    else if (command_timer.IsTimeout)
                    {
                        ObveRo.Logger.Log.addLine("*** Command timeout : " + cmd.Command);
                        // The handler is called directly with false. Handled stays false, and the
                        // closure ignores replies once cmd is cleared.
                        cmd.Handler?.Invoke(cmd, false);
                        cmd = null;
                    }
                }
            }
            catch(Exception ex)
            {
                ObveRo.Logger.Log.addLine(ex);
            }
            // Clearing cmd first makes the closure ignore any reply that arrives before it is
            // unsubscribed.
            cmd = null;
            parser.ReceivedHandler -= response_handler;
            return true;
        }

        public AT3GPPCommand add_command(string cmd, AT3GPPCommand.command_response_handler_delegate handler=null, object tag=null, int timeout = 5000)
        {
            return add_command(new AT3GPPCommand(cmd, handler, tag, timeout));
        }

        public AT3GPPCommand add_command(AT3GPPCommand cmd)
        {
            lock (command_list)
            {
                command_list.Add(cmd);
            }
            return cmd;
        }

        /// <summary>
        /// Clears only commands still waiting. A command already sent keeps running until it is
        /// handled or times out.
        /// </summary>
        public void remove_all_command()
        {
            lock (command_list)
            {
                command_list.Clear();
            }
        }

        /// <summary>
        /// Takes commands in first-in, first-out order and returns null when the queue is empty.
        /// </summary>
        public AT3GPPCommand get_next_command()
        {
            lock (command_list)
            {
                if (command_list.Count == 0) return null;
                var cmd = command_list[0];
                command_list.RemoveAt(0);
                return cmd;
            }
        }

        public int get_command_count()
        {
            lock (command_list)
            {
                return command_list.Count;
            }
        }
    }
}
