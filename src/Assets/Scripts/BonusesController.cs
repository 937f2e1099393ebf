/*
 * Tracks the player's snail and shield bonus counts, persists them in PlayerPrefs and drives their
 * in-game effects. A button click only arms or disarms a bonus. OnGameStarted then consumes each
 * armed bonus through UseShield or UseSnail, which decrement the count, attach cached effect
 * objects to the player and set the per-run flags. OnShieldCrashed, OnDeath and OnGameReset switch
 * those same cached objects on and off. Listeners of OnBonusesQuantityChanged are told whenever a
 * count changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusesController : MonoBehaviour
{
	public delegate void OnBonusesQuantityChangedDelegate();

	/// <summary>
	/// Assigned in the constructor, so Instance returns the most recently constructed controller.
	/// </summary>
	static BonusesController _instance;
	int _snailsCount;
	int _shieldsCount;

	[Space(5)]
	public GameObject ShieldPrefab;
	public GameObject ShieldDeathPrefab;
	public GameObject ShieldPulsePrefab;
	public Canvas uiShieldCountdown;
	public RectTransform rootCanvas;

	[Space(5)]
	public GameObject SnailPrefab;
	public GameObject SnailPrefabBig;
	public GameObject SnailDeathPrefab;
	public GameObject SnailDeathPrefabBig;

	[Space(10)]
	public AudioSource audioSrc;
	public AudioClip sfxShieldActivated;
	public AudioClip sfxSnailActivated;
	public AudioClip sfxShieldCrash; // Sound
	public AudioClip sfxShieldDeath; // Sound

	[Space(20)]
	public float SnailTimescale = 0.85f;
	public float ShieldDuration = 2f;

	public static OnBonusesQuantityChangedDelegate OnBonusesQuantityChanged;

	GameObject spawnedShield;
	GameObject spawnedShieldDeath;
	GameObject spawnedShieldPulsing;
	GameObject spawnedSnail;
	GameObject spawnedSnailDeath;

	bool isSnailSpawnedBig;

	/// <summary>
	/// Armed state chosen by the player before a run; it is read by OnGameStarted and passed to the
	/// UI buttons.
	/// </summary>
	bool activateShield;
	bool activateSnail;
	/// <summary>
	/// Per-run results exposed through the WasShieldUsed, WasShieldCrashed and WasSnailUsed
	/// properties; cleared only by OnGameReset.
	/// </summary>
	bool wasShieldUsed;
	bool wasShieldCrashed;
	bool wasSnailUsed;

	/// <summary>
	/// Guards OnShieldCrashed against running twice for one shield; cleared by
	/// ResetBonusesActivation, which UseShield calls.
	/// </summary>
	bool shieldCrashed;
	Coroutine crashCoroutine;

	public BonusesController()
	{
		_instance = this;
	}

	public static string PREFS_SNAIL_COUNT = "prefs_bonus_snail_count";
	public static string PREFS_SHIELD_COUNT = "prefs_bonus_shield_count";

	public static BonusesController Instance { get { return _instance; } }

	/// <summary>
	/// The setter writes the value to PlayerPrefs without calling Save and then raises
	/// OnBonusesQuantityChanged.
	/// </summary>
	public int Snails
	{
		get
		{
			return _snailsCount;
		}
		set
		{
			_snailsCount = value;
			PlayerPrefs.SetInt(PREFS_SNAIL_COUNT, _snailsCount);
			if (OnBonusesQuantityChanged != null)
				OnBonusesQuantityChanged();
		}
	}

	public int Shields
	{
		get
		{
			return _shieldsCount;
		}
		set
		{
			_shieldsCount = value;
			PlayerPrefs.SetInt(PREFS_SHIELD_COUNT, _shieldsCount);
			if (OnBonusesQuantityChanged != null)
				OnBonusesQuantityChanged();
		}
	}

	// Public methods

	public void Init()
	{
		// Reads the fields directly so that loading does not write the values straight back to
		// PlayerPrefs; the event is raised once afterwards.
		_snailsCount = PlayerPrefs.GetInt(PREFS_SNAIL_COUNT, 0);
		_shieldsCount = PlayerPrefs.GetInt(PREFS_SHIELD_COUNT, 0);

		if (!GameController.Instance.DEV_MODE)
        {
			Player.DevShieldActivated = false;
		}

		if (OnBonusesQuantityChanged != null)
			OnBonusesQuantityChanged();

		UIController.Instance.UpdateBonusesBtns(activateSnail, activateShield);
	}

	/// <summary>
	/// Adds to the stored count, saves PlayerPrefs at once and logs the amount, the new total and
	/// the source; count is not range-checked.
	/// </summary>
	public void AddSnail(int count, BonusesSource src)
    {
		_snailsCount += count;
		PlayerPrefs.SetInt(PREFS_SNAIL_COUNT, _snailsCount);
		PlayerPrefs.Save();
		if (OnBonusesQuantityChanged != null)
			OnBonusesQuantityChanged();

		AnalyticsController.LogEvent("AddSnail", new Dictionary<string, string>()
		{
			{ "Count", count.ToString() },
			{ "Total", _snailsCount.ToString() },
			{ "Src", src.ToString() }
		});
	}

	public void AddShield(int count, BonusesSource src)
	{
		_shieldsCount += count;
		PlayerPrefs.SetInt(PREFS_SHIELD_COUNT, _shieldsCount);
		PlayerPrefs.Save();
		if (OnBonusesQuantityChanged != null)
			OnBonusesQuantityChanged();

		AnalyticsController.LogEvent("AddShield", new Dictionary<string, string>()
		{
			{ "Count", count.ToString() },
			{ "Total", _shieldsCount.ToString() },
			{ "Src", src.ToString() }
		});
	}

	public enum BonusesSource
    {
		Other = 0,
		Daily,
		VideoAds,
		Purchase
    }

	/// <summary>
	/// Spends one snail and slows game time to SnailTimescale; with fewer than one snail it does
	/// nothing, and the time scale stays unchanged.
	/// </summary>
	public void UseSnail()
	{
		if (_snailsCount < 1)
			return;

		_snailsCount--;
		PlayerPrefs.SetInt(PREFS_SNAIL_COUNT, _snailsCount);
		PlayerPrefs.Save();

		TimeScaleController.Instance.SetIngameTimescale(SnailTimescale);

		if(OnBonusesQuantityChanged!=null)
			OnBonusesQuantityChanged();

		activateSnail = false;
		UIController.Instance.UpdateBonusesBtns(activateSnail, activateShield);

		// check spawned snail for big
		bool isBigSnail = GameController.Instance.player.SkinsViewScale < 0.9;
		// Cached snail objects of the other size are destroyed so the checks below instantiate the
		// matching prefab.
		if(isSnailSpawnedBig != isBigSnail)
        {
			Destroy(spawnedSnail);
			Destroy(spawnedSnailDeath);
			spawnedSnail = null;
			spawnedSnailDeath = null;
		}

		if(!spawnedSnail) spawnedSnail = Instantiate(isBigSnail ? SnailPrefabBig : SnailPrefab);
		if (!spawnedSnailDeath) spawnedSnailDeath = Instantiate(isBigSnail ? SnailDeathPrefabBig : SnailDeathPrefab);
		isSnailSpawnedBig = isBigSnail;

		spawnedSnail.transform.SetParent(GameController.Instance.player.transform);
		spawnedSnailDeath.transform.SetParent(GameController.Instance.player.transform);

		// Each instance takes the local offset that is set on its source prefab.
		spawnedSnail.transform.localPosition = isBigSnail ? SnailPrefabBig.transform.localPosition : SnailPrefab.transform.localPosition;
		spawnedSnailDeath.transform.localPosition = isBigSnail ? SnailDeathPrefabBig.transform.localPosition : SnailDeathPrefab.transform.localPosition;

		spawnedSnail.gameObject.SetActive(true);
		spawnedSnailDeath.gameObject.SetActive(false);

		wasSnailUsed = true;
	}

	/// <summary>
	/// With no shields this opens the shop instead of arming; arming only toggles a flag and
	/// consumes nothing.
	/// </summary>
	public void UseShieldClick()
	{
		if (_shieldsCount < 1)
		{
			UIController.Instance.OnShopClick();
			return;
		}

		activateShield = !activateShield;

		AnalyticsController.LogEvent("Btn_shield", new Dictionary<string, string>()
		{
			{ "Action", (activateShield ? "On" : "Off") },
			{ "CurrentCount", Shields.ToString()  }
		});


		UIController.Instance.UpdateBonusesBtns(activateSnail, activateShield);

		if (activateShield) 
			SfxController.PlaySound(sfxShieldActivated, audioSrc);
	}

	public void UseSnailClick()
	{
		if (_snailsCount < 1)
		{
			UIController.Instance.OnShopClick();
			return;
		}

		activateSnail = !activateSnail;
		UIController.Instance.UpdateBonusesBtns(activateSnail, activateShield);

		if (activateSnail) 
			SfxController.PlaySound(sfxSnailActivated, audioSrc);

		AnalyticsController.LogEvent("Btn_snail", new Dictionary<string, string>()
		{
			{ "Action", (activateSnail ? "On" : "Off") },
			{ "CurrentCount", Snails.ToString()  }
		});
	}

	public bool WasShieldUsed { get { return wasShieldUsed; } }
	public bool WasShieldCrashed { get { return wasShieldCrashed; } }
	public bool WasSnailUsed { get { return wasSnailUsed; } }

	/// <summary>
	/// Spends one shield and sets the player's ShieldActivated flag. The effect objects are
	/// attached under a ShieldContainer child at the player's skin visual offset, and the container
	/// is created on first use.
	/// </summary>
	public void UseShield()
	{
		if (_shieldsCount < 1)
			return;

		_shieldsCount--;
		PlayerPrefs.SetInt(PREFS_SHIELD_COUNT, _shieldsCount);
		PlayerPrefs.Save();

		GameController.Instance.player.ShieldActivated = true;

		var container = GameController.Instance.player.transform.Find("ShieldContainer");
		if(container == null)
        {
			container = new GameObject("ShieldContainer").transform;
			container.SetParent(GameController.Instance.player.transform);
			container.localPosition = GameController.Instance.player.SkinsViewVisualOffset;
		}

		// The effect objects are created once and reused on later runs; only their active state
		// and parent change.
		if(!spawnedShield)
			spawnedShield = GameObject.Instantiate(ShieldPrefab);
		if(!spawnedShieldDeath)
			spawnedShieldDeath = GameObject.Instantiate(ShieldDeathPrefab);
		if (!spawnedShieldPulsing)
			spawnedShieldPulsing = GameObject.Instantiate(ShieldPulsePrefab);

		spawnedShieldDeath.gameObject.SetActive(false);
		spawnedShieldPulsing.gameObject.SetActive(false);
		spawnedShield.gameObject.SetActive(true);

		spawnedShield.transform.SetParent(container);
		spawnedShieldDeath.transform.SetParent(container);
		spawnedShieldPulsing.transform.SetParent(container);
		spawnedShield.transform.localPosition = Vector3.zero;
		spawnedShieldDeath.transform.localPosition = Vector3.zero;
		spawnedShieldPulsing.transform.localPosition = Vector3.zero;

		if(OnBonusesQuantityChanged!=null)
			OnBonusesQuantityChanged();

		// Disarms the shield button and clears shieldCrashed so this new shield can crash once.
		ResetBonusesActivation();

		wasShieldUsed = true;
	}

	public void ResetBonusesActivation()
	{
		activateShield = false;
		shieldCrashed = false;

		UIController.Instance.UpdateBonusesBtns(activateSnail, activateShield);
	}

	/// <summary>
	/// Restores normal time scale and hides every bonus effect. It also stops a pending crash timer
	/// so its callback cannot fire in the next run.
	/// </summary>
	public void OnGameReset()
	{
		wasShieldUsed = false;
		wasSnailUsed = false;
		wasShieldCrashed = false;

		TimeScaleController.Instance.SetIngameTimescale(1f);
		// Passing false resets the player's shield flag right away, with no pulse effect.
		turnShieldOff(false);

		if (spawnedSnail) spawnedSnail.gameObject.SetActive(false);
		if (spawnedShieldDeath) spawnedShieldDeath.gameObject.SetActive(false);
		if (spawnedShieldPulsing) spawnedShieldPulsing.gameObject.SetActive(false);

		if (crashCoroutine != null) StopCoroutine(crashCoroutine);
		uiShieldCountdown.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shield is consumed before snail; a bonus that is not armed is left untouched.
	/// </summary>
	public void OnGameStarted()
	{
		if (activateShield)
		{
			UseShield();
		}
		if (activateSnail)
		{
			UseSnail();
		}
	}

	/// <summary>
	/// The player stays shielded while the countdown runs, because turnShieldOff(true) does not
	/// clear ShieldActivated. Only the timer callback clears it after ShieldDuration seconds.
	/// </summary>
	public void OnShieldCrashed()
	{
		if (shieldCrashed)
			return;

		shieldCrashed = true;
		Handheld.Vibrate();

		uiShieldCountdown.gameObject.SetActive(true);

		wasShieldCrashed = true;

		// When the timer ends, the shield flag returns to the dev override and the death effect
		// replaces the pulse.
		crashCoroutine = StartCoroutine(Timer.Start(ShieldDuration, false, () =>
		{
			GameController.Instance.player.ShieldActivated = Player.DevShieldActivated;
			spawnedShieldDeath.gameObject.SetActive(true);
			spawnedShieldPulsing.gameObject.SetActive(false);
			SfxController.PlaySound(sfxShieldDeath, audioSrc);
		}));

		turnShieldOff(true);
		SfxController.PlaySound(sfxShieldCrash, audioSrc);
	}

	/// <summary>
	/// Acts only while the main shield object is active. withEffect true swaps it for the pulse and
	/// keeps the player's flag; false clears the flag and hides the pulse.
	/// </summary>
	void turnShieldOff (bool withEffect=true)
    {
		// turn off effect if died
		if (spawnedShield && spawnedShield.activeSelf)
		{
			if (!withEffect)
			{
				GameController.Instance.player.ShieldActivated = Player.DevShieldActivated;
			}
			spawnedShield.gameObject.SetActive(false);
			if (spawnedShieldDeath)
			{
				spawnedShieldDeath.gameObject.SetActive(false);
			}
			if (spawnedShieldPulsing)
			{
				if (withEffect)
				{
					spawnedShieldPulsing.gameObject.SetActive(true);
				}
				else
				{
					spawnedShieldPulsing.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// The shield death sound and effect play only if the shield or its pulse was still visible at
	/// death.
	/// </summary>
	public void OnDeath()
	{
		if (spawnedShieldDeath)
		{
			if ((spawnedShield && spawnedShield.activeInHierarchy) ||
			(spawnedShieldPulsing && spawnedShieldPulsing.activeInHierarchy))
			{
				SfxController.PlaySound(sfxShieldDeath, audioSrc);
				spawnedShieldDeath.gameObject.SetActive(true);
			}
		}

		// turn off effect if died
		if (spawnedShield)
			spawnedShield.gameObject.SetActive(false);
		if (spawnedShieldPulsing)
			spawnedShieldPulsing.gameObject.SetActive(false);

		if (spawnedSnail) spawnedSnail.gameObject.SetActive(false);

		uiShieldCountdown.gameObject.SetActive(false);
	}

	/// <summary>
	/// While the countdown canvas is shown, it faces the camera and follows a point 0.6 units up
	/// the player's local Y axis.
	/// </summary>
	private void Update()
	{
		if (!uiShieldCountdown.gameObject.activeInHierarchy)
			return;

		uiShieldCountdown.transform.rotation = Camera.main.transform.rotation;
		Vector3 worldPos = GameController.Instance.player.transform.TransformPoint(new Vector3(0, .6f, 0));
		uiShieldCountdown.transform.position = worldPos;
	}
}
