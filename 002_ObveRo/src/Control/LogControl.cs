/*
 * Wraps the log view as a user control that implements Log.ILogger; disposing it also releases the
 * designer's component container.
 */
using System.Windows.Forms;
using ObveRo;
using ObveRo.Logger;

namespace ObveRo.Control {
    public partial class LogControl : UserControl, Log.ILogger {
                
        public LogControl() {
            InitializeComponent();
        }      

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
