/*
 * Main application window loaded from the interface file; its constructor attaches a
 * MainWindowDelegate, which keeps this window for sheet dialogs and can refuse closing.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;

namespace Cloning_Mac
{
    [Register("MainWindow")]
    public partial class MainWindow : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public MainWindow(IntPtr handle) : base(handle)
        {
            Delegate = new MainWindowDelegate(this);
        }

        public override void MakeKeyWindow()
        {
            base.MakeKeyWindow();

        }
        #endregion
    }
}
