/*
 * Tests ObveRo's framing, link and helper code. PacketTests feed bytes to a Packet and collect
 * framed payloads separately from stray bytes. SlideWindowTests either join two windows through a
 * NullModem pair and let them handshake, or start one window against a far end driven by hand,
 * whose writes are Packet-encoded and whose received bytes are decoded back into frames. The
 * remaining tests check ComTimer, LogControl, RunnableDialog, the Utility and XMLHelper
 * conversions, Segment and SerialCom, one call at a time.
 */
using ObveRo;
using ObveRo.COM;
using ObveRo.Control;
using ObveRo.Geometry;
using ObveRo.Logger;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Tests
{
    public class PacketTests
    {
        /// <summary>
        /// Payloads of frames that decoded and passed their check.
        /// </summary>
        List<byte[]> frames = new List<byte[]>();
        /// <summary>
        /// Bytes that arrived outside any frame, one entry per run of such bytes.
        /// </summary>
        List<byte[]> others = new List<byte[]>();
        Packet packet = new Packet();

        public PacketTests()
        {
            packet.PacketReceived += (sender, e) => frames.Add(e.data);
            packet.NonePacketReceived += (sender, e) => others.Add(e.data);
        }

        [Fact]
        public void Escaped_bytes_come_back_whole_and_a_split_frame_still_arrives()
        {
            byte[] payload = { 0x00, 0x01, 0x02, 0x03, 0x23, 0x40, 0x41, 0xFF };
            byte[] frame = Packet.encodePacket(payload);
            // Only two encoded bytes are at or below Packet.ETX, so the payload's own 0x00 to 0x03
            // must have been escaped out of that range.
            Assert.Equal(2, frame.Count(b => b <= Packet.ETX));

            // The first five bytes alone yield nothing; Packet holds the partial frame until the
            // rest of it arrives.
            packet.addData(frame.Take(5).ToArray(), 5);
            Assert.Empty(frames);
            byte[] rest = frame.Skip(5).ToArray();
            packet.addData(rest, rest.Length);

            Assert.Equal(payload, frames.Single());
            Assert.Empty(others);
        }

        [Fact]
        public void A_bad_CRC_is_dropped_and_bytes_outside_a_frame_come_out_apart()
        {
            byte[] frame = Packet.encodePacket(Encoding.ASCII.GetBytes("data"));
            // Flips one bit inside the encoded frame so it no longer matches its check.
            frame[2] ^= 0x10;
            // Stray text, the corrupted frame and a good one-byte frame all arrive in a single
            // call.
            byte[] input = Encoding.ASCII.GetBytes("boot").Concat(frame).Concat(Packet.encodePacket(0x55)).ToArray();
            packet.addData(input, input.Length);

            // The corrupted frame shows up in neither list, and "boot" comes out as one chunk.
            Assert.Equal(new byte[] { 0x55 }, frames.Single());
            Assert.Equal("boot", Encoding.ASCII.GetString(others.Single()));
        }
    }

    public class SlideWindowTests : IDisposable
    {
        SlideWindow client = new SlideWindow();
        SlideWindow server = new SlideWindow();
        /// <summary>
        /// Server log messages as strings, locked because the handler may run off the test thread.
        /// </summary>
        List<string> serverLog = new List<string>();

        /// <summary>
        /// Stops both windows even when a test fails, so their threads do not keep the run alive.
        /// </summary>
        public void Dispose()
        {
            client.stop();
            server.stop();
        }

        void connect()
        {
            var end = new NullModem();
            client.COMObject = end;
            server.Role = SlideWindow.RoleEnum.Server;
            // The server sits on the peer of the client's end, so the two windows share one cable.
            server.COMObject = new NullModem(end);
            server.LogMessage += (sender, e) => { lock (serverLog) serverLog.Add(e.Value.obj.ToString()); };
            server.start();
            client.start();
            // Returns only once both sides report that the handshake is done.
            Wait.For(() => client.Connected && server.Connected);
        }

        static List<string> receive(SlideWindow window)
        {
            var list = new List<string>();
            // Subscribe before connecting so that no frame is missed; the list is locked because
            // frames may be raised off the test thread.
            window.DataReceived += (sender, e) => { lock (list) list.Add(Encoding.ASCII.GetString(e.Value)); };
            return list;
        }

        static void send(SlideWindow window, IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                // Waits for a free slot before each send, so the window is never asked to send
                // past its size.
                Wait.For(() => window.AvailableWindow > 0);
                window.send(Encoding.ASCII.GetBytes(message));
            }
        }

        [Fact]
        public void Frames_arrive_whole_and_in_order_both_ways()
        {
            var atServer = receive(server);
            var atClient = receive(client);
            var udp = new List<SlideWindow.UDPPacket>();
            server.UDPDataReceived += (sender, e) => { lock (udp) udp.Add(e); };
            // Sending before the handshake throws.
            Assert.Throws<Exception>(() => client.send(new byte[] { 1 }));
            connect();
            // The up messages carry 0x02, 0x03 and '#' to check that such bytes survive framing.
            var up = Enumerable.Range(0, 7).Select(i => "up " + i + " \x02\x03#").ToList();
            var down = Enumerable.Range(0, 7).Select(i => "down " + i).ToList();
            // The server sends on another task while the client sends, so both directions run at
            // once.
            var sending = Task.Run(() => send(server, down));
            send(client, up);
            sending.Wait();
            // Offset 1 and length 2 pick bytes 8 and 7 out of the buffer, as the UDP assertion
            // shows.
            client.sendUDP(new byte[] { 9, 8, 7 }, 1, 2);

            Wait.For(() => atServer.Count == up.Count && atClient.Count == down.Count && udp.Count == 1);
            Assert.Equal(up, atServer);
            Assert.Equal(down, atClient);
            Assert.Equal(0, udp[0].type);
            Assert.Equal(new byte[] { 8, 7 }, udp[0].buffer);
        }

        /// <summary>
        /// Starts the window on one end of a cable whose far end the test drives by hand: put
        /// writes a frame to the window, and the frames the window writes come back from next.
        /// </summary>
        Func<byte[]> drive(SlideWindow window, out Action<byte[]> put)
        {
            var near = new NullModem();
            var far = new NullModem(near);
            var frames = new System.Collections.Concurrent.BlockingCollection<byte[]>();
            var packet = new Packet();
            packet.PacketReceived += (sender, e) => frames.Add(e.data);
            far.dataReceived += (sender, e) => packet.addData(e.buf, e.len);
            // far has to be opened by hand: StubPort drops what arrives at a closed port, so
            // otherwise every frame the window writes would be lost.
            far.open();
            // put encodes data the same way the window frames its own output and writes it from
            // far, so it reaches the window through near.
            put = data => { byte[] frame = Packet.encodePacket(data); far.write(frame, 0, frame.Length); };
            window.COMObject = near;
            window.start();
            // next takes the next decoded frame and fails after five seconds.
            return () => { byte[] frame; Assert.True(frames.TryTake(out frame, 5000), "timed out"); return frame; };
        }

        /// <summary>
        /// Bytes of the handshake and acknowledgement frames below, as the window writes them and
        /// expects them.
        /// </summary>
        const byte CMD = 0x20, SYN = 0x53, ACK = 0x41;

        [Fact]
        public void One_ACK_for_two_frames_frees_both_slots()
        {
            client.WindowSize = 4;
            Action<byte[]> put;
            var next = drive(client, out put);
            // A window size of 4 shows up as the last byte of the client's SYN.
            Assert.Equal(new byte[] { CMD, SYN, 0, 0, 4 }, next());
            put(new byte[] { CMD, SYN, 0, ACK, 0 });
            // After the server's SYN with ACK, the client confirms with a plain ACK.
            Assert.Equal(new byte[] { CMD, ACK, 0, 0, 0 }, next());
            client.send(new byte[] { (byte)'a' });
            client.send(new byte[] { (byte)'b' });
            // Data frames lead with a byte that rises by one per frame: 0x10, 0x11, then 0x12 for
            // the third.
            Assert.Equal(new byte[] { 0x10, (byte)'a' }, next());
            Assert.Equal(new byte[] { 0x11, (byte)'b' }, next());

            // A single ACK carrying 2 answers both data frames; the wait checks that
            // AvailableWindow reaches 3 before another send.
            put(new byte[] { CMD, ACK, 2, 0, 0 });
            Wait.For(() => client.AvailableWindow == 3);
            client.send(new byte[] { (byte)'c' });
            Assert.Equal(new byte[] { 0x12, (byte)'c' }, next());
        }

        [Fact]
        public void The_server_answers_a_repeated_SYN_so_the_handshake_completes()
        {
            server.Role = SlideWindow.RoleEnum.Server;
            Action<byte[]> put;
            var next = drive(server, out put);
            put(new byte[] { CMD, SYN, 0, 0, 2 });
            Assert.Equal(new byte[] { CMD, SYN, 0, ACK, 0 }, next());
            // The same SYN sent again must get the same SYN-ACK; only the later ACK connects the
            // server.
            put(new byte[] { CMD, SYN, 0, 0, 2 });
            Assert.Equal(new byte[] { CMD, SYN, 0, ACK, 0 }, next());
            put(new byte[] { CMD, ACK, 0, 0, 0 });
            Wait.For(() => server.Connected);
        }

        [Fact]
        public void The_server_stays_connected_without_data()
        {
            connect();
            // Ten idle seconds, during which neither side may drop the link or log the reset
            // message.
            Thread.Sleep(10000);
            Assert.True(server.Connected);
            Assert.True(client.Connected);
            lock (serverLog) Assert.DoesNotContain("Connection closed.... set to initial state", serverLog);
        }

        [Fact]
        public void ComTimer_counts_each_start_as_a_retry_and_reset_clears_them()
        {
            var timer = new ComTimer(50);
            timer.Retry = 2;
            timer.startTimer();
            // With Retry at 2, one start leaves a retry; the second start uses them up.
            Assert.False(timer.IsRetrySoldOut());
            Assert.False(timer.IsTimeout);
            timer.startTimer();
            Assert.True(timer.IsRetrySoldOut());
            // reset clears the retry count, yet IsTimeout still turns true 60 ms later, past the
            // 50 ms period.
            timer.reset();
            Assert.False(timer.IsRetrySoldOut());
            Thread.Sleep(60);
            Assert.True(timer.IsTimeout);
        }
    }

    public class FormTests
    {
        [Fact]
        public void LogControl_shows_logged_lines_up_to_MaxLines()
        {
            using (var form = new Form())
            {
                var control = new LogControl();
                form.Controls.Add(control);
                form.Show();
                var text = control.Controls.Find("txtLog", true)[0];
                // Log.addLine writes to whatever SharedLogger is set, so the control is installed
                // here and cleared at the end so that later tests do not log into a disposed
                // control.
                Log.SharedLogger = control;

                Log.addLine("one");
                // Each logged line ends with "\n".
                Assert.Equal("one\n", text.Text);
                control.MaxLines = 2;
                Log.addLine("two");
                // With MaxLines at 2, the third line pushes out the oldest.
                Log.addLine("three");
                Assert.Equal("two\nthree\n", text.Text);
                ((Button)control.Controls.Find("btnClear", true)[0]).PerformClick();
                Assert.Equal("", text.Text);
                control.MaxLines = 0;
                // Zero is raised to 1.
                Assert.Equal(1, control.MaxLines);
                Log.SharedLogger = null;
            }
        }

        class Work : Runnable
        {
            /// <summary>
            /// The body is swapped between runs of the same Work.
            /// </summary>
            public Func<RunnableDialog, bool> Run;
            public bool run(RunnableDialog dlg) { return Run(dlg); }
        }

        [Fact]
        public void RunnableDialog_shows_progress_and_returns_OK_or_Cancel()
        {
            // The worker only records what it sees: an assertion failing on its thread would end
            // the whole run.
            var work = new Work();
            Thread worker = null;
            work.Run = dlg =>
            {
                worker = Thread.CurrentThread;
                dlg.updateStatus("working", 40, 20);
                return true;
            };
            using (var dlg = new RunnableDialog(work, null, null))
            {
                Assert.Equal(DialogResult.OK, dlg.ShowDialog());
                // run executed on a worker thread, not on the thread that shows the dialog.
                Assert.NotEqual(Thread.CurrentThread, worker);
                // updateStatus takes the message, the total and the current value, which the
                // dialog exposes as MSG, TotalValue and CurrentValue.
                Assert.Equal("working", dlg.MSG);
                Assert.Equal(40, dlg.TotalValue);
                Assert.Equal(20, dlg.CurrentValue);
            }

            bool stopped = false;
            work.Run = dlg =>
            {
                var cancel = (Button)dlg.Controls.Find("btnCancel", true)[0];
                // The click is posted to the dialog's UI thread, because a WinForms control is
                // touched only from the thread that owns it.
                dlg.BeginInvoke(new Action(cancel.PerformClick));
                for (int i = 0; i < 500 && !dlg.IsClosing; i++) Thread.Sleep(10);
                Thread.Sleep(200);
                // stopped records IsClosing after the extra 200 ms, showing the dialog is still
                // waiting on the worker.
                stopped = dlg.IsClosing;
                return false;
            };
            // Cancel only asks the worker to stop; the dialog closes once the worker returns.
            Assert.Equal(DialogResult.Cancel, RunnableDialog.run(work));
            Assert.True(stopped);
        }
    }

    public class UtilityTests
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Header
        {
            /// <summary>
            /// Pack 1 keeps the struct at three bytes, with no padding after kind.
            /// </summary>
            public byte kind;
            public ushort length;
        }

        [Fact]
        public void Conversions_take_good_input_and_give_zero_for_bad()
        {
            Assert.Equal(42, Utility.atoi("42"));
            // Each converter returns zero or false for unparsable or null input instead of
            // throwing.
            Assert.Equal(0, Utility.atoi("4x"));
            Assert.Equal(0, Utility.atoi(null));
            Assert.Equal(12345678901L, Utility.atol("12345678901"));
            Assert.Equal(0L, Utility.atol("x"));
            // atof and atod also take values that already have their type.
            Assert.Equal(1.5, Utility.atof(1.5));
            Assert.Equal(0.0, Utility.atof("x"));
            // atob accepts " True " after trimming and "2", and rejects "no" and null.
            Assert.True(Utility.atob(" True "));
            Assert.True(Utility.atob("2"));
            Assert.False(Utility.atob("no"));
            Assert.False(Utility.atob(null));
            Assert.Equal(2.5m, Utility.atod(2.5m));
            Assert.Equal(0m, Utility.atod("x"));
        }

        [Fact]
        public void Bytes_are_swapped_packed_and_unpacked()
        {
            // Each swap reverses the byte order: 0x1234 becomes 0x3412.
            Assert.Equal(0x3412, Utility.htons(0x1234));
            Assert.Equal(0x44332211u, Utility.htonl(0x11223344));
            Assert.Equal(0x0807060504030201ul, Utility.hton64(0x0102030405060708));

            byte[] bytes = Utility.StructToByteArray(new Header { kind = 7, length = 0x0102 });
            // length 0x0102 is stored low byte first, after kind.
            Assert.Equal(new byte[] { 7, 2, 1 }, bytes);
            // Reading starts at offset 1, skipping the leading 0xEE.
            Header h = Utility.ByteArrayToStruct<Header>(new byte[] { 0xEE, 7, 2, 1 }, 1);
            Assert.Equal(7, h.kind);
            Assert.Equal(0x0102, h.length);

            Assert.Equal(new byte[] { 0x0A, 0x1F }, Utility.StringToByteArray("0A1F"));
            // An odd number of hex digits throws.
            Assert.Throws<Exception>(() => Utility.StringToByteArray("0A1"));
            // The string stops at the first zero byte, or at the end of the array when there is
            // none.
            Assert.Equal("ab", Utility.get_string_to_null(new byte[] { 0x61, 0x62, 0, 0x63 }));
            Assert.Equal("abc", Utility.get_string_to_null(new byte[] { 0x61, 0x62, 0x63 }));
            // The length is rounded up to the next multiple: 10 becomes 12, while 12 stays 12.
            Assert.Equal(12, Utility.get_aligned_length(10, 4));
            Assert.Equal(12, Utility.get_aligned_length(12, 4));
        }

        [Fact]
        public void Dates_paths_and_streams()
        {
            // A fixed date maps to 86400, one day in seconds; the next check shows a round trip
            // returns the same date.
            Assert.Equal(86400u, Utility.date2deviceTime(new DateTime(2000, 1, 2)));
            var date = new DateTime(2026, 12, 13, 21, 50, 7);
            Assert.Equal(date, Utility.deviceTime2date(Utility.date2deviceTime(date)));

            string root = Path.Combine(Path.GetTempPath(), "a b");
            // The root contains a space, and the result is relative to that root.
            Assert.Equal(Path.Combine("c", "d.txt"), Utility.getRelativePath(Path.Combine(root, "c", "d.txt"), root));

            var stream = new MemoryStream();
            Utility.writeStream(stream, 0x01020304u);
            Utility.writeStream(stream, -1);
            Utility.padStream(stream, 0x7E, 2);
            Utility.padStream(stream, 0);
            // Four bytes for each of the two values plus the two 0x7E bytes give 10.
            Assert.Equal(10, stream.Length);
            stream.Position = 0;
            Assert.Equal(0x01020304u, Utility.read_uint32(stream));
            // -1 written as an int reads back as uint.MaxValue.
            Assert.Equal(uint.MaxValue, Utility.read_uint32(stream));
            Assert.Equal(0x7E, stream.ReadByte());

            using (var list = new ListView())
            {
                Utility.SetListViewItemheight(list, 30);
                // The item height is applied through a SmallImageList of that height.
                Assert.Equal(30, list.SmallImageList.ImageSize.Height);
            }
        }

        [Fact]
        public void XMLHelper_finds_changes_and_reads_attributes()
        {
            var doc = new XmlDocument();
            // The first name holds both an apostrophe and double quotes, so the lookup must match
            // a value that contains both kinds of quote.
            doc.LoadXml("<root><item name=\"it's &quot;x&quot;\" n=\"5\" f=\"1.5\" b=\"TRUE\"/><item name=\"plain\" n=\"-1\"/></root>");
            XmlNode root = doc.DocumentElement;

            XmlNode quoted = XMLHelper.SelectSingleNode_Attribute(root, "item", "name", "it's \"x\"");
            Assert.Equal("5", quoted.Attributes["n"].Value);
            // Change returns the node it changed, or null when no node has that value.
            Assert.Same(quoted, XMLHelper.ChangeSingleNode_Attribute(root, "item", "name", "it's \"x\"", "renamed"));
            Assert.Equal("renamed", XMLHelper.GetAttribute_Value(quoted, "name"));
            Assert.Null(XMLHelper.ChangeSingleNode_Attribute(root, "item", "name", "none", "x"));

            Assert.Equal(5, XMLHelper.GetAttribute_Integer(quoted, "n"));
            Assert.Equal(9, XMLHelper.GetAttribute_Integer(quoted, "missing", 9));
            // A missing attribute gives the default passed in, or 0 when none is passed.
            Assert.Equal(0, XMLHelper.GetAttribute_Integer(quoted, "missing"));
            Assert.Equal(1.5, XMLHelper.GetAttribute_Float(quoted, "f"));
            Assert.True(XMLHelper.GetAttribute_Bool(quoted, "b"));
            Assert.False(XMLHelper.GetAttribute_Bool(quoted, "missing"));
            Assert.True(XMLHelper.GetAttribute_Bool(quoted, "missing", true));
            Assert.Equal("def", XMLHelper.GetAttribute_Value(quoted, "missing", "def"));
            // "-1" read as unsigned gives uint.MaxValue.
            Assert.Equal(uint.MaxValue, XMLHelper.GetAttribute_UInteger(root.LastChild, "n"));
            Assert.Equal(3u, XMLHelper.GetAttribute_UInteger(root.LastChild, "missing", 3));
            Assert.Equal(0L, XMLHelper.GetAttribute_Long(root.LastChild, "missing"));

            var date = new DateTime(2026, 12, 13, 21, 50, 7, 123);
            XMLHelper.ChangeAttribute(quoted, "when", date);
            // The round trip keeps the milliseconds.
            Assert.Equal(date, XMLHelper.GetAttribute_Date(quoted, "when"));

            XmlNode child = XMLHelper.selectChildNodeWithCreate(root, "settings");
            // The second call finds the child created by the first instead of adding another.
            Assert.Same(child, XMLHelper.selectChildNodeWithCreate(root, "settings"));
            XmlNode plain = root.ChildNodes[1];
            // Remove returns the node it took out.
            Assert.Same(plain, XMLHelper.RemoveSingleNode_Attribute(root, "item", "name", "plain"));
            Assert.Null(XMLHelper.SelectSingleNode_Attribute(root, "item", "name", "plain"));

            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            // "AQID" is the Base64 encoding of the bytes 1, 2, 3.
            Assert.Equal("AQID", XMLHelper.GetBase64Encoding(file));
            File.Delete(file);
            // A missing file throws.
            Assert.Throws<Exception>(() => XMLHelper.GetBase64Encoding(file));
        }

        [Fact]
        public void Segment_runs_from_p1_to_p2()
        {
            var segment = new Segment(0, 0, 3, 4);
            // DX and DY are p1 minus p2 (0 − 3 and 0 − 4), and the length is 5 from the 3-4-5
            // triangle.
            Assert.Equal(-3, segment.DX);
            Assert.Equal(-4, segment.DY);
            Assert.Equal(5.0, segment.Length);
        }

        [Fact]
        public void SerialCom_open_on_a_missing_port_throws()
        {
            var com = new SerialCom(new SerialPort("/dev/ttyNoSuchPort"));
            // Opening a port that does not exist throws and leaves ready false.
            Assert.ThrowsAny<Exception>(() => com.open());
            Assert.False(com.ready());
        }
    }
}
