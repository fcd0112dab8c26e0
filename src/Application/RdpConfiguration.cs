/*
 * RdpConfiguration holds the settings for one remote desktop session: display size and mode,
 * quality, visual effects, and which local devices, drives, audio and video are redirected. The
 * copy constructor duplicates every property, and PrepareDefaultConfiguration builds the preset
 * used as a starting point. Equality is by value: the private Equals compares all 34 properties,
 * with SharedDrives compared ignoring case, and GetHashCode hashes the same 34 values so that
 * equal instances get equal hashes. The == and != operators route through object.Equals, which
 * reaches the Equals override. Adding a property means updating the copy constructor, Equals and
 * GetHashCode together.
 */
namespace EVDEFEN.Mac.Connector.Application
{
	using System;
	using System.Text;

	using EVDEFEN.Mac.Connector.Application.Enums;

	/// <summary>
	/// Represents class which describes a RDP configuration.
	/// </summary>
	public class RdpConfiguration
	{
		public ScreenMode ScreenMode { get; set; }

		public int DesktopHeight { get; set; }

		public int DesktopWidth { get; set; }

		public Dimension Dimension { get; set; }

		public Quality Quality { get; set; }

		public bool IsBitmapCaching { get; set; }

		public bool IsAutoReconnectionEnabled { get; set; }

		public KeyboardHook KeyboardHook { get; set; }

		public bool IsDynamicResolution { get; set; }

		public bool IsHighQualityFonts { get; set; }

		public bool DisableWallpaper { get; set; }

		public bool DisableMenuAnimation { get; set; }

		public bool DisableThemes { get; set; }

		public bool DisableFullWindowDrag { get; set; }

		public bool IsConnectionBarVisible { get; set; }

		public bool IsConnectionBarPinned { get; set; }

		public bool IsDesktopComposition { get; set; }

		public bool IsWindowContentScaled { get; set; }

		public bool DisableCursorSettings { get; set; }

		public bool IsDirectXRendering { get; set; }

		public bool IsZeroTrustEnabled { get; set; }

		public bool IsSharedPrinters { get; set; }

		public bool IsSharedPosDevices { get; set; }

		public bool IsSharedComPorts { get; set; }

		public bool IsSharedSmartCards { get; set; }

		public bool IsSharedCameras { get; set; }

		public bool IsSharedDevices { get; set; }

		/// <summary>
		/// Semicolon-free text compared ignoring case by Equals; null and empty string count as
		/// different values there, though both add nothing to the hash text.
		/// </summary>
		public string SharedDrives { get; set; }

		public bool IsSharedClipboard { get; set; }

		public bool IsAudioCaptured { get; set; }

		public SharedAudio SharedAudio { get; set; }

		public bool IsRedirectedVideoEncoded { get; set; }

		public RedirectedVideoCompression RedirectedVideoCompression { get; set; }

		public bool IsVideoPlaybackMode { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RdpConfiguration" /> class.
		/// </summary>
		public RdpConfiguration()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RdpConfiguration" /> class.
		/// </summary>
		/// <param name="parameterConfiguration">The configuration.</param>
		public RdpConfiguration(RdpConfiguration parameterConfiguration)
		{
			// Copies each of the 34 properties one by one; a null argument throws
			// NullReferenceException on this first read.
			this.ScreenMode = parameterConfiguration.ScreenMode;
			this.DesktopHeight = parameterConfiguration.DesktopHeight;
			this.DesktopWidth = parameterConfiguration.DesktopWidth;
			this.Dimension = parameterConfiguration.Dimension;
			this.Quality = parameterConfiguration.Quality;
			this.IsBitmapCaching = parameterConfiguration.IsBitmapCaching;
			this.IsAutoReconnectionEnabled = parameterConfiguration.IsAutoReconnectionEnabled;
			this.KeyboardHook = parameterConfiguration.KeyboardHook;
			this.IsDynamicResolution = parameterConfiguration.IsDynamicResolution;
			this.IsHighQualityFonts = parameterConfiguration.IsHighQualityFonts;
			this.DisableWallpaper = parameterConfiguration.DisableWallpaper;
			this.DisableMenuAnimation = parameterConfiguration.DisableMenuAnimation;
			this.DisableThemes = parameterConfiguration.DisableThemes;
			this.DisableFullWindowDrag = parameterConfiguration.DisableFullWindowDrag;
			this.IsConnectionBarVisible = parameterConfiguration.IsConnectionBarVisible;
			this.IsConnectionBarPinned = parameterConfiguration.IsConnectionBarPinned;
			this.IsDesktopComposition = parameterConfiguration.IsDesktopComposition;
			this.IsWindowContentScaled = parameterConfiguration.IsWindowContentScaled;
			this.DisableCursorSettings = parameterConfiguration.DisableCursorSettings;
			this.IsDirectXRendering = parameterConfiguration.IsDirectXRendering;
			this.IsZeroTrustEnabled = parameterConfiguration.IsZeroTrustEnabled;
			this.IsSharedPrinters = parameterConfiguration.IsSharedPrinters;
			this.IsSharedPosDevices = parameterConfiguration.IsSharedPosDevices;
			this.IsSharedComPorts = parameterConfiguration.IsSharedComPorts;
			this.IsSharedSmartCards = parameterConfiguration.IsSharedSmartCards;
			this.IsSharedCameras = parameterConfiguration.IsSharedCameras;
			this.IsSharedDevices = parameterConfiguration.IsSharedDevices;
			this.SharedDrives = parameterConfiguration.SharedDrives;
			this.IsSharedClipboard = parameterConfiguration.IsSharedClipboard;
			this.IsAudioCaptured = parameterConfiguration.IsAudioCaptured;
			this.SharedAudio = parameterConfiguration.SharedAudio;
			this.IsRedirectedVideoEncoded = parameterConfiguration.IsRedirectedVideoEncoded;
			this.RedirectedVideoCompression = parameterConfiguration.RedirectedVideoCompression;
			this.IsVideoPlaybackMode = parameterConfiguration.IsVideoPlaybackMode;
		}

		/// <summary>
		/// Prepares the default configuration.
		/// </summary>
		/// <returns>The default configuration.</returns>
		public static RdpConfiguration PrepareDefaultConfiguration()
		{
			// Any property not set here keeps its type default, so DesktopHeight and DesktopWidth
			// are 0 and flags such as IsSharedClipboard are false. SharedDrives is set to empty
			// rather than left null, so a default configuration is not equal to one whose
			// SharedDrives is null.
			return new RdpConfiguration
			       {
			       ScreenMode = ScreenMode.FullScreen,
			       Dimension = Dimension.x1024x768,
			       Quality = Quality.Medium,
			       IsBitmapCaching = true,
			       IsAutoReconnectionEnabled = true,
			       KeyboardHook = KeyboardHook.InFullScreenModeOnly,
			       DisableWallpaper = true,
			       DisableMenuAnimation = true,
			       DisableThemes = true,
			       DisableFullWindowDrag = true,
			       IsConnectionBarVisible = true,
			       DisableCursorSettings = true,
			       IsZeroTrustEnabled = true,
			       SharedDrives = string.Empty,
			       SharedAudio = SharedAudio.PlayOnLocalComputer,
			       RedirectedVideoCompression = RedirectedVideoCompression.High,
			       };
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
			// Builds one string from every property value and hashes it. Because all properties
			// are settable, changing one after the instance has been put in a hash set or used as
			// a dictionary key changes its hash, and the entry can no longer be found.
			var stringBuilder = new StringBuilder();
			// Values are appended with no separator. Height 12 with width 3 and height 1 with
			// width 23 both give "123…", so they share a hash; this is permitted because Equals
			// still tells them apart.
			stringBuilder.Append(this.DesktopHeight);
			stringBuilder.Append(this.DesktopWidth);
			stringBuilder.Append(this.Dimension);
			// Booleans append as "True" or "False", and enum-typed values append through ToString,
			// normally as their member names.
			stringBuilder.Append(this.DisableCursorSettings);
			stringBuilder.Append(this.DisableFullWindowDrag);
			stringBuilder.Append(this.DisableMenuAnimation);
			stringBuilder.Append(this.DisableThemes);
			stringBuilder.Append(this.DisableWallpaper);
			stringBuilder.Append(this.IsAudioCaptured);
			stringBuilder.Append(this.IsAutoReconnectionEnabled);
			stringBuilder.Append(this.IsBitmapCaching);
			stringBuilder.Append(this.IsConnectionBarPinned);
			stringBuilder.Append(this.IsConnectionBarVisible);
			stringBuilder.Append(this.IsDesktopComposition);
			stringBuilder.Append(this.IsDirectXRendering);
			stringBuilder.Append(this.IsDynamicResolution);
			stringBuilder.Append(this.IsHighQualityFonts);
			stringBuilder.Append(this.IsRedirectedVideoEncoded);
			stringBuilder.Append(this.IsSharedCameras);
			stringBuilder.Append(this.IsSharedClipboard);
			stringBuilder.Append(this.IsSharedComPorts);
			stringBuilder.Append(this.IsSharedDevices);
			stringBuilder.Append(this.IsSharedPosDevices);
			stringBuilder.Append(this.IsSharedPrinters);
			stringBuilder.Append(this.IsSharedSmartCards);
			stringBuilder.Append(this.IsVideoPlaybackMode);
			stringBuilder.Append(this.IsWindowContentScaled);
			stringBuilder.Append(this.IsZeroTrustEnabled);
			stringBuilder.Append(this.KeyboardHook);
			stringBuilder.Append(this.Quality);
			stringBuilder.Append(this.RedirectedVideoCompression);
			stringBuilder.Append(this.ScreenMode);
			stringBuilder.Append(this.SharedAudio);
			// Upper-cased to match the OrdinalIgnoreCase comparison in Equals, so "c:" and "C:"
			// give the same hash. Appending a null string adds nothing, so null and empty
			// SharedDrives hash alike.
			stringBuilder.Append(this.SharedDrives == null ? null : this.SharedDrives.ToUpperInvariant());
			// String hash codes are not guaranteed to be stable across runs of the process, so
			// this value should not be stored or sent elsewhere.
			return stringBuilder.ToString().GetHashCode();
		}

		/// <summary>
		/// Equalses the specified other.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>true if the left object equals right object.</returns>
		private bool Equals(RdpConfiguration other)
		{
			// Requires a non-null other; both callers ensure this. The chain stops at the first
			// property that differs, and only SharedDrives uses a case-insensitive comparison.
			return this.ScreenMode == other.ScreenMode
			&& this.DesktopHeight == other.DesktopHeight
			&& this.DesktopWidth == other.DesktopWidth
			&& this.Dimension == other.Dimension
			&& this.Quality == other.Quality
			&& this.IsBitmapCaching == other.IsBitmapCaching
			&& this.IsAutoReconnectionEnabled == other.IsAutoReconnectionEnabled
			&& this.KeyboardHook == other.KeyboardHook
			&& this.IsDynamicResolution == other.IsDynamicResolution
			&& this.IsHighQualityFonts == other.IsHighQualityFonts
			&& this.DisableWallpaper == other.DisableWallpaper
			&& this.DisableMenuAnimation == other.DisableMenuAnimation
			&& this.DisableThemes == other.DisableThemes
			&& this.DisableFullWindowDrag == other.DisableFullWindowDrag
			&& this.IsConnectionBarVisible == other.IsConnectionBarVisible
			&& this.IsConnectionBarPinned == other.IsConnectionBarPinned
			&& this.IsDesktopComposition == other.IsDesktopComposition
			&& this.IsWindowContentScaled == other.IsWindowContentScaled
			&& this.DisableCursorSettings == other.DisableCursorSettings
			&& this.IsDirectXRendering == other.IsDirectXRendering
			&& this.IsZeroTrustEnabled == other.IsZeroTrustEnabled
			&& this.IsSharedPrinters == other.IsSharedPrinters
			&& this.IsSharedPosDevices == other.IsSharedPosDevices
			&& this.IsSharedComPorts == other.IsSharedComPorts
			&& this.IsSharedSmartCards == other.IsSharedSmartCards
			&& this.IsSharedCameras == other.IsSharedCameras
			&& this.IsSharedDevices == other.IsSharedDevices
			&& string.Equals(this.SharedDrives, other.SharedDrives, StringComparison.OrdinalIgnoreCase)
			&& this.IsSharedClipboard == other.IsSharedClipboard
			&& this.IsAudioCaptured == other.IsAudioCaptured
			&& this.SharedAudio == other.SharedAudio
			&& this.IsRedirectedVideoEncoded == other.IsRedirectedVideoEncoded
			&& this.RedirectedVideoCompression == other.RedirectedVideoCompression
			&& this.IsVideoPlaybackMode == other.IsVideoPlaybackMode;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare to the current object.</param>
		/// <returns>
		///   <c>true</c> if the specified object is equal to the current object; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Checking null first means a non-null instance never equals null, and the calls on
			// obj below are not made on a null reference.
			if (obj == null)
			{
				return false;
			}

			// Shortcut for the same instance; comparing all 34 properties would give the same
			// answer.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact same runtime type, so an instance of a derived class never equals
			// a base instance even when all properties match. This check also makes the cast that
			// follows valid.
			return obj.GetType() == this.GetType() && this.Equals((RdpConfiguration)obj);
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>true if the left object equals right object.</returns>
		public static bool operator ==(RdpConfiguration left, RdpConfiguration right)
		{
			// This two-argument call resolves to the static object.Equals. It returns true when
			// both are null or the same reference and false when only one is null; otherwise it
			// calls the Equals override. Using it rather than == keeps this operator from calling
			// itself.
			return Equals(left, right);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>true if the left object not equals right object.</returns>
		public static bool operator !=(RdpConfiguration left, RdpConfiguration right)
		{
			// The negation of the same check used by ==, so the two operators always give opposite
			// results, including when one or both sides are null.
			return !Equals(left, right);
		}
	}
}
