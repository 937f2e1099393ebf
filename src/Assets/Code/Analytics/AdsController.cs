/*
 * Drives the Supersonic SDK's rewarded videos and interstitials. It gates interstitials behind
 * cooldowns and game state, and pauses the game timer and sound while an ad covers the game. Init
 * requests the advertising ID, and either the callback or a thrown exception (ID "0") leads to
 * CompleteInit, which subscribes to SDK events and starts both ad types. A rewarded result reaches
 * listeners only after both the rewarded and closed SDK events arrive, in either order. The shared
 * isGameStuffPaused flag lets close, failure, focus and pause events resume the game at most once
 * per pause.
 */
using System;
using UnityEngine;

public class AdsController : MonoBehaviour 
{		
	public delegate void VideoRewardSuccessCallBackDelegate(RewardedVideoAction videoAction);
	public delegate void VideoRewardClosedCallBackDelegate(RewardedVideoAction videoAction);	
	public delegate void VideoRewardAvailabilityChangedDelegate(bool isAvailable);
	public delegate void OnInterstitialAdsDisabledChangedDelegate(bool isDisabled);
	/// <summary>
	/// Stored when a video starts and passed back to the success and closed delegates, so listeners
	/// know which reward the video was for.
	/// </summary>
	public enum RewardedVideoAction
	{
		None,
		AddTime,
		Skip,
		AddSnail,
		AddShield
	}
	
	/// <summary>
	/// Claimed by the first constructed instance or by the Instance getter; Init destroys any other
	/// instance that reaches it.
	/// </summary>
	public static AdsController _instance;
	public float IntersticialDelay = 185; //3 min 5 sec
	/// <summary>
	/// With 20, a main skin loop at 19.5 seconds left blocks interstitials until the loop ends.
	/// </summary>
	public int NoAdsDelayBeforeTimeleft = 20; //20 seconds before timeleft
	/// <summary>
	/// Measured from newSkinPickTime, which starts at 0, so interstitials are also blocked during
	/// the first 30 seconds after startup.
	/// </summary>
	public int NoAdsDelayAfterNewPick = 30; //30 seconds after new pick
				
	public VideoRewardSuccessCallBackDelegate OnVideoRewardSuccess;
	public VideoRewardClosedCallBackDelegate OnVideoRewardClosed;
	public VideoRewardAvailabilityChangedDelegate OnVideoRewardAvailabilityChanged;
	public OnInterstitialAdsDisabledChangedDelegate OnInterstitialAdsDisabledChanged;
	
	string supersonicAppKey = @"YOUR_SUPERSONIC_APP_KEY";
	[NonSerialized]
	public string uniqueUserID = string.Empty;
	
	bool isInitialized = false;
	RewardedVideoAction rewardedVideoAction;
	/// <summary>
	/// Also updated when a rewarded video grants its reward, so an interstitial never directly
	/// follows a video.
	/// </summary>
	float lastInterstitialShownTime;
	
	bool disableInterstitial;
	
	/// <summary>
	/// Interstitials stay blocked while true; it clears on the first resume from background, or at
	/// init if an earlier run saved the key.
	/// </summary>
	bool isFirstSession;
	
	float newSkinPickTime;
	

	
	
	
	/// <summary>
	/// Unity's bool overload treats a destroyed instance as missing, so a new instance can then
	/// claim _instance.
	/// </summary>
	public AdsController()
	{		
		if(!_instance)
		{
			_instance = this;
		}
	}
	
	public  static AdsController Instance
    {
        get
        {
            // ReferenceEquals skips Unity's null overload, so only a never-assigned field triggers
            // the scene search.
            if (ReferenceEquals(_instance, null)) 
			{				
                _instance = (AdsController) FindObjectOfType(typeof(AdsController));
				
                if (!_instance) 
				{
					_instance = new GameObject("AdsController").AddComponent<AdsController>();
				}
			
				// The fallback is reported as an error in builds and stays silent in the editor.
				if(!Application.isEditor)
				{
					Debug.LogError("Ads controller is missing and was created with default settings");
				}
            }             
			return _instance;	
        }
    }
	
	/// <summary>
	/// Unsubscribes first so a later load result cannot run CompleteInit twice; on failure
	/// uniqueUserID keeps its prior value, empty by default.
	/// </summary>
	void ActionAdvertisingIdLoaded(GP_AdvertisingIdLoadResult res) {
		GooglePlayUtils.ActionAdvertisingIdLoaded -= ActionAdvertisingIdLoaded;
				
		if(res.IsSucceeded) {
			uniqueUserID = res.id;		
		} else {
			Debug.Log("Advertising Id failed to loaed");
		}
		
		CompleteInit();
	}

	void Awake() 
	{
		// Keeps the controller and its SDK event subscriptions alive across scene loads.
		DontDestroyOnLoad (gameObject);
	}
	
	/// <summary>
	/// Throttles NO_VIDEO_CACHED reports; Init sets it to 30, so the first report can only come
	/// after 30 seconds of runtime.
	/// </summary>
	float nextEventSendTime;
	public void Init()
	{
		// The flag is set before the duplicate check, so repeated calls on a destroyed duplicate
		// also return early.
		if(isInitialized) return;
		isInitialized = true;
		
		if(this != _instance)
		{
			Debug.LogError("Multuple ads controllers on scene, remove");
			Destroy(gameObject);
			return;
		}
		
		// In the editor no SDK starts; the availability and reward queries return editor values
		// instead.
		if(Application.isEditor) return;
		nextEventSendTime = 30f;
		
		// Subscribing before the request means a callback raised during the call is still handled.
		GooglePlayUtils.ActionAdvertisingIdLoaded += ActionAdvertisingIdLoaded;	
		
		try
		{
			GooglePlayUtils.Instance.GetAdvertisingId();
		} catch(Exception e) {
			Debug.LogError("Cant get adsID " + e.Message);
			uniqueUserID = "0";
			CompleteInit();
		}
	}
	
	void CompleteInit()
	{
		Debug.Log("uniqueUserID = " + uniqueUserID);
		
		//Rewarded video
		//************************
		SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;        
		SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		SupersonicEvents.onVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;        
		SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoClosedEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		   
		// The agent is started before either ad type is initialised.
		Supersonic.Agent.start();
        Supersonic.Agent.initRewardedVideo(supersonicAppKey, uniqueUserID);
		
		//Interstitial 
		//************************
		SupersonicEvents.onInterstitialInitSuccessEvent += InterstitialInitSuccessEvent;
        SupersonicEvents.onInterstitialInitFailedEvent += InterstitialInitFailEvent;       
        SupersonicEvents.onInterstitialLoadFailedEvent += InterstitialLoadFailedEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent += InterstitialShowSuccessEvent;
        SupersonicEvents.onInterstitialShowFailedEvent += InterstitialShowFailEvent;
        SupersonicEvents.onInterstitialCloseEvent += InterstitialAdClosedEvent;
		
				
		isFirstSession = true;				
		// The key exists only if a previous run ended its first session, so this launch is not a
		// first session.
		if(PlayerPrefs.HasKey("AdsIsFirstSession"))
		{			
			EndFirstSession();
		}
		
		disableInterstitial = PlayerPrefsX.GetBool("AdsDisableInterstitial", false);
						
		Supersonic.Agent.initInterstitial(supersonicAppKey, uniqueUserID);
		// Starts the interstitial cooldown, so the first interstitial waits the full
		// IntersticialDelay after init.
		lastInterstitialShownTime = Time.realtimeSinceStartup;		
	}

	void EndFirstSession()
	{
		// Idempotent: the key is written once, and later launches read it at init.
		if(!isFirstSession) return;
		
		isFirstSession = false;
		PlayerPrefsX.SetBool("AdsIsFirstSession", false);
		PlayerPrefs.Save();
	}
		
	public bool DisableInterstitials
	{
		get 
		{
			return disableInterstitial;
		}
		set
		{
			// Setting the current value does nothing, so listeners are only told of real changes
			// and PlayerPrefs is not rewritten.
			if(disableInterstitial == value) return;
				
			disableInterstitial = value;
			PlayerPrefsX.SetBool("AdsDisableInterstitial", value);
			PlayerPrefs.Save();				
			
			if(OnInterstitialAdsDisabledChanged != null)
			{
				OnInterstitialAdsDisabledChanged(value);
			}
		}
	}
	
	#region interstitial events listeners
	void InterstitialInitSuccessEvent()
	{
		// Preloads the first interstitial once the SDK is ready; later loads follow each show or
		// failure.
		Supersonic.Agent.loadInterstitial();
	}
	      
	void InterstitialLoadFailedEvent(SupersonicError error)
	{
		Debug.Log("InterstitialLoadFailedEvent, code: " + error.getCode() + ", description : " + error.getDescription());				
						
		// Resumes the game in case ShowInterstitial paused it before the failure arrived.
		UnPauseStuff();
		
		// Retries immediately after every load failure, with no limit or delay.
		Supersonic.Agent.loadInterstitial(); //try again
	}

	void InterstitialShowSuccessEvent()
	{		
		lastInterstitialShownTime = Time.realtimeSinceStartup;		
	}
	
	void InterstitialShowFailEvent(SupersonicError error)
	{
		Debug.Log("InterstitialShowFailEvent, code :  " + error.getCode() + ", description : " + error.getDescription());		
		
		UnPauseStuff();
	}

	void InterstitialAdClosedEvent()
	{  
		// Puts the screen back to portrait after the ad, which may have rotated it.
		Screen.orientation = ScreenOrientation.Portrait;
			
		UnPauseStuff();
		
		lastInterstitialShownTime = Time.realtimeSinceStartup;
	}

	void InterstitialInitFailEvent(SupersonicError error)
	{
		Debug.Log("InterstitialInitFailEvent, code :  " + error.getCode() + ", description : " + error.getDescription());		
		UnPauseStuff();
	}
	#endregion
	

	
	public void OnNewSkinPicked()
	{
		// Starts the NoAdsDelayAfterNewPick window during which interstitials are blocked.
		newSkinPickTime = Time.realtimeSinceStartup;
	}

	
	#region interstitial
	bool CanInterstitialBeShown()
	{
		bool isMoreTimeButtonAboutToBeShown = GameSession.IsPlayingMainSkinLoop &&
												GameSession.TimeLeft.TotalSeconds <= NoAdsDelayBeforeTimeleft;
		if(!Application.isEditor)
			Debug.Log("newSkinPickTime " + (Time.realtimeSinceStartup - newSkinPickTime) +
				" isMoreTimeButtonAboutToBeShown" + isMoreTimeButtonAboutToBeShown +
				" isFirstSession = " + isFirstSession +
				" disableInterstitial = " + disableInterstitial + 
				" time = " + (Time.realtimeSinceStartup - lastInterstitialShownTime));
		
		// Example: at time 400, last shown at 200 and skin picked at 350, the pick test passes (50
		// > 30) and the cooldown passes (200 >= 185), so showing depends only on the other three
		// flags.
		bool canShow = (Time.realtimeSinceStartup - newSkinPickTime) > NoAdsDelayAfterNewPick && 
						isMoreTimeButtonAboutToBeShown == false &&
						isFirstSession == false &&
						disableInterstitial == false &&
						Time.realtimeSinceStartup - lastInterstitialShownTime >= IntersticialDelay;
		if(!Application.isEditor)
			Debug.Log("CanInterstitialBeShown? " + canShow);
		
		return canShow;
	}
	
	public void ShowInterstitial()
	{
		// A blocked interstitial is skipped silently; only an unready ad logs a warning.
		if(CanInterstitialBeShown())
		{
			if(Supersonic.Agent.isInterstitialReady())
			{
				Supersonic.Agent.showInterstitial();
				// The next interstitial is requested at once, so one is ready for the next allowed
				// moment.
				Supersonic.Agent.loadInterstitial();
				
				GameSession.Instance.PauseTimer();
			    SfxController.Instance.Pause();
				// Marks the pause so the close or failure handler, or a focus or pause event,
				// resumes the timer and sound.
				isGameStuffPaused = true;
			}
			else
			{
				Debug.LogWarning("Interstitial is not ready");
			}
		}	
	}
	#endregion
	
	/// <summary>
	/// Once true, RequestPermission returns immediately; it is set after the first check or after
	/// either answer.
	/// </summary>
	bool isPermitted;
		
	public static bool HasInternetConnection
    {
        get
        {          
			// Counts carrier data and local network as online; other reachability values count as
			// offline.
			return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork
                || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
	
	public void RequestPermission()
	{
		if(isPermitted) return;
		
		Debug.Log("permission check");
		if(UniAndroidPermission.IsPermitted(AndroidPermission.WRITE_EXTERNAL_STORAGE))
		{
			isPermitted = true;
			return;		
		}

		if(UniAndroidPermission.ShouldShowExplanation(AndroidPermission.WRITE_EXTERNAL_STORAGE))
		{
			Debug.Log("Explanation");
		}

		UniAndroidPermission.RequestPremission( AndroidPermission.WRITE_EXTERNAL_STORAGE, 
										() =>
										{// Permission is granted.
											Debug.Log("WRITE_EXTERNAL_STORAGE is permitted NOW!!");
											isPermitted = true;
										},
										() =>
										{// Permission is not granted.
											Debug.Log("WRITE_EXTERNAL_STORAGE id NOT permitted...");
											isPermitted = true;
										}
										 );		
	}
		
	public bool IsRewardedVideoAvailable()
	{
		if(Application.isEditor) return true;
		bool available = Supersonic.Agent.isRewardedVideoAvailable();
		// While online with no video, NO_VIDEO_CACHED is logged at most every 30 seconds; a check
		// at 45 seconds logs and moves the next allowed time to 75.
		if(!available && HasInternetConnection && Time.realtimeSinceStartup > nextEventSendTime)
		{
			nextEventSendTime = Time.realtimeSinceStartup + 30f;
			AnalyticsController.LogEvent(AnalyticsEvents.NO_VIDEO_CACHED);
		}
		// Offline always reports false, even with a cached video.
		return available && HasInternetConnection;
	}
	
	void OnApplicationPause(bool isPaused)
	{
		if(Application.isEditor) return;
		
		// Resumes game state on both pause and resume, so a backgrounded ad never leaves the game
		// frozen.
		UnPauseStuff();
		
		if(isPaused)
		{
			Supersonic.Agent.onPause();
		} 
		else 
		{
			Supersonic.Agent.onResume();
			
			// The first session ends on the first return from background, not at launch.
			EndFirstSession();
		}
	}
	
	
	
	public int GetRewardAmount()
	{
		if(Application.isEditor) return -1;
		// Reads the amount from the "DefaultRewardedVideo" placement; the editor gets -1.
		return Supersonic.Agent.getPlacementInfo("DefaultRewardedVideo").getRewardAmount();
	}
	
	void RewardedVideoAvailabilityChangedEvent(bool available)
	{
		if(OnVideoRewardAvailabilityChanged != null)
		{
			OnVideoRewardAvailabilityChanged(available);
		}
	}
	
			
	public void ShowRewardedVideo(RewardedVideoAction videoAction,  bool EnableMusicAfter = true, bool affectedBySpecialOffer = true)	
	{					
		// With a special offer active, the reward is granted at once with no video, and
		// OnVideoRewardClosed is not raised.
		if(affectedBySpecialOffer && GameSession.Instance.SpecialOfferEnabled) 
		{
			if(OnVideoRewardSuccess != null)
			{
				OnVideoRewardSuccess(videoAction);
			}
		}
		else
		{
			rewardedVideoAction = videoAction;
			// Resets both flags so events from an earlier video cannot trigger this one's reward.
			isRewardedVideoSucceed = false;
			isRewardedVideoClosedClicked = false;
			Supersonic.Agent.showRewardedVideo();					
		}
		
	}
	
	void RewardedVideoInitFailEvent(SupersonicError error)
	{
		UnityEngine.Debug.Log( "I got RewardedVideoInitFailEvent, code :  " + error.getCode() +", description : " + error.getDescription()); 
		UnPauseStuff();
	}
	
	void RewardedVideoAdOpenedEvent()
	{
		Debug.Log("RewardedVideoAdOpenedEvent");	
		// Pauses only the sound here; UnPauseStuff still calls UnpauseTimer when the flag is set.
		SfxController.Instance.Pause();
		isGameStuffPaused = true;
	}
	
	/// <summary>
	/// The success delegate fires once, raised by whichever of the rewarded and closed events
	/// arrives second.
	/// </summary>
	bool isRewardedVideoSucceed = false;
	bool isRewardedVideoClosedClicked = false;
	void RewardedVideoClosedEvent()
	{
		Debug.Log("RewardedVideoClosedEvent");
		
		isRewardedVideoClosedClicked = true;
		if(isRewardedVideoSucceed)
		{
			// When the reward already arrived, success is raised before OnVideoRewardClosed, so
			// listeners see the reward first.
			TriggerOnVideoRewardSuccessEvent();
		}
		if(OnVideoRewardClosed != null)
		{
			OnVideoRewardClosed(rewardedVideoAction);	
		}
		
		Screen.orientation = ScreenOrientation.Portrait;
		
		UnPauseStuff();
	}
			 
	void RewardedVideoAdRewardedEvent(SupersonicPlacement ssp)
	{		
		lastInterstitialShownTime = Time.realtimeSinceStartup;	
		isRewardedVideoSucceed = true;
		if(isRewardedVideoClosedClicked)
		{
			TriggerOnVideoRewardSuccessEvent();
		}
	}
	
	void TriggerOnVideoRewardSuccessEvent()
	{
		if(OnVideoRewardSuccess != null)
		{
			OnVideoRewardSuccess(rewardedVideoAction);
		}
	}
	
	void OnApplicationFocus(bool hasFocus)
	{	
		// On regaining focus, the game is resumed and listeners get fresh video availability,
		// which may have changed while away.
		if(hasFocus)
		{		
			UnPauseStuff();
			if(OnVideoRewardAvailabilityChanged != null)
			{
				OnVideoRewardAvailabilityChanged(IsRewardedVideoAvailable());
			}
		}
	}
	
	bool isGameStuffPaused;
	public void UnPauseStuff()
	{
		// The flag makes repeated calls harmless; only the first call after a pause resumes the
		// timer and sound.
		if(isGameStuffPaused)//resume in case of something without restart game				
		{			  
			SfxController.Instance.Unpause();
			GameSession.Instance.UnpauseTimer();
			isGameStuffPaused = false;
		}		
	}														
}

/// <summary>
/// Parameter keys for AnalyticsController.LogEvent, which strips spaces from them before sending to
/// Firebase and Answers.
/// </summary>
public class AnalyticsParams
{
	public static string LEVEL_NAME = "Level";
	public static string SKIN_NAME = "Skin";	
	public static string GAME_MODE = "Game mode";	
	public static string DIED_PERC = "Progress";
	public static string DIED_PERCRANGE = "ProgressRange";
	public static string DIED_COL = "DeathCol";
	public static string DIED_CAUSE= "DeathCause";
	public static string CRYSTALS = "PickedCrystals";
	public static string DIED_LASTSWIPE = "LastSwipe";
	public static string ADD_TIME_INAROW = "AddedInARow";
	public static string SCREEN = "Screen";
	public static string TOGGLE_ENABLED = "Enabled";
}

/// <summary>
/// Event names keep their spaces for Flurry; AnalyticsController.LogEvent removes them for Firebase
/// and Answers.
/// </summary>
public class AnalyticsEvents
{
	public static string APP_STARTED 	 	 = "Applictation started";
	public static string SKIN_PICKED 	 	 = "New skin picked";
	public static string GAME_STARTED 	 	 = "Game started";
	public static string PLAYER_DIED 	 	 = "Death";
	public static string LEVEL_COMPLETED 	 = "Level completed";
	public static string ADD_TIME	 	 	 = "Add time";
	public static string TIME_LEFT	 	 	 = "Time left";
	public static string NO_VIDEO_CACHED	 = "No video cached";
	public static string BUY_SKIN	 	     = "Buy skin";
	public static string BUY_SKIN_DONE	 	 = "Buy skin done";
	public static string POPUP_COMING_SOON   = "Popup coming soon";
	
	
}
