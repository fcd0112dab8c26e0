// Stand-in for Xamarin.Mac's Foundation, ObjCRuntime, CoreGraphics and CoreServices bindings of macOS:
// only the members the connector calls. Work for the main thread runs on a main loop that also takes
// the lines typed on standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Foundation
{
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }

        public string Selector { get; }
    }

    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector) { }
    }

    public class OutletAttribute : Attribute { }

    public class NSObject : IDisposable
    {
        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);

        /// <summary>
        /// Empty in this stub. In Xamarin.Mac, Dispose releases the managed reference to the native
        /// object.
        /// </summary>
        public void Dispose() { }
    }

    public class NSString : NSObject
    {
        readonly string _value;

        public NSString(string value) { _value = value; }

        public static implicit operator string(NSString value) => value?._value;

        public override string ToString() => _value;
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string url) { AbsoluteString = url; }

        public string AbsoluteString { get; }
    }

    public class NSCoder : NSObject { }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        /// <summary>
        /// Gives the program's base directory. A real bundle gives its Contents/Resources folder.
        /// </summary>
        public string ResourcePath => AppContext.BaseDirectory;

        /// <summary>
        /// Returns every value as an NSString, whatever its plist type, and reparses Info.plist on
        /// each call. AppKit returns typed objects such as NSNumber or NSArray.
        /// </summary>
        public NSObject ObjectForInfoDictionary(string key)
        {
            var plist = XDocument.Load(Path.Combine(ResourcePath, "Info.plist"));
            var value = plist.Root.Element("dict").Elements("key").FirstOrDefault(k => k.Value == key)?.ElementsAfterSelf().First().Value;
            return value == null ? null : new NSString(value);
        }
    }

    public enum AEEventClass { Internet }

    public enum AEEventID { GetUrl }

    public class NSAppleEventDescriptor : NSObject
    {
        readonly string[] _items;

        internal NSAppleEventDescriptor(string stringValue, params string[] items)
        {
            StringValue = stringValue;
            _items = items;
        }

        public string StringValue { get; }

        public nint NumberOfItems => _items.Length;

        public NSAppleEventDescriptor DescriptorAtIndex(nint index) => new NSAppleEventDescriptor(_items[index - 1]);
    }

    public class NSAppleEventManager : NSObject
    {
        NSObject _handler;
        string _selector;

        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        /// <summary>
        /// Ignores the event class and ID and keeps a single handler for every event. The real
        /// manager registers one handler per class and ID pair.
        /// </summary>
        public void SetEventHandler(NSObject handler, ObjCRuntime.Selector selector, AEEventClass eventClass, AEEventID eventID)
        {
            _handler = handler;
            _selector = selector.Name;
        }

        // Hands a GetURL Apple event for the URL to the registered handler.
        internal void GetUrl(string url) =>
            ObjCRuntime.Runtime.Send(_handler, _selector, new NSAppleEventDescriptor(null, url), new NSAppleEventDescriptor(null));
    }

    // The main thread's loop: queued work and typed lines, in order.
    static class MainLoop
    {
        static readonly object EndOfInput = new object();
        static BlockingCollection<object> _queue;
        static Thread _thread;

        internal static void Invoke(Action action)
        {
            var queue = _queue;
            if (queue == null || Thread.CurrentThread == _thread)
            {
                action();
                return;
            }

            using var done = new ManualResetEventSlim();
            queue.Add((Action)(() =>
            {
                try { action(); }
                finally { done.Set(); }
            }));
            done.Wait();
        }

        // Runs the loop on this thread: the given lines first, then those typed, until standard input ends.
        internal static void Run(IEnumerable<string> lines, Action<string> onLine)
        {
            var queue = new BlockingCollection<object>();
            foreach (var line in lines)
            {
                queue.Add(line);
            }

            _queue = queue;
            _thread = Thread.CurrentThread;
            new Thread(() =>
            {
                string typed;
                while ((typed = Console.ReadLine()) != null)
                {
                    queue.Add(typed);
                }

                queue.Add(EndOfInput);
            }) { IsBackground = true }.Start();

            while (NextLine(out var line))
            {
                onLine(line);
            }

            _queue = null;
        }

        // Runs queued work until a line comes; false at the end of input.
        internal static bool NextLine(out string line)
        {
            line = null;
            if (_queue == null)
            {
                line = Console.ReadLine();
                return line != null;
            }

            while (true)
            {
                var item = _queue.Take();
                if (item is Action action)
                {
                    action();
                }
                else if (item == EndOfInput)
                {
                    _queue.Add(EndOfInput);
                    return false;
                }
                else
                {
                    line = (string)item;
                    return true;
                }
            }
        }
    }
}

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name) { Name = name; }

        public string Name { get; }
    }

    static class Runtime
    {
        // Calls the method that target exports under selector.
        internal static void Send(object target, string selector, params object[] arguments) =>
            target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.GetCustomAttribute<Foundation.ExportAttribute>()?.Selector == selector)
                .Invoke(target, arguments);

        // The class registered under name, or null.
        internal static Type RegisteredType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException) { return Type.EmptyTypes; }
            }).FirstOrDefault(t => name != null && t.GetCustomAttribute<Foundation.RegisterAttribute>(false)?.Name == name);
    }
}

namespace CoreGraphics
{
    public struct CGSize
    {
        public CGSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public override string ToString() => $"{Width}x{Height}";
    }
}

namespace CoreServices
{
    public static class LaunchServices
    {
        // The program named by URL_HANDLER_<SCHEME> when that file exists, else null.
        public static string GetDefaultHandlerForUrlScheme(string scheme)
        {
            // Launch Services returns the bundle identifier of the system's registered default
            // handler. Here the result is a file path taken from the environment.
            var handler = Environment.GetEnvironmentVariable("URL_HANDLER_" + scheme.ToUpperInvariant());
            return File.Exists(handler) ? handler : null;
        }
    }
}
