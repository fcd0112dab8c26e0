using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
	partial class AboutViewController
	{
		[Outlet]
		AppKit.NSTextFieldCell copyrightLbl { get; set; }

		[Outlet]
		AppKit.NSTextField versionLbl { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (versionLbl != null) {
				versionLbl.Dispose ();
				versionLbl = null;
			}

			if (copyrightLbl != null) {
				copyrightLbl.Dispose ();
				copyrightLbl = null;
			}
		}
	}
}
