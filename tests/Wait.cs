using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The LTEMonitor parts share Global.Connector, and the forms share one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Wait
    {
        /// <summary>
        /// Pumps the test thread's window messages until the condition holds.
        /// </summary>
        public static void For(Func<bool> condition, int timeout = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
