using Foundation;

namespace Cloning_Mac
{
    [Register("Processing")]
    partial class Processing
    {
        [Outlet]
        AppKit.NSProgressIndicator barProgress { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator indProgress { get; set; }

        [Outlet]
        AppKit.NSTextField lbIPAddr { get; set; }

        [Outlet]
        AppKit.NSTextField lbPJName { get; set; }

        [Outlet]
        AppKit.NSTextField lbProcess { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (lbPJName != null)
            {
                lbPJName.Dispose();
                lbPJName = null;
            }

            if (lbIPAddr != null)
            {
                lbIPAddr.Dispose();
                lbIPAddr = null;
            }

            if (lbProcess != null)
            {
                lbProcess.Dispose();
                lbProcess = null;
            }

            if (barProgress != null)
            {
                barProgress.Dispose();
                barProgress = null;
            }

            if (indProgress != null)
            {
                indProgress.Dispose();
                indProgress = null;
            }
        }
    }
}
