/*
 * Holds fixed English texts as compile-time constants: the program name, the labels of a wallpaper
 * thumbnail's context menu, and the prompts and outcomes of its save, delete and make-desktop
 * actions.
 */
namespace Sumo.MultiWall;

/// <summary>
/// Texts of the thumbnail's context menu and its messages.
/// </summary>
public static class MultiWallResources
{
    public const string General_Sumo = "MultiWall";
    public const string WallpaperItem_ContextMenu_SaveAs = "Save As...";
    public const string WallpaperItem_ContextMenu_CopyUrl = "Copy URL";
    public const string WallpaperItem_ContextMenu_Share = "Share";
    public const string WallpaperItem_ContextMenu_MakeDesktop = "Make Desktop";
    public const string WallpaperItem_ContextMenu_Refresh = "Refresh";
    public const string WallpaperItem_ContextMenu_Delete = "Delete";
    /// <summary>
    /// Windows Forms filter syntax, label and pattern pairs joined by bars, so a save dialog's
    /// 1-based FilterIndex 1 means JPG and 2 means PNG.
    /// </summary>
    public const string WallpaperItem_ContextMenu_SaveAs_FileFilter = "JPG (*.jpg)|*.jpg|PNG (*.png)|*.png";
    public const string WallpaperItem_ContextMenu_SaveAs_Unsupported = "Sorry. That file extension is not supported.";
    public const string WallpaperItem_ContextMenu_SaveAs_Success = "Image saved.";
    public const string WallpaperItem_FailedToSave = "Save image errored.";
    public const string WallpaperItem_Confirm_Delete = "Are you sure you want to delete this wallpaper?";
    public const string WallpaperItem_Confirm_MakeDesktop = "Make this wallpaper your desktop?";
}
