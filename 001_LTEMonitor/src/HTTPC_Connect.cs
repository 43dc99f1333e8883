/*
 * A command whose response is a "#XHTTPCCON" notification, matched through ToUpper so case is
 * ignored. It passes null for all three base arguments and sets Timeout to 10000.
 */
using System;

namespace LTEMonitor
{
    internal class HTTPC_Connect : AT3GPPCommand
    {
        public const string CommandName = "#XHTTPCCON";

        public HTTPC_Connect() : base(null, null, null)
        {
            Timeout = 10000;
        }

        public override bool is_response_element(AT3GPPParser.Element e)
        {
            if (e.evt == AT3GPPParser.event_type_t.evt_notification
                && (e.command.ToUpper() == CommandName))
            {

                return true;
            }
            return false;
        }
    }
}
