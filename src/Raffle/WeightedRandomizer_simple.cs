/// <summary>
/// Picks one key of a weight dictionary at random, with each key's chance proportional to its float
/// weight. TakeOne copies the pairs into a list sorted by ascending weight and sums all weights. It
/// then rolls a float in that range and walks the sorted list, subtracting each weight until the
/// roll falls under one. The dictionary is held by reference, so later edits to it by its owner
/// change later draws.
/// </summary>
public class WeightedRandomizer<T>
{
    public System.Collections.Generic.Dictionary<T, float> _weights;

    public WeightedRandomizer(System.Collections.Generic.Dictionary<T, float> weights)
    {
        _weights = weights;
    }

    public int Count
    {
        get { return _weights == null ? 0 : _weights.Count; }
    }

    public bool IsNotEmpty
    {
        get { return _weights != null && _weights.Count > 0; }
    }

    public T TakeOne()
    {
        // An empty dictionary yields default(T), which callers cannot tell apart from a real
        // default key.
        if (_weights.Count == 0)
            return default(T);

        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, float>> sorted = Sort(_weights);
        float totalWeight = 0f;
        foreach (System.Collections.Generic.KeyValuePair<T, float> pair in _weights)
        {
            totalWeight += pair.Value;
        }

        float roll = Randomizer.Range(0f, totalWeight);
        // Starts from the heaviest entry, so a roll that is never below a remaining weight, such
        // as one equal to totalWeight, still returns a key.
        T selected = sorted[sorted.Count - 1].Key;
        foreach (System.Collections.Generic.KeyValuePair<T, float> pair in sorted)
        {
            // Example: weights {a:1, b:3} sort to a, b with a total of 4; a roll of 2.5 is not
            // below 1, becomes 1.5, is below 3 and picks b.
            if (roll < pair.Value)
            {
                selected = pair.Key;
                break;
            }
            roll -= pair.Value;
        }
        return selected;
    }

    private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, float>> Sort(System.Collections.Generic.Dictionary<T, float> weights)
    {
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, float>> list = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, float>>(weights);
        list.Sort((firstPair, nextPair) => firstPair.Value.CompareTo(nextPair.Value));
        return list;
    }
}
