/*
 * Base for connector listeners that must report a Name. Its constructor ignores the connector, and
 * its data callback does nothing.
 */
using ObveRo;

namespace LTEMonitor
{
    internal abstract class BaseParser : IConnectorListener
    {
        public abstract string Name
        { get; }

        public BaseParser(Connector connector)
        {
        }

        public void onConnector_DataReceived(Connector connector, byte[] buf, int offset, int len)
        {
        }
    }
}
