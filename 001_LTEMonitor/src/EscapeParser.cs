/*
 * Splits text containing escape sequences of the form "\x1b[" digits and ';' "m" into runs of
 * plain text, passing each run to a callback with the colours currently set. Only codes 30 to 37,
 * 40 to 47 and 0 change the colours; all other codes are ignored. One escape_mode_t instance is
 * passed to every callback and changed afterwards, so a handler that keeps it will see later
 * changes.
 */
using ObveRo;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LTEMonitor
{
    internal class EscapeParser
    {
        private const string escape_stx = "\x1b[";
        private const char escape_etx = 'm';

        public class escape_mode_t
        {
            public Color fore = Color.Transparent;
            public Color back = Color.Transparent;
        }

        static Dictionary<int, Color> color_table = new Dictionary<int, Color>()
        {
            { 0, Color.Black },
            { 1, Color.Red },
            { 2, Color.Green },
            { 3, Color.Yellow },
            { 4, Color.Blue },
            { 5, Color.Magenta },
            { 6, Color.Cyan },
            { 7, Color.White },
        };

        public delegate void escape_parser_delegate_t(string str, escape_mode_t mode);
        
        /// <summary>
        /// For example, "A\x1b[31mB" calls handler("A") with no colours, then reads "31" to set red
        /// foreground, then calls handler("B") with red.
        /// </summary>
        public static void parse(string str, escape_parser_delegate_t handler)
        {
            int offset = 0;
            escape_mode_t mode = new escape_mode_t();
            for (int i = 0; i < str.Length; i++)
            {
                if (is_match(str, i, escape_stx))
                {
                    if (offset < i)
                    {
                        handler(str.Substring(offset, i - offset), mode);
                        // Moves offset past "\x1b[" only when text came before it. A valid
                        // sequence resets offset again below.
                        offset += (i - offset) + escape_stx.Length;
                    }
                    i += escape_stx.Length;

                    // The scan ends at the first character that is not a digit or ';': an 'm'
                    // after at least one of them closes a valid sequence, anything else is no
                    // sequence. Text right after the sequence is left for the next run.
                    for (int j = i; j < str.Length; j++)
                    {
                        char ch = str[j];
                        if (!Char.IsNumber(ch) && ch != ';')
                        {
                            if (ch != escape_etx)
                            {
                                break;          // invalid letter
                            }
                            int length = j - i;
                            if (length == 0) { break; }
                            string[] items = str.Substring(i, length).Split(';');

                            parse_mode(mode, items);
                            offset = j + 1;
                            break;
                        }
                    }
                }
            }

            if (offset < str.Length)
            {
                handler(str.Substring(offset, str.Length - offset), mode);
            }
        }

        /// <summary>
        /// Items apply left to right, so "0;31" resets both colours and then sets red foreground.
        /// Codes 30 to 37 and 40 to 47 index color_table by their last digit.
        /// </summary>
        private static void parse_mode(escape_mode_t mode, string[] items)
        {
            foreach (var item in items)
            {
                int value = Utility.atoi(item);
                if (30 <= value && value <= 37)
                {
                    mode.fore = color_table[value - 30];
                }
                else if (40 <= value && value <= 47)
                {
                    mode.back = color_table[value - 40];
                }
                else if(value == 0)
                {
                    mode.fore = mode.back = Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Returns false instead of reading past the end when fewer characters remain than the
        /// pattern has.
        /// </summary>
        static bool is_match(string str, int offset, string pattern)
        {
            for (int i = 0; i < escape_stx.Length; i++)
            {
                if (offset + i >= str.Length || str[offset + i] != pattern[i]) return false;
            }
            return true;
        }
    }
}
