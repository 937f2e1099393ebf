/*
 * Trims a list or pads it with new T() items until its count equals the requested size exactly.
 */
using System.Collections.Generic;

public static class ListExtensions
{
    public static void ResizeAlloc<T>(this List<T> list, int size) where T : new()
    {
        if (list.Count > size)
        {
            list.RemoveRange(size, list.Count - size);
        }
        while (list.Count < size)
        {
            list.Add(new T());
        }
    }
}
