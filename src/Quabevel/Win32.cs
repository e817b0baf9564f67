/*
 * Declares user32 functions and Win32 constants for bringing a window to the front and adding an
 * item to its system menu.
 */
using System;
using System.Runtime.InteropServices;

namespace Quabevel
{
    public class Win32
    {
        public const int WM_PAINT = 0xF;
        public const int WM_SYSCOMMAND = 0x112;
        public const int MF_BYPOSITION = 0x400;
        public const int MYMENU1 = 1000;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// With MF_BYPOSITION in wFlags, wPosition is a zero-based menu position rather than an
        /// item identifier.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);
    }
}
