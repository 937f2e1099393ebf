// Stand-in of the Supersonic mediation plugin (rewarded video, interstitials): a local ad that plays over the next frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicError
{
	readonly int code;
	readonly string description;

	public SupersonicError(int code, string description)
	{
		this.code = code;
		this.description = description;
	}

	public int getCode()
	{
		return code;
	}

	public string getDescription()
	{
		return description;
	}

	public override string ToString()
	{
		return code + " : " + description;
	}
}

public class SupersonicPlacement
{
	readonly int rewardAmount;

	public SupersonicPlacement(int rewardAmount)
	{
		this.rewardAmount = rewardAmount;
	}

	public int getRewardAmount()
	{
		return rewardAmount;
	}
}

public class Supersonic
{
	// setting: no rewarded video to show (environment ADS_NO_VIDEO=1, or a test sets it)
	public static bool NoVideo = Environment.GetEnvironmentVariable("ADS_NO_VIDEO") == "1";

	// the placements configured on the mediation dashboard
	public static readonly Dictionary<string, SupersonicPlacement> Placements = new Dictionary<string, SupersonicPlacement>
	{
		{ "DefaultRewardedVideo", new SupersonicPlacement(3) }
	};

	static Supersonic agent;
	// set in the running engine: its runner is gone after Engine.Reset (a new start), and the flag with it
	static SupersonicEvents closeNextVideoEarly;

	bool started, videoInitialized, interstitialInitialized, interstitialReady;

	public static Supersonic Agent
	{
		get
		{
			if (agent == null) agent = new Supersonic();
			return agent;
		}
	}

	public void start()
	{
		started = true;
		SupersonicEvents.Runner();
	}

	/// <summary>
	/// This stub leaves the body empty, while the real plugin passes the pause on to the native
	/// SDK.
	/// </summary>
	public void onPause()
	{
	}

	public void onResume()
	{
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		if (!started)
		{
			SupersonicEvents.Later(1, () => SupersonicEvents.RewardedVideoInitFail(new SupersonicError(508, "Supersonic is not started")));
			return;
		}
		videoInitialized = true;
	}

	internal bool IsRewardedVideoInitialized
	{
		get { return videoInitialized; }
	}

	/// <summary>
	/// In the real SDK, availability depends on whether the native SDK has a video loaded. Here,
	/// any initialized agent has one unless NoVideo is set.
	/// </summary>
	public bool isRewardedVideoAvailable()
	{
		return videoInitialized && !NoVideo;
	}

	public SupersonicPlacement getPlacementInfo(string placementName)
	{
		SupersonicPlacement placement;
		return placementName != null && Placements.TryGetValue(placementName, out placement) ? placement : null;
	}

	// for tests: the user closes the next rewarded video before its end (opened and closed, not rewarded)
	public static void TestCloseNextVideoEarly()
	{
		closeNextVideoEarly = SupersonicEvents.Runner();
	}

	// opened, rewarded and closed on the next three frames
	public void showRewardedVideo()
	{
		if (!isRewardedVideoAvailable())
		{
			Debug.Log("Supersonic: no rewarded video to show");
			return;
		}
		var placement = getPlacementInfo("DefaultRewardedVideo");
		Debug.Log("Supersonic: rewarded video shown");
		SupersonicEvents.Later(1, SupersonicEvents.RewardedVideoAdOpened);
		if (closeNextVideoEarly) closeNextVideoEarly = null;
		else SupersonicEvents.Later(2, () => SupersonicEvents.RewardedVideoAdRewarded(placement));
		SupersonicEvents.Later(3, SupersonicEvents.RewardedVideoAdClosed);
	}

	public void initInterstitial(string appKey, string userId)
	{
		if (!started)
		{
			SupersonicEvents.Later(1, () => SupersonicEvents.InterstitialInitFailed(new SupersonicError(508, "Supersonic is not started")));
			return;
		}
		interstitialInitialized = true;
		SupersonicEvents.Later(1, SupersonicEvents.InterstitialInitSuccess);
	}

	public void loadInterstitial()
	{
		if (!interstitialInitialized)
		{
			SupersonicEvents.Later(1, () => SupersonicEvents.InterstitialLoadFailed(new SupersonicError(508, "Interstitial is not initialized")));
			return;
		}
		SupersonicEvents.Later(1, () => interstitialReady = true);
	}

	public bool isInterstitialReady()
	{
		return interstitialReady;
	}

	// opened and closed on the next two frames
	public void showInterstitial()
	{
		if (!interstitialReady)
		{
			SupersonicEvents.Later(1, () => SupersonicEvents.InterstitialShowFailed(new SupersonicError(509, "No interstitial ready to show")));
			return;
		}
		interstitialReady = false;
		Debug.Log("Supersonic: interstitial shown");
		SupersonicEvents.Later(1, SupersonicEvents.InterstitialShowSuccess);
		SupersonicEvents.Later(2, SupersonicEvents.InterstitialClose);
	}
}

// the SDK's callback object: a hidden GameObject that raises the events on later frames
public class SupersonicEvents : MonoBehaviour
{
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent = delegate { };
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent = delegate { };
	public static event Action<bool> onVideoAvailabilityChangedEvent = delegate { };
	public static event Action onRewardedVideoAdClosedEvent = delegate { };
	public static event Action onRewardedVideoAdOpenedEvent = delegate { };
	public static event Action onInterstitialInitSuccessEvent = delegate { };
	public static event Action<SupersonicError> onInterstitialInitFailedEvent = delegate { };
	public static event Action<SupersonicError> onInterstitialLoadFailedEvent = delegate { };
	public static event Action onInterstitialShowSuccessEvent = delegate { };
	public static event Action<SupersonicError> onInterstitialShowFailedEvent = delegate { };
	public static event Action onInterstitialCloseEvent = delegate { };

	static SupersonicEvents runner;
	bool? reportedAvailability;

	internal static SupersonicEvents Runner()
	{
		if (runner == null)
		{
			var go = new GameObject("SupersonicEvents");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			runner = go.AddComponent<SupersonicEvents>();
		}
		return runner;
	}

	internal static void Later(int frames, Action callback)
	{
		Runner().StartCoroutine(AfterFrames(frames, callback));
	}

	static IEnumerator AfterFrames(int frames, Action callback)
	{
		for (int i = 0; i < frames; i++) yield return null;
		callback();
	}

	// once rewarded video is initialized, the SDK tells its availability and each change of it
	void Update()
	{
		if (!Supersonic.Agent.IsRewardedVideoInitialized) return;
		bool available = Supersonic.Agent.isRewardedVideoAvailable();
		if (reportedAvailability == available) return;
		reportedAvailability = available;
		NativeCallbacks.Raise(onVideoAvailabilityChangedEvent, available);
	}

	internal static void RewardedVideoInitFail(SupersonicError error) { NativeCallbacks.Raise(onRewardedVideoInitFailEvent, error); }
	internal static void RewardedVideoAdOpened() { NativeCallbacks.Raise(onRewardedVideoAdOpenedEvent); }
	internal static void RewardedVideoAdRewarded(SupersonicPlacement placement) { NativeCallbacks.Raise(onRewardedVideoAdRewardedEvent, placement); }
	internal static void RewardedVideoAdClosed() { NativeCallbacks.Raise(onRewardedVideoAdClosedEvent); }
	internal static void InterstitialInitSuccess() { NativeCallbacks.Raise(onInterstitialInitSuccessEvent); }
	internal static void InterstitialInitFailed(SupersonicError error) { NativeCallbacks.Raise(onInterstitialInitFailedEvent, error); }
	internal static void InterstitialLoadFailed(SupersonicError error) { NativeCallbacks.Raise(onInterstitialLoadFailedEvent, error); }
	internal static void InterstitialShowSuccess() { NativeCallbacks.Raise(onInterstitialShowSuccessEvent); }
	internal static void InterstitialShowFailed(SupersonicError error) { NativeCallbacks.Raise(onInterstitialShowFailedEvent, error); }
	internal static void InterstitialClose() { NativeCallbacks.Raise(onInterstitialCloseEvent); }
}
