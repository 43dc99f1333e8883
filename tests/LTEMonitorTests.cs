using LTEMonitor;
using ObveRo.COM;
using Stubs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static LTEMonitor.AT3GPPParser;

namespace Tests
{
    /// <summary>
    /// Registers a LineParser and an AT3GPPParser on Global.Connector, as the program does, and
    /// takes them off again after each test.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// Every Element the AT3GPPParser raises, in arrival order; once startModem returns, index
        /// 0 is the modem's ready banner.
        /// </summary>
        internal List<Element> elements = new List<Element>();
        /// <summary>
        /// Each finished command paired with the success flag its callback reported, in completion
        /// order.
        /// </summary>
        internal List<Tuple<AT3GPPCommand, bool>> outcomes = new List<Tuple<AT3GPPCommand, bool>>();

        public ConnectorTests()
        {
            Global.Connector.addListener(new LineParser());
            var parser = new AT3GPPParser(Global.Connector);
            Global.Connector.addListener(parser);
            // The handler runs inside fireDataReceive on whatever thread calls it, which is why
            // the first test can count elements right after its own calls.
            parser.ReceivedHandler += (sender, e) => { lock (elements) elements.Add(e); };
        }

        public void Dispose()
        {
            Global.Connector.stop();
            Global.Connector.remove_all_command();
            // The pause lets chunks already queued on a receive thread reach the parsers before
            // the parsers are taken off.
            Thread.Sleep(100);
            IConnectorListener listener;
            // Asking getParser for the interface type finds any remaining listener, so the loop
            // removes them one at a time until none is left.
            while ((listener = Global.Connector.getParser(typeof(IConnectorListener))) != null)
            {
                Global.Connector.removeListenner(listener);
            }
        }

        internal AT3GPPCommand queue(string text, int timeout = 5000)
        {
            // The command object is returned so tests can compare it by identity with what
            // ATCommandBeginTx and the callback report.
            return Global.Connector.add_command(text, (cmd, success) => { lock (outcomes) outcomes.Add(Tuple.Create(cmd, success)); }, null, timeout);
        }

        /// <summary>
        /// Starts the connector on a ModemStub and waits for its ready banner.
        /// </summary>
        internal ModemStub startModem()
        {
            var modem = new ModemStub();
            Global.Connector.start(modem);
            // ModemStub sends its banner only when opened, so one element shows that start opened
            // the port and the parsers are listening.
            Wait.For(() => { lock (elements) return elements.Count == 1; });
            return modem;
        }

        internal void waitOutcomes(int count)
        {
            // The wait is for at least count outcomes, not exactly count, so a late duplicate
            // cannot hang it; the CME test checks the exact count itself.
            Wait.For(() => { lock (outcomes) return outcomes.Count >= count; });
        }

        [Fact]
        public void Chunks_split_mid_line_reach_the_parser_as_elements()
        {
            var modem = startModem();
            Assert.Equal(event_type_t.evt_unknown, elements[0].evt);
            Assert.Equal("\x1b[32mmodem ready\x1b[0m", elements[0].command);

            // The chunks cut through a quoted field, a final result and the CR-LF pair, so the
            // parser has to carry partial lines across calls; the trailing "AT+CFUN=1" is an
            // echoed command.
            foreach (var chunk in new[] { "\r\n+CEREG: 1,\"00", "A1\",\"0012BEEF\",7\r\n\r\nOK\r\nERR", "OR\r\nAT+CFUN=1\r", "\n" })
            {
                modem.fireDataReceive(Encoding.ASCII.GetBytes(chunk), chunk.Length);
            }

            // Banner, +CEREG, OK, ERROR and the echo make five; the CR and LF split across chunks
            // yield no extra empty element.
            Assert.Equal(5, elements.Count);
            var cereg = elements[1];
            Assert.Equal(event_type_t.evt_notification, cereg.evt);
            Assert.Equal("+CEREG", cereg.command);
            // Quotes are stripped from the TAC and cell fields, which are typed as strings, while
            // the bare values stay numbers.
            Assert.Equal(new[] { "1", "00A1", "0012BEEF", "7" }, cereg.Select(t => t.value));
            Assert.Equal(new[] { Token.token_type_t.token_number, Token.token_type_t.token_string, Token.token_type_t.token_string, Token.token_type_t.token_number },
                cereg.Select(t => t.type).ToArray());
            Assert.Equal(event_type_t.evt_ok, elements[2].evt);
            Assert.Equal(event_type_t.evt_error, elements[3].evt);
            Assert.Equal(event_type_t.evt_command, elements[4].evt);
            Assert.Equal("+CFUN", elements[4].command);
            Assert.Equal(1, elements[4].Single().intValue);
        }

        [Fact]
        public void Commands_go_out_one_at_a_time_and_complete_on_OK_or_ERROR()
        {
            var begun = new List<AT3GPPCommand>();
            bool overlapped = false;
            Global.Connector.ATCommandBeginTx += (sender, e) =>
            {
                lock (begun)
                {
                    // overlapped turns true if an earlier command is still unhandled when the next
                    // one begins, which would mean two commands were in flight at once.
                    overlapped |= begun.Any(c => !c.Handled);
                    begun.Add(e.Value);
                }
            };
            startModem();
            var cemode = queue("AT+CEMODE?");
            // The stub answers a line with neither '?' nor '=' with ERROR, so this command fails
            // while the commands on either side of it succeed.
            var foo = queue("AT+FOO");
            var cfun = queue("AT+CFUN?");
            waitOutcomes(3);

            Assert.Equal(new[] { cemode, foo, cfun }, begun);
            Assert.False(overlapped);
            Assert.Equal(new[] { cemode, foo, cfun }, outcomes.Select(o => o.Item1));
            Assert.Equal(new[] { true, false, true }, outcomes.Select(o => o.Item2));
            // A command that ends in ERROR still counts as handled, unlike the timeout case below,
            // where Handled stays false.
            Assert.True(foo.Handled);
            Assert.Equal(event_type_t.evt_error, foo.Result.evt);
            Assert.Equal(event_type_t.evt_ok, cfun.Result.evt);
            Assert.Same(cfun, cfun.Result.at_cmd);
            // The read reply becomes a notification element carrying the stub's stored +CEMODE
            // value of 2.
            Assert.Equal("Notif +CEMODE[2:N]", cemode.Responses.Single().ToString());
            Assert.Equal("+CFUN", cfun.Responses.Single().command);
            Assert.Equal(0, cfun.Responses.Single()[0].intValue);
        }

        [Fact]
        public void CME_ERROR_fails_the_command_and_its_handler_hears_it_once()
        {
            var begun = new List<AT3GPPCommand>();
            Global.Connector.ATCommandBeginTx += (sender, e) => { lock (begun) begun.Add(e.Value); };
            startModem();
            // The stub accepts only its own PIN, so this set gets "+CME ERROR: 16" as its final
            // line.
            var pin = queue("AT+CPIN=\"0000\"");
            var cfun = queue("AT+CFUN?");
            waitOutcomes(2);
            // The extra wait gives a second callback for the PIN command time to show up; if one
            // came, the two-item outcome check below would fail.
            Thread.Sleep(300);

            // The next command starts only after the +CME ERROR line, so that line closes the
            // command just as OK or ERROR does.
            Assert.Equal(new[] { pin, cfun }, begun);
            Assert.Equal(new[] { false, true }, outcomes.Select(o => o.Item2));
            Assert.True(pin.Handled);
            Assert.Equal("+CME ERROR", pin.Responses[0].command);
            Assert.Equal(16, pin.Responses[0][0].intValue);
        }

        [Fact]
        public void Starting_again_after_the_port_dropped_lets_go_of_the_old_port()
        {
            var old = startModem();
            // Closing the stub first stands for a dropped port; start is then called with a new
            // port and no stop in between.
            old.close();
            Global.Connector.start(new ModemStub());
            // The second element is the new stub's banner.
            Wait.For(() => { lock (elements) return elements.Count == 2; });
            byte[] ok = Encoding.ASCII.GetBytes("\r\nOK\r\n");
            // These bytes are raised straight through the old port's event, bypassing its closed
            // queue, so only the connector letting go of that port keeps them from the parsers.
            old.fireDataReceive(ok, ok.Length);

            Assert.Equal(2, elements.Count);
        }

        [Fact]
        public void A_command_that_nobody_answers_times_out()
        {
            // The far end is never opened, so what the near end writes is dropped and no reply
            // ever comes back.
            Global.Connector.start(new NullModem(new NullModem()));
            var cmd = queue("AT", 200);
            waitOutcomes(1);

            Assert.False(outcomes.Single().Item2);
            // A command that times out reports failure but stays unhandled.
            Assert.False(cmd.Handled);
        }
    }

    public class AT3GPPTests
    {
        static Element parse(string line)
        {
            // The parser has no connector; the line gets CR-LF appended, and the last element
            // raised is returned, or null if none was raised.
            Element res = null;
            var parser = new AT3GPPParser();
            parser.ReceivedHandler += (sender, e) => res = e;
            byte[] buf = Encoding.ASCII.GetBytes(line + "\r\n");
            parser.Parser_LineReceivedHandler(buf, buf.Length);
            return res;
        }

        [Fact]
        public void HTTPC_commands_keep_only_their_own_notification()
        {
            // Each line is offered to both commands, including a lowercase keyword, another
            // notification, OK and a plain word.
            var lines = new[] { "#XHTTPCCON: 1", "#xhttpccon: 0", "#XHTTPCREQ: 0", "+CEREG: 1", "OK", "Ready" };
            var connect = new HTTPC_Connect();
            var request = new HTTPC_Request();
            foreach (var e in lines.Select(parse))
            {
                connect.add_response(e);
                request.add_response(e);
            }

            // Each command kept only the lines with its own keyword, matched without regard to
            // case.
            Assert.Equal(new[] { "#XHTTPCCON", "#xhttpccon" }, connect.Responses.Select(e => e.command));
            Assert.Equal(new[] { "#XHTTPCREQ" }, request.Responses.Select(e => e.command));
            Assert.Equal(10000, connect.Timeout);
            Assert.Equal(5000, request.Timeout);
        }

        [Fact]
        public void get_command_rejects_an_unknown_keyword_and_a_wrong_parameter_count()
        {
            // As asserted, get_command yields a command only for a known keyword with the
            // parameter count it expects: +CFUN with one parameter and +CGDCONT with seven pass,
            // and +CGDCONT with five does not.
            Assert.NotNull(AT3GPPResponse.get_command(parse("+CFUN: 1")));
            Assert.Null(AT3GPPResponse.get_command(parse("+CFUN: 1,2")));
            Assert.Null(AT3GPPResponse.get_command(parse("+CGACT: 1")));
            Assert.Null(AT3GPPResponse.get_command(parse("+COPS: 0")));
            Assert.Null(AT3GPPResponse.get_command(parse("+XYZ: 1")));
            Assert.Null(AT3GPPResponse.get_command(parse("+CGDCONT: 1,\"IP\",\"apn\",\"10.0.0.1\",0")));
            Assert.NotNull(AT3GPPResponse.get_command(parse("+CGDCONT: 1,\"IP\",\"apn\",\"10.0.0.1\",0,0,1")));
        }

        [Fact]
        public void AT3GPPResponseParser_keeps_each_parameter_in_its_place_after_a_quoted_field()
        {
            // A private Connector keeps this test off the shared Global.Connector.
            var connector = new Connector();
            connector.addListener(new LineParser());
            var parser = new AT3GPPResponseParser(connector);
            string[] tokens = null;
            parser.ReceivedHandler += (sender, evt, t) => tokens = t;
            byte[] line = Encoding.ASCII.GetBytes("+CGDCONT: 1,\"IP\",(0-1),\"\",2");
            parser.Parser_LineReceivedHandler(line, line.Length);

            Wait.For(() => tokens != null);
            // The first parameter keeps its leading space, quotes and parentheses are stripped,
            // and the empty quoted field stays an empty token, so "2" remains sixth.
            Assert.Equal(new[] { "+CGDCONT", " 1", "IP", "0-1", "", "2" }, tokens);
        }

        static List<string> colours(string text)
        {
            var runs = new List<string>();
            // Each run is recorded as its text followed by the names of its foreground and
            // background colours.
            EscapeParser.parse(text, (str, mode) => runs.Add(string.Format("{0}/{1}/{2}", str, mode.fore.Name, mode.back.Name)));
            return runs;
        }

        [Fact]
        public void EscapeParser_colours_each_run()
        {
            // SGR 32 gives a green foreground, 31;44 gives red on blue, and 0 resets both to
            // Transparent; "42m" inside the text is plain text, not a code.
            Assert.Equal(new[] { "modem ready/Green/Transparent" }, colours("\x1b[32mmodem ready\x1b[0m"));
            Assert.Equal(new[] { "a /Transparent/Transparent", "42m/Red/Blue", " b/Transparent/Transparent" },
                colours("a \x1b[31;44m42m\x1b[0m b"));
            Assert.Equal(new[] { "plain/Transparent/Transparent" }, colours("plain"));
        }
    }

    public class MainFormTests : IDisposable
    {
        public void Dispose()
        {
            // The temporary ConnectorTests adds its own parsers, then its Dispose stops
            // Global.Connector and removes every listener, the form's included.
            new ConnectorTests().Dispose();
        }

        [Fact]
        public void Typed_commands_paint_the_labels_and_log_their_outcome()
        {
            using (var form = new MainForm())
            {
                form.Show();
                var connect = form.Controls.Find("btnConnect", true)[0];
                var log = form.Controls.Find("txtLog", true)[0];
                // A port that cannot open logs the IOException and leaves the button showing
                // Connect.
                form.connect(new SerialCom(new SerialPort("/dev/ttyNoSuchPort")));
                Assert.Contains("IOException", log.Text);
                Assert.Equal("Connect", connect.Text);

                form.connect(new ModemStub());
                Assert.Equal("Disconnect", connect.Text);
                var command = (TextBox)form.Controls.Find("txtCommand", true)[0];
                var send = (Button)form.Controls.Find("btnSend", true)[0];
                var fun = form.Controls.Find("lblFun", true)[0];
                var cereg = form.Controls.Find("lblCereg", true)[0];
                var act = form.Controls.Find("lblAct", true)[0];
                foreach (var text in new[] { "AT+CFUN=1", "AT+CFUN?", "AT+CEREG?", "AT+FOO" })
                {
                    // Each command is queued in turn through the form's own Send button.
                    command.Text = text;
                    send.PerformClick();
                }

                // Commands complete in order, so the last command's ERROR in the log means the
                // three before it have been answered.
                Wait.For(() => log.Text.Contains("AT+FOO : ERROR"));
                Assert.Equal("Normal", fun.Text);
                Assert.Equal(Color.Lime, fun.BackColor);
                // AT+CFUN=1 made the stub report registration, so the CEREG read carries the TAC,
                // the cell and a final field, which the form turns into these labels.
                Assert.Equal("Registered, Home network", cereg.Text);
                Assert.Equal("E-UTRAN", act.Text);
                Assert.Contains("AT+CFUN? : OK", log.Text);
            }
        }
    }
}
