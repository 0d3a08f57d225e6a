using System;
using System.Runtime.InteropServices;

namespace CfgEditor.Interop
{
    /// <summary>
    /// Window messages to the tool tray (user32)
    /// </summary>
    internal static class MCAMessage
    {
        /// <summary>
        /// Flags of SendMessageTimeout
        /// </summary>
        internal enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0000,
        }

        /// <summary>
        /// Finds a top level window by class and window name
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Sends a message to a window and waits at most the timeout (ms)
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);
    }
}
