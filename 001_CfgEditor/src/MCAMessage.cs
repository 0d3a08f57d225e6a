using System;

namespace CfgEditor.Interop
{
    /// <summary>
    /// Window messages to the tool tray. Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public static class MCAMessage
    {
        /// <summary>
        /// Flags of SendMessageTimeout
        /// </summary>
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0
        }

        /// <summary>
        /// Finds a top level window
        /// </summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends a message and waits at most the timeout
        /// </summary>
        public static IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags flags, uint timeout, out IntPtr result)
        {
            result = IntPtr.Zero;
            return IntPtr.Zero;
        }
    }
}
