using System;

using Foundation;
using AppKit;

namespace Cloning_Mac
{
    [Register("MainWindowController")]
    public partial class MainWindowController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public MainWindowController(IntPtr handle) : base(handle)
        {
        }
        #endregion
    }
}
