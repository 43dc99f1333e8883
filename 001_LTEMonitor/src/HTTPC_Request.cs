/*
 * A command whose response is a "#XHTTPCREQ" notification, matched case-insensitively.
 * is_response_element does not match HTTPResultName, which names a separate "#XHTTPCRSP" result.
 */
using System;

namespace LTEMonitor
{
    internal class HTTPC_Request : AT3GPPCommand
    {
        public const string CommandName = "#XHTTPCREQ";
        public const string HTTPResultName = "#XHTTPCRSP";

        public override bool is_response_element(AT3GPPParser.Element e)
        {
            if (e.evt == AT3GPPParser.event_type_t.evt_notification 
                && (e.command.ToUpper() == CommandName))
            {

                return true;
            }
            return false;
        }

        public HTTPC_Request()
            : base(null, null, null)
        {
        }
    }
}
