/*
 * Holds the program's user-facing message text as compile-time string constants in one static
 * class, with no logic of its own. Most entries are plain text. The two PixelPerfect entries are
 * format strings that need two arguments filled in by string.Format.
 */
using System.ComponentModel;

namespace Sumo.MultiWall
{
    /// <summary>
    /// Because every member is const, each value is copied into any assembly that references it, so
    /// changing a string means recompiling those callers too.
    /// </summary>
    public static class Localization
    {
        #region Localization Strings

        /// <summary>
        /// The embedded \r\n breaks the message into separate lines when it is displayed.
        /// </summary>
        public const string ConnectionIssue = "Could not connect to community stream.\r\nPlease check your internet connection and try again later.";
        public const string Share = "Share";
        public const string UploadFailed = "Upload failed. Please try again later.";
        public const string UploadSuccess = "Success! Thanks for sharing.";
        public const string NoImageToUpload = "Please preview or apply a wallpaper before sharing.";
        /// <summary>
        /// This string needs two format arguments: string.Format(PixelPerfectTrueFormat, 1920,
        /// 1080) gives "Resolution: 1920x1080" on its second line, and passing fewer than two
        /// arguments throws FormatException.
        /// </summary>
        public const string PixelPerfectTrueFormat = "Pixel Perfect\r\nResolution: {0}x{1}\r\nImage is large enough to cover your entire virtual desktop.";
        /// <summary>
        /// This uses the same {0}x{1} placeholders as PixelPerfectTrueFormat, so either string can
        /// be formatted with the same two arguments.
        /// </summary>
        public const string PixelPerfectFalseFormat = "Image is smaller than your virtual desktop.\r\nResolution: {0}x{1}\r\nThis means that the resulting image resolution may not be ideal with certain settings.\r\nLook for images with a Pixel Perfect icon for optimal image quality.";
        public const string Zoom = "Zoom";
        public const string Pan = "Pan";
        public const string Bezel = "Bezel";
        public const string TitleFieldEmpy = "Share without a title?";
        public const string ConfirmShare = "Are you sure you want to share this wallpaper?";
        public const string Untitled = "Untitled";
        public const string NoDescription = "No Description";
        public const string NoCredit = "None";
        public const string ConfirmCancelUpload = "Are you sure you want to cancel your upload?";
        public const string ConfirmFlag = "Are you sure you want to flag this wallpaper for moderation?";

        public const string PrepareWallpaperError = "Preparing the wallpaper errored.\r\nThere are several reasons this can happen, most relate to memory usage.\r\nYou could try restarting the application.";
        public const string InitializeError = "Application is having some trouble initializing.";
        public const string ExtensionNotSupported = "Sorry. That file extension is not supported.";
        public const string SaveImageFailed = "Save image errored.";
        public const string SaveImageSuccess = "Image saved.";
        public const string NoReasonableImagesFound = "No reasonable resolution images were found";
        #endregion
    }
}
