using System;
using System.Runtime.InteropServices;

namespace CfgEditor.Interop
{
    /// <summary>
    /// Window messages to the tool tray program (user32).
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

        [DllImport("user32.dll")]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);
    }
}
