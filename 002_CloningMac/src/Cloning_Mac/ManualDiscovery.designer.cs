using Foundation;

namespace Cloning_Mac
{
    [Register("ManualDiscovery")]
    partial class ManualDiscovery
    {
        [Outlet]
        AppKit.NSButton CancelButton { get; set; }

        [Outlet]
        AppKit.NSButton CloseButton { get; set; }

        [Outlet]
        AppKit.NSTextField E_IP { get; set; }

        [Outlet]
        AppKit.NSTextField E_IP1 { get; set; }

        [Outlet]
        AppKit.NSTextField E_IP2 { get; set; }

        [Outlet]
        AppKit.NSTextField E_IP3 { get; set; }

        [Outlet]
        AppKit.NSLevelIndicator progressBar1 { get; set; }

        [Outlet]
        AppKit.NSTextField S_IPBox1 { get; set; }

        [Outlet]
        AppKit.NSTextField S_IPBox2 { get; set; }

        [Outlet]
        AppKit.NSTextField S_IPBox3 { get; set; }

        [Outlet]
        AppKit.NSTextField S_IPBox4 { get; set; }

        [Outlet]
        AppKit.NSButton StartButton { get; set; }

        [Outlet]
        AppKit.NSTextField Status_Label { get; set; }

        [Action("CancelClick:")]
        partial void CancelClick(AppKit.NSButton sender);

        [Action("CloseClick:")]
        partial void CloseClick(Foundation.NSObject sender);

        [Action("StartClick:")]
        partial void StartClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (S_IPBox1 != null)
            {
                S_IPBox1.Dispose();
                S_IPBox1 = null;
            }

            if (S_IPBox2 != null)
            {
                S_IPBox2.Dispose();
                S_IPBox2 = null;
            }

            if (S_IPBox3 != null)
            {
                S_IPBox3.Dispose();
                S_IPBox3 = null;
            }

            if (S_IPBox4 != null)
            {
                S_IPBox4.Dispose();
                S_IPBox4 = null;
            }

            if (E_IP1 != null)
            {
                E_IP1.Dispose();
                E_IP1 = null;
            }

            if (E_IP2 != null)
            {
                E_IP2.Dispose();
                E_IP2 = null;
            }

            if (E_IP3 != null)
            {
                E_IP3.Dispose();
                E_IP3 = null;
            }

            if (E_IP != null)
            {
                E_IP.Dispose();
                E_IP = null;
            }

            if (Status_Label != null)
            {
                Status_Label.Dispose();
                Status_Label = null;
            }

            if (progressBar1 != null)
            {
                progressBar1.Dispose();
                progressBar1 = null;
            }

            if (StartButton != null)
            {
                StartButton.Dispose();
                StartButton = null;
            }

            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }

            if (CloseButton != null)
            {
                CloseButton.Dispose();
                CloseButton = null;
            }
        }
    }
}
