/*
 * Stores the user's wallpaper settings as public properties and fills each with a default in the
 * constructor. Properties the constructor leaves unset keep the language defaults:
 * DelayUpdatesUntil is DateTime.MinValue, AutoCycleUrl is null and BezelToggle is false.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Sumo.Framework.Dialogs;

namespace Sumo.MultiWall
{
    public class Profile
    {
        public Profile()
        {
            // Starts at the current user's My Pictures folder.
            Path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // With at least one screen reported the mode is AutoCropCenter; with none it falls
            // back to Center.
            if (Screen.AllScreens.Length > 0)
            {
                WallpaperMode = WallpaperMode.AutoCropCenter;
            }
            else
            {
                WallpaperMode = WallpaperMode.Center;
            }
            // Starts empty rather than null, so entries can be added without a null check.
            IndividualPaths = new SerializableDictionary<int, string>();
            PreProcessingMode = PreProcessingMode.NoPreProcessing;
            Rotation = Rotation.NoRotation;
            Zoom = 1.0f;
            // The colour is kept as a packed ARGB int, so a caller needs Color.FromArgb to get a
            // Color back.
            BackgroundColor = Color.Black.ToArgb();
            Pan = new Point(0, 0);
            CheckForUpdates = true;
            Bezel = 50;
            AutoApply = false;
            LimitCrawler = false;
            SkipThumbnails = true;
            IndividualMode = false;
            AutoCycleIntervalMinutes = 60;
            AutoCycle = false;
            OverrideLayout = false;
            PickAlgorithm = PickAlgorithmControl.PickAlgorithmEnum.Random;
            // Only the top folder is searched by default; SearchOption.AllDirectories would
            // include subfolders.
            SearchOption = SearchOption.TopDirectoryOnly;

            // Set form to good defaults
            FormSize = new Size(1024, 750);
            SplitterDistance = 300;
        }

        public SerializableDictionary<int, string> IndividualPaths { get; set; }
        public string Path { get; set; }
        public bool AutoApply { get; set; }

        public bool LimitCrawler { get; set; }
        public bool SkipThumbnails { get; set; }

        public PreProcessingMode PreProcessingMode { get; set; }
        public Rotation Rotation { get; set; }
        public float Zoom { get; set; }
        public WallpaperMode WallpaperMode { get; set; }
        public int BackgroundColor { get; set; }
        public Point Pan { get; set; }
        public DateTime DelayUpdatesUntil { get; set; }
        public bool CheckForUpdates { get; set; }
        public bool BezelToggle { get; set; }
        public int Bezel { get; set; }
        public bool IndividualMode { get; set; }
        public int AutoCycleIntervalMinutes { get; set; }
        public bool AutoCycle { get; set; }
        public string AutoCycleUrl { get; set; }
        public bool OverrideLayout { get; set; }
        public Size FormSize { get; set; }
        public int SplitterDistance { get; set; }
        public SearchOption SearchOption { get; set; }
        public PickAlgorithmControl.PickAlgorithmEnum PickAlgorithm { get; set; }
    }
}
