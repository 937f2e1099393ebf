/*
 * Runs the time-limited main skin. It keeps an expiry moment, the seconds left and an expired
 * flag, stores them in PlayerPrefs, and raises events when they change. Init restores the saved
 * state and the last skin, Update counts the time down every frame, and AddVideoTime,
 * SetMaxSkinTime, PauseTimer/UnpauseTimer and the cold-boot grant move the expiry. All clock reads
 * go through NowTime, which adds an offset set from an NTP reply, so a changed device clock has
 * less effect. A DontSendTimeleftEvent preference makes sure the TIME_LEFT analytics event is
 * logged once per expiry across launches and focus changes.
 */
using System; 
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using cakeslice;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using SmartLocalization;
using DeadMosquito.Tools;
using DeadMosquito.Extensions;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class GameSession : MonoBehaviour {
	public delegate void SkinChanged ();
	public delegate void SkinTimeLeftChanged ();
	public delegate void SkinTimeExpired ();

	public static GameSession _instance;
	public static GameSession Instance {
		get { return _instance; }
	}

	/// <summary>
	/// The time limit for the current skin: the tutorial skin gets 240 seconds and any other skin
	/// gets SkinAviableSeconds.
	/// </summary>
	private int CurrentSkinAviableSeconds;
	/// <summary>
	/// The denominator for TimeLeftRatio. It is set to the skin limit on a skin change and to
	/// AdsAddTimeAmountSeconds after an ad refill.
	/// </summary>
	private int currentTimerFullSeconds;

	public GameController gc;
	public Player MainSkinPrefab;
	public Player CurrentSkinPrefab;
	public DateTime SkinExpireTime;
	private TimeSpan SkinTimeLeft;

	public SkinTimeLeftChanged OnSkinTimeLeftChanged;
	public SkinTimeExpired OnSkinExpired;
	public SkinChanged OnMainSkinChanged;

	private bool _NeedsPickUpNewMainSkin;
	private bool _specialOfferEnabled;

	[NonSerialized]
	public int SkinAviableSeconds = 180;
	private int TutorialSkinAviableSeconds = 240;
	[Space(5)]
	public int AdsAddTimeAmountSeconds = 180;

	public int PlayAsTriesInitial = 5;
	public int TutorialSkinID = 300;

	public double LocalNotificationDelay = 60 * 60 * 24; // 1 day
	public double LocalNotificationDelay2 = 60 * 60 * 24 * 3; // 3 days
	public double LocalNotificationDelay3 = 60 * 60 * 24 * 7; // 7 days

	/// <summary>
	/// The offset added to DateTime.UtcNow by NowTime. It is set by OnNTPTimeRecieved as server
	/// time minus local UTC time.
	/// </summary>
	public  static TimeSpan timeCorrection = new TimeSpan();

	private bool IsSkinExpired;
	public bool PlayerCompletedFirstLevel;
	public bool ForceLoadLastUsedSkin;
	/// <summary>
	/// Set in Init when the saved time has already run out; OnLevelWasLoaded then grants
	/// ColdBootMinTime seconds once.
	/// </summary>
	bool addColdBootTime;
	private int ColdBootMinTime = 10;
	[NonSerialized]
	public int SkipExpireCounter;

	/// <summary>
	/// The ad-refill animation state: Update ramps the timer from 0 to NewVideoTime over
	/// AddingTimeDuration seconds, with addingTimeTimer as the elapsed time.
	/// </summary>
	bool isAddingTime;
	int NewVideoTime;
	float addingTimeTimer;
	public float AddingTimeDuration;

	private int addVideoCounterInARow;
    [Space(10)]
    public float AddTimeButtonShowPoint = 0.30f;
    bool appHasFocus;
	bool isTimerPaused;
	double PauseSecondsLeft;

	public int AddVideoCounterInARow {
		
		get { return addVideoCounterInARow; }
		
		// Writes only when the value changes. Nothing here calls PlayerPrefs.Save, so the value
		// reaches disk with the next save.
		set {
			if (addVideoCounterInARow == value) {
				return;
			}
			
			addVideoCounterInARow = value;		
			PlayerPrefs.SetInt ("AddVideoCounterInARow", addVideoCounterInARow);
		}
	}

	public GameSession() {
		_instance = this;
	}

	public bool SpecialOfferEnabled {
		get{ 
			return _specialOfferEnabled;
		}
		set {
			_specialOfferEnabled = value;

			// Only the enabled state is persisted. Enabling the offer also turns off
			// interstitials, and Update stops the countdown while the offer is on.
			if(_specialOfferEnabled) {
				// special offer disables interstitials
				AdsController.Instance.DisableInterstitials = true;
				PlayerPrefsX.SetBool("SpecialOfferEnabled", _specialOfferEnabled);
				PlayerPrefs.Save();
			}
		}
	}

	// Planning to play main skin but didnt pick it
	public bool NeedsPickUpNewMainSkin {
		get {
			return _NeedsPickUpNewMainSkin;
		}

		// The preference is written and saved before the field is updated.
		set {
			PlayerPrefsX.SetBool("NeedsPickUpNewMainSkin", value);
			PlayerPrefs.Save();
			_NeedsPickUpNewMainSkin = value;
		}
	}

	public static TimeSpan TimeLeft {
		get { return _instance.SkinTimeLeft; }
	}

	public static string TimeLeftString {
		// The result is minutes and seconds with two digits each; for example, 125 seconds gives
		// "02:05". Hours are not shown.
		get { return String.Format("{0:D2}:{1:D2}", _instance.SkinTimeLeft.Minutes, _instance.SkinTimeLeft.Seconds); }
	}

	public static float TimeLeftRatio {
		// For example, 90 seconds left of a 180-second limit gives 0.5.
		get { return (float)_instance.SkinTimeLeft.TotalSeconds / (float)_instance.currentTimerFullSeconds; }
	}

	/// <summary>
	/// Returns true once the skin time has run out.
	/// </summary>
	public static bool IsTimeLeft {
		get { return _instance.IsSkinExpired; }
	}

	void CorrectDate () {

		SocketClient.StartClient();

	}

	public static DateTime NowTime() {
		return DateTime.UtcNow + timeCorrection;
	}

	public void Init ()
	{
		CorrectDate();

		appHasFocus = true;
		SkipExpireCounter = PlayerPrefs.GetInt ("SkipExpireCounter", 2);
		addVideoCounterInARow = PlayerPrefs.GetInt ("AddVideoCounterInARow", 0);
		SpecialOfferEnabled = PlayerPrefsX.GetBool ("SpecialOfferEnabled");
		// If parsing fails, SkinExpireTime keeps default(DateTime). The skin restore below checks
		// for that value.
		DateTime.TryParse (PlayerPrefs.GetString ("SkinExpireTime", string.Empty), out SkinExpireTime);
		_NeedsPickUpNewMainSkin = PlayerPrefsX.GetBool ("NeedsPickUpNewMainSkin");

		SkinTimeLeft = SkinExpireTime - NowTime();
		
		// An expiry that has already passed is clamped to zero and marked expired, and the
		// cold-boot grant is queued for the next level load.
		if (SkinTimeLeft.TotalSeconds <= 0) {
			if(ColdBootMinTime > 0) {
				addColdBootTime = true;
			}			
			SkinTimeLeft = TimeSpan.Zero;
			IsSkinExpired = true;
		}		

		// Skin prefabs are loaded only so the lookups below can find them, and they are unloaded
		// again after SetMaxSkinTime.
		gc.skinsController.LoadPlayerPrefabsFromFolder ();

		int lastPlayerSkinID = PlayerPrefs.GetInt("LastMainSkinID", -1);

		// Outside the editor, or when ForceLoadLastUsedSkin is set, the last main skin comes back.
		// If a saved expiry exists, IgnoreTime keeps the remaining time instead of granting a full
		// period. doRestart is false so counters are not reset and the game is not restarted.
		if(lastPlayerSkinID >= 0 && (!Application.isEditor || ForceLoadLastUsedSkin)) {
			Player lastSkin = gc.skinsController.FindSkinByID(lastPlayerSkinID);
			if(lastSkin) {
				SetNewSkin(lastSkin, SkinExpireTime != default(DateTime), false);
			}
		} else if(Application.isEditor && !ForceLoadLastUsedSkin) {			
			SetNewSkin(gc.skinsController.FindSkinByID(gc.player.ID), SkinExpireTime != default(DateTime), false);
		}

		SetMaxSkinTime();

		gc.skinsController.UnloadPlayerPrefabs ();

		PlayerCompletedFirstLevel = PlayerPrefs.GetInt("PlayerCompletedFirstLevel", 0) == 1;

		// on next skin launch - send timeleft event (with current skin)
		if((MainSkinPrefab) && IsSkinExpired && !PlayerPrefsX.GetBool("DontSendTimeleftEvent")) {			
			AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string>() { 
				{AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : string.Empty},            
			});
			PlayerPrefsX.SetBool("DontSendTimeleftEvent", true);
			PlayerPrefs.Save();
		}

		if(OnSkinTimeLeftChanged != null) {
			OnSkinTimeLeftChanged();
		}
	}

	void Update() {
		
		if(isTimerPaused){
			return;
		}
		
		if(isAddingTime) {
			
			addingTimeTimer += Time.deltaTime;

			// Linear ramp example: NewVideoTime 180, AddingTimeDuration 2 and 0.5 s elapsed give
			// round(180*0.5/2) = 45, so the expiry becomes now+45 s without saving.
			if(addingTimeTimer < AddingTimeDuration) {
				
				int AdditionalTime = Mathf.RoundToInt((float)(NewVideoTime * addingTimeTimer / AddingTimeDuration));
				
				SetSkinExpireTime(AdditionalTime, false);
				
			} else {
				// At the end of the animation the full value is written and saved, and the refill
				// UI and the music are restored.
				SetSkinExpireTime(NewVideoTime);
				
				isAddingTime = false;
				UIController.Instance.uiMenu.uiTimer.StopTimeRefill();
				SfxController.Instance.UnmuteMusic();
			}
			
			if(OnSkinTimeLeftChanged != null) {
				OnSkinTimeLeftChanged();
			}
			
			return;
		}
		
		// The countdown is frozen while the offer is enabled. It is recomputed from the wall clock
		// each frame rather than by subtracting deltaTime.
		if(!IsSkinExpired && !SpecialOfferEnabled) {

			TimeSpan newSkinTimeLeft = SkinExpireTime - NowTime();

			if(newSkinTimeLeft.TotalSeconds <= 0) {				

				newSkinTimeLeft = TimeSpan.Zero;
				IsSkinExpired = true;
				if(OnSkinExpired != null) {
					OnSkinExpired();
				}

				AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string>() { 
					{AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : string.Empty},            
				});
			}

			// Listeners are only notified when the time left has dropped by more than 0.3 s since
			// the last published value, or when it has just expired, which cuts per-frame calls.
			if(IsSkinExpired || (SkinTimeLeft.TotalSeconds - newSkinTimeLeft.TotalSeconds) > 0.3f) {
				SkinTimeLeft = newSkinTimeLeft;
				if(OnSkinTimeLeftChanged != null) {
					OnSkinTimeLeftChanged();
				}
			}
		}
	}

	public void ResetSkipExpireCounter() {
		SkipExpireCounter = 0;
		PlayerPrefs.SetInt("SkipExpireCounter", SkipExpireCounter);
	}

	public void IncrementSkipExpireCounter() {
		
		// Sessions on the tutorial skin are not counted.
		if(MainSkinPrefab && MainSkinPrefab.ID != TutorialSkinID) {
			SkipExpireCounter ++;
			PlayerPrefs.SetInt("SkipExpireCounter", SkipExpireCounter);
		}			
	}

	/// <summary>
	/// IgnoreTime keeps the current expiry. doRestart set to false, as used when restoring in Init,
	/// skips resetting the pick-up flag and the ad streak and is passed on to ChangeSkin.
	/// </summary>
	public void SetNewSkin (Player newSkin, bool IgnoreTime = false, bool doRestart = true)
	{
		CurrentSkinPrefab = MainSkinPrefab = newSkin;
		CurrentSkinAviableSeconds = newSkin.ID == TutorialSkinID ? TutorialSkinAviableSeconds : SkinAviableSeconds;

		if (newSkin && newSkin.ID == TutorialSkinID && GameController.Instance.CanTutorialBeShown) {
		}
						
		if (!IgnoreTime) {
			SetSkinExpireTime(CurrentSkinAviableSeconds, true);
		}

		if(doRestart) {
			NeedsPickUpNewMainSkin = false;
			AddVideoCounterInARow = 0;
		}
		
		GameController.Instance.ChangeSkin(newSkin, null, doRestart);

		if(OnMainSkinChanged != null) {
			OnMainSkinChanged();
		}
		
		PlayerPrefs.SetInt("LastMainSkinID", newSkin.ID);
		PlayerPrefs.Save();

		currentTimerFullSeconds = CurrentSkinAviableSeconds;

		AdsController.Instance.OnNewSkinPicked ();
	}

	public void LevelCompleted(uint crystalsCnt, uint CrystalsPos) {

		gc.skinsController.SetSkinCrystals (CurrentSkinPrefab, crystalsCnt, CrystalsPos);
		SetPlayerCompletedFirstLevel();
	}

	public void SetPlayerCompletedFirstLevel() {
		PlayerCompletedFirstLevel = true;
		PlayerPrefs.SetInt("PlayerCompletedFirstLevel", PlayerCompletedFirstLevel ? 1 : 0);
		PlayerPrefs.Save();
	}

	void SetSkinExpireTime (int seconds, bool save = true) {

		if(seconds > 0) {
			IsSkinExpired = false;
		}

		// Both the expiry moment and SkinTimeLeft are rebuilt from seconds. A value of 0 or less
		// does not clear the expired flag.
		SkinExpireTime = NowTime().AddSeconds(seconds);
		SkinTimeLeft = new TimeSpan (0, 0, seconds);
		if(OnSkinTimeLeftChanged != null) {
			OnSkinTimeLeftChanged();
		}

		// The expiry is always written, but it is saved to disk, and the TIME_LEFT event re-armed,
		// only when save is true.
		PlayerPrefs.SetString("SkinExpireTime", SkinExpireTime.ToString());

		if(save) {
			PlayerPrefsX.SetBool("DontSendTimeleftEvent", false);
			PlayerPrefs.Save();
		}
	}

	public void AddVideoTime(int seconds = 0, bool noanim = false) {

			// A seconds value of 0 means an ad reward: it counts toward the in-a-row streak, uses
			// AdsAddTimeAmountSeconds and logs ADD_TIME.
			if(seconds == 0) {
				AddVideoCounterInARow++;

				seconds = AdsAddTimeAmountSeconds;
				AnalyticsController.LogEvent(AnalyticsEvents.ADD_TIME, new Dictionary<string, string>() { 
				{AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : string.Empty},            
				{AnalyticsParams.ADD_TIME_INAROW, AddVideoCounterInARow.ToString()},
			});
			}

			currentTimerFullSeconds = AdsAddTimeAmountSeconds;

			// The new time is clamped to between 0 and the skin limit. For example, 40 left plus
			// 180 with a 180 limit gives 180.
			int NewValue = (int)SkinTimeLeft.TotalSeconds + seconds;

			if(NewValue > CurrentSkinAviableSeconds) {
				NewValue = CurrentSkinAviableSeconds;
			} 

			if(NewValue < 0) {
				NewValue = 0;
			}
			
			// In the animated path the expiry drops to 1 second and Update ramps it up to
			// NewVideoTime. With noanim the value is set and saved at once.
			if(!noanim) {
				NewVideoTime = NewValue;
				
				isAddingTime = true;
				addingTimeTimer = 0;

			SetSkinExpireTime(1, false);
			UIController.Instance.uiMenu.uiTimer.StartTimeRefill();
			} else {
				SetSkinExpireTime(NewValue, true);
			}

		PlayerPrefsX.SetBool("DontSendTimeleftEvent", false);
		PlayerPrefs.Save();
	}

    public static bool IsPlayingMainSkin
    {
        get
        {
            // True when the main skin is the one GameController is playing, compared by ID.
            return Instance.MainSkinPrefab && (Instance.MainSkinPrefab.ID == GameController.Instance.player.ID);
        }
    }

    public static bool IsPlayingMainSkinLoop
    {
        get
        {
            return IsPlayingMainSkin && !(Instance.NeedsPickUpNewMainSkin);
        }
    }   
    
    public static bool IsPlayingMainSkinLevel
    {
        get
        {
			// Compares LevelPath, so a different skin on the same level also counts.
			return Instance.MainSkinPrefab && Instance.MainSkinPrefab.LevelPath == GameController.Instance.player.LevelPath;
        }
    }   
    

	#region SNTP

	/// <summary>
	/// Sends a 48-byte UDP request to the first resolved address and reads the seconds and fraction
	/// at offset 40. It tries up to 3 times with a 1000 ms receive timeout and a 100 ms sleep
	/// between attempts, then falls back to local UtcNow. It blocks the calling thread.
	/// </summary>
	public static DateTime NtpTime() {
		// using one server, but wit maximum 3 times
		for(int i = 0; i < 3; i++) {
			try {
				byte[] ntpData = new byte[48]; 
				ntpData[0] = 0x1B;

				var addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;  
				var ipEndPoint = new IPEndPoint(addresses[0], 123);        
				using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp); 

				socket.Connect(ipEndPoint);
				socket.ReceiveTimeout = 1000;
				socket.Send(ntpData);
				socket.Receive(ntpData);
				socket.Close();

				ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
				ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

				//MS Since 1900:
				ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
				double seconds = milliseconds / 1000.0;

				return (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(seconds);
			}
			catch (Exception e) {
				Debug.Log("Could not get NTP time");	
				Debug.Log(e);
				Thread.Sleep(100);
			}
		}

		return DateTime.UtcNow;
	}

	public void OnNTPTimeRecieved(byte[] ntpData) {
		//Offset to get to the "Transmit Timestamp" field (time at which the reply 
		//departed the server for the client, in 64-bit timestamp format."
	
		//Get the seconds part
		ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | (ulong)ntpData[43];
		
		//Get the seconds fraction
		ulong fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | (ulong)ntpData[47];

		//MS Since 1900:
		ulong milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
        double seconds = milliseconds / 1000.0;

		// For example, a server 5 s ahead of the device gives a correction of +5 s, which NowTime
		// then adds.
		timeCorrection = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(seconds) - DateTime.UtcNow;
	}

	#endregion

	void OnApplicationFocus (bool hasFocus) {
		// Repeated notifications with the same focus state are ignored, so pause and focus
		// callbacks for one transition act once.
		if(appHasFocus == hasFocus) {
			return;
		}

		appHasFocus = hasFocus;
		// Regaining focus resynchronises the clock and sends a TIME_LEFT event if one is still
		// owed.
		if(hasFocus) {
			CorrectDate();

			// send timeleft event (with current skin) on focus
			if((MainSkinPrefab) && IsSkinExpired && !PlayerPrefsX.GetBool("DontSendTimeleftEvent")) {	
				AnalyticsController.LogEvent(AnalyticsEvents.TIME_LEFT, new Dictionary<string, string>() { 
					{AnalyticsParams.SKIN_NAME, MainSkinPrefab ? MainSkinPrefab.name : string.Empty},            
				});
				PlayerPrefsX.SetBool("DontSendTimeleftEvent", true);
				PlayerPrefs.Save();
			}

		} else {
		}
		
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Pausing is treated as losing focus, so resuming follows the same path.
		OnApplicationFocus(!pauseStatus);
	}

	public void ScheduleLocalNotification() {
	}

	public void PauseTimer() {

		if(isTimerPaused)
			return;

		isTimerPaused = true;
		// Update returns early while paused, and unpausing sets the expiry to now plus the stored
		// seconds, so the time spent paused is not charged. If nothing was left when paused,
		// unpausing sets nothing.
		PauseSecondsLeft = TimeLeft.TotalSeconds;
	}

	public void UnpauseTimer() {

		if(! isTimerPaused)
			return;
		
		isTimerPaused = false;
		
		if(PauseSecondsLeft > 0) {
			SetSkinExpireTime((int)PauseSecondsLeft);
		}
	}
	
	public void SetMaxSkinTime() {

		// Only acts with the offer enabled; it refills to the skin's full limit and refreshes the
		// title timer.
		if(MainSkinPrefab && SpecialOfferEnabled) {
			
			CurrentSkinAviableSeconds = MainSkinPrefab.ID == TutorialSkinID ? TutorialSkinAviableSeconds : SkinAviableSeconds;

			SetSkinExpireTime(CurrentSkinAviableSeconds, true);

			UIController.Instance.lbl_TitleTimer.UpdateLabel();
		}
	}

	public void OnSpecialOfferBought() {
		SpecialOfferEnabled = true;
		SetMaxSkinTime();

		// Rebuilds whichever menu screen has been initialised so the new offer state shows.
		if(UIController.Instance.uiMenu.IsMainInited) {
			UIController.Instance.uiMenu.InitMain();	
		} else {
			UIController.Instance.uiMenu.InitGameOver();
		}
		
	}

	void OnLevelWasLoaded(int level) {
		// Gives an expired timer ColdBootMinTime seconds once, on the first level load after a
		// launch that found it expired.
		if(addColdBootTime) {
			addColdBootTime = false;
			SetSkinExpireTime(ColdBootMinTime, true);
		}
	}
}
