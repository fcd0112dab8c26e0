/*
 * Choices for an RDP session's settings. RdpFileBuilder writes several of them by their ordinal or
 * by their name, so the order and spelling of the members matter.
 */
namespace EVDEFEN.Mac.Connector.Application.Enums
{
    public enum ScreenMode { Windowed, FullScreen }

    public enum Dimension { x800x600, x1024x768, x1280x1024, x1920x1080 }

    public enum Quality { Low, Medium, High, Highest }

    public enum KeyboardHook { OnLocalComputer, OnRemoteComputer, InFullScreenModeOnly }

    public enum SharedAudio { PlayOnLocalComputer, PlayOnRemoteComputer, DoNotPlay }

    public enum RedirectedVideoCompression { High, Medium, Low }
}
