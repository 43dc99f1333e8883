/*
 * Static lookup tables for parsed responses. dict maps a response name to the inclusive range of
 * token counts it must have. Each *Color table maps one parameter value to a pair of colours and a
 * text label for display. get_command(Element) combines the name lookup with is_valid_param, so
 * callers get null both for an unknown name and for a wrong token count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LTEMonitor
{
    internal class AT3GPPResponse
    {
        public const string FUNCTIONALITY = "+CFUN";
        public const string UE_MODE = "+CEMODE";
        public const string XCBAND = "%XCBAND";
        public const string CGDCONT = "+CGDCONT";
        public const string XSIM = "%XSIM";
        public const string CEREG = "+CEREG";
        public const string SCESQ = "%CESQ";
        public const string CESQ = "+CESQ";
        public const string CGACT = "+CGACT";
        public const string CPIN = "+CPIN";
        public const string CPINR = "+CPINR";
        public const string CME_ERROR = "+CME ERROR";
        public const string COPS = "+COPS";

        /// <summary>
        /// Keys compare ordinally and case-sensitively against Element.command. CESQ, CME_ERROR and
        /// COPS have constants but no entry here, so get_command returns null for them. For
        /// example, "+CGDCONT" accepts 6 or more tokens and rejects 5.
        /// </summary>
        public static Dictionary<string, AT3GPPResponse> dict = new Dictionary<string, AT3GPPResponse>()
        {
            { FUNCTIONALITY, new AT3GPPResponse(1) },
            { UE_MODE, new AT3GPPResponse(1) },
            { XCBAND, new AT3GPPResponse(1) },
            { CGDCONT, new AT3GPPResponse(6, int.MaxValue) },
            { XSIM, new AT3GPPResponse(1) },
            { CEREG, new AT3GPPResponse(1, int.MaxValue) },
            { SCESQ, new AT3GPPResponse(4) },
            { CGACT, new AT3GPPResponse(2) },
            { CPIN, new AT3GPPResponse(1) },
            { CPINR, new AT3GPPResponse(2) },
        };

        /// <summary>
        /// Only the listed values have entries. Looking up any other value with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, ColorTable> funColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.Red, Color.White, "Off") },
            { 1, new ColorTable(Color.Lime, Color.Black, "Normal") },
            { 2, new ColorTable(Color.Blue, Color.White, "Receive only") },
            { 4, new ColorTable(Color.Gray, Color.Black, "Flight  mode") },
            { 44, new ColorTable(Color.LightGray, Color.Black, "Flight mode without shutting down UICC") },
        };

        public static Dictionary<int, ColorTable> cemodeColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.GreenYellow, Color.White, "PS mode 2 of operation") },
            { 2, new ColorTable(Color.Lime, Color.Black, "CS/PS mode 2 of operation") },
        };

        public static Dictionary<int, ColorTable> xsimColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.Red, Color.White, "Not initialized") },
            { 1, new ColorTable(Color.Lime, Color.Black, "UICC init OK") },
        };

        public static Dictionary<int, ColorTable> ceregColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.White, Color.Red, "Not registered") },
            { 1, new ColorTable(Color.Lime, Color.Black, "Registered, Home network") },
            { 2, new ColorTable(Color.Lime, Color.Red, "Not registered, but UE is currently trying to attach or searching an operator to register to") },
            { 3, new ColorTable(Color.Lime, Color.Red, "Registration denied") },
            { 4, new ColorTable(Color.Lime, Color.Red, "Unknown (for example, out of Evolved Terrestrial Radio Access Network (E-UTRAN) coverage)") },
            { 5, new ColorTable(Color.GreenYellow, Color.Black, "Registered, roaming") },
            { 90, new ColorTable(Color.Lime, Color.Red, "Not registered due to Universal Integrated Circuit Card (UICC) failure") },
        };

        public static Dictionary<int, ColorTable> actColor = new Dictionary<int, ColorTable>()
        {
            { 7, new ColorTable(Color.Lime, Color.Black, "E-UTRAN") },
            { 9, new ColorTable(Color.Lime, Color.Black, "E-UTRAN NB-S1") },
        };

        public static Dictionary<int, ColorTable> pdnColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.Red, Color.White, "Deactivate") },
            { 1, new ColorTable(Color.Lime, Color.Black, "Active") },
        };

        /// <summary>
        /// Keys are the raw status strings, matched exactly and case-sensitively.
        /// </summary>
        public static Dictionary<string, ColorTable> pinColor = new Dictionary<string, ColorTable>()
        {
            { "READY", new ColorTable(Color.Lime, Color.Black, "no PIN required") },
            { "SIM PIN", new ColorTable(Color.Lime, Color.Black, "PIN code required") },
            { "SIM PUK", new ColorTable(Color.Lime, Color.Black, "PUK code required") },
            { "SIM PIN2", new ColorTable(Color.Lime, Color.Black, "PIN2 code required") },
            { "SIM PUK2", new ColorTable(Color.Lime, Color.Black, "PUK2 code required") },
        };

        public static Dictionary<int, ColorTable> copsModeColor = new Dictionary<int, ColorTable>()
        {
            { 0, new ColorTable(Color.Lime, Color.Black, "Auto") },
            { 1, new ColorTable(Color.GreenYellow, Color.Black, "Manual") },
            { 2, new ColorTable(Color.Red, Color.White, "Deregistered, Only for the read command")},
        };
        /// <summary>
        /// Both counts stay 0, so is_valid_param accepts only an Element with no tokens.
        /// </summary>
        public AT3GPPResponse()
        {
        }

        /// <summary>
        /// A single count is both the minimum and the maximum. For example, SCESQ needs exactly 4
        /// tokens.
        /// </summary>
        public AT3GPPResponse(int param_count)
        {
            this.MinParamCount = this.MaxParamCount = param_count;
        }

        public AT3GPPResponse(int min_param_count, int max_param_count)
        {
            this.MinParamCount = min_param_count;
            this.MaxParamCount = max_param_count;
        }

        public int MinParamCount
        { get; set; }
        public int MaxParamCount
        { get; set; }

        /// <summary>
        /// Both bounds are inclusive. CGACT (2, 2) accepts exactly 2 tokens, and CEREG (1,
        /// int.MaxValue) accepts any non-zero count.
        /// </summary>
        public bool is_valid_param(AT3GPPParser.Element e)
        {
            return this.MinParamCount <= e.Count && e.Count <= this.MaxParamCount;
        }

        /// <summary>
        /// Returns the shared instance stored in dict, so changing its counts affects every later
        /// lookup. A null command makes ContainsKey throw ArgumentNullException; OK and ERROR
        /// elements leave command null.
        /// </summary>
        public static AT3GPPResponse get_command(string command)
        {
            if (dict.ContainsKey(command))
            {
                return dict[command];
            }
            return null;
        }

        /// <summary>
        /// Gives null both when the name is unknown and when the token count is out of range.
        /// </summary>
        public static AT3GPPResponse get_command(AT3GPPParser.Element e)
        {
            AT3GPPResponse cmd = get_command(e.command);
            if (cmd != null && cmd.is_valid_param(e))
            {
                return cmd;
            }
            return null;
        }

    }
}
