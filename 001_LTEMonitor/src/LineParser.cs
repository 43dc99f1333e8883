using System.IO;

namespace LTEMonitor
{
    /// <summary>
    /// Collects the chunks that the connector hands over and raises ReceivedHandler once for each
    /// complete line, with its CR/LF still attached. A line of nothing but CR/LF is not raised,
    /// and a partial line waits for the next chunk.
    /// </summary>
    internal class LineParser : IConnectorListener
    {
        public const string ParserName = "Line Parser";

        public delegate void LineParserDelegate(byte[] buf, int len);

        public event LineParserDelegate ReceivedHandler;

        MemoryStream line = new MemoryStream();

        public string Name
        {
            get { return ParserName; }
        }

        public void onConnector_DataReceived(Connector connector, byte[] buf, int offset, int len)
        {
            for (int i = offset; i < offset + len; i++)
            {
                line.WriteByte(buf[i]);
                if (buf[i] != '\n') continue;

                byte[] res = line.ToArray();
                line.SetLength(0);
                foreach (byte b in res)
                {
                    if (b != '\r' && b != '\n')
                    {
                        ReceivedHandler?.Invoke(res, res.Length);
                        break;
                    }
                }
            }
        }
    }
}
