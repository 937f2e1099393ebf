/// <summary>
/// Skin difficulty tiers, easiest first; SkinRandomizer ranks them 0 to 2.
/// </summary>
public enum SkinRating
{
    Normal,
    Hard,
    Extreme
}
