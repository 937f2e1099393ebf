/// <summary>
/// Names four skin rarity grades, from Common to Legendary.
/// </summary>
public enum SkinRarity
{
    Common,
    Rare,
    Epic,
    Legendary
}
