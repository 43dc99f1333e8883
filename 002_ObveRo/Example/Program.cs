/*
 * Runs LinkDemo in a RunnableDialog once the log window is shown, then logs the dialog's result.
 * LinkDemo pairs a client and a server SlideWindow over two NullModem ends and waits for both to
 * connect. It then sends each message from the client and then from the server, each send first
 * waiting for window room, and ends with one UDP frame from the client. Every receive callback
 * logs the bytes and bumps a shared counter, which the final wait compares with the expected
 * total. Both windows are stopped in the finally block whatever the outcome.
 */
using ObveRo.COM;
using ObveRo.Control;
using ObveRo.Logger;
using Stubs;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ObveRo.Example
{
    /// <summary>
    /// Links a client and a server SlideWindow over a null-modem cable, sends a few messages each
    /// way and one UDP frame, and logs what each side receives.
    /// </summary>
    class LinkDemo : Runnable
    {
        static readonly string[] messages = { "hello", "how are you?", "bye" };
        /// <summary>
        /// Receive callbacks from both windows increment this through Interlocked in log, and the
        /// progress bar and the final wait read it.
        /// </summary>
        int received = 0;

        public bool run(RunnableDialog dlg)
        {
            SlideWindow client = new SlideWindow();
            SlideWindow server = new SlideWindow();
            server.Role = SlideWindow.RoleEnum.Server;
            NullModem end = new NullModem();
            client.COMObject = end;
            // The server end is built from the client's NullModem, so the two are joined as one
            // link.
            server.COMObject = new NullModem(end);
            client.DataReceived += (sender, e) => log("client received: ", e.Value);
            server.DataReceived += (sender, e) => log("server received: ", e.Value);
            server.UDPDataReceived += (sender, e) => log("server received UDP type " + e.type + ": ", e.buffer);

            dlg.updateStatus("Connecting...");
            server.start();
            client.start();
            try
            {
                if (!waitFor(dlg, () => client.Connected && server.Connected)) return false;
                for (int i = 0; i < messages.Length; i++)
                {
                    if (!send(dlg, client, "from client: " + messages[i])
                        || !send(dlg, server, "from server: " + messages[i])) return false;
                    // Integer division truncates: with three messages, after i = 0 the send bar
                    // shows 100*1/3 = 33 and the receive bar 100*received/7.
                    dlg.updateStatus("Sent " + (i + 1) + " of " + messages.Length, 100 * (i + 1) / messages.Length, 100 * received / (2 * messages.Length + 1));
                }
                byte[] udp = Encoding.ASCII.GetBytes("status frame");
                client.sendUDP(udp, 0, udp.Length);
                // Two callbacks per message plus one for the UDP frame, so three messages expect
                // 2*3+1 = 7.
                return waitFor(dlg, () => received == 2 * messages.Length + 1);
            }
            finally
            {
                client.stop();
                server.stop();
            }
        }

        void log(string side, byte[] data)
        {
            Log.addLine(side + Encoding.ASCII.GetString(data));
            Interlocked.Increment(ref received);
        }

        /// <summary>
        /// False when the dialog is cancelled before the window has room.
        /// </summary>
        static bool send(RunnableDialog dlg, SlideWindow window, string text)
        {
            if (!waitFor(dlg, () => window.AvailableWindow > 0)) return false;
            window.send(Encoding.ASCII.GetBytes(text));
            return true;
        }

        /// <summary>
        /// False when the dialog is cancelled first.
        /// </summary>
        static bool waitFor(RunnableDialog dlg, Func<bool> condition)
        {
            // Polls every 10 ms, so a condition that never comes true waits until the dialog
            // starts closing.
            while (!condition())
            {
                if (dlg.IsClosing) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "ObveRo example";
            form.ClientSize = new System.Drawing.Size(640, 360);
            LogControl logControl = new LogControl();
            logControl.Dock = DockStyle.Fill;
            form.Controls.Add(logControl);
            Log.SharedLogger = logControl;
            form.Shown += (sender, e) => Log.addLine("Dialog result: " + RunnableDialog.run(new LinkDemo()));
            Application.Run(form);
        }
    }
}
