/// <summary>
/// Generic-inference shortcut that wraps a weight dictionary in a WeightedRandomizer&lt;R&gt;,
/// storing the same dictionary instance.
/// </summary>
public static class WeightedRandomizer
{
    public static WeightedRandomizer<R> From<R>(System.Collections.Generic.Dictionary<R, float> spawnRate)
    {
        return new WeightedRandomizer<R>(spawnRate);
    }
}
