// A start of LTEMonitor on the modem's stand-in: the real MainForm, connected to a ModemStub
// instead of a serial port, for machines that have no modem.
using LTEMonitor;
using System;
using System.Windows.Forms;

namespace Stubs
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm form = new MainForm();
            // The window paints what the modem sends, so it connects once it is shown.
            form.Shown += (sender, e) => form.connect(new ModemStub());
            Application.Run(form);
        }
    }
}
