/*
 * Initializes AppKit and runs the application's main event loop, which blocks while the app runs.
 * Any exception that escapes it is written to the console.
 */
using System;
using AppKit;
using Foundation;
using NLog;
using EVDEFEN.Mac.Connector.Application;
using EVDEFEN.Mac.Connector.Application.Helpers;
using EVDEFEN.Mac.Connector.Presentation;
using FenleLio.Connector.Tunnel.Core;
using FenleLio.Connector.Tunnel.Core.Dto;

namespace EVDEFEN.Mac.Connector
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            try
            {
                NSApplication.Init();
                NSApplication.Main(args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
