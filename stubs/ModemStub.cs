// Stand-in for the LTE modem that LTEMonitor watches on a serial port. It answers each AT
// command line written to it from its own state, on its own thread, in order: "\r\n<line>\r\n"
// for each reply line, then "\r\nOK\r\n" or "\r\nERROR\r\n".
using System;
using System.Collections.Generic;
using System.Text;

namespace Stubs
{
    public class ModemStub : StubPort
    {
        const string Pin = "1234";
        const string Tac = "00A1";
        const string CellId = "0012BEEF";

        StringBuilder input = new StringBuilder();

        // Read and set keep these as the read reply shows them.
        Dictionary<string, string> values = new Dictionary<string, string>()
        {
            { "+CFUN", "0" },
            { "+CEMODE", "2" },
            { "+COPS", "0" },
            { "%XSIM", "0" },
            { "+CGACT", "1,0" },
        };
        int ceregMode = 0;
        int ceregStat = 0;

        public override void open()
        {
            base.open();
            deliver(Encoding.ASCII.GetBytes("\x1b[32mmodem ready\x1b[0m\r\n"));
        }

        /// <summary>
        /// Takes one write at a time, as a serial port does, so a line is answered once.
        /// </summary>
        public override int write(byte[] buffer, int offset, int length)
        {
            lock (this)
            {
                input.Append(Encoding.ASCII.GetString(buffer, offset, length));
                string text = input.ToString();
                int end;
                while ((end = text.IndexOfAny(new[] { '\r', '\n' })) >= 0)
                {
                    string line = text.Substring(0, end).Trim();
                    text = text.Substring(end + 1);
                    if (line.Length != 0) answer(line);
                }
                input.Clear().Append(text);
                return length;
            }
        }

        void answer(string line)
        {
            List<string> replies = new List<string>();
            string unsolicited = null;
            replies.Add(execute(line.ToUpper(), replies, ref unsolicited));
            if (unsolicited != null) replies.Add(unsolicited);
            foreach (var reply in replies)
            {
                deliver(Encoding.ASCII.GetBytes("\r\n" + reply + "\r\n"));
            }
        }

        /// <summary>
        /// Adds the reply lines for one command and returns its final line: OK, ERROR or a
        /// +CME ERROR. What the modem announces after the final line goes to unsolicited.
        /// </summary>
        string execute(string line, List<string> replies, ref string unsolicited)
        {
            const string OK = "OK", ERROR = "ERROR";
            if (line == "AT") return OK;
            int sep = line.IndexOfAny(new[] { '?', '=' });
            if (!line.StartsWith("AT") || sep < 0) return ERROR;

            string name = line.Substring(2, sep - 2);
            string arg = line.Substring(sep + 1);
            bool read = line[sep] == '?' && arg.Length == 0;
            bool set = line[sep] == '=' && arg.Length != 0 && arg != "?";
            if (!read && !set) return ERROR;
            string[] args = arg.Split(',');

            switch (name)
            {
                case "+CEREG":
                    if (read)
                    {
                        replies.Add(ceregStat == 1
                            ? string.Format("+CEREG: {0},{1},\"{2}\",\"{3}\",7", ceregMode, ceregStat, Tac, CellId)
                            : string.Format("+CEREG: {0},{1}", ceregMode, ceregStat));
                    }
                    else if (!int.TryParse(arg, out ceregMode)) return ERROR;
                    return OK;
                case "+CPIN":
                    if (read) replies.Add("+CPIN: READY");
                    else if (arg.Trim('"') != Pin) return "+CME ERROR: 16";
                    return OK;
                case "#XHTTPCCON":
                    if (read || args.Length != 3) return ERROR;
                    replies.Add("#XHTTPCCON: " + args[0]);
                    return OK;
                case "#XHTTPCREQ":
                    if (read) return ERROR;
                    replies.Add("#XHTTPCREQ: 0");
                    return OK;
            }
            if (!values.ContainsKey(name)) return ERROR;
            if (read)
            {
                replies.Add(name + ": " + values[name]);
                return OK;
            }
            if (name == "+CGACT")
            {
                // AT+CGACT=<state>,<cid> is read back as <cid>,<state>.
                if (args.Length != 2) return ERROR;
                arg = args[1] + "," + args[0];
            }
            values[name] = arg;
            if (name == "+CFUN" && arg == "1")
            {
                values["%XSIM"] = "1";
                ceregStat = 1;
                unsolicited = string.Format("+CEREG: 1,\"{0}\",\"{1}\",7", Tac, CellId);
            }
            else if (name == "+CFUN" && (arg == "0" || arg == "4"))
            {
                ceregStat = 0;
                unsolicited = "+CEREG: 0";
            }
            return OK;
        }
    }
}
