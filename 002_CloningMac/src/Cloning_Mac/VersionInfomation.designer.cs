using Foundation;

namespace Cloning_Mac
{
	partial class VersionInfomation
	{
		[Outlet]
		AppKit.NSTextField AppName { get; set; }

		[Outlet]
		AppKit.NSTextField Copyright { get; set; }

		[Action ("btnOK:")]
		partial void btnOK (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (AppName != null) {
				AppName.Dispose ();
				AppName = null;
			}

			if (Copyright != null) {
				Copyright.Dispose ();
				Copyright = null;
			}
		}
	}
}
