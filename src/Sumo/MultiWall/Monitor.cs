/*
 * Holds a display's position, size, device name and primary flag as plain settable values;
 * FromScreen copies them from a WinForms Screen, and Bounds rebuilds a Rectangle from them.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.MultiWall
{
    public class Monitor
    {
        public Monitor() { }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string DeviceName { get; set; }
        public bool Primary { get; set; }

        /// <summary>
        /// Built fresh on each read from X, Y, Width and Height, so later edits to those properties
        /// show up here.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                return new Rectangle(X, Y, Width, Height);
            }
        }

        public static Monitor FromScreen(Screen screen)
        {
            Monitor monitor = new Monitor();
            monitor.X = screen.Bounds.X;
            monitor.Y = screen.Bounds.Y;
            monitor.Width = screen.Bounds.Width;
            monitor.Height = screen.Bounds.Height;
            monitor.Primary = screen.Primary;
            monitor.DeviceName = screen.DeviceName;
            return monitor;
        }
    }
}
