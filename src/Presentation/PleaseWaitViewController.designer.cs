using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
	[Register ("PleaseWaitViewController")]
	partial class PleaseWaitViewController
	{
		[Outlet]
		AppKit.NSImageView SpinnerImageView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (SpinnerImageView != null) {
				SpinnerImageView.Dispose ();
				SpinnerImageView = null;
			}
		}
	}
}
