/*
 * Declares the Win32 calls and constants needed to put a CBT hook on the current thread, catch the
 * moment a window is activated, read that window's owner and its rectangle, and move the window
 * without resizing it. The hook is installed with SetWindowsHookEx, passes each event on through
 * CallNextHookEx and is removed with UnhookWindowsHookEx.
 */
using System;
using System.Runtime.InteropServices;

namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// Win32 window-hook functions that MsgBox uses to center a message box on its owner.
    /// </summary>
    public static class WinAPI
    {
        public const int WH_CBT = 5;
        public const int HCBT_ACTIVATE = 5;
        public const int GWLP_HWNDPARENT = -8;
        /// <summary>
        /// These flags are OR-ed together for SetWindowPos so that only the position changes, while
        /// the size, the Z order and the activation state are kept.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced until the hook is removed, or
        /// the garbage collector can free it while Windows still calls it.
        /// </summary>
        public delegate IntPtr HOOKPROC(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HOOKPROC lpfn, IntPtr hInstance, IntPtr threadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hHook);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThreadId();
    }
}
