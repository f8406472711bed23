/*
 * Describes one wallpaper, either a local file or an online entry with credit and votes, and turns
 * it into tooltip text.
 */
using System;

namespace Sumo.MultiWall
{
    public class Wallpaper
    {
        public Wallpaper()
        {
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Credit { get; set; }
        public string Original { get; set; }
        public string Thumbnail { get; set; }
        public int VotesUp { get; set; }
        public int VotesDown { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long Size { get; set; }
        public string Flagged { get; set; }
        public bool IsLocal { get; set; }

        public string GetToolTipText()
        {
            // Local files show only the Original path and size; online entries add name,
            // description, credit, dimensions, size and vote summary on separate lines, with a
            // blank line after the description.
            if (IsLocal)
            {
                return String.Format("{0}\n{1}", Original, File.GetFileSizeString(Size));
            }
            else
            {
                // A 1920 by 1080 image gives the line "1920x1080 pixels" followed by its size
                // text.
                return String.Format("{0}\n{1}\n\n{2}\n{3} {4}\n{5}", Name, Description, Credit, String.Format("{0}x{1} pixels", Width, Height), File.GetFileSizeString(Size), GetVoteText());
            }
        }

        /// <summary>
        /// Net score comes first and can be negative: 7 up and 9 down gives "-2 (+7 | -9) votes", and
        /// 7 up and 2 down gives "5 (+7 | -2) votes".
        /// </summary>
        public string GetVoteText()
        {
            return String.Format("{0} (+{1} | -{2}) votes", VotesUp - VotesDown, VotesUp, VotesDown);
        }
    }
}
