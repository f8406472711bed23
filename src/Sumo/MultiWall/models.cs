using System.ComponentModel;

namespace Sumo.MultiWall
{
    /// <summary>
    /// Enumeration of allowed wallpaper rotation settings
    /// </summary>
    public enum Rotation
    {
        /// <summary>
        /// No rotation.
        /// </summary>
        [Description("No Rotation")]
        NoRotation,
        /// <summary>
        /// Rotate 90 degrees.
        /// </summary>
        [Description("Rotate 90°")]
        Rotate90,
        /// <summary>
        /// Rotate 180 degrees.
        /// </summary>
        [Description("Rotate 180°")]
        Rotate180,
        /// <summary>
        /// Rotate 270 degrees.
        /// </summary>
        [Description("Rotate 270°")]
        Rotate270,
        /// <summary>
        /// Vertical flip.
        /// </summary>
        [Description("Flip Vertical")]
        FlipVertical,
        /// <summary>
        /// Horizontal flip.
        /// </summary>
        [Description("Flip Horizontal")]
        FlipHorizontal
    }
    /// <summary>
    /// Enumeration of wallpaper image modes.
    /// Defines which mode your monitor group wallpaper image will be set by
    /// </summary>
    public enum WallpaperMode
    {
        /// <summary>
        /// This image mode crops the center of the image and scales it to fit your virtual desktop
        /// </summary>
        [Description("Auto Crop (Center)")]
        AutoCropCenter = 0,
        /// <summary>
        /// This image mode crops the top of the image and scales it to fit your virtual desktop
        /// </summary>
        [Description("Auto Crop (Top)")]
        AutoCropTop = 2,
        /// <summary>
        /// This image mode crops the bottom of the image and scales it to fit your virtual desktop
        /// </summary>
        [Description("Auto Crop (Bottom)")]
        AutoCropBottom = 4,
        /// <summary>
        /// This image mode crops the left of the image and scales it to fit your virtual desktop
        /// </summary>
        [Description("Auto Crop (Left)")]
        AutoCropLeft = 8,
        /// <summary>
        /// This image mode crops the right of the image and scales it to fit your virtual desktop
        /// </summary>
        [Description("Auto Crop (Right)")]
        AutoCropRight = 16,
        /// <summary>
        /// This image mode will set Windows tile mode
        /// </summary>
        Tile = 32,
        /// <summary>
        /// This image mode will place the image in the center with no scaling
        /// </summary>
        Center = 64,
        /// <summary>
        /// This image mode will stretch the while image to fit your virtual desktop without maintaining proportions
        /// </summary>
        Stretch = 128,
        /// <summary>
        /// This image mode will scale the image to the best size it can without excess scaling to fit your virtual desktop while maintaining proportions
        /// </summary>
        [Description("Stretch Proportional")]
        StretchProportional = 256
    }
    /// <summary>
    /// Enumeration of wallpaper image pre-processing which affects applied image.
    /// </summary>
    public enum PreProcessingMode
    {
        /// <summary>
        /// No pre processing
        /// </summary>
        [Description("No Pre Processing")]
        NoPreProcessing = 0x0,

        /// <summary>
        /// Black and white
        /// </summary>
        [Description("Black & White")]
        BlackAndWhite = 0x2,
        /// <summary>
        /// Grayscale
        /// </summary>
        [Description("Grayscale")]
        Grayscale = 0x4,
        /// <summary>
        /// Sepia tone
        /// </summary>
        Sepia = 0x8,

        /// <summary>
        /// Darken
        /// </summary>
        Darken = 0x10,
        /// <summary>
        /// More darkening
        /// </summary>
        [Description("Darken More")]
        DarkenMore = 0x20,

        /// <summary>
        /// Lighten
        /// </summary>
        Lighten = 0x040,
        /// <summary>
        /// More lightening
        /// </summary>
        [Description("Lighten More")]
        LightenMore = 0x080,

        /// <summary>
        /// Invert the image
        /// </summary>
        Invert = 0x100,
        /// <summary>
        /// Reflection
        /// </summary>
        Reflection = 0x200
    }
    /// <summary>
    /// These are the choices for sorting community wallpapers. Unlike the other enums here, no
    /// member carries a Description attribute, so the member names are the only label text this
    /// type supplies.
    /// </summary>
    public enum WallpaperFilterType
    {
        /// <summary>
        /// Top has the implicit value 0, which also makes it the value of an unassigned field of
        /// this type and of default(WallpaperFilterType).
        /// </summary>
        Top,
        /// <summary>
        /// New is implicitly 1. Inserting, removing or reordering members shifts these implicit
        /// numbers, so a value kept or sent as a number would afterwards map to a different member.
        /// Pin explicit values first if the order has to change.
        /// </summary>
        New
    }
}
