using System;
using System.Linq;
using System.Management;
using System.Drawing;
using System.Windows.Forms;
using ObveRo.Logger;

namespace ObveRo.Control {
    public partial class LogControl {

        #region Enum Types

        public enum LogStyle {
            Simple = 0, Full,
        }

        #endregion

        private delegate void addDelegate(object obj);

        private int lineCount = 0;
        private int maxLines = 40;

        private void txtMaxLines_Leave(object sender, EventArgs e) {
            MaxLines = Utility.atoi(txtMaxLines.Text);
        }

        public int MaxLines {
            get { return maxLines; }
            set {
                maxLines = Math.Max(1, value);
                txtMaxLines.Text = maxLines.ToString();
            }
        }

        public void addLine(object obj) {
            if (obj == null) obj = "<NULL>";
            add(obj + "\n");
        }

        public void add(object obj) {
            try {
                if (this.InvokeRequired) {
                    this.BeginInvoke(new addDelegate(add), new object[] { obj });
                    return;
                }

                if (obj == null) return;
                string str = obj.ToString();

                txtLog.AppendText(str);

                lineCount += str.Count(f => f == '\n');
                removeLines(lineCount - maxLines);
                txtCurLines.Text = lineCount.ToString();

                txtLog.Select(txtLog.Text.Length, txtLog.Text.Length);
                if (chkAutoScroll.Checked) txtLog.ScrollToCaret();
            } catch { }
        }

        private void removeLines(int lines) {
            if (lines <= 0) return;
                
            int tempLines = lines;
            int last = 0;
            for (int i = 0; i < txtLog.Text.Length && tempLines > 0; i++) {
                last = i;
                if (txtLog.Text[i] == '\n') {
                    tempLines--;
                    if (tempLines == 0) {
                        break;
                    }
                }
            }
            txtLog.Select(0, last + 1);
            txtLog.SelectedText = string.Empty;
            lineCount = Math.Max(0, lineCount - lines);
        }

        private void btnClear_Click(object sender, EventArgs e) {
            txtLog.Clear();
            lineCount = 0;
        }

        private LogStyle style = LogStyle.Full;
        public LogStyle Style { 
            get { return style; }
            set {
                if (value == style) return;
                style = value;

                if (value == LogStyle.Full) tableLayoutPanel1.RowStyles[0].Height = 35;
                else tableLayoutPanel1.RowStyles[0].Height = 0;
            }
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel tableLayoutPanel1;
        private RichTextBox txtLog;
        private FlowLayoutPanel flowLayoutPanel;
        private CheckBox chkAutoScroll;
        private TextBox txtCurLines;
        private TextBox txtMaxLines;
        private Label label1;
        private Button btnClear;

        private void InitializeComponent() {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.txtLog = new RichTextBox();
            this.flowLayoutPanel = new FlowLayoutPanel();
            this.chkAutoScroll = new CheckBox();
            this.txtCurLines = new TextBox();
            this.txtMaxLines = new TextBox();
            this.label1 = new Label();
            this.btnClear = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.txtLog, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(506, 188);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // txtLog
            // 
            this.txtLog.AcceptsTab = true;
            this.txtLog.BackColor = Color.Black;
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Font = new Font("Fixedsys Excelsior 3.01", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtLog.ForeColor = Color.Lime;
            this.txtLog.HideSelection = false;
            this.txtLog.Location = new Point(3, 38);
            this.txtLog.Name = "txtLog";
            this.txtLog.Size = new Size(500, 147);
            this.txtLog.TabIndex = 2;
            this.txtLog.Text = "";
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.chkAutoScroll);
            this.flowLayoutPanel.Controls.Add(this.txtCurLines);
            this.flowLayoutPanel.Controls.Add(this.txtMaxLines);
            this.flowLayoutPanel.Controls.Add(this.label1);
            this.flowLayoutPanel.Controls.Add(this.btnClear);
            this.flowLayoutPanel.Dock = DockStyle.Fill;
            this.flowLayoutPanel.Location = new Point(3, 3);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new Size(500, 29);
            this.flowLayoutPanel.TabIndex = 3;
            // 
            // chkAutoScroll
            // 
            this.chkAutoScroll.Anchor = AnchorStyles.Left;
            this.chkAutoScroll.AutoSize = true;
            this.chkAutoScroll.Checked = true;
            this.chkAutoScroll.CheckState = CheckState.Checked;
            this.chkAutoScroll.Location = new Point(3, 7);
            this.chkAutoScroll.Name = "chkAutoScroll";
            this.chkAutoScroll.Size = new Size(85, 16);
            this.chkAutoScroll.TabIndex = 9;
            this.chkAutoScroll.Text = "Auto Scroll";
            this.chkAutoScroll.UseVisualStyleBackColor = true;
            // 
            // txtCurLines
            // 
            this.txtCurLines.Anchor = AnchorStyles.Left;
            this.txtCurLines.BackColor = Color.FromArgb(255, 255, 192);
            this.txtCurLines.Location = new Point(94, 5);
            this.txtCurLines.Name = "txtCurLines";
            this.txtCurLines.ReadOnly = true;
            this.txtCurLines.Size = new Size(100, 21);
            this.txtCurLines.TabIndex = 8;
            this.txtCurLines.Text = "0";
            // 
            // txtMaxLines
            // 
            this.txtMaxLines.Anchor = AnchorStyles.Left;
            this.txtMaxLines.Location = new Point(200, 5);
            this.txtMaxLines.Name = "txtMaxLines";
            this.txtMaxLines.Size = new Size(100, 21);
            this.txtMaxLines.TabIndex = 7;
            this.txtMaxLines.Text = "40";
            this.txtMaxLines.Leave += new EventHandler(this.txtMaxLines_Leave);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(306, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 12);
            this.label1.TabIndex = 6;
            this.label1.Text = "Max Lines";
            // 
            // btnClear
            // 
            this.btnClear.Anchor = AnchorStyles.Left;
            this.btnClear.Location = new Point(377, 3);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new Size(106, 25);
            this.btnClear.TabIndex = 5;
            this.btnClear.Text = "Clear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // LogControl
            // 
            this.AutoScaleDimensions = new SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "LogControl";
            this.Size = new Size(506, 188);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
