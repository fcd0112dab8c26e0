/*
 * Shrinks the main storyboard view to zero width and height before the base ViewDidLoad runs, so
 * the controller shows no content area.
 */
using AppKit;
using CoreGraphics;
using System;

namespace EVDEFEN.Mac.Connector.Presentation
{
    public partial class ViewController : NSViewController
    {
        public ViewController(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            View.SetFrameSize(new CGSize(0, 0));
            base.ViewDidLoad();
        }
    }
}
