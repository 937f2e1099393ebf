/*
 * Runs a repeating daily mission window whose end time, completion flag and level choice persist
 * in PlayerPrefs. Init loads that state, and Update rolls the window forward every DaliyCalldown
 * seconds once it expires, rescheduling the local notification each time. StartDailyLevel loads
 * the chosen level under a fixed skin. CompleteDaily rolls a random snail and shield reward and
 * hands it to BonusesController. Listeners of OnDailyAvaibilityChanged receive the availability
 * after loading, rollover and completion.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class DailyMissionController : MonoBehaviour
{
	public delegate void OnDailyAvaibilityChangedDelegate(bool isAvaible);
	public static OnDailyAvaibilityChangedDelegate OnDailyAvaibilityChanged;

	public string levelsFolder;
	public List<string> levelsPathes;

	static DailyMissionController _instance;

	bool isDailyCompleted;
	bool isDailyScheduled;
	[NonSerialized] public bool IsPlayingDailyMission;

	public int DailySkinID = 1015;
	public DateTime DailyEndTime;

	[Space(10)]
	public int RewardSnailsMax = 1;
	public int RewardShieldsMax = 1;
	public float SnailProb = 0.45f;
	public float ShieldProb = 0.45f;
	public int TotalMaxCount = 2;

	string currentLevelPath;
	int lastShieldsReward;
	int lastSnailsReward;

	[NonSerialized] public int forceLvlIndex = -1;
	int randomLevelIndex = -1;

	public DailyMissionController()
	{
		_instance = this;
	}

	public static DailyMissionController Instance { get { return _instance; } }
	/// <summary>
	/// Length of one daily window in seconds, 86400.
	/// </summary>
	public static int DaliyCalldown = 24 * 60 * 60;

	/// <summary>
	/// Requires a scheduled, unexpired and uncompleted daily, no pending tutorial and more than one
	/// completed level.
	/// </summary>
	public bool IsDailyAvaible { get { return isDailyScheduled && !isDailyCompleted && !isDailyExpired && !GameController.Instance.CanTutorialBeShown && GameController.Instance.LevelsCompletedCount>1; } }
	/// <summary>
	/// Also counts as expired when nothing is scheduled, so the scheduling code treats that case as
	/// due.
	/// </summary>
	bool isDailyExpired { get { return !isDailyScheduled || (DailyEndTime - GameSession.NowTime()).TotalSeconds < 0; } }

	/// <summary>
	/// If the probabilities sum above 1, the both-rewards branch in calculateReward can never be
	/// reached.
	/// </summary>
	public void Init()
	{
		if (SnailProb + ShieldProb > 1)
			Debug.LogError("SNAIL AND SHIELDS PROBS SUM IS GREATERE THEN 1");

		if (PlayerPrefs.HasKey("DailyMissionEndTime"))
		{
			// A stored end time that fails to parse is treated as no schedule, and
			// ScheduleNextDaily below then starts a fresh window from now.
			if (DateTime.TryParse(PlayerPrefs.GetString("DailyMissionEndTime", string.Empty), out DailyEndTime))
			{
				isDailyScheduled = true;

				isDailyCompleted = PlayerPrefsX.GetBool("DailyCompleted", false);
				Debug.Log("Daily loaded " + DailyEndTime);
			}
			else
			{
				isDailyScheduled = false;
				isDailyCompleted = false;
			}
		}
		else
		{
			isDailyScheduled = false;
			isDailyCompleted = false;
		}

		ScheduleNextDaily();

		if (OnDailyAvaibilityChanged != null)
			OnDailyAvaibilityChanged(IsDailyAvaible);
	}

	/// <summary>
	/// Rolls the window as soon as it expires and reports the new availability.
	/// </summary>
	private void Update()
	{
		if (!isDailyScheduled)
			return;

		if (isDailyExpired)
		{
			ScheduleNextDaily();

			if (OnDailyAvaibilityChanged != null)
				OnDailyAvaibilityChanged(IsDailyAvaible);
		}
	}

	/// <summary>
	/// Clearing isDailyScheduled makes the forced reschedule count from now rather than from the
	/// old end time.
	/// </summary>
	public void ResetDaily()
	{
		randomLevelIndex = -1;
		PlayerPrefs.SetInt("DailyLevelIndex", -1);
		isDailyScheduled = false;
		ScheduleNextDaily(true);
	}

	/// <summary>
	/// Advances from the old end time in whole windows until the result is not before now. For
	/// example, if the end was 30 hours ago, adding 24 hours gives 6 hours ago and the next 24
	/// gives 18 hours ahead. This keeps the window's time of day. The completion flag and the
	/// chosen level are cleared, and existing notifications are replaced by one at the new end.
	/// </summary>
	void ScheduleNextDaily(bool force = false)
	{
		if (!isDailyExpired && !force)
			return;

		var now = GameSession.NowTime();
		var refDate = isDailyScheduled ? DailyEndTime : now;

		var nextDailyTime = refDate.AddSeconds(DaliyCalldown);
		while (nextDailyTime < now)
		{
			nextDailyTime = nextDailyTime.AddSeconds(DaliyCalldown);
		}
		Debug.Log(" nextDailyTime " + nextDailyTime);

		DailyEndTime = nextDailyTime;
		isDailyCompleted = false;
		isDailyScheduled = true;

		PlayerPrefsX.SetBool("DailyCompleted", false);
		PlayerPrefs.SetString("DailyMissionEndTime", nextDailyTime.ToString());

		randomLevelIndex = -1;
		PlayerPrefs.SetInt("DailyLevelIndex", randomLevelIndex);
		PlayerPrefs.Save();

		// add notification
		string notificationText = SmartLocalization.LanguageManager.Instance.GetTextValue("notification_text");
		double secondsToEnd = (DailyEndTime - GameSession.NowTime()).TotalSeconds;
		LocalNotificationsHelper.CancelLocalNotifications();
		LocalNotificationsHelper.ScheduleNotification(secondsToEnd, notificationText);
	}

	/// <summary>
	/// Picks the index equal to the number of stored used entries. With 3 level paths the picks go
	/// 0, 1, 2, and after the third the list reaches 3 entries and is cleared, so the cycle
	/// restarts at 0.
	/// </summary>
	void setRandomLevelIndex()
	{
		var lastUsedLevels = new List<int>(PlayerPrefsX.GetIntArray("DailyMIssionUsedLevels", 0, 0));
		var cur = lastUsedLevels.Count;
		if(cur <0)
			cur = 0;

		lastUsedLevels.Add(cur);
		if (lastUsedLevels.Count >= levelsPathes.Count)
		{
			lastUsedLevels.Clear();
		}

		PlayerPrefsX.SetIntArray("DailyMIssionUsedLevels", lastUsedLevels.ToArray());

		randomLevelIndex = cur;

		PlayerPrefs.SetInt("DailyLevelIndex", randomLevelIndex);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A non-negative forceLvlIndex overrides the stored choice and is clamped to the path list,
	/// for example 5 with 3 paths gives 2. Otherwise the persisted index is reused, and a new one
	/// is chosen only when it is -1.
	/// </summary>
	int getRandomLevelIndex()
	{
		if (forceLvlIndex >= 0)
		{
			return Mathf.Clamp(forceLvlIndex, 0, levelsPathes.Count - 1);
		}
		else
		{
			randomLevelIndex = PlayerPrefs.GetInt("DailyLevelIndex", -1);
			if (randomLevelIndex < 0)
			{
				setRandomLevelIndex();
			}

			return randomLevelIndex;
		}
	}

	public void StartDailyLevel()
	{
		if (!IsDailyAvaible)
			return;

		var player = GameController.Instance.skinsController.FindSkinByID(DailySkinID);
		if (levelsPathes.Count > 0)
		{
			player.LevelPath = levelsPathes[getRandomLevelIndex()];
			currentLevelPath = player.LevelPath;
			Debug.Log(player.LevelPath);
		}

		IsPlayingDailyMission = true;
		GameController.Instance.ChangeSkin(player, null, true, player.LevelPath);
		// Set both before and after ChangeSkin so the flag is true during that call and after it
		// returns.
		IsPlayingDailyMission = true;

		UIController.Instance.uiMenu.InitMain();
		UIController.Instance.ui_levelProgress.gameObject.SetActive(false);

		AnalyticsController.LogEvent("DailyStart", new Dictionary<string, string>()
		{
			{ "Level", currentLevelPath },
		});
	}

	public int LastShieldsReward {
		get {
			return lastShieldsReward;
		}
	}

	public int LastSnailsReward
	{
		get
		{
			return lastSnailsReward;
		}
	}

	/// <summary>
	/// Marks the daily done and saves it, then rolls the reward and adds it through
	/// BonusesController with the Daily source.
	/// </summary>
	public void CompleteDaily()
	{
		isDailyCompleted = true;
		randomLevelIndex = -1;
		PlayerPrefsX.SetBool("DailyCompleted", true);
		PlayerPrefs.Save();

		calculateReward();
		BonusesController.Instance.AddSnail(LastSnailsReward, BonusesController.BonusesSource.Daily);
        BonusesController.Instance.AddShield(LastShieldsReward, BonusesController.BonusesSource.Daily);
		if (OnDailyAvaibilityChanged != null)
			OnDailyAvaibilityChanged(IsDailyAvaible);

		AnalyticsController.LogEvent("DailyCompleted", new Dictionary<string, string>()
		{
			{ "Shields", lastShieldsReward.ToString() },
			{ "Snails", lastSnailsReward.ToString() },
			{ "Level", currentLevelPath },
		});
	}

	/// <summary>
	/// Splits one random draw into three bands. For example, with both probabilities 0.45, 0.3
	/// gives snails only, 0.6 gives shields only and 0.95 gives both. Range's upper bound is
	/// exclusive, so each amount runs from 1 to its max.
	/// </summary>
	void calculateReward()
	{
		float rand = UnityEngine.Random.value;

		int reward_shields = 0;
		int reward_snails = 0;
		if (rand <= SnailProb)
		{
			reward_snails = UnityEngine.Random.Range(1, RewardSnailsMax + 1);
		}
		else if (rand > SnailProb && rand <= SnailProb + ShieldProb)
		{
			reward_shields = UnityEngine.Random.Range(1, RewardShieldsMax + 1);
		}
		else
		{
			reward_snails = UnityEngine.Random.Range(1, RewardSnailsMax + 1);
			reward_shields = UnityEngine.Random.Range(1, RewardShieldsMax + 1);

			// Trims a random side one at a time until the total fits TotalMaxCount; with both max
			// values at 1 and a total of 2, no trim happens.
			while (reward_snails + reward_shields > TotalMaxCount)
			{
				if (UnityEngine.Random.value > .5f)
					reward_snails--;
				else
					reward_shields--;
			}
		}

		lastSnailsReward = reward_snails;
		lastShieldsReward = reward_shields;
	}
}
