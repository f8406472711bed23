namespace Sumo.MultiWall;

/// <summary>
/// Stand-in for the resolver of the program's hidden strings: it decodes nothing and gives a
/// neutral placeholder made from the number, so menu entries, captions and folder names built
/// from these strings show that placeholder.
/// </summary>
public static class StringResolver
{
    public static string Lookup(int id)
    {
        return "(" + id + ")";
    }
}
