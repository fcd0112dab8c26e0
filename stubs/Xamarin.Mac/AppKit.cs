// Stand-in for Xamarin.Mac's AppKit bindings of macOS: only the members the connector calls. Windows and
// alerts show as text on standard output; clicks, menu items and opened links come as typed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSApplicationDelegate : NSObject { }

    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();

        /// <summary>
        /// Does nothing in this stub. In Xamarin.Mac it must run before other AppKit use, because
        /// it sets up the runtime.
        /// </summary>
        public static void Init() { }

        // Loads the main storyboard, shows its initial window and hands each URL argument, then each
        // typed line, to the app until standard input ends.
        public static void Main(string[] args)
        {
            var storyboard = NSStoryboard.FromName(NSBundle.MainBundle.ObjectForInfoDictionary("NSMainStoryboardFile").ToString(), null);
            storyboard.InstantiateApplicationDelegate();
            (storyboard.InstantiateInitialController() as NSWindowController)?.ShowWindow(SharedApplication);
            MainLoop.Run(args.Where(IsUrl), line =>
            {
                if (IsUrl(line))
                {
                    NSAppleEventManager.SharedAppleEventManager.GetUrl(line);
                }
                else if (!storyboard.PerformMenuItem(line) && !NSWindow.PressButton(line))
                {
                    Console.WriteLine($"(no menu item or button \"{line}\")");
                }
            });
        }

        static bool IsUrl(string line) => line.Contains("://");
    }

    public enum NSAlertStyle { Critical }

    public class NSAlert : NSObject
    {
        readonly List<string> _buttons = new List<string>();

        public NSAlertStyle AlertStyle { get; set; }

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public void AddButton(string title) => _buttons.Add(title);

        // Answers 1000 + the index of the button typed by number or title; the first on any other line.
        public nint RunModal()
        {
            if (_buttons.Count == 0)
            {
                _buttons.Add("OK");
            }

            Console.WriteLine("[alert] " + string.Join(Environment.NewLine + "  ", new[] { MessageText, InformativeText }.Where(t => !string.IsNullOrEmpty(t))));
            for (var i = 0; i < _buttons.Count; i++)
            {
                Console.WriteLine($"  {i + 1}. {_buttons[i]}");
            }

            MainLoop.NextLine(out var line);
            var index = int.TryParse(line, out var number) && number >= 1 && number <= _buttons.Count ? number - 1 : Math.Max(0, _buttons.IndexOf(line));
            return 1000 + index;
        }
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenUrl(NSUrl url)
        {
            Console.WriteLine($"[open] {url.AbsoluteString}");
            // Always returns true and opens nothing. AppKit launches the URL's handler and returns
            // false when it cannot.
            return true;
        }
    }

    public class NSImage : NSObject
    {
        public string Name { get; private set; }

        public CGSize Size { get; set; }

        /// <summary>
        /// Only checks that a file with exactly this name exists under Resources, and loads no
        /// image, so Size stays zero until it is set. AppKit reads the image and its size, and also
        /// finds system-named images.
        /// </summary>
        public static NSImage ImageNamed(string name) =>
            File.Exists(Path.Combine(NSBundle.MainBundle.ResourcePath, "Resources", name)) ? new NSImage { Name = name } : null;
    }

    public class NSView : NSObject
    {
        internal readonly List<NSView> Subviews = new List<NSView>();

        internal CGSize FrameSize { get; private set; }

        public void SetFrameSize(CGSize size) => FrameSize = size;
    }

    public class NSTextFieldCell : NSObject
    {
        public string StringValue { get; set; }
    }

    public class NSTextField : NSView
    {
        internal NSTextFieldCell Cell { get; } = new NSTextFieldCell();

        public string StringValue
        {
            get => Cell.StringValue;
            set => Cell.StringValue = value;
        }

        public override string ToString() => StringValue;
    }

    public class NSButton : NSView
    {
        internal NSObject Target;
        internal string Action;

        public string Title { get; set; }

        public override string ToString() => $"[button] {Title}";
    }

    public class NSImageView : NSView
    {
        public NSImage Image { get; set; }

        public override string ToString() => $"[image] {Image?.Name} {Image?.Size}";
    }

    public class NSViewController : NSObject
    {
        public NSViewController(IntPtr handle) { }

        public NSViewController(NSCoder coder) { }

        public NSViewController(string nibName, NSBundle bundle) { }

        public NSView View { get; set; }

        public virtual void ViewDidLoad() { }
    }

    public class NSWindow : NSObject
    {
        static readonly List<NSWindow> Shown = new List<NSWindow>();

        internal string Title;
        internal NSViewController ContentViewController;

        /// <summary>
        /// Does nothing here. AppKit moves the window to the centre of the screen.
        /// </summary>
        public void Center() { }

        // Shows the window, printing its title and its views.
        public void MakeKeyAndOrderFront(NSObject sender)
        {
            lock (Shown)
            {
                if (Shown.Contains(this))
                {
                    return;
                }

                Shown.Add(this);
                var view = ContentViewController?.View;
                Console.WriteLine($"[window] {Title} {view?.FrameSize}");
                view?.Subviews.ForEach(subview => Console.WriteLine($"  {subview}"));
            }
        }

        internal void Close()
        {
            lock (Shown)
            {
                Shown.Remove(this);
            }

            Console.WriteLine($"[closed] {Title}");
        }

        // Clicks the button with this title in a shown window; false when there is none.
        internal static bool PressButton(string title)
        {
            NSButton button;
            lock (Shown)
            {
                button = Shown.SelectMany(w => w.ContentViewController?.View.Subviews ?? new List<NSView>()).OfType<NSButton>().LastOrDefault(b => b.Title == title && b.Action != null);
            }

            if (button != null)
            {
                Runtime.Send(button.Target, button.Action, button);
            }

            return button != null;
        }
    }

    public class NSWindowController : NSObject
    {
        public NSWindowController(IntPtr handle) { }

        public NSWindow Window { get; internal set; }

        public void ShowWindow(NSObject sender) => Window.MakeKeyAndOrderFront(sender);

        public void Close() => Window.Close();
    }

    // Reads the storyboard's Interface Builder XML.
    public class NSStoryboard : NSObject
    {
        readonly XDocument _document;

        NSStoryboard(XDocument document) { _document = document; }

        /// <summary>
        /// Ignores the bundle argument and reads the storyboard's XML source. AppKit loads the
        /// compiled storyboard from the given bundle, or from the main bundle when it is null.
        /// </summary>
        public static NSStoryboard FromName(string name, NSBundle bundle) =>
            new NSStoryboard(XDocument.Load(Path.Combine(NSBundle.MainBundle.ResourcePath, name + ".storyboard")));

        public NSObject InstantiateControllerWithIdentifier(string identifier) =>
            Instantiate(_document.Descendants().First(e => (string)e.Attribute("storyboardIdentifier") == identifier));

        internal NSObject InstantiateInitialController() => Instantiate(Element((string)_document.Root.Attribute("initialViewController")));

        // Creates the application's delegate, which registers itself where it is needed.
        internal void InstantiateApplicationDelegate()
        {
            var outlet = _document.Descendants("application").Elements("connections").Elements("outlet").First(o => (string)o.Attribute("property") == "delegate");
            Activator.CreateInstance(Runtime.RegisteredType((string)Element((string)outlet.Attribute("destination")).Attribute("customClass")));
        }

        // Performs the segue of the menu item with this title; false when there is none.
        internal bool PerformMenuItem(string title)
        {
            var segue = _document.Descendants("menuItem").Where(m => (string)m.Attribute("title") == title).Elements("connections").Elements("segue").FirstOrDefault();
            if (segue == null)
            {
                return false;
            }

            ((NSWindowController)Instantiate(Element((string)segue.Attribute("destination")))).ShowWindow(null);
            return true;
        }

        XElement Element(string id) => _document.Descendants().First(e => (string)e.Attribute("id") == id);

        // Creates a window or view controller (its custom class through the IntPtr constructor), its
        // window or views, outlets and button actions, then calls ViewDidLoad.
        NSObject Instantiate(XElement element)
        {
            var type = Runtime.RegisteredType((string)element.Attribute("customClass"))
                ?? (element.Name == "windowController" ? typeof(NSWindowController) : typeof(NSViewController));
            var controller = (NSObject)Activator.CreateInstance(type, IntPtr.Zero);
            var objects = new Dictionary<string, NSObject> { [(string)element.Attribute("id")] = controller };

            if (controller is NSWindowController windowController)
            {
                var content = element.Descendants("segue").FirstOrDefault(s => (string)s.Attribute("relationship") == "window.shadowedContentViewController");
                windowController.Window = new NSWindow
                {
                    Title = (string)element.Element("window").Attribute("title"),
                    ContentViewController = content == null ? null : (NSViewController)Instantiate(Element((string)content.Attribute("destination"))),
                };
                return controller;
            }

            var viewController = (NSViewController)controller;
            var viewElement = element.Element("view");
            var frame = viewElement.Element("rect");
            viewController.View = new NSView();
            viewController.View.SetFrameSize(new CGSize((double?)frame?.Attribute("width") ?? 0, (double?)frame?.Attribute("height") ?? 0));
            foreach (var subview in viewElement.Elements("subviews").Elements())
            {
                var cell = subview.Element("textFieldCell");
                var action = subview.Element("connections")?.Element("action");
                NSView view = subview.Name.LocalName switch
                {
                    "textField" => new NSTextField { StringValue = (string)cell.Attribute("title") },
                    "button" => new NSButton
                    {
                        Title = (string)subview.Element("buttonCell").Attribute("title"),
                        Target = objects.GetValueOrDefault((string)action?.Attribute("target") ?? string.Empty) ?? controller,
                        Action = (string)action?.Attribute("selector"),
                    },
                    "imageView" => new NSImageView(),
                    _ => new NSView(),
                };
                objects[(string)subview.Attribute("id")] = view;
                if (view is NSTextField textField)
                {
                    objects[(string)cell.Attribute("id")] = textField.Cell;
                }

                viewController.View.Subviews.Add(view);
            }

            foreach (var outlet in element.Elements("connections").Elements("outlet"))
            {
                type.GetProperty((string)outlet.Attribute("property"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(controller, objects[(string)outlet.Attribute("destination")]);
            }

            viewController.ViewDidLoad();
            return controller;
        }
    }
}
