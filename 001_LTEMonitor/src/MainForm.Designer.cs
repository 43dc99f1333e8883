using System.Drawing;
using System.Windows.Forms;
using ObveRo.Control;

namespace LTEMonitor
{
    internal partial class MainForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel tableLayoutPanel;
        private FlowLayoutPanel flowConnection;
        private Label lblPort;
        private ComboBox cmbPort;
        private Label lblBaud;
        private TextBox txtBaud;
        private Button btnConnect;
        private TableLayoutPanel tableStatus;
        private Label lblFunCaption;
        private Label lblFun;
        private Label lblCemodeCaption;
        private Label lblCemode;
        private Label lblXsimCaption;
        private Label lblXsim;
        private Label lblCeregCaption;
        private Label lblCereg;
        private Label lblActCaption;
        private Label lblAct;
        private Label lblPdnCaption;
        private Label lblPdn;
        private Label lblPinCaption;
        private Label lblPin;
        private Label lblCopsCaption;
        private Label lblCops;
        private SplitContainer splitContainer;
        private RichTextBox txtModem;
        private LogControl logControl;
        private TableLayoutPanel tableCommand;
        private TextBox txtCommand;
        private Button btnSend;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new TableLayoutPanel();
            this.flowConnection = new FlowLayoutPanel();
            this.lblPort = new Label();
            this.cmbPort = new ComboBox();
            this.lblBaud = new Label();
            this.txtBaud = new TextBox();
            this.btnConnect = new Button();
            this.tableStatus = new TableLayoutPanel();
            this.lblFunCaption = new Label();
            this.lblFun = new Label();
            this.lblCemodeCaption = new Label();
            this.lblCemode = new Label();
            this.lblXsimCaption = new Label();
            this.lblXsim = new Label();
            this.lblCeregCaption = new Label();
            this.lblCereg = new Label();
            this.lblActCaption = new Label();
            this.lblAct = new Label();
            this.lblPdnCaption = new Label();
            this.lblPdn = new Label();
            this.lblPinCaption = new Label();
            this.lblPin = new Label();
            this.lblCopsCaption = new Label();
            this.lblCops = new Label();
            this.splitContainer = new SplitContainer();
            this.txtModem = new RichTextBox();
            this.logControl = new LogControl();
            this.tableCommand = new TableLayoutPanel();
            this.txtCommand = new TextBox();
            this.btnSend = new Button();
            this.tableLayoutPanel.SuspendLayout();
            this.flowConnection.SuspendLayout();
            this.tableStatus.SuspendLayout();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.tableCommand.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.flowConnection, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.tableStatus, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.splitContainer, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.tableCommand, 0, 3);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 4;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            // 
            // flowConnection
            // 
            this.flowConnection.Controls.Add(this.lblPort);
            this.flowConnection.Controls.Add(this.cmbPort);
            this.flowConnection.Controls.Add(this.lblBaud);
            this.flowConnection.Controls.Add(this.txtBaud);
            this.flowConnection.Controls.Add(this.btnConnect);
            this.flowConnection.Dock = DockStyle.Fill;
            this.flowConnection.Name = "flowConnection";
            // 
            // lblPort
            // 
            this.lblPort.Anchor = AnchorStyles.Left;
            this.lblPort.AutoSize = true;
            this.lblPort.Name = "lblPort";
            this.lblPort.Text = "Port";
            // 
            // cmbPort
            // 
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new Size(150, 21);
            // 
            // lblBaud
            // 
            this.lblBaud.Anchor = AnchorStyles.Left;
            this.lblBaud.AutoSize = true;
            this.lblBaud.Name = "lblBaud";
            this.lblBaud.Text = "Baud";
            // 
            // txtBaud
            // 
            this.txtBaud.Name = "txtBaud";
            this.txtBaud.Size = new Size(100, 21);
            this.txtBaud.Text = "115200";
            // 
            // btnConnect
            // 
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(106, 25);
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // tableStatus
            // 
            this.tableStatus.ColumnCount = 8;
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
            this.tableStatus.Controls.Add(this.lblFunCaption, 0, 0);
            this.tableStatus.Controls.Add(this.lblFun, 0, 1);
            this.tableStatus.Controls.Add(this.lblCemodeCaption, 1, 0);
            this.tableStatus.Controls.Add(this.lblCemode, 1, 1);
            this.tableStatus.Controls.Add(this.lblXsimCaption, 2, 0);
            this.tableStatus.Controls.Add(this.lblXsim, 2, 1);
            this.tableStatus.Controls.Add(this.lblCeregCaption, 3, 0);
            this.tableStatus.Controls.Add(this.lblCereg, 3, 1);
            this.tableStatus.Controls.Add(this.lblActCaption, 4, 0);
            this.tableStatus.Controls.Add(this.lblAct, 4, 1);
            this.tableStatus.Controls.Add(this.lblPdnCaption, 5, 0);
            this.tableStatus.Controls.Add(this.lblPdn, 5, 1);
            this.tableStatus.Controls.Add(this.lblPinCaption, 6, 0);
            this.tableStatus.Controls.Add(this.lblPin, 6, 1);
            this.tableStatus.Controls.Add(this.lblCopsCaption, 7, 0);
            this.tableStatus.Controls.Add(this.lblCops, 7, 1);
            this.tableStatus.Dock = DockStyle.Fill;
            this.tableStatus.Name = "tableStatus";
            this.tableStatus.RowCount = 2;
            this.tableStatus.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableStatus.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            // 
            // lblFunCaption
            // 
            this.lblFunCaption.Dock = DockStyle.Fill;
            this.lblFunCaption.Name = "lblFunCaption";
            this.lblFunCaption.Text = "CFUN";
            this.lblFunCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblFun
            // 
            this.lblFun.AutoEllipsis = true;
            this.lblFun.BorderStyle = BorderStyle.FixedSingle;
            this.lblFun.Dock = DockStyle.Fill;
            this.lblFun.Name = "lblFun";
            this.lblFun.Text = "-";
            this.lblFun.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCemodeCaption
            // 
            this.lblCemodeCaption.Dock = DockStyle.Fill;
            this.lblCemodeCaption.Name = "lblCemodeCaption";
            this.lblCemodeCaption.Text = "CEMODE";
            this.lblCemodeCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCemode
            // 
            this.lblCemode.AutoEllipsis = true;
            this.lblCemode.BorderStyle = BorderStyle.FixedSingle;
            this.lblCemode.Dock = DockStyle.Fill;
            this.lblCemode.Name = "lblCemode";
            this.lblCemode.Text = "-";
            this.lblCemode.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblXsimCaption
            // 
            this.lblXsimCaption.Dock = DockStyle.Fill;
            this.lblXsimCaption.Name = "lblXsimCaption";
            this.lblXsimCaption.Text = "XSIM";
            this.lblXsimCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblXsim
            // 
            this.lblXsim.AutoEllipsis = true;
            this.lblXsim.BorderStyle = BorderStyle.FixedSingle;
            this.lblXsim.Dock = DockStyle.Fill;
            this.lblXsim.Name = "lblXsim";
            this.lblXsim.Text = "-";
            this.lblXsim.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCeregCaption
            // 
            this.lblCeregCaption.Dock = DockStyle.Fill;
            this.lblCeregCaption.Name = "lblCeregCaption";
            this.lblCeregCaption.Text = "CEREG";
            this.lblCeregCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCereg
            // 
            this.lblCereg.AutoEllipsis = true;
            this.lblCereg.BorderStyle = BorderStyle.FixedSingle;
            this.lblCereg.Dock = DockStyle.Fill;
            this.lblCereg.Name = "lblCereg";
            this.lblCereg.Text = "-";
            this.lblCereg.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblActCaption
            // 
            this.lblActCaption.Dock = DockStyle.Fill;
            this.lblActCaption.Name = "lblActCaption";
            this.lblActCaption.Text = "AcT";
            this.lblActCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblAct
            // 
            this.lblAct.AutoEllipsis = true;
            this.lblAct.BorderStyle = BorderStyle.FixedSingle;
            this.lblAct.Dock = DockStyle.Fill;
            this.lblAct.Name = "lblAct";
            this.lblAct.Text = "-";
            this.lblAct.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblPdnCaption
            // 
            this.lblPdnCaption.Dock = DockStyle.Fill;
            this.lblPdnCaption.Name = "lblPdnCaption";
            this.lblPdnCaption.Text = "CGACT";
            this.lblPdnCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblPdn
            // 
            this.lblPdn.AutoEllipsis = true;
            this.lblPdn.BorderStyle = BorderStyle.FixedSingle;
            this.lblPdn.Dock = DockStyle.Fill;
            this.lblPdn.Name = "lblPdn";
            this.lblPdn.Text = "-";
            this.lblPdn.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblPinCaption
            // 
            this.lblPinCaption.Dock = DockStyle.Fill;
            this.lblPinCaption.Name = "lblPinCaption";
            this.lblPinCaption.Text = "CPIN";
            this.lblPinCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblPin
            // 
            this.lblPin.AutoEllipsis = true;
            this.lblPin.BorderStyle = BorderStyle.FixedSingle;
            this.lblPin.Dock = DockStyle.Fill;
            this.lblPin.Name = "lblPin";
            this.lblPin.Text = "-";
            this.lblPin.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCopsCaption
            // 
            this.lblCopsCaption.Dock = DockStyle.Fill;
            this.lblCopsCaption.Name = "lblCopsCaption";
            this.lblCopsCaption.Text = "COPS";
            this.lblCopsCaption.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblCops
            // 
            this.lblCops.AutoEllipsis = true;
            this.lblCops.BorderStyle = BorderStyle.FixedSingle;
            this.lblCops.Dock = DockStyle.Fill;
            this.lblCops.Name = "lblCops";
            this.lblCops.Text = "-";
            this.lblCops.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = Orientation.Horizontal;
            this.splitContainer.Panel1.Controls.Add(this.txtModem);
            this.splitContainer.Panel2.Controls.Add(this.logControl);
            this.splitContainer.Size = new Size(894, 470);
            this.splitContainer.SplitterDistance = 230;
            // 
            // txtModem
            // 
            this.txtModem.BackColor = Color.Black;
            this.txtModem.Dock = DockStyle.Fill;
            this.txtModem.Font = new Font(FontFamily.GenericMonospace, 10F);
            this.txtModem.ForeColor = Color.Silver;
            this.txtModem.HideSelection = false;
            this.txtModem.Name = "txtModem";
            this.txtModem.ReadOnly = true;
            this.txtModem.Text = "";
            // 
            // logControl
            // 
            this.logControl.Dock = DockStyle.Fill;
            this.logControl.Name = "logControl";
            // 
            // tableCommand
            // 
            this.tableCommand.ColumnCount = 2;
            this.tableCommand.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableCommand.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 112F));
            this.tableCommand.Controls.Add(this.txtCommand, 0, 0);
            this.tableCommand.Controls.Add(this.btnSend, 1, 0);
            this.tableCommand.Dock = DockStyle.Fill;
            this.tableCommand.Name = "tableCommand";
            this.tableCommand.RowCount = 1;
            this.tableCommand.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            // 
            // txtCommand
            // 
            this.txtCommand.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.txtCommand.Name = "txtCommand";
            this.txtCommand.KeyDown += new KeyEventHandler(this.txtCommand_KeyDown);
            // 
            // btnSend
            // 
            this.btnSend.Anchor = AnchorStyles.Left;
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(106, 25);
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(900, 600);
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "MainForm";
            this.Text = "LTE Monitor";
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.tableLayoutPanel.ResumeLayout(false);
            this.flowConnection.ResumeLayout(false);
            this.flowConnection.PerformLayout();
            this.tableStatus.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.tableCommand.ResumeLayout(false);
            this.tableCommand.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
