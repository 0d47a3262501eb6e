using Foundation;

namespace Cloning_Mac
{
	partial class PasswordAuth
	{
		[Outlet]
		AppKit.NSButton CancelState { get; set; }

		[Outlet]
		AppKit.NSTextField labelHint { get; set; }

		[Outlet]
		AppKit.NSButton OKState { get; set; }

		[Outlet]
		AppKit.NSTextField textIPAddress { get; set; }

		[Outlet]
		AppKit.NSTextField textModelName { get; set; }

		[Outlet]
		AppKit.NSTextField textPassword { get; set; }

		[Outlet]
		AppKit.NSTextField textProjectorName { get; set; }

		[Action ("btnCancel:")]
		partial void btnCancel (Foundation.NSObject sender);

		[Action ("btnOK:")]
		partial void btnOK (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (OKState != null) {
				OKState.Dispose ();
				OKState = null;
			}

			if (CancelState != null) {
				CancelState.Dispose ();
				CancelState = null;
			}

			if (labelHint != null) {
				labelHint.Dispose ();
				labelHint = null;
			}

			if (textIPAddress != null) {
				textIPAddress.Dispose ();
				textIPAddress = null;
			}

			if (textModelName != null) {
				textModelName.Dispose ();
				textModelName = null;
			}

			if (textPassword != null) {
				textPassword.Dispose ();
				textPassword = null;
			}

			if (textProjectorName != null) {
				textProjectorName.Dispose ();
				textProjectorName = null;
			}
		}
	}
}
