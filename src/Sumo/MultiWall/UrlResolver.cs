namespace Sumo.MultiWall;

using System.Collections.Generic;

public static class UrlResolver
{
    /// <summary>
    /// The first item of the list, or the default when the list is null or empty.
    /// </summary>
    public static T GetFirst<T>(List<T> list)
    {
        return list == null || list.Count == 0 ? default(T) : list[0];
    }
}
