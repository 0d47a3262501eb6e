using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Model_Identification;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// Message BOX class. Allows e to specify the owner form of the message box.
    /// </summary>
    public class MsgBox
    {
        //Variable that holds the window handle
        private IWin32Window m_ownerWindow;

        /// <summary>
        /// Display a message box in the specified style.
        /// </summary>
        /// <param name="owner">Window to set the owner of message box</param>
        /// <param name="messageBoxText">The text to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="button">One of the MessageBoxButton values that specifies which buttons to display in the message box.</param>
        /// <param name="icon">One of the MessageBoxImage values that specifies which icon to display in the message box.</param>
        /// <returns></returns>
        public static DialogResult Show(IWin32Window owner,
                            string messageBoxText,
                            string caption,
                            MessageBoxButtons button,
                            MessageBoxIcon icon)
        {
            // Each call gets its own instance, so each message box gets its own hook handle and
            // owner.
            MsgBox msgbox = new MsgBox(owner);
            return msgbox.Show(messageBoxText, caption, button, icon);
        }

        //Hook event handle
        private IntPtr m_hHook = IntPtr.Zero;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="window">Window to set the owner of message box</param>
        private MsgBox(IWin32Window window)
        {
            this.m_ownerWindow = window;
        }

        /// <summary>
        /// Procedure to display a message box in the specified style.
        /// </summary>
        /// <param name="messageBoxText">The text to display in the message box.</param>
        /// <param name="button">One of the MessageBoxButton values that specifies which buttons to display in the message box.</param>
        /// <param name="caption">The text to display in the title bar of the message box.</param>
        /// <param name="icon">One of the MessageBoxImage values that specifies which icon to display in the message box.</param>
        /// <returns></returns>
        private DialogResult Show(string messageBoxText,
                            string caption,
                            MessageBoxButtons button,
                            MessageBoxIcon icon)
        {
            //Gets hook from owner window.
            //Because there are cases where the Owner property of MessageBox does not appear to work.
            IntPtr hwnd = WinAPI.GetWindowLong(this.m_ownerWindow.Handle, WinAPI.GWLP_HWNDPARENT);

            //Gets the thread ID of the current thread.
            IntPtr thredId = WinAPI.GetCurrentThreadId();

            //set hook
            WinAPI.HOOKPROC hookProc = new WinAPI.HOOKPROC(HookProc);
            // Installs a CBT hook on this thread before MessageBox.Show, so the box's activation
            // reaches HookProc while Show blocks.
            this.m_hHook = WinAPI.SetWindowsHookEx(WinAPI.WH_CBT, hookProc, hwnd, thredId);

            //Displays a message box in the specified style.
            var result = MessageBox.Show(this.m_ownerWindow, messageBoxText, caption, button, icon);

            //The hook procedure must not be collected while the hook can call it.
            GC.KeepAlive(hookProc);

            return result;
        }

        /// <summary>
        /// Called by the system before the activation or before the creation of a window.
        /// </summary>
        /// <param name="nCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // For HCBT_ACTIVATE, wParam is the handle of the window being activated. The first
            // activation on this thread is taken to be the message box.
            if (nCode == WinAPI.HCBT_ACTIVATE)
            {
                //Sets the window positions of MessageBox
                //https://social.msdn.microsoft.com/Forums/ja-JP/b984d07e-88c1-4d59-8564-8f87afd78c9f/messagebox?forum=visualcsharpja
                WinAPI.RECT rectOwner;
                WinAPI.GetWindowRect(this.m_ownerWindow.Handle, out rectOwner);
                WinAPI.RECT rectWnd;
                WinAPI.GetWindowRect(wParam, out rectWnd);

                //Center point of owner window
                int ownerCenterX = rectOwner.Left + ((rectOwner.Right - rectOwner.Left) / 2);
                // Example: an owner with Left 100 and Right 900 gives a center X of 100 + 800 / 2
                // = 500.
                int ownerCenterY = rectOwner.Top + ((rectOwner.Bottom - rectOwner.Top) / 2);

                //Window faces with determined length and breadth
                int msgWidth = rectWnd.Right - rectWnd.Left;
                // Example: a box 300 wide, centered at X 500, goes to Left 500 - 150 = 350.
                // SetWindowPos keeps the size and Z order and does not activate the box.
                int msgHeight = rectWnd.Bottom - rectWnd.Top;

                //Set the position of MessageBox in the center of the owner window
                WinAPI.SetWindowPos(wParam, new IntPtr(0), ownerCenterX - (msgWidth / 2), ownerCenterY - (msgHeight / 2), 0, 0, WinAPI.SWP_NOSIZE | WinAPI.SWP_NOZORDER | WinAPI.SWP_NOACTIVATE);

                //Releases the hook routines installed in the hook chain.
                IntPtr ret = WinAPI.CallNextHookEx(this.m_hHook, nCode, wParam, lParam);
                // The hook is removed after the first activation, so the box is moved only once
                // and later activations pass untouched. m_hHook is zeroed to show that no hook is
                // held.
                WinAPI.UnhookWindowsHookEx(this.m_hHook);
                this.m_hHook = IntPtr.Zero;

                return ret;
            }
            // Every other CBT code is passed down the chain unchanged.
            return WinAPI.CallNextHookEx(this.m_hHook, nCode, wParam, lParam);
        }
    }
    /// <summary>
    /// Class for ListView sort comparison
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        /// <summary>Target column number</summary>
        private int _column;
        /// <summary>ascending or descending</summary>
        private System.Windows.Forms.SortOrder _order;
        /// <summary>String compare</summary>
        private ComparerMode _mode;
        /// <summary>Target column's list</summary>
        private ComparerMode[] _columnModes;
        /// <summary>
        /// Get & set for column
        /// </summary>
        public int Column
        {
            set
            {
                // Setting the column that is already selected flips Ascending and Descending, so
                // two clicks on one header sort up and then down. With None the order stays None.
                // The constructors set _column directly and never flip it.
                if (_column == value)
                {
                    // _column Matched the value being set
                    if (_order == SortOrder.Ascending)
                    {
                        // If sorted in ascending order, change it to descending order
                        _order = SortOrder.Descending;
                    }
                    else if (_order == SortOrder.Descending)
                    {
                        // Change ascending order from descending order
                        _order = SortOrder.Ascending;
                    }
                }
                _column = value;
            }
            get { return _column; }
        }
        /// <summary>
        /// Get & set for column sort order
        /// </summary>
        public System.Windows.Forms.SortOrder Order
        {
            set { _order = value; }
            get { return _order; }
        }
        /// <summary>
        /// Get & set for comparison method
        /// </summary>
        public ComparerMode Mode
        {
            set { _mode = value; }
            get { return _mode; }
        }
        /// <summary>
        /// Set the array of comparison methods for each column
        /// </summary>
        public ComparerMode[] ColumnModes
        {
            set { _columnModes = value; }
        }

        /// <summary>
        /// Specify the column number and sort order.
        /// If you want to change column contents, call this constructor.
        /// Since the ListViewItemComparer class is the sort target
        /// Value cannot be specified in Sort event handler.
        /// </summary>
        /// <param name="col">Target column number</param>
        /// <param name="ord">Sort order</param>
        /// <param name="cmod">String comparison method</param>
        public ListViewItemComparer(int col, SortOrder ord, ComparerMode cmod)
        {
            _column = col;
            _order = ord;
            _mode = cmod;
        }

        /// <summary>
        /// Constructor: If you use it, specify it in advance
        /// By specifying the value of the property, the item is sorted in the event handler.
        /// Available by calling.
        /// Sort order: ascending
        /// Comparison method: string comparison
        /// </summary>
        public ListViewItemComparer()
        {
            _column = 0;
            _order = SortOrder.Ascending;
            _mode = ComparerMode.String;
        }

        /// <summary>
        /// Compare functions for sorting ListView, etc.
        /// If you want to sort special data types use this.
        /// </summary>
        /// <param name="x">Compare target 1</param>
        /// <param name="y">Compare target 2</param>
        /// <returns></returns>
        public int Compare(object x, object y)
        {
            // Do not sort if unspecified
            if (_order == SortOrder.None)
            {
                // With None every pair compares equal.
                return 0;
            }

            // Initialize return value
            int result = 0;

            // ListViewItem type to compare
            ListViewItem itemx = (ListViewItem)x;
            // Both arguments must be ListViewItem objects, or the cast throws.
            ListViewItem itemy = (ListViewItem)y;

            // If _columnModes is set and there is a comparison method string for the _column column, replace _mode with that
            if (_columnModes != null && _columnModes.Length > _column)
            {
                // The per-column mode is written back into _mode, so Mode afterwards returns the
                // mode of the last compared column. If ColumnModes is shorter than the column
                // index, the current _mode is used.
                _mode = _columnModes[_column];
            }

            // Comparison
            switch (_mode)
            {
                // string.Compare is culture-sensitive here, not ordinal.
                case ComparerMode.String:
                    // String comparison
                    result = string.Compare(itemx.SubItems[_column].Text, itemy.SubItems[_column].Text);
                    break;
                // int.Parse throws FormatException on non-integer text such as an empty cell, and
                // the exception leaves the sort.
                case ComparerMode.Integer:
                    // Integer type comparison
                    result = int.Parse(itemx.SubItems[_column].Text).CompareTo(
                            int.Parse(itemy.SubItems[_column].Text));
                    break;
                case ComparerMode.DateTime:
                    // DateTime type comparison
                    result = DateTime.Compare(DateTime.Parse(itemx.SubItems[_column].Text), DateTime.Parse(itemy.SubItems[_column].Text));
                    break;
                case ComparerMode.IP:
                    // IP address comparison
                    // Conversion (High-order bytes of IPv4 and IPv6 are different, so zero at the beginning)
                    byte[] bx = System.Net.IPAddress.Parse(itemx.SubItems[_column].Text).GetAddressBytes().Reverse().ToList().ToArray();
                    byte[] bx8 = new byte[bx.Length + 1];
                    Array.Copy(bx, bx8, bx.Length);
                    System.Numerics.BigInteger lx = new System.Numerics.BigInteger(bx8);
                    byte[] by = System.Net.IPAddress.Parse(itemy.SubItems[_column].Text).GetAddressBytes().Reverse().ToList().ToArray();
                    byte[] by8 = new byte[by.Length + 1];
                    Array.Copy(by, by8, by.Length);
                    System.Numerics.BigInteger ly = new System.Numerics.BigInteger(by8);
                    result = lx.CompareTo(ly);
                    break;
                case ComparerMode.Check:
                    string tempx, tempy;
                    // Checked maps to 1, so in ascending order unchecked items sort first.
                    tempx = (itemx.Checked) ? "1" : "0";
                    tempy = (itemy.Checked) ? "1" : "0";
                    result = int.Parse(tempx).CompareTo(int.Parse(tempy));
                    break;
            }

            // Invert the sign if in descending order
            if (_order == SortOrder.Descending)
            {
                result = -result;
            }

            return result;
        }

        /// <summary>
        /// Define a real string comparison type enum
        /// </summary>
        public enum ComparerMode
        {
            /// <summary>String comparison</summary>
            String = 0,
            /// <summary>Numeric comparison</summary>
            Integer = 1,
            /// <summary>DateTime comparison</summary>
            DateTime = 2,
            /// <summary>IP address comparison</summary>
            IP = 3,
            /// <summary>Check state comparison</summary>
            Check = 4
        }
    }
}
