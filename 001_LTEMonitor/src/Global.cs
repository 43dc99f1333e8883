namespace LTEMonitor
{
    internal static class Global
    {
        /// <summary>
        /// The one Connector that the window and the command thread share.
        /// </summary>
        public static readonly Connector Connector = new Connector();
    }
}
