/*
 * Turns each text line from the LineParser into an Element, which holds an event kind (OK, ERROR,
 * notification, echoed AT command or unknown) and, for notifications and commands, a command name
 * and a list of typed tokens. The constructor hooks Parser_LineReceivedHandler to the LineParser
 * already registered on the connector. A line flows through get_command, which reads up to the
 * first ':' or '='. get_next_token then runs repeatedly, using skip_white_char and move_to_char to
 * cut numbers, quoted strings, bracketed arrays or bare words at commas. The finished Element is
 * raised through ReceivedHandler.
 */
using ObveRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ObveRo.Utility;

namespace LTEMonitor
{
    internal class AT3GPPParser : BaseParser
    {

        public const string ParserName = "3GPP Parser";
        const string STR_OK = "OK";
        const string STR_ERR = "ERROR";

        public override string Name
        {
            get { return ParserName; }
        }

        public enum event_type_t
        {
            evt_command,
            evt_notification,
            evt_ok,
            evt_error,
            evt_unknown
        }

        /// <summary>
        /// One parameter of a line. value holds the raw text with quotes or brackets removed, and
        /// each numeric getter converts it again on every read.
        /// </summary>
        public class Token
        {
            public enum token_type_t
            {
                token_unknown,
                token_number,       // 123
                token_string,       // "string"
                token_array         // "(a, b, c)"
            }

            public token_type_t type;
            public string value;

            /// <summary>
            /// Tokens added by parse_params always get a non-null value, so this is true only for a
            /// Token built elsewhere.
            /// </summary>
            public bool isEmpty
            {
                get
                {
                    return value == null;
                }
            }

            public string strValue
            {
                get
                {
                    return value;
                }
            }


            public int intValue
            {
                get
                {
                    return Utility.atoi(value);
                }
            }

            public long longValue
            {
                get
                {
                    return Utility.atol(value);
                }
            }

            public float fltValue
            {
                get
                {
                    return (float)Utility.atof(value);
                }
            }

            public double dblValue
            {
                get
                {
                    return Utility.atof(value);
                }
            }

            public override string ToString()
            {
                return string.Format("{0}:{1}", value, type);
            }
        }

        /// <summary>
        /// The tokens are kept in the order they appear on the line. The parser sets evt and
        /// command; Connector sets at_cmd when the element answers a queued command.
        /// </summary>
        public class Element : List<Token>
        {
            public event_type_t evt;
            public string command;
            public AT3GPPCommand at_cmd;

            /// <summary>
            /// For example, a notification "+CEREG" with tokens 1 (number) and ABCD (string) prints
            /// as "Notif +CEREG[1:N, ABCD:S]". An element with no tokens drops the brackets.
            /// </summary>
            public override string ToString()
            {
                string str = string.Empty;
                foreach (var token in this)
                {
                    if (str.Length != 0) str += ", ";
                    str += string.Format("{0}:{1}", token.value, get_token_type_str(token.type));
                }
                string res = string.Format("{0} {1}", get_evt_str(evt), command);
                if (str.Length != 0) res += "[" + str + "]";
                return res;
            }

            private object get_token_type_str(Token.token_type_t type)
            {
                switch (type)
                {
                    case Token.token_type_t.token_number: return "N";
                    case Token.token_type_t.token_string: return "S";
                    case Token.token_type_t.token_array: return "A";
                    default: return "N/A";
                }
            }

            private string get_evt_str(event_type_t evt)
            {
                switch (evt)
                {
                    case event_type_t.evt_command: return "CMD";
                    case event_type_t.evt_notification: return "Notif";
                    case event_type_t.evt_ok: return STR_OK;
                    case event_type_t.evt_error: return "ERR";
                    default: return "N/A";
                }
            }
        }

        public delegate void AT3GPPParserDelegate(object sender, Element e);

        public event AT3GPPParserDelegate ReceivedHandler;

        /// <summary>
        /// With a null connector the parser is never subscribed and receives no lines. Otherwise
        /// the LineParser must be registered first, or construction throws.
        /// </summary>
        public AT3GPPParser(Connector connector = null) : base(connector)
        {
            if (connector != null)
            {
                var obj = connector.getParser(LineParser.ParserName) as LineParser;
                if (obj == null)
                {
                    throw new Exception("LineParser should be create prior to 3GPP-response-parser");
                }
                obj.ReceivedHandler += Parser_LineReceivedHandler;
            }
        }

        /// <summary>
        /// Names the parser type that must exist on the connector before this one is built.
        /// </summary>
        public static string depends()
        {
            return "LTEMonitor.LineParser";
        }

        public void Parser_LineReceivedHandler(byte[] buf, int len)
        {
            try
            {
                // Trim removes surrounding whitespace, including any CR/LF, before classification.
                string str = Encoding.Default.GetString(buf, 0, len).Trim();

                Element e = new Element();
                // The match ignores case, so "ok" is also reported as evt_ok.
                if (STR_OK.Equals(str, StringComparison.CurrentCultureIgnoreCase))
                {
                    e.evt = event_type_t.evt_ok;
                }
                else if (STR_ERR.Equals(str, StringComparison.CurrentCultureIgnoreCase))
                {
                    e.evt = event_type_t.evt_error;
                }
                else if (str[0] == '+' || str[0] == '%' || str[0] == '#')
                {
                    e.evt = event_type_t.evt_notification;
                    parse_params(str, 0, e);
                }
                else if (str.StartsWith("AT"))
                {
                    e.evt = event_type_t.evt_command;
                    // Skips "AT": "AT+CFUN=1" finds '=' at index 7, gives command "+CFUN", and
                    // offset 8 yields number token "1".
                    parse_params(str, 2, e);
                }
                else
                {
                    e.evt = event_type_t.evt_unknown;
                    e.command = str;
                }

                // Subscribers run synchronously on the thread that delivered the line.
                ReceivedHandler(this, e);
            }
            catch (KeyNotFoundException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                ObveRo.Logger.Log.addLine(ex);
            }
        }

        private void parse_params(string str, int offset, Element e)
        {
            e.command = get_command(str, ref offset);
            // The loop ends when offset passes the end of the line. A trailing comma therefore
            // adds no empty token.
            while (offset < str.Length)
            {
                Token.token_type_t token_type;
                string token_value = get_next_token(str, ref offset, out token_type);
                if (token_value == null) break;
                Token token = new Token();
                token.type = token_type;
                token.value = token_value;
                e.Add(token);
            }
        }

        /// <summary>
        /// Returns the trimmed text from offset up to the first ':' or '=', and moves offset one
        /// past that separator. For example, "+CME ERROR: 10" gives "+CME ERROR" and offset 11.
        /// Without a separator the whole rest is the command and offset becomes str.Length + 1, so
        /// no tokens follow.
        /// </summary>
        private string get_command(string str, ref int offset)
        {
            int last = offset;
            bool found = false;
            for (int i = offset; i < str.Length && !found; i++)
            {
                char ch = str[i];
                if (ch == ':' || ch == '=')
                {
                    last = i - 1;
                    found = true;
                }
            }
            if (!found)
            {
                last = str.Length - 1;
            }
            int cmd_length = last - offset + 1;
            string str_cmd = str.Substring(offset, cmd_length).Trim();
            offset += cmd_length + 1;
            return str_cmd;
        }

        /// <summary>
        /// Reads one comma-separated field starting at offset, then steps over the comma that ends
        /// it. An empty field, as in "+X: ,1", reaches the final branch and becomes an empty
        /// token_unknown.
        /// </summary>
        string get_next_token(string str, ref int offset, out Token.token_type_t type)
        {
            type = Token.token_type_t.token_unknown;
            skip_white_char(str, ref offset);

            char ch = str[offset];
            string value = string.Empty;
            // Only the first character is tested. "-5" starts with '-', so it becomes
            // token_unknown with the same text.
            if (char.IsNumber(ch))
            {
                int length = move_to_char(str, ',', offset, false) - offset;
                value = str.Substring(offset, length).Trim();
                type = Token.token_type_t.token_number;
                offset += length;
            }
            else if (ch == '"')
            {
                offset++;
                // exact=true means an unclosed quote throws, and the line's handler logs it.
                // Commas inside the quotes stay in the value.
                int length = move_to_char(str, '"', offset, true) - offset;
                value = str.Substring(offset, length);
                offset += length;
                // Steps past the closing quote. A following comma is skipped below.
                offset += 1;
                type = Token.token_type_t.token_string;
            }
            else if (ch == '(')
            {
                offset++;
                // The first ')' ends the array, so nested brackets are not kept together.
                int length = move_to_char(str, ')', offset, true) - offset;
                value = str.Substring(offset, length);
                offset += length;
                offset += 1;
                type = Token.token_type_t.token_array;
            }
            else
            {
                int length = move_to_char(str, ',', offset, false) - offset;
                value = str.Substring(offset, length).Trim();
                type = Token.token_type_t.token_unknown;
                offset += length;
            }
            if (offset < str.Length && str[offset] == ',')
            {
                offset += 1;
            }
            return value;
        }

        /// <summary>
        /// Advances offset over spaces and tabs only, stopping at the first other character or at
        /// the end.
        /// </summary>
        void skip_white_char(string str, ref int offset)
        {
            for (int i = offset; i < str.Length; i++)
            {
                char ch = str[i];
                if (ch == '\t' || ch == ' ')
                {
                    offset++;
                    continue;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the index of ch at or after offset. When ch is absent, it returns str.Length if
        /// exact is false and throws if exact is true.
        /// </summary>
        int move_to_char(string str, char ch, int offset, bool exact)
        {
            while (offset < str.Length)
            {
                if (str[offset] == ch)
                {
                    return offset;
                }
                offset++;
            }
            if (exact)
            {
                throw new Exception("No char found : " + ch.ToString());
            }
            return offset;
        }
    }
}
