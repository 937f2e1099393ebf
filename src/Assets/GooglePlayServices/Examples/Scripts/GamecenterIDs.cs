/*
 * Holds a serializable Android id for a leaderboard or achievement.
 */
using System;

[Serializable]
public class GamecenterIDs {
	public string AndroidId = string.Empty;
}
