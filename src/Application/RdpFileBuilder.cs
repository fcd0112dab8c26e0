/*
 * Turns the user's RdpConfiguration and the tunnel's local port into an .rdp file that points the
 * client at 127.0.0.1. Each setting becomes one "name:type:value" line, and each boolean is
 * written as 0 or 1. RemoteApp lines are added when RdpSessionConfigurationContext holds a
 * published app name.
 */
using System.Collections.Generic;
using System.IO;
using EVDEFEN.Mac.Connector.Application.Enums;

namespace EVDEFEN.Mac.Connector.Application
{
    public static class RdpFileBuilder
    {
        /// <summary>
        /// Bits per pixel, indexed by Quality's ordinal: Low 15, Medium 16, High 24, Highest 32.
        /// </summary>
        static readonly int[] SessionBpp = { 15, 16, 24, 32 };

        // Writes <temp folder>/<machineId>.rdp for the session and returns its path.
        public static string PrepareRdpFile(int port, string machineId, string login, RdpConfiguration configuration)
        {
            // Dimension names start with 'x', so x1280x1024 splits into "", "1280" and "1024"; the
            // width is at index 1 and the height at index 2.
            var size = configuration.Dimension.ToString().Split('x');
            // Both desktop sizes must be positive to override the Dimension. If either is zero,
            // both width and height come from the Dimension.
            var useDesktopSize = configuration.DesktopWidth > 0 && configuration.DesktopHeight > 0;

            // Screen mode id is 1 for Windowed and 2 for FullScreen. Keyboard hook, audio mode and
            // video compression are written as enum ordinals, so reordering those enums changes
            // the file. Camera and device redirection write "*" for all or leave the value empty,
            // and SharedDrives is copied as given.
            var lines = new List<string>
            {
                $"full address:s:127.0.0.1:{port}",
                $"username:s:{login}",
                $"screen mode id:i:{(configuration.ScreenMode == ScreenMode.Windowed ? 1 : 2)}",
                $"desktopwidth:i:{(useDesktopSize ? configuration.DesktopWidth.ToString() : size[1])}",
                $"desktopheight:i:{(useDesktopSize ? configuration.DesktopHeight.ToString() : size[2])}",
                $"session bpp:i:{SessionBpp[(int)configuration.Quality]}",
                Flag("bitmapcachepersistenable", configuration.IsBitmapCaching),
                Flag("autoreconnection enabled", configuration.IsAutoReconnectionEnabled),
                $"keyboardhook:i:{(int)configuration.KeyboardHook}",
                Flag("dynamic resolution", configuration.IsDynamicResolution),
                Flag("allow font smoothing", configuration.IsHighQualityFonts),
                Flag("disable wallpaper", configuration.DisableWallpaper),
                Flag("disable menu anims", configuration.DisableMenuAnimation),
                Flag("disable themes", configuration.DisableThemes),
                Flag("disable full window drag", configuration.DisableFullWindowDrag),
                Flag("displayconnectionbar", configuration.IsConnectionBarVisible),
                Flag("pinconnectionbar", configuration.IsConnectionBarPinned),
                Flag("allow desktop composition", configuration.IsDesktopComposition),
                Flag("smart sizing", configuration.IsWindowContentScaled),
                Flag("disable cursor setting", configuration.DisableCursorSettings),
                Flag("redirectdirectx", configuration.IsDirectXRendering),
                Flag("redirectprinters", configuration.IsSharedPrinters),
                Flag("redirectposdevices", configuration.IsSharedPosDevices),
                Flag("redirectcomports", configuration.IsSharedComPorts),
                Flag("redirectsmartcards", configuration.IsSharedSmartCards),
                $"camerastoredirect:s:{(configuration.IsSharedCameras ? "*" : string.Empty)}",
                $"devicestoredirect:s:{(configuration.IsSharedDevices ? "*" : string.Empty)}",
                $"drivestoredirect:s:{configuration.SharedDrives}",
                Flag("redirectclipboard", configuration.IsSharedClipboard),
                Flag("audiocapturemode", configuration.IsAudioCaptured),
                $"audiomode:i:{(int)configuration.SharedAudio}",
                Flag("encode redirected video capture", configuration.IsRedirectedVideoEncoded),
                $"redirected video capture encoding quality:i:{(int)configuration.RedirectedVideoCompression}",
                Flag("videoplaybackmode", configuration.IsVideoPlaybackMode),
            };

            // This is static state set for the current link. When it is null or empty, no
            // RemoteApp lines are written and the session opens a full desktop.
            var publishedAppName = RdpSessionConfigurationContext.PublishedAppName;
            if (!string.IsNullOrEmpty(publishedAppName))
            {
                lines.Add("remoteapplicationmode:i:1");
                // The same name is written twice: as the program, after a "||" prefix, and as the
                // display name.
                lines.Add($"remoteapplicationprogram:s:||{publishedAppName}");
                lines.Add($"remoteapplicationname:s:{publishedAppName}");
            }

            // There is one file per machine id in the temp folder, so a later session for the same
            // machine overwrites it.
            var path = Path.Combine(Path.GetTempPath(), $"{machineId}.rdp");
            File.WriteAllLines(path, lines);
            return path;
        }

        static string Flag(string name, bool value)
        {
            // For example, Flag("smart sizing", true) gives "smart sizing:i:1".
            return $"{name}:i:{(value ? 1 : 0)}";
        }
    }
}
