/*
 * Connects the game to Google Play Games on Android and routes leaderboard, achievement and score
 * calls to it, looking up each entry by its AndroidId. Init runs once and calls InitAndroid, which
 * hooks the result events and starts a connection if there is none. A successful connection
 * triggers a one-time load of achievements and leaderboards, and each load handler unhooks itself.
 * The leaderboard load also copies the player's stored distance score back into GameController.
 * Calls made while disconnected show a message and retry the connection for the UI actions, and
 * are only logged or skipped for scores and achievements.
 */
using UnityEngine;
using System.Linq;
using SA.Common.Pattern;

public class GamecenterController : MonoBehaviour {


	/// <summary>
	/// Assigned in the constructor, so Instance returns the most recently constructed controller.
	/// </summary>
	private static GamecenterController _instance;

	public GamecenterIDs LeaderboardCrystalIds;
	public GamecenterIDs LeaderboardDistanceIds;
	
	/// <summary>
	/// isInited makes Init run once; the two load flags stop a reconnect from reloading data that
	/// has already loaded.
	/// </summary>
	bool isInited, isAchievementsLoaded, isLeaderboardsLoaded;
    public bool DebugMode;
	
	public GamecenterController() {
		_instance = this;
	}
	
	public static GamecenterController Instance {
		get { return _instance; }
	}
	
	/// <summary>
	/// Later calls return at once; reconnecting after that goes through InitAndroid, called from
	/// the Show methods.
	/// </summary>
	public void Init() {

		if (isInited)
			return;		
		isInited = true;

		InitAndroid ();
	}
	
	public void ShowLeaderboards() {
		
		AnalyticsController.LogEvent ("Btn leaderboards");

		ShowLeaderboardsAndroid ();
	}
	
	public void ShowAchievments() {
		
		AnalyticsController.LogEvent ("Btn achievements");

		ShowAchievementsAndroid ();	
	}
	
	/// <summary>
	/// Only the AndroidId of the id pair is used.
	/// </summary>
	public void ReportScore(GamecenterIDs id, long score) {		
		SubmitScoreAndroid (id.AndroidId, score);
	}
	
	public void ReportAchievement(GamecenterIDs id, float progress) {		
		ReportAchievementAndroid (id.AndroidId, progress);
	}
	
	// ----------------------------------------
    // GamePlay Serices
	// ----------------------------------------
	
	void InitAndroid() {

		// Removing each handler before adding it keeps exactly one subscription per event, even
		// though InitAndroid runs again whenever a Show call finds no connection.
		GooglePlayManager.ActionAchievementUpdated -= OnAchievementUpdated;
		GooglePlayManager.ActionScoreSubmited -= OnScoreSubmitted;
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		GooglePlayManager.ActionAchievementUpdated += OnAchievementUpdated;
		GooglePlayManager.ActionScoreSubmited += OnScoreSubmitted;
		GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		
		// Connect is only requested when not already connected; the result arrives later in
		// ActionConnectionResultReceived.
		if(GooglePlayConnection.Instance.IsConnected == false) {
            Debug.Log("gps android init");
			GooglePlayConnection.Instance.Connect();
		}
	}
	
	void ActionConnectionResultReceived (GooglePlayConnectionResult result) {

		if (result.IsSuccess) {
			Debug.Log ("Google play services Connected!");

			// The handler is attached just before the load request so the completion callback is
			// caught, and it detaches itself when it runs.
			if(!isAchievementsLoaded) {
				GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
				GooglePlayManager.Instance.LoadAchievements ();
			}

			if(!isLeaderboardsLoaded) {
				GooglePlayManager.ActionLeaderboardsLoaded += OnLeaderBoardsLoaded;
				GooglePlayManager.Instance.LoadLeaderBoards ();
			}
		} else {
			Debug.Log ("Google play services connection failed with code: " + result.code.ToString());
		}
		
		
	}
	
	void ShowLeaderboardsAndroid() {
		
		if (GooglePlayConnection.Instance.IsConnected) {
			GooglePlayManager.Instance.ShowLeaderBoardsUI();
		} else {
			// When not connected, the player sees the no-auth message and a new connection attempt
			// starts in the background; the leaderboard UI is not opened this time.
			PurchaseController.ShowMessage("msgbox_gamecenter_noauth_title_android", "msgbox_gamecenter_noauth_content_android");
			InitAndroid ();
		}
	}
	
	void SubmitScoreAndroid(string id, long score) {
		
		// A score submitted while disconnected is dropped and not queued.
		if (GooglePlayConnection.Instance.IsConnected) {
            Debug.Log("Submiting score " + id + " " + score);
			GooglePlayManager.Instance.SubmitScore (id, score);
		} else {
		}
	}
	
	void ShowAchievementsAndroid() {
		
		if (GooglePlayConnection.Instance.IsConnected) {
			GooglePlayManager.Instance.ShowAchievementsUI();
		} else {
			PurchaseController.ShowMessage("msgbox_gamecenter_noauth_title_android", "msgbox_gamecenter_noauth_content_android");
			InitAndroid ();
		}
	}
	
	void ReportAchievementAndroid (string id, float progress) {

        Debug.Log("ReportAchievmentAndroid " + id);

		if (GooglePlayConnection.Instance.IsConnected) {      
      
            Debug.Log("UnlockAchievement " + id);

            // Ids containing "achievement_" go to UnlockAchievement and all other ids go to
            // UnlockAchievementById. The progress argument does not affect which call is made.
            if(id.Contains("achievement_")) {
                GooglePlayManager.Instance.UnlockAchievement(id);
            } else {
                GooglePlayManager.Instance.UnlockAchievementById(id);
            }
		} else {
            Debug.Log("ReportAchievmentAndroid: not connected");
		}
	}


	void OnAchievementUpdated(GP_AchievementResult result) {
		
		string response = result.Response.ToString();
		string Id       = result.achievementId;		
		Debug.Log ("Achievement Updated Id: " + Id + "\n status: " + response );		
	}
	
	void OnScoreSubmitted(GP_LeaderboardResult result) {
		

		string LeaderBoardID = result.Leaderboard.Id;		
		string res = result.Message;		
		Debug.Log ("Score Submit Result for leaderboard " + LeaderBoardID + " :" + res);		
	}
	
	/// <summary>
	/// The handler unsubscribes first, so one load request produces one callback. Only a successful
	/// load sets the flag, so a failure lets the next connection retry.
	/// </summary>
	void OnAchievementsLoaded(GooglePlayResult result) {
		
		GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
	
		if (result.IsSucceeded) {
			isAchievementsLoaded = true;
            if (DebugMode)
            {
                Debug.Log("Total Achievements:" + GooglePlayManager.Instance.Achievements.Count.ToString());
            }
		} else {
			Debug.LogError ("Achievements Loaded error: " + result.Message );
		}

	}
	
	void OnLeaderBoardsLoaded(GooglePlayResult result) {
		
		GooglePlayManager.ActionLeaderboardsLoaded -= OnLeaderBoardsLoaded;

		if (result.IsSucceeded) {
			isLeaderboardsLoaded = true;

            Debug.Log("lb loaded");

            // The distance leaderboard's all-time global score for the current player seeds the
            // local row count.
            var lb = GooglePlayManager.Instance.GetLeaderBoard(LeaderboardDistanceIds.AndroidId);

			if(lb != null) {

				var score = lb.GetCurrentPlayerScore(GPBoardTimeSpan.TIME_SPAN_ALL_TIME, GPCollectionType.GLOBAL);

				if(score != null) {
					// The count only moves upward. For example, a local 120 and a server 150 gives
					// 150, while a local 200 stays 200.
					if(GameController.Instance.TotalRowsPassedCount < score.LongScore) {
						GameController.Instance.TotalRowsPassedCount = score.LongScore;
					}
                    Debug.Log("Updated TotalRowsPassedCount" + score.LongScore);
				}
            }
        } else {
			Debug.LogError ("Leader-Boards Loaded error: " + result.Message );
		}
	}
	
}
