/// <summary>
/// A global swipe count, which Reset sets back to zero.
/// </summary>
public static class SwipeCounter
{
    public static int Count;

    public static void Reset()
    {
        Count = 0;
    }
}
