using System;
using System.Runtime.InteropServices;

namespace PrineZo
{
    internal static class NativeMethods
    {
        /// <summary>
        /// A constant in the WM_APP range, so that WndProc can compare every message with it
        /// without calling into user32.
        /// </summary>
        public const int WM_SHOWME = 0x8000 + 1;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
