using System;

using AppKit;
using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
    [Register("AboutViewController")]
    public partial class AboutViewController : NSViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AboutViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AboutViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AboutViewController() : base("AboutView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The year comes from the local clock at each load, and the version is the bundle's
            // CFBundleShortVersionString Info.plist value.
            this.copyrightLbl.StringValue = String.Format("Copyright © {0}. All rights reserved.", DateTime.Now.Year);
            this.versionLbl.StringValue = String.Format("Version {0}", NSBundle.MainBundle.ObjectForInfoDictionary(new NSString("CFBundleShortVersionString")));
        }

        void Initialize()
        {
        }

        [Action("openUrl:")]
        void openUrl(NSObject sender)
        {
            string title = ((NSButton)sender).Title;
            if (!title.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                if (title.Contains("@")) //email
                {
                    title = "mailto:" + title;
                }
                else
                {
                    title = "https://" + title;
                }
            }

            NSUrl url = new NSUrl(title);
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }
    }
}
