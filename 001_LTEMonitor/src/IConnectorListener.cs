namespace LTEMonitor
{
    /// <summary>
    /// Registered on a Connector, which hands every chunk that the port receives to each listener.
    /// The Connector finds a listener again by its Name.
    /// </summary>
    internal interface IConnectorListener
    {
        string Name
        { get; }

        void onConnector_DataReceived(Connector connector, byte[] buf, int offset, int len);
    }
}
