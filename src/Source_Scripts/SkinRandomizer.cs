/*
 * Picks the next skin to offer by weighted chance, avoiding repeats until each eligible skin has
 * dropped once. Init keeps candidates with a positive DropWeight and loads the IDs already dropped
 * from PlayerPrefs. GetNextSkin filters by rating unlocks and then by IDs not yet dropped. Save,
 * called after it, records the pick.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkinRandomizer : MonoBehaviour
{
    public const string PLAYER_COMPLETED_HARD = "PlayerCompletedHard";
    public const string PLAYER_COMPLETED_EXTREME = "PlayerCompletedExtreme";
    private const string PREFS_DROPPED = "SkinRandomizerDropped";

    private List<Player> candidates = new List<Player>();
    private List<int> dropped = new List<int>();
    private Player nextSkin;
    private bool newRound;

    public void Init(List<Player> candidatePrefabs)
    {
        candidates = candidatePrefabs.FindAll(p => p && p.DropWeight > 0);
        dropped = new List<int>(PlayerPrefsX.GetIntArray(PREFS_DROPPED));
        nextSkin = null;
    }

    public Player GetNextSkin()
    {
        List<Player> allowed = candidates.FindAll(p => IsRatingAllowed(p.Rating));
        // Falls back to the easiest tier present when no rating is unlocked. For example, if only
        // Hard and Extreme candidates exist and neither is completed, the Hard ones are used.
        if (allowed.Count == 0 && candidates.Count > 0)
        {
            int easiest = candidates.Min(p => RatingRank(p.Rating));
            allowed = candidates.FindAll(p => RatingRank(p.Rating) == easiest);
        }

        List<Player> fresh = allowed.FindAll(p => !dropped.Contains(p.ID));
        // When every allowed skin has already dropped, a new round draws from all of them. Save
        // then clears the dropped list before adding the pick.
        newRound = fresh.Count == 0;
        if (newRound)
            fresh = allowed;

        Dictionary<Player, float> weights = new Dictionary<Player, float>();
        foreach (Player p in fresh)
            weights[p] = p.DropWeight;
        nextSkin = WeightedRandomizer.From(weights).TakeOne();
        return nextSkin;
    }

    public void Save()
    {
        // Does nothing without a pick from GetNextSkin. Clearing nextSkin makes a second Save do
        // nothing as well.
        if (!nextSkin)
            return;
        if (newRound)
            dropped.Clear();
        if (!dropped.Contains(nextSkin.ID))
            dropped.Add(nextSkin.ID);
        nextSkin = null;

        PlayerPrefsX.SetIntArray(PREFS_DROPPED, dropped.ToArray());
        PlayerPrefs.Save();
    }

    private static int RatingRank(SkinRating rating)
    {
        // Normal ranks 0, Hard 1 and Extreme 2, and any other value 0.
        return rating == SkinRating.Extreme ? 2 : rating == SkinRating.Hard ? 1 : 0;
    }

    private static bool IsRatingAllowed(SkinRating rating)
    {
        switch (RatingRank(rating))
        {
            case 2: return PlayerPrefsX.GetBool(PLAYER_COMPLETED_EXTREME);
            case 1: return PlayerPrefsX.GetBool(PLAYER_COMPLETED_HARD);
            default: return true;
        }
    }
}
