/*
 * Runs a caller-supplied job on a background thread behind a modal progress dialog, and adds
 * helpers for number parsing, byte order, struct marshalling, streams and XML attributes.
 * RunnableDialog.run builds the dialog and shows it. Its Shown event starts a ThreadBase whose
 * procedure calls the job's run with the dialog, so the job can report text and progress through
 * updateStatus and poll IsClosing or FastExit. When the job returns, ThreadBase raises
 * ThreadStopped on the worker thread, and the dialog moves that call to the UI thread and closes
 * with OK or Cancel from the job's result. Cancel only sets ThreadBase's exit flag and event, so
 * the job must check them to stop early, while Utility and XMLHelper are static and share no
 * state.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace ObveRo
{
    /// <summary>
    /// A form that owns one ThreadBase and one job. param1 to param3 are only stored and exposed
    /// read-only, so the job reads its inputs from the dialog it is handed.
    /// </summary>
    public class RunnableDialog : Form
    {
        private object param1;
        private object param2;
        private object param3;
        /// <summary>
        /// Created once in the constructor and started on Shown. A Thread object can be started
        /// only once, so each dialog runs its job once.
        /// </summary>
        private ThreadBase thread;
        private Runnable runnable;
        private Button btnCancel;
        private ProgressBar total;
        private TextBox msg;
        private ProgressBar cur;
        private Label label2;
        private Label label3;
        private TableLayoutPanel tableLayoutPanel;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The one-argument overload goes through the three-argument one, which passes null for
        /// param3. Every overload blocks in ShowDialog until the dialog closes, and returns OK only
        /// when the job returned true.
        /// </summary>
        public static DialogResult run(Runnable runnable) { return run(runnable, null, null); }
        public static DialogResult run(Runnable runnable, object param1) { return run(runnable, param1, null, null); }
        public static DialogResult run(Runnable runnable, object param1, object param2)
        {
            RunnableDialog dlg = new RunnableDialog(runnable, param1, param2, null);
            return dlg.ShowDialog();
        }

        public static DialogResult run(Runnable runnable, object param1, object param2, object param3)
        {
            RunnableDialog dlg = new RunnableDialog(runnable, param1, param2, param3);
            return dlg.ShowDialog();
        }

        public RunnableDialog(Runnable runnable, object param1, object param2)
            : this(runnable, param1, param2, null)
        {

        }

        public RunnableDialog(Runnable runnable, object param1, object param2, object param3)
        {
            InitializeComponent();
            // Cancel and Escape only ask the worker to stop, and the dialog closes when it returns,
            // so the button gives the dialog no result of its own.
            btnCancel.DialogResult = DialogResult.None;

            this.param1 = param1;
            this.param2 = param2;
            this.param3 = param3;
            this.runnable = runnable;

            // ext_param is null because the worker reads its inputs from this dialog. The
            // ThreadStopped handler is what closes the dialog.
            thread = new ThreadBase(
                new Parameterized_ThreadStart(WorkerProc), null);
            thread.ThreadStopped +=
                new ThreadProcEventHandler(thread_ThreadStopped);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Before the thread starts or after it has finished, Alive is false and the dialog
            // closes at once with Cancel. While it runs, the click only requests a stop and
            // disables the button so the request is sent once. The dialog then closes when the job
            // returns, with whatever result the job gives.
            if (!thread.Alive)
                CloseDialog(false);
            else
            {
                thread.StopThread();
                MSG = "Cancelling...";
                btnCancel.Enabled = false;
            }
        }

        /// <summary>
        /// Starting here rather than in the constructor means the window handle exists before the
        /// worker can call BeginInvoke, which needs a handle.
        /// </summary>
        private void RunnableDialog_Shown(object sender, EventArgs e)
        {
            thread.StartThread();
        }

        public object Param1
        {
            get
            {
                return param1;
            }
        }

        public object Param2
        {
            get
            {
                return param2;
            }
        }

        public object Param3
        {
            get
            {
                return param3;
            }
        }

        /// <summary>
        /// Becomes true once Cancel or Escape asked for a stop. The job is expected to poll this or
        /// FastExit and return early.
        /// </summary>
        public bool IsClosing
        {
            get
            {
                return thread.IsClosing;
            }
        }

        public bool FastExit
        {
            get
            {
                return thread.FastExit;
            }
        }

        /// <summary>
        /// Raised on the worker thread after hFinalEvent is set. The first call reposts itself with
        /// BeginInvoke and returns, and the call on the UI thread closes the dialog. Exceptions
        /// from either step are dropped so none escape onto the worker thread, and ThreadBase
        /// ignores the return value.
        /// </summary>
        private bool thread_ThreadStopped(object sender, bool success)
        {
            try
            {
                if (this.InvokeRequired == true)
                {
                    this.BeginInvoke(new ThreadProcEventHandler(thread_ThreadStopped), new object[] { sender, success });
                    return true;
                }

                CloseDialog(success);
            }
			catch { }
            return true;
        }

        public string MSG
        {
            get
            {
                return msg.Text;
            }

            set
            {
                msg.Text = value;
            }
        }

        public int TotalValue
        {
            get
            {
                return total.Value;
            }
        }

        public int CurrentValue
        {
            get
            {
                return cur.Value;
            }
        }

        /// <summary>
        /// In a modal dialog, setting DialogResult ends ShowDialog and makes it return that value.
        /// A dialog shown with Show is simply closed.
        /// </summary>
        public void CloseDialog(bool success)
        {
            if (Modal == true)
                this.DialogResult = success ? DialogResult.OK : DialogResult.Cancel;
            else
                Close();
        }

        /// <summary>
        /// Runs on the worker thread. The job's return value becomes the success flag passed to
        /// ThreadStopped.
        /// </summary>
        private bool WorkerProc(object t, object ext_param)
        {
            return runnable.run(this);
        }

        public void updateStatus(string text)
        {
            updateStatus(text, -1, -1);
        }

        public delegate void updateStatusDelegate(string text, int total, int cur);

        /// <summary>
        /// setProgress, setTotalProgress, updateText and updateProgress are shorthands for
        /// updateStatus that pass null or -1 for the parts they leave alone.
        /// </summary>
        public void setProgress(int total, int cur)
        {
            updateStatus(null, total, cur);
        }

        public void setProgress(int cur)
        {
            updateStatus(null, -1, cur);
        }

        public void setTotalProgress(int tot)
        {
            updateStatus(null, tot, -1);
        }

        public void updateText(string text)
        {
            updateStatus(text, -1, -1);
        }

        public void updateProgress(int total, int cur)
        {
            updateStatus(null, total, cur);
        }

        /// <summary>
        /// Callable from the worker: off the UI thread the call is queued with BeginInvoke and
        /// returns before the controls change. A null text or a -1 value keeps that part unchanged,
        /// so -1 can never be shown. InitializeComponent sets no Minimum or Maximum, so both bars
        /// keep the 0 to 100 range, and a value outside it throws ArgumentOutOfRangeException on
        /// the UI thread.
        /// </summary>
        public void updateStatus(string text, int total, int cur)
        {
            if (this.InvokeRequired == true)
                this.BeginInvoke(new updateStatusDelegate(updateStatus), new object[] { text, total, cur });
            else
            {
                if (text != null)
                    MSG = text;
                if (total != -1)
                    this.total.Value = total;
                if (cur != -1)
                    this.cur.Value = cur;
            }
        }

        /// <summary>
        /// Zeroing the first column hides both labels, and zeroing the first row hides the Total
        /// bar, leaving only the Current bar. The freed space is then removed: with the designer
        /// height of 59, diff is 29, the panel becomes 29 high and the form shrinks by 29.
        /// </summary>
        public void setSimpleStyle()
        {
            tableLayoutPanel.ColumnStyles[0].Width = 0;
            tableLayoutPanel.RowStyles[0].Height = 0;

            int diff = tableLayoutPanel.Height / 2;
            tableLayoutPanel.Height = diff;
            this.Height -= diff;
        }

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
            this.btnCancel = new System.Windows.Forms.Button();
            this.total = new System.Windows.Forms.ProgressBar();
            this.msg = new System.Windows.Forms.TextBox();
            this.cur = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(108, 108);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(85, 28);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // total
            // 
            this.total.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.total.Location = new System.Drawing.Point(65, 3);
            this.total.Name = "total";
            this.total.Size = new System.Drawing.Size(208, 23);
            this.total.TabIndex = 4;
            // 
            // msg
            // 
            this.msg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.msg.BackColor = System.Drawing.SystemColors.Info;
            this.msg.Location = new System.Drawing.Point(16, 12);
            this.msg.Name = "msg";
            this.msg.ReadOnly = true;
            this.msg.Size = new System.Drawing.Size(276, 21);
            this.msg.TabIndex = 5;
            this.msg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // cur
            // 
            this.cur.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cur.Location = new System.Drawing.Point(65, 32);
            this.cur.Name = "cur";
            this.cur.Size = new System.Drawing.Size(208, 23);
            this.cur.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(26, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 12);
            this.label2.TabIndex = 8;
            this.label2.Text = "Total";
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 38);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 12);
            this.label3.TabIndex = 9;
            this.label3.Text = "Current";
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 62F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.cur, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.label3, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.total, 1, 0);
            this.tableLayoutPanel.Location = new System.Drawing.Point(16, 39);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(276, 59);
            this.tableLayoutPanel.TabIndex = 10;
            // 
            // RunnableDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(304, 140);
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.msg);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RunnableDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please wait...";
            this.Shown += new System.EventHandler(this.RunnableDialog_Shown);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Wraps one Thread with two events. hFinalEvent is set while no run is in progress, and
    /// hExitEvent is set once a stop has been requested. Nothing here interrupts the thread, so the
    /// procedure must watch IsClosing or FastExit itself.
    /// </summary>
    public class ThreadBase : IDisposable
    {
        private Thread thread;
        private Parameterized_ThreadStart threadStart;
        private object ext_parameter = null;

        /// <summary>
        /// Starts out set so that Alive reads false before StartThread.
        /// </summary>
        public ManualResetEvent hFinalEvent = new ManualResetEvent(true);
        public ManualResetEvent hExitEvent = new ManualResetEvent(false);
        private bool exit = false;
        public event ThreadProcEventHandler ThreadStarted;
        public event ThreadProcEventHandler ThreadStopped;
        public event ThreadProcEventHandler ThreadCancel;

        public ThreadBase(Parameterized_ThreadStart threadStart, object ext_parameter)
        {
            InitializeThread(threadStart, ext_parameter, string.Empty);
        }

        public ThreadBase(Parameterized_ThreadStart threadStart, object ext_parameter, string strThreadName)
        {
            InitializeThread(threadStart, ext_parameter, strThreadName);
        }

        private void InitializeThread(Parameterized_ThreadStart threadStart,
            object ext_parameter, string strThreadName)
        {
            this.threadStart = threadStart;
            this.ext_parameter = ext_parameter;
            thread = new Thread(ThreadInternalProc);
            thread.Name = strThreadName;
        }

        public void Dispose()
        {
            StopThread();
        }

        /// <summary>
        /// Each check waits at most 1 ms on its event instead of blocking. Alive is true only
        /// between StartThread and the end of ThreadInternalProc.
        /// </summary>
        public bool Alive { get { return !hFinalEvent.WaitOne(1, false); } }
        public bool IsClosing { get { return hExitEvent.WaitOne(1, false); } }
        public bool FastExit { get { return exit; } }

        public string Name
        {
            get
            {
                return thread.Name;
            }

            set
            {
                thread.Name = value;
            }
        }

        public ThreadPriority Priority
        {
            get
            {
                return thread.Priority;
            }
            set
            {
                thread.Priority = value;
            }
        }

        public int ManagedThreadID
        {
            get
            {
                return thread.ManagedThreadId;
            }
        }

        public void StartThread()
        {
            Debug.WriteLine("Start thread");

            // This only rejects a second start while a run is in progress. After a run has ended,
            // thread.Start is called on a Thread that already ran, and Thread.Start throws
            // ThreadStateException for that, so an instance runs once.
            if (Alive)
                throw new Exception("Thread already started!!!");

            // Both events are reset before Start so that Alive reads true as soon as StartThread
            // returns.
            hFinalEvent.Reset();
            hExitEvent.Reset();
            thread.Start();
        }

        /// <summary>
        /// Only signals: it sets the flag and the event, then raises ThreadCancel synchronously on
        /// the caller's thread. It does not wait, so Alive can stay true until the procedure
        /// notices and returns. Dispose does the same.
        /// </summary>
        public void StopThread()
        {
            Debug.WriteLine("Stop thread");
            exit = true;
            hExitEvent.Set();
            if (ThreadCancel != null)
                ThreadCancel(this, true);
            Debug.WriteLine("end stop thread");
        }

        public void Join()
        {
            thread.Join();
        }

        public bool Join(int millisecondsTimeout)
        {
            return thread.Join(millisecondsTimeout);
        }

        public bool Join(TimeSpan timeout)
        {
            return thread.Join(timeout);

        }

        private void ThreadInternalProc()
        {
            Debug.WriteLine("---- Start internal proc---");
            bool bRet = true;
            // A ThreadStarted handler that returns false skips the procedure and reports false to
            // ThreadStopped.
            if (ThreadStarted != null)
                bRet = ThreadStarted(this, true);
            if (bRet == true)
                bRet = threadStart(this, ext_parameter);
            Debug.WriteLine("---- End internal proc---");
            // Set before ThreadStopped is raised, so handlers already see Alive as false.
            hFinalEvent.Set();
            if (ThreadStopped != null)
                ThreadStopped(this, bRet);
        }
    }

    /// <summary>
    /// The ato* parsers turn any failure, including a null argument, into zero, so a missing value
    /// and a literal zero look the same. Parsing uses the current culture.
    /// </summary>
    public static class Utility
    {
        public static int atoi(object obj)
        {
            try
            {
                return int.Parse(obj.ToString());
            }
            catch { return 0; }
        }

        public static long atol(object obj)
        {
            try
            {
                return long.Parse(obj.ToString());
            }
            catch { return 0; }
        }

        public static double atof(object obj)
        {
            try
            {
                return double.Parse(obj.ToString());
            }
            catch { return 0.0; }
        }

        /// <summary>
        /// A null argument becomes an empty string. bool.Parse accepts true or false in any case,
        /// and anything else is read as an integer: "1" and "-3" give true, while "yes", "" and "0"
        /// give false.
        /// </summary>
        public static bool atob(object obj)
        {
            string str = string.Empty;

            try
            {
                str = obj.ToString().Trim().ToUpper();
            }
            catch { }

            try
            {
                return bool.Parse(str);
            }
            catch
            {
                return atoi(str) != 0 ? true : false;
            }
        }

        public static decimal atod(object o)
        {
            try
            {
                return decimal.Parse(o.ToString());
            }
            catch
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Swaps the two bytes whatever the host order: 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort htons(ushort v)
        {
            return (ushort)(((v >> 8) & 0xff) | ((v << 8) & 0xff00));
        }

        /// <summary>
        /// Reverses all four bytes: 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint htonl(uint v)
        {
            return ((v >> 24) | ((v >> 8) & 0xFF00) | ((v << 8) & 0xFF0000) | (v << 24));

        }

        /// <summary>
        /// Swaps each 32-bit half and exchanges them: 0x0102030405060708 gives _low 0x04030201 and
        /// _high 0x0807060500000000, so the result is 0x0807060504030201.
        /// </summary>
        public static ulong hton64(ulong v)
        {
            ulong _low = htonl((uint)(v >> 32));
            ulong _high = htonl((uint)(v & 0xFFFFFFFF));
            _high <<= 32;

            return _low | _high;
        }

        /// <summary>
        /// In a details-view list, rows are at least as tall as the small images. A blank
        /// 1-pixel-wide image of the wanted height therefore sets the row height, and it replaces
        /// any SmallImageList already assigned.
        /// </summary>
        public static void SetListViewItemheight(ListView listView, int height)
        {
            Bitmap image = new Bitmap(1, height);
            ImageList imgList = new ImageList();
            imgList.ImageSize = image.Size;
            imgList.Images.Add(image);
            listView.SmallImageList = imgList;
        }

        //구조체 <-> 바이트배열 변환

        public static T ByteArrayToStruct<T>(byte[] bytes) where T : struct
        {
            return ByteArrayToStruct<T>(bytes, 0);
        }

        /// <summary>
        /// A nonzero offset copies the tail into a new array so the pinned address points at the
        /// first struct byte. The bytes from offset on must cover Marshal.SizeOf of T, and the
        /// layout follows the struct's marshalling attributes.
        /// </summary>
        public static T ByteArrayToStruct<T>(byte[] bytes, int offset) where T : struct
        {
            byte[] target = bytes;
            if (offset != 0)
            {
                target = new byte[bytes.Length - offset];
                Array.Copy(bytes, offset, target, 0, target.Length);
            }
            GCHandle h = GCHandle.Alloc(target, GCHandleType.Pinned);
            T stuff = (T)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(T));
            h.Free();
            return stuff;
        }

        /// <summary>
        /// Marshals through a temporary unmanaged block of Marshal.SizeOf(obj) bytes, so the result
        /// has the marshalled layout that ByteArrayToStruct reads back.
        /// </summary>
        public static byte[] StructToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);
            byte[] arr = new byte[len];
            IntPtr ptr = Marshal.AllocHGlobal(len);
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, arr, 0, len);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        public static bool isEmptyString(object o)
        {
            // Whitespace-only text counts as empty.
            return (o == null) || (o.ToString().Trim().Length == 0);
        }

        public static string safeStr(object obj)
        {
            string str = string.Empty;

            if (obj != null)
                str = obj.ToString();

            return str;
        }

        /// <summary>
        /// Both paths must be absolute, since new Uri throws on a relative path. The trailing
        /// separator makes the folder a directory URI; without it, MakeRelativeUri would resolve
        /// against the folder's parent. For a file at sub\a b.txt under the folder, the URI gives
        /// sub/a%20b.txt, which becomes sub\a b.txt after the separator swap and unescaping.
        /// </summary>
        public static string getRelativePath(string file, string srcFolder)
        {
            Uri u1 = new Uri(file);

            if (!srcFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                srcFolder = srcFolder + Path.DirectorySeparatorChar.ToString();

            Uri u2 = new Uri(srcFolder);

            return Uri.UnescapeDataString(u2.MakeRelativeUri(u1).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        public static void fitListViewColumnWidt(ListView listView)
        {
            foreach (ColumnHeader c in listView.Columns)
            {
                // A width of -1 makes the ListView size the column to its longest item text.
                c.Width = -1;
            }
        }

        //리틀 엔디안
        public static uint read_uint32(Stream stream)
        {
            // BitConverter uses the host byte order, little-endian on the usual hosts, so the
            // bytes 01 00 00 00 read as 1.
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);
            return BitConverter.ToUInt32(buffer, 0);
        }

        public static void writeStream(Stream stream, byte[] buf, int offset, int count)
        {
            stream.Write(buf, offset, count);
        }

        /// <summary>
        /// Writes four bytes in host order, the layout read_uint32 expects.
        /// </summary>
        public static void writeStream(Stream stream, uint data)
        {
            writeStream(stream, BitConverter.GetBytes(data), 0, Marshal.SizeOf(typeof(uint)));
        }

        public static void writeStream(Stream stream, int data)
        {
            writeStream(stream, BitConverter.GetBytes(data), 0, Marshal.SizeOf(typeof(int)));
        }

        public static void padStream(MemoryStream stream, int length)
        {
            padStream(stream, 0, length);
        }

        /// <summary>
        /// Writes length copies of ch, and a zero or negative length writes nothing. The
        /// two-argument overload pads with zero bytes.
        /// </summary>
        public static void padStream(MemoryStream stream, byte ch, int length)
        {
            if (length > 0)
            {
                byte[] pad = new byte[length];
                for (int i = 0; i < length; i++)
                    pad[i] = ch;
                stream.Write(pad, 0, length);
            }
        }
        
        public static uint date2deviceTime()
        {
            return date2deviceTime(DateTime.Now);
        }

        /// <summary>
        /// Counts whole seconds from the fixed epoch built in here, with the fraction dropped by
        /// the cast. One hour and half a second after the epoch gives 3600.
        /// </summary>
        public static uint date2deviceTime(DateTime date)
        {
            return (uint)(date - new DateTime(2000,1,1)).TotalSeconds;
        }
        /// <summary>
        /// Inverse of date2deviceTime, measured from the same epoch.
        /// </summary>
        public static DateTime deviceTime2date(uint sec)
        {
            return new DateTime(2000, 1, 1).AddSeconds(sec);
        }

        /// <summary>
        /// Rounds length up to a multiple of align, which must be nonzero. For example, 10 with
        /// align 4 gives 10 % 4 = 2, then (4 - 2) % 4 = 2, so 12. 8 gives (4 - 0) % 4 = 0, so it
        /// stays 8.
        /// </summary>
        public static int get_aligned_length(int length, int align)
        {
            return length + ((align - (length % align)) % align);
        }

        /// <summary>
        /// Decodes the bytes before the first zero byte, or the whole buffer if there is none,
        /// using Encoding.Default, the system default encoding.
        /// </summary>
        public static string get_string_to_null(byte[] buffer)
        {
            int len = 0;

            for (int i = 0; i < buffer.Length; i++, len++)
            {
                if (buffer[i] == 0)
                    break;
            }

            return Encoding.Default.GetString(buffer, 0, len);
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, in either letter case: "0aFF" gives 0x0A,
        /// 0xFF. An odd length throws here, and a non-hex pair throws from Convert.ToByte.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            int strLen = hex.Length;
            if (strLen % 2 != 0)
                throw new Exception("HEX string length error");

            byte[] input = new byte[strLen / 2];
            for (int i = 0; i < strLen; i += 2)
                input[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return input;
        }
    }

    /// <summary>
    /// Carries one value of any type in an event, and the setter lets handlers replace it.
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value) { Value = value; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Readers fall back to zero, false, empty or the given default when the attribute is missing.
    /// The numeric readers return zero when the attribute is present but does not parse.
    /// </summary>
    public static class XMLHelper
    {
        public static XmlNode SelectSingleNode_Attribute(XmlNode source,
            string attr, string attr_name, string attr_value)
        {
            string query = string.Format("{0}[@{1}={2}]", attr, attr_name, ToXPathLiteral(attr_value));

            return source.SelectSingleNode(query);
        }

        /// <summary>
        /// Picks quotes the value does not contain. A value holding both kinds is split at each
        /// single quote: a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
                value = string.Empty;
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Returns the removed node, or null when nothing matched.
        /// </summary>
        public static XmlNode RemoveSingleNode_Attribute(XmlNode source,
            string attr, string attr_name, string attr_value)
        {
            XmlNode node = SelectSingleNode_Attribute(source, attr, attr_name, attr_value);

            if (node == null)
                return null;

            return source.RemoveChild(node);
        }

        public static XmlNode ChangeSingleNode_Attribute(XmlNode source,
            string attr, string attr_name, string attr_old_value, string attr_new_value)
        {
            XmlNode node = SelectSingleNode_Attribute(source, attr, attr_name, attr_old_value);

            if (node == null)
                return null;

            // The query matched on this attribute, so it exists here when attr_name is a plain
            // name.
            XmlAttribute attribute = node.Attributes[attr_name];
            attribute.Value = attr_new_value;

            return node;
        }

        /// <summary>
        /// Creates the attribute through the node's document when it is missing. DateTime values
        /// are written as tick counts so GetAttribute_Date can read them back; everything else uses
        /// ToString, so attr_value must not be null.
        /// </summary>
        public static void ChangeAttribute(XmlNode node, string attr_name, object attr_value)
        {
            XmlAttribute attribute = GetAttribute(node, attr_name);
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(attr_name);
                node.Attributes.Append(attribute);
            }

            if (typeof(DateTime).IsInstanceOfType(attr_value))
                attribute.Value = ((DateTime)attr_value).Ticks.ToString();
            else
                attribute.Value = attr_value.ToString();
        }

        /// <summary>
        /// A null node, or one whose Attributes is null as on non-element nodes, yields null
        /// instead of an exception.
        /// </summary>
        public static XmlAttribute GetAttribute(XmlNode node, string attr_name)
        {
            XmlAttribute attr = null;
            try
            {
                attr = node.Attributes[attr_name];
            }
            catch { }
            return attr;
        }
        public static string GetAttribute_Value(XmlNode node, string attr_name, string defValue = "")
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return defValue;
            return attr.Value;
        }

        public static int GetAttribute_Integer(XmlNode node, string attr_name)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return 0;

            return Utility.atoi(attr.Value);
        }

        /// <summary>
        /// The default applies only when the attribute is missing; a present but non-numeric value
        /// gives 0.
        /// </summary>
        public static int GetAttribute_Integer(XmlNode node, string attr_name, int defValue)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return defValue;

            return Utility.atoi(attr.Value);
        }

        public static long GetAttribute_Long(XmlNode node, string attr_name)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return 0;
            return Utility.atol(attr.Value);
        }

        /// <summary>
        /// Reinterprets the int under unchecked conversion, so "-1" yields 4294967295. Text above
        /// int.MaxValue fails to parse and gives 0.
        /// </summary>
        public static uint GetAttribute_UInteger(XmlNode node, string attr_name)
        {
            return (uint)GetAttribute_Integer(node, attr_name);
        }

        public static uint GetAttribute_UInteger(XmlNode node, string attr_name, uint defValue)
        {
            return (uint)GetAttribute_Integer(node, attr_name, (int)defValue);
        }

        /// <summary>
        /// A missing attribute gives 0 ticks, which equals DateTime.MinValue. A tick count outside
        /// DateTime's range throws in the constructor and also yields MinValue.
        /// </summary>
        public static DateTime GetAttribute_Date(XmlNode node, string attr_name)
        {
            try
            {
                return new DateTime(GetAttribute_Long(node, attr_name));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        public static double GetAttribute_Float(XmlNode node, string attr_name)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return 0;
            return Utility.atof(attr.Value);
        }

        /// <summary>
        /// True for "true" in any case or for any nonzero integer such as "2". Unlike Utility.atob
        /// the value is not trimmed, so " true" gives false, and a missing attribute gives false.
        /// </summary>
        public static bool GetAttribute_Bool(XmlNode node, string attr_name)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return false;
            else if ((attr.Value.ToUpper() == "TRUE") || (Utility.atoi(attr.Value) != 0))
                return true;
            else return false;
        }

        /// <summary>
        /// Same test as the overload above, but a missing attribute returns defaultValue.
        /// </summary>
        public static bool GetAttribute_Bool(XmlNode node, string attr_name, bool defaultValue)
        {
            XmlAttribute attr = GetAttribute(node, attr_name);

            if (attr == null)
                return defaultValue;
            else if ((attr.Value.ToUpper() == "TRUE") || (Utility.atoi(attr.Value) != 0))
                return true;
            else return false;
        }

        /// <summary>
        /// childName serves both as an XPath query and as the new element's name, so it has to be a
        /// plain element name whenever the child may need to be created.
        /// </summary>
        public static XmlNode selectChildNodeWithCreate(XmlNode parent, string childName)
        {
            XmlNode ret = parent.SelectSingleNode(childName);
            if (ret == null)
            {
                ret = createChild(parent, childName);
            }
            return ret;
        }

        /// <summary>
        /// parent must sit inside a document, because an XmlDocument's own OwnerDocument is null.
        /// </summary>
        public static XmlNode createChild(XmlNode parent, string childName)
        {
            XmlNode ret = parent.OwnerDocument.CreateElement(childName);
            parent.AppendChild(ret);
            return ret;
        }
      
        /// <summary>
        /// Reads the whole file into memory and returns it as Base64. A missing file throws, and
        /// the length is cast to int, so the file must be smaller than int.MaxValue bytes.
        /// </summary>
        public static string GetBase64Encoding(string file)
        {
            FileInfo fileInfo = new FileInfo(file);

            if (!fileInfo.Exists)
                throw new Exception("파일이 존재하지 않습니다");

            byte[] bytes = new byte[fileInfo.Length];

            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                fs.Read(bytes, 0, (int)fileInfo.Length);

                return Convert.ToBase64String(bytes);
            }
        }
    }
}
