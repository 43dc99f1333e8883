/*
 * A second LineParser subscriber that splits lines into plain strings instead of typed tokens.
 * Lines starting with '+' or '%', and empty lines, go through parse_tokens and are reported as
 * evt_command. Any other line is passed whole and classified as OK, ERROR or unknown. Subscribers
 * are called with BeginInvoke, so this handler returns before they run and ordering between lines
 * is not guaranteed.
 */
using ObveRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ObveRo.Utility;

namespace LTEMonitor
{
    internal class AT3GPPResponseParser : BaseParser
    {
        const string STR_OK = "OK";
        const string STR_ERR = "ERROR";

        public const string ParserName = "3GPP Response Parser";

        public override string Name
        {
            get { return ParserName; }
        }

        public enum event_type_t
        {
            evt_ok,
            evt_error,
            evt_command,
            evt_unknown
        }

        public delegate void AT3GPPResponseParserReceivedDelegate(object sender, event_type_t evt, string[] tokens);

        public event AT3GPPResponseParserReceivedDelegate ReceivedHandler;

        /// <summary>
        /// Unlike AT3GPPParser, the connector is required here; a null connector throws at the
        /// lookup.
        /// </summary>
        public AT3GPPResponseParser(Connector connector) : base(connector)
        {
            var obj = connector.getParser(LineParser.ParserName) as LineParser;
            if (obj == null)
            {
                throw new Exception("LineParser should be create prior to 3GPP-response-parser");
            }
            obj.ReceivedHandler += Parser_LineReceivedHandler;
        }

        public static string depends()
        {
            return "LTEMonitor.LineParser";
        }

        public void Parser_LineReceivedHandler(byte[] buf, int len)
        {
            string[] tokens;
            if (parse_tokens(Encoding.Default.GetString(buf, 0, len), out tokens))
            {
                ReceivedHandler?.BeginInvoke(this, event_type_t.evt_command, tokens, null, null);
            }
            else
            {
                // This is an exact, case-sensitive match on the untrimmed line, so "OK " or "ok"
                // is reported as evt_unknown.
                switch(tokens[0])
                {
                    case STR_OK: ReceivedHandler?.BeginInvoke(this, event_type_t.evt_ok, tokens, null, null); break;
                    case STR_ERR: ReceivedHandler?.BeginInvoke(this, event_type_t.evt_error, tokens, null, null); break;
                    default: ReceivedHandler?.BeginInvoke(this, event_type_t.evt_unknown, tokens, null, null); break;
                }
            }
        }

        /// <summary>
        /// Returns false with the whole line as the single token when the line does not start with
        /// '+' or '%'. For example, "+CEREG: 1,\"ABCD\",,7" gives "+CEREG", " 1", "ABCD", "" and
        /// "7". Spaces stay inside bare tokens, and a trailing comma adds no empty token.
        /// </summary>
        bool parse_tokens(string str, out string[] tokens)
        {
            List<string> list = new List<string>();
            string token = string.Empty;
            bool inside_quata = false;
            bool isSingleQuote = false;
            bool inside_body = false;
            bool closed = false;
            bool consume;

            // An empty string skips this test and yields an empty token array with return value
            // true.
            if (str.Length != 0 && str[0] != '+' && str[0] != '%')
            {
                tokens = new string[] { str };
                return false;
            }

            foreach (var ch in str)
            {
                bool after_close = closed;
                consume = closed = false;
                if (inside_quata)
                {
                    // Only the quote kind that opened the string closes it, so the other kind is
                    // kept as text inside.
                    if ((ch == '\'' || ch == '"')
                        && isSingleQuote == (ch == '\''))
                    {
                        consume = closed = true;
                        inside_quata = false;
                    }
                    else
                    {
                        token += ch;
                    }
                }
                else if (inside_body)
                {
                    if (ch == ')')
                    {
                        consume = closed = true;
                        inside_body = false;
                    }
                    else
                    {
                        token += ch;
                    }
                }
                else if (ch == '\'' || ch == '"')
                {
                    isSingleQuote = ch == '\'';
                    inside_quata = true;
                    continue;
                }
                else if (ch == '(')
                {
                    inside_body = true;
                    continue;
                }
                else if (ch == ':' || ch == '=')
                {
                    // A ':' or '=' with no pending text is dropped. An unquoted "12:30" is split
                    // into "12" and "30".
                    if (token.Length != 0) consume = true;
                }
                else if (ch == ',')
                {
                    // Each comma ends a token, so empty fields become empty strings and keep their
                    // position. A comma right after a closing quote or bracket only separates, as
                    // that token has already ended.
                    consume = !after_close;
                }
                else
                {
                    token += ch;
                    continue;
                }

                if (consume)
                {
                    list.Add(token);
                    token = string.Empty;
                    consume = false;
                }
            }
            if (token.Length != 0)
            {
                list.Add(token);
            }
            tokens = list.ToArray();
            return true;
        }
    }
}
