using Foundation;

namespace EVDEFEN.Mac.Connector.Presentation
{
	[Register ("ViewController")]
	partial class ViewController
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
