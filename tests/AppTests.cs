/*
 * Runs the connector's real entry point with Console output captured in a buffer and answers typed
 * by a scripted Console input, then checks the printed text and the log file written under a
 * temporary config directory. The second test calls the please-wait and alert helpers directly and
 * compares the printed lines exactly. Both tests swap Console.Out for the buffer and put the
 * previous writer back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EVDEFEN.Mac.Connector.Presentation;
using Foundation;
using Xunit;

namespace EVDEFEN.Mac.Connector.Tests
{
    // The connector run as a user runs it, on the macOS stand-in: windows and alerts on standard output,
    // typed lines on standard input.
    public class AppTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test starts with an
        /// empty buffer.
        /// </summary>
        readonly StringWriter _output = new StringWriter();

        string Shown
        {
            get
            {
                // Takes the same lock object as the writer now installed as Console.Out, so a
                // snapshot is not read halfway through a write from the program's threads.
                lock (Console.Out)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// Polls for up to 20 seconds and returns false on timeout instead of throwing. A step
        /// whose text is string.Empty is satisfied at once, because every string contains it.
        /// </summary>
        static bool WaitFor(Func<string> read, string text) => SpinWait.SpinUntil(() => read().Contains(text), 20000);

        [Fact]
        public void StartsThenAnswersLinksAndTheAboutWindow()
        {
            var config = Directory.CreateTempSubdirectory().FullName;
            // Points configuration at a fresh directory, so the log folder read below holds only
            // this run's file.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // Removes any value the RDP launch theory set, since both tests share the process
            // environment.
            Environment.SetEnvironmentVariable("URL_HANDLER_RDP", null);
            var stdout = Console.Out;
            Console.SetOut(_output);
            // Each pair waits until its first text has been printed and then types the second. "2"
            // picks the alert's second choice, the later lines are links and menu entries typed as
            // input, and the final null step ends the input.
            Console.SetIn(new ScriptedInput(() => Shown,
                ("Software Required for Remote Sessions", "2"),
                ("[open] macappstore://", "fenlelio://connect/?decryptionKey=skipped"),
                (string.Empty, "fenlelio://connect/?connectionId=malformed"),
                (string.Empty, "About FenleLio Connector"),
                ("Version 1.0.0", "www.fenlelio.com"),
                ("[open] https://www.fenlelio.com", "support@fenlelio.com"),
                ("[open] mailto:", null)));
            try
            {
                // Calls the assembly's Main with one link that carries a fresh connectionId and a
                // website host on port 1, where no server is expected to answer.
                typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { new[] { $"fenlelio://connect/?connectionId={Guid.NewGuid()}&webSiteHost=localhost:1" } });
            }
            finally
            {
                Console.SetOut(stdout);
            }

            foreach (var text in new[] { "[window] FenleLio Connector 0x0", "[open] macappstore://", "  Version 1.0.0", $"  Copyright © {DateTime.Now.Year}. All rights reserved.", "[open] https://www.fenlelio.com", "[open] mailto:support@fenlelio.com" })
            {
                Assert.Contains(text, Shown);
            }

            var logs = Path.Combine(config, AppDelegate.APPLICATION_IDENTITY, "Logs");
            // The decline is logged asynchronously, so the test waits for it. Single also asserts
            // that exactly one log file exists.
            Assert.True(WaitFor(() => File.ReadAllText(Directory.GetFiles(logs).Single()), "RDP connection declined by user"));
            var log = File.ReadAllText(Directory.GetFiles(logs).Single());
            // Splitting on a phrase gives one more piece than its number of occurrences: the
            // command-line link plus the two typed links make three reads, and so four pieces.
            Assert.Equal(3, log.Split("Read startup arguments").Length - 1);
            Assert.Single(log.Split("Initiate RDP connection").Skip(1));
            // The typed link with connectionId=malformed must fail to parse, as FromUriQuery does
            // with a non-GUID.
            Assert.Contains("FormatException", log);
        }

        [Fact]
        public void PleaseWaitWindowShowsTheSpinnerAndAlertsWaitForAnAnswer()
        {
            var stdout = Console.Out;
            Console.SetOut(_output);
            // "1" answers the alert's only button, printed as "1. OK".
            Console.SetIn(new StringReader("1"));
            var caller = new NSObject();
            try
            {
                PleaseWaitModalManager.ShowPleaseWaitWindow(caller);
                AlertsNotificationService.GenericError(caller);
                PleaseWaitModalManager.HidePleaseWaitWindow(caller);
            }
            finally
            {
                Console.SetOut(stdout);
            }

            // RemoveEmptyEntries drops blank lines, so only the window, spinner, alert, button and
            // close lines are compared, in order.
            Assert.Equal(
                new[] { "[window] Please wait 183x133", "  [image] TGLoadingSpinner.gif 143x93", "[alert] Ooops. Something went wrong. Please try again", "  1. OK", "[closed] Please wait" },
                Shown.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        // Types each line once the program has shown the text before it; null ends the input.
        class ScriptedInput : TextReader
        {
            readonly Func<string> _shown;
            readonly Queue<(string WaitFor, string Line)> _steps;

            public ScriptedInput(Func<string> shown, params (string, string)[] steps)
            {
                _shown = shown;
                _steps = new Queue<(string, string)>(steps);
            }

            public override string ReadLine()
            {
                // Once the script is used up, every further read reports end of input.
                if (_steps.Count == 0)
                {
                    return null;
                }

                var step = _steps.Dequeue();
                // The line is handed over only after its prompt has appeared, so the program never
                // reads an answer before it asks.
                WaitFor(_shown, step.WaitFor);
                return step.Line;
            }
        }
    }
}
