using Foundation;

namespace Cloning_Mac
{
	partial class ViewOption
	{
		[Outlet]
		AppKit.NSButton btnMDiscovery { get; set; }

		[Outlet]
		AppKit.NSButton btnPCancelAll { get; set; }

		[Outlet]
		AppKit.NSButton btnPSelectAll { get; set; }

		[Outlet]
		AppKit.NSButton btnResetStatus { get; set; }

		[Outlet]
		AppKit.NSButton Close { get; set; }

		[Outlet]
		AppKit.NSButton PasswordReset { get; set; }

		[Outlet]
		AppKit.NSTextField ResetStatus { get; set; }

		[Action ("btnClose:")]
		partial void btnClose (Foundation.NSObject sender);

		[Action ("btnDiscoveryReset:")]
		partial void btnDiscoveryReset (Foundation.NSObject sender);

		[Action ("ManualDiscovery:")]
		partial void ManualDiscovery (Foundation.NSObject sender);

		[Action ("PasswordResetClick:")]
		partial void PasswordResetClick (Foundation.NSObject sender);

		[Action ("ProjectorCancelAll:")]
		partial void ProjectorCancelAll (Foundation.NSObject sender);

		[Action ("ProjectorSelectAll:")]
		partial void ProjectorSelectAll (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (btnMDiscovery != null) {
				btnMDiscovery.Dispose ();
				btnMDiscovery = null;
			}

			if (btnPCancelAll != null) {
				btnPCancelAll.Dispose ();
				btnPCancelAll = null;
			}

			if (btnPSelectAll != null) {
				btnPSelectAll.Dispose ();
				btnPSelectAll = null;
			}

			if (btnResetStatus != null) {
				btnResetStatus.Dispose ();
				btnResetStatus = null;
			}

			if (Close != null) {
				Close.Dispose ();
				Close = null;
			}

			if (ResetStatus != null) {
				ResetStatus.Dispose ();
				ResetStatus = null;
			}

			if (PasswordReset != null) {
				PasswordReset.Dispose ();
				PasswordReset = null;
			}
		}
	}
}
