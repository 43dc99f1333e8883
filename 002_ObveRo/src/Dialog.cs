/*
 * Declares delegate signatures for a handle-and-rectangle callback, thread procedures and thread
 * notifications, plus a dialog-taking Runnable interface.
 */
namespace ObveRo
{
    public delegate bool CallBack(int hwnd, ref NativeMethods.RECT lParam);

    public delegate bool Parameterized_ThreadStart(object thread, object ext_parameter);

    public delegate bool ThreadProcEventHandler(object sender, bool success);

    public interface Runnable
    {
        bool run(RunnableDialog dlg);
    }
}
