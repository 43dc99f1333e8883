using System.Collections.Generic;

namespace LTEMonitor
{
    /// <summary>
    /// One queued AT command line. The Connector sends Command, collects the response elements and
    /// marks it handled on OK or ERROR; Handler then hears the outcome once.
    /// </summary>
    internal class AT3GPPCommand
    {
        public delegate void command_response_handler_delegate(AT3GPPCommand cmd, bool success);

        public AT3GPPCommand(string cmd, command_response_handler_delegate handler, object tag, int timeout = 5000)
        {
            this.Command = cmd;
            this.Handler = handler;
            this.Tag = tag;
            this.Timeout = timeout;
        }

        public string Command
        { get; set; }
        public command_response_handler_delegate Handler
        { get; set; }
        public object Tag
        { get; set; }
        /// <summary>
        /// Milliseconds the Connector waits for OK or ERROR.
        /// </summary>
        public int Timeout
        { get; set; }
        public bool Handled
        { get; private set; }
        /// <summary>
        /// The OK or ERROR element that completed the command, set by the Connector.
        /// </summary>
        public AT3GPPParser.Element Result
        { get; set; }
        public List<AT3GPPParser.Element> Responses
        { get; } = new List<AT3GPPParser.Element>();

        /// <summary>
        /// Only the first call marks the command and calls Handler; later calls do nothing.
        /// </summary>
        public void set_handled(bool success)
        {
            if (Handled) return;
            Handled = true;
            Handler?.Invoke(this, success);
        }

        public void add_response(AT3GPPParser.Element e)
        {
            if (is_response_element(e))
            {
                Responses.Add(e);
            }
        }

        public virtual bool is_response_element(AT3GPPParser.Element e)
        {
            return true;
        }
    }
}
