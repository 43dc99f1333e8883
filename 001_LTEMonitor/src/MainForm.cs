using ObveRo;
using ObveRo.COM;
using ObveRo.Logger;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace LTEMonitor
{
    /// <summary>
    /// Shows the modem's output, sends typed commands through Global.Connector, logs their
    /// outcome and paints the status labels from AT3GPPResponse's tables.
    /// </summary>
    internal partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            Log.SharedLogger = logControl;
            cmbPort.Items.AddRange(SerialPort.GetPortNames());

            // AT3GPPParser subscribes to the line parser, so the line parser goes first.
            LineParser lineParser = new LineParser();
            Global.Connector.addListener(lineParser);
            lineParser.ReceivedHandler += LineParser_ReceivedHandler;

            AT3GPPParser parser = new AT3GPPParser(Global.Connector);
            Global.Connector.addListener(parser);
            parser.ReceivedHandler += Parser_ReceivedHandler;

            Global.Connector.ConnectorExceptionRaised += (sender, e) => Log.addLine(e.Value);
        }

        /// <summary>
        /// A failure is logged and the button stays Connect.
        /// </summary>
        public void connect(COMObject obj)
        {
            try
            {
                Global.Connector.start(obj);
                btnConnect.Text = "Disconnect";
            }
            catch (Exception ex)
            {
                Log.addLine(ex);
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (Global.Connector.Ready)
            {
                Global.Connector.stop();
                btnConnect.Text = "Connect";
                return;
            }
            connect(new SerialCom(new SerialPort(cmbPort.Text, Utility.atoi(txtBaud.Text))));
        }

        /// <summary>
        /// The command thread is a foreground thread, so the port is let go with the window.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Global.Connector.stop();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            string text = txtCommand.Text.Trim();
            if (text.Length == 0) return;

            AT3GPPCommand cmd;
            if (text.ToUpper().StartsWith("AT" + HTTPC_Connect.CommandName)) cmd = new HTTPC_Connect();
            else if (text.ToUpper().StartsWith("AT" + HTTPC_Request.CommandName)) cmd = new HTTPC_Request();
            else cmd = new AT3GPPCommand(text, null, null);
            cmd.Command = text;
            cmd.Handler = Command_Handler;
            Global.Connector.add_command(cmd);
            txtCommand.Clear();
        }

        private void txtCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            e.SuppressKeyPress = true;
            btnSend_Click(sender, e);
        }

        /// <summary>
        /// The Connector calls the handler without marking the command handled when it times out.
        /// </summary>
        private void Command_Handler(AT3GPPCommand cmd, bool success)
        {
            Log.addLine(string.Format("{0} : {1}", cmd.Command, !cmd.Handled ? "timeout" : success ? "OK" : "ERROR"));
            foreach (var e in cmd.Responses)
            {
                Log.addLine("    " + e);
            }
        }

        private void LineParser_ReceivedHandler(byte[] buf, int len)
        {
            string line = Encoding.Default.GetString(buf, 0, len).Replace("\r", string.Empty);
            BeginInvoke(new Action(() => EscapeParser.parse(line, (str, mode) =>
            {
                txtModem.SelectionStart = txtModem.TextLength;
                txtModem.SelectionLength = 0;
                txtModem.SelectionColor = mode.fore == Color.Transparent ? txtModem.ForeColor : mode.fore;
                txtModem.SelectionBackColor = mode.back == Color.Transparent ? txtModem.BackColor : mode.back;
                txtModem.AppendText(str);
            })));
        }

        private void Parser_ReceivedHandler(object sender, AT3GPPParser.Element e)
        {
            if (e.evt != AT3GPPParser.event_type_t.evt_notification) return;

            // COPS has a table but no entry in AT3GPPResponse.dict, so its count is not checked.
            if (e.command == AT3GPPResponse.COPS)
            {
                paint(lblCops, AT3GPPResponse.copsModeColor, e[0].intValue);
                return;
            }
            if (AT3GPPResponse.get_command(e) == null) return;

            switch (e.command)
            {
                case AT3GPPResponse.FUNCTIONALITY: paint(lblFun, AT3GPPResponse.funColor, e[0].intValue); break;
                case AT3GPPResponse.UE_MODE: paint(lblCemode, AT3GPPResponse.cemodeColor, e[0].intValue); break;
                case AT3GPPResponse.XSIM: paint(lblXsim, AT3GPPResponse.xsimColor, e[0].intValue); break;
                case AT3GPPResponse.CGACT: paint(lblPdn, AT3GPPResponse.pdnColor, e[1].intValue); break;
                case AT3GPPResponse.CPIN: paint(lblPin, AT3GPPResponse.pinColor, e[0].strValue); break;
                case AT3GPPResponse.CEREG:
                    {
                        // The read reply <n>,<stat>[,<tac>,<ci>,<AcT>] has a number second; the
                        // unsolicited <stat>[,<tac>,<ci>,<AcT>] has the tac string there.
                        int stat = (e.Count > 1 && e[1].type == AT3GPPParser.Token.token_type_t.token_number) ? 1 : 0;
                        paint(lblCereg, AT3GPPResponse.ceregColor, e[stat].intValue);
                        if (e.Count > stat + 3) paint(lblAct, AT3GPPResponse.actColor, e[stat + 3].intValue);
                    }
                    break;
            }
        }

        /// <summary>
        /// A code with no entry in the table leaves the label as it was.
        /// </summary>
        private void paint<T>(Label label, Dictionary<T, ColorTable> table, T code)
        {
            ColorTable color;
            if (!table.TryGetValue(code, out color)) return;
            BeginInvoke(new Action(() =>
            {
                label.BackColor = color.BackColor;
                label.ForeColor = color.ForeColor;
                label.Text = color.Text;
            }));
        }
    }
}
