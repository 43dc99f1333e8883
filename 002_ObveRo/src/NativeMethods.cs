using System.Runtime.InteropServices;

namespace ObveRo
{
    /// <summary>
    /// Holds a sequential-layout RECT whose four int edges match the Win32 rectangle layout for
    /// interop.
    /// </summary>
    public static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
