/*
 * Shared cursors: the four-way move cursor and the default arrow.
 */
namespace Sumo.MultiWall;

using System.Windows.Forms;

public static class CursorSet
{
    public static Cursor moveCursor = Cursors.SizeAll;
    public static Cursor defaultCursor = Cursors.Default;
}
