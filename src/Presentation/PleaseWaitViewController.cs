/*
 * When the wait view loads, puts the bundle's spinner image into the storyboard's image view,
 * sized to 143 by 93 points.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
	public partial class PleaseWaitViewController : NSViewController
	{
		public PleaseWaitViewController (IntPtr handle) : base (handle)
		{
		}

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();


            SpinnerImageView.Image = NSImage.ImageNamed("TGLoadingSpinner.gif");
            SpinnerImageView.Image.Size = new CGSize(143, 93);
        }
    }
}
