// Stand-in of Stan's Assets Android Native (billing, Google Play games, advertising id, local notifications, native dialogs, share intent, permissions): a local device, answering on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SA.Common.Pattern;

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						var go = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(go);
						instance = go.AddComponent<T>();
					}
				}
				return instance;
			}
		}

		// the native side answers on a later frame
		protected void Later(Action callback)
		{
			StartCoroutine(NextFrame(callback));
		}

		static IEnumerator NextFrame(Action callback)
		{
			yield return null;
			callback();
		}
	}
}

// The native side calls back the objects of the running engine only: after Engine.Reset (a new start, as each test makes)
// the handlers of the old scene's destroyed objects are left out, as a new process would not have them.
static class NativeCallbacks
{
	internal static void Raise(Action handlers)
	{
		foreach (var d in Live(handlers)) ((Action)d)();
	}

	internal static void Raise<T>(Action<T> handlers, T arg)
	{
		foreach (var d in Live(handlers)) ((Action<T>)d)(arg);
	}

	static List<Delegate> Live(Delegate handlers)
	{
		var live = new List<Delegate>();
		if (handlers != null)
			foreach (var d in handlers.GetInvocationList())
				if (!(d.Target is UnityEngine.Object o) || o != null) live.Add(d);
		return live;
	}
}

namespace SA.Common.Util
{
	public static class IdFactory
	{
		const string Key = "SA.Common.Util.IdFactory_Key";

		public static int NextId
		{
			get
			{
				int id = PlayerPrefs.GetInt(Key, 0) + 1;
				PlayerPrefs.SetInt(Key, id);
				return id;
			}
		}
	}
}

namespace AndroidNative
{
	internal class Placeholder
	{
	}
}

// ---------------- billing ----------------

public enum AN_InAppType
{
	CONSUMABLE,
	NON_CONSUMABLE
}

public enum GooglePurchaseState
{
	PURCHASED
}

public class GoogleProductTemplate
{
	public string SKU { get; set; }
	public string Title { get; set; }
	public AN_InAppType ProductType { get; set; }
	public string LocalizedPrice { get; set; }
}

public class GooglePurchaseTemplate
{
	public string SKU { get; private set; }
	public GooglePurchaseState State { get; private set; }

	public GooglePurchaseTemplate(string sku, GooglePurchaseState state)
	{
		SKU = sku;
		State = state;
	}
}

public class BillingResult
{
	public int Response { get; private set; }
	public string Message { get; private set; }
	public GooglePurchaseTemplate Purchase { get; private set; }

	public bool IsSuccess
	{
		get { return Response == 0; }
	}

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		Response = response;
		Message = message;
		Purchase = purchase;
	}
}

public class AndroidInventory
{
	public List<GoogleProductTemplate> Products { get; private set; }
	public List<GooglePurchaseTemplate> Purchases { get; private set; }

	public AndroidInventory()
	{
		Products = new List<GoogleProductTemplate>();
		Purchases = new List<GooglePurchaseTemplate>();
	}

	public bool IsProductPurchased(string sku)
	{
		return GetPurchase(sku) != null;
	}

	internal GooglePurchaseTemplate GetPurchase(string sku)
	{
		return Purchases.Find(p => p.SKU == sku && p.State == GooglePurchaseState.PURCHASED);
	}
}

public static class AndroidInAppPurchaseManager
{
	public static event Action<BillingResult> ActionBillingSetupFinished = delegate { };
	public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
	public static event Action<BillingResult> ActionProductPurchased = delegate { };
	public static event Action<BillingResult> ActionProductConsumed = delegate { };

	// set in the running engine: its client is gone after Engine.Reset (a new start), and the flag with it
	static AN_InAppClient nextPurchasePaid;

	public static AN_InAppClient Client
	{
		get { return AN_InAppClient.Instance; }
	}

	// for tests only: the next purchase is paid (every other purchase is answered unpaid)
	public static void TestMakeNextPurchaseSucceed()
	{
		nextPurchasePaid = Client;
	}

	internal static bool TakePayment()
	{
		bool paid = nextPurchasePaid;
		nextPurchasePaid = null;
		return paid;
	}

	internal static void SendBillingSetupFinished(BillingResult result) { NativeCallbacks.Raise(ActionBillingSetupFinished, result); }
	internal static void SendRetrieveProductsFinished(BillingResult result) { NativeCallbacks.Raise(ActionRetrieveProducsFinished, result); }
	internal static void SendProductPurchased(BillingResult result) { NativeCallbacks.Raise(ActionProductPurchased, result); }
	internal static void SendProductConsumed(BillingResult result) { NativeCallbacks.Raise(ActionProductConsumed, result); }
}

public class AN_InAppClient : Singleton<AN_InAppClient>
{
	// Google Play billing response codes
	const int OK = 0, BILLING_UNAVAILABLE = 3, ITEM_UNAVAILABLE = 4, ERROR = 6, ITEM_ALREADY_OWNED = 7, ITEM_NOT_OWNED = 8;

	readonly List<GoogleProductTemplate> added = new List<GoogleProductTemplate>();
	readonly AndroidInventory inventory = new AndroidInventory();
	bool connecting;

	public bool IsConnected { get; private set; }
	public bool IsProductRetrievingInProcess { get; private set; }

	public AndroidInventory Inventory
	{
		get { return inventory; }
	}

	public void AddProduct(GoogleProductTemplate product)
	{
		added.RemoveAll(p => p.SKU == product.SKU);
		added.Add(product);
	}

	public void Connect()
	{
		if (connecting) return;
		connecting = true;
		Later(() =>
		{
			connecting = false;
			IsConnected = true;
			AndroidInAppPurchaseManager.SendBillingSetupFinished(new BillingResult(OK, "Setup successful."));
		});
	}

	public void RetrieveProducDetails()
	{
		IsProductRetrievingInProcess = true;
		Later(() =>
		{
			IsProductRetrievingInProcess = false;
			if (!IsConnected)
			{
				AndroidInAppPurchaseManager.SendRetrieveProductsFinished(new BillingResult(BILLING_UNAVAILABLE, "Billing is not connected"));
				return;
			}
			inventory.Products.Clear();
			foreach (var p in added)
			{
				if (string.IsNullOrEmpty(p.SKU)) continue;
				// Prices are fixed here, one for consumables and one for every other product,
				// where the plugin gets each product's localized price from Google Play.
				p.LocalizedPrice = p.ProductType == AN_InAppType.CONSUMABLE ? "$0.99" : "$1.99";
				inventory.Products.Add(p);
			}
			AndroidInAppPurchaseManager.SendRetrieveProductsFinished(new BillingResult(OK, "Inventory refresh done."));
		});
	}

	public void Purchase(string sku)
	{
		// No Google Play purchase screen opens here; the result comes from Buy on the next frame,
		// and it is paid only after TestMakeNextPurchaseSucceed.
		Later(() => AndroidInAppPurchaseManager.SendProductPurchased(Buy(sku)));
	}

	BillingResult Buy(string sku)
	{
		if (!IsConnected) return new BillingResult(BILLING_UNAVAILABLE, "Billing is not connected");
		if (string.IsNullOrEmpty(sku) || !added.Exists(p => p.SKU == sku)) return new BillingResult(ITEM_UNAVAILABLE, "Item unavailable: " + sku);
		var owned = inventory.GetPurchase(sku);
		if (owned != null) return new BillingResult(ITEM_ALREADY_OWNED, "Item already owned", owned);
		if (!AndroidInAppPurchaseManager.TakePayment()) return new BillingResult(ERROR, "Payment not made: " + sku + " is unpaid");
		var purchase = new GooglePurchaseTemplate(sku, GooglePurchaseState.PURCHASED);
		inventory.Purchases.Add(purchase);
		return new BillingResult(OK, "Purchase successful.", purchase);
	}

	public void Consume(string sku)
	{
		Later(() =>
		{
			var owned = inventory.GetPurchase(sku);
			if (owned == null)
			{
				AndroidInAppPurchaseManager.SendProductConsumed(new BillingResult(ITEM_NOT_OWNED, "Item not owned: " + sku));
				return;
			}
			inventory.Purchases.Remove(owned);
			AndroidInAppPurchaseManager.SendProductConsumed(new BillingResult(OK, "Successful consume.", owned));
		});
	}
}

// ---------------- advertising id ----------------

public class GP_AdvertisingIdLoadResult
{
	public string id;
	public bool IsSucceeded { get; private set; }

	public GP_AdvertisingIdLoadResult(string id)
	{
		this.id = id;
		IsSucceeded = !string.IsNullOrEmpty(id);
	}
}

public class GooglePlayUtils : Singleton<GooglePlayUtils>
{
	/// <summary>
	/// The same fixed id is returned on every call, where the plugin reads the device's advertising
	/// id.
	/// </summary>
	public const string LocalAdvertisingId = "38400000-8cf0-11bd-b23e-10b96e40000d";

	public static Action<GP_AdvertisingIdLoadResult> ActionAdvertisingIdLoaded = delegate { };

	public void GetAdvertisingId()
	{
		Later(() =>
		{
			NativeCallbacks.Raise(ActionAdvertisingIdLoaded, new GP_AdvertisingIdLoadResult(LocalAdvertisingId));
		});
	}
}

// ---------------- Google Play games ----------------

public enum GP_ConnectionResultCode
{
	SUCCESS
}

public enum GP_GamesStatusCodes
{
	STATUS_OK
}

public enum GPBoardTimeSpan
{
	TIME_SPAN_DAILY,
	TIME_SPAN_ALL_TIME
}

public enum GPCollectionType
{
	GLOBAL
}

public class GooglePlayConnectionResult
{
	public GP_ConnectionResultCode code;

	public bool IsSuccess
	{
		get { return code == GP_ConnectionResultCode.SUCCESS; }
	}

	public GooglePlayConnectionResult(GP_ConnectionResultCode code)
	{
		this.code = code;
	}
}

public class GooglePlayResult
{
	public GP_GamesStatusCodes Response { get; private set; }

	public string Message
	{
		get { return Response.ToString(); }
	}

	public bool IsSucceeded
	{
		get { return Response == GP_GamesStatusCodes.STATUS_OK; }
	}

	public GooglePlayResult(GP_GamesStatusCodes response)
	{
		Response = response;
	}
}

public class GP_AchievementResult : GooglePlayResult
{
	public string achievementId;

	public GP_AchievementResult(string achievementId, GP_GamesStatusCodes response) : base(response)
	{
		this.achievementId = achievementId;
	}
}

public class GP_LeaderboardResult : GooglePlayResult
{
	public GPLeaderBoard Leaderboard { get; private set; }

	public GP_LeaderboardResult(GPLeaderBoard leaderboard, GP_GamesStatusCodes response) : base(response)
	{
		Leaderboard = leaderboard;
	}
}

public class GPScore
{
	public long LongScore { get; private set; }
	public DateTime Date { get; private set; }

	public GPScore(long score, DateTime date)
	{
		LongScore = score;
		Date = date;
	}
}

public class GPLeaderBoard
{
	readonly List<GPScore> scores = new List<GPScore>();

	public string Id { get; private set; }

	public GPLeaderBoard(string id)
	{
		Id = id;
	}

	internal void Submit(long score)
	{
		scores.Add(new GPScore(score, DateTime.Now));
	}

	// the player's best score in the span (daily: submitted today); one player, so GLOBAL is his
	public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
	{
		GPScore best = null;
		foreach (var s in scores)
		{
			if (timeSpan == GPBoardTimeSpan.TIME_SPAN_DAILY && s.Date.Date != DateTime.Now.Date) continue;
			if (best == null || s.LongScore > best.LongScore) best = s;
		}
		return best;
	}
}

public class GPAchievement
{
	public string Id { get; private set; }

	public GPAchievement(string id)
	{
		Id = id;
	}
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

	bool connecting;

	public bool IsConnected { get; private set; }

	public void Connect()
	{
		if (IsConnected || connecting) return;
		connecting = true;
		Later(() =>
		{
			connecting = false;
			// The connection succeeds on the next frame with no sign-in screen, unlike Google Play
			// games, which signs the player in.
			IsConnected = true;
			NativeCallbacks.Raise(ActionConnectionResultReceived, new GooglePlayConnectionResult(GP_ConnectionResultCode.SUCCESS));
		});
	}
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
	public static event Action<GP_AchievementResult> ActionAchievementUpdated = delegate { };
	public static event Action<GP_LeaderboardResult> ActionScoreSubmited = delegate { };
	public static event Action<GooglePlayResult> ActionAchievementsLoaded = delegate { };
	public static event Action<GooglePlayResult> ActionLeaderboardsLoaded = delegate { };

	readonly Dictionary<string, GPLeaderBoard> leaderboards = new Dictionary<string, GPLeaderBoard>();
	readonly List<GPAchievement> achievements = new List<GPAchievement>();

	public List<GPAchievement> Achievements
	{
		get { return achievements; }
	}

	public GPLeaderBoard GetLeaderBoard(string id)
	{
		GPLeaderBoard board;
		return id != null && leaderboards.TryGetValue(id, out board) ? board : null;
	}

	public void LoadAchievements()
	{
		// Nothing is fetched here and the lists stay as they are, where the plugin loads them from
		// Google Play games.
		Later(() => NativeCallbacks.Raise(ActionAchievementsLoaded, new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK)));
	}

	public void LoadLeaderBoards()
	{
		Later(() => NativeCallbacks.Raise(ActionLeaderboardsLoaded, new GooglePlayResult(GP_GamesStatusCodes.STATUS_OK)));
	}

	public void SubmitScore(string leaderboardId, long score)
	{
		var board = GetLeaderBoard(leaderboardId);
		if (board == null)
		{
			board = new GPLeaderBoard(leaderboardId);
			leaderboards[leaderboardId] = board;
		}
		board.Submit(score);
		Later(() => NativeCallbacks.Raise(ActionScoreSubmited, new GP_LeaderboardResult(board, GP_GamesStatusCodes.STATUS_OK)));
	}

	public void UnlockAchievement(string achievementName)
	{
		Unlock(achievementName);
	}

	public void UnlockAchievementById(string achievementId)
	{
		Unlock(achievementId);
	}

	void Unlock(string id)
	{
		if (!achievements.Exists(a => a.Id == id)) achievements.Add(new GPAchievement(id));
		Later(() => NativeCallbacks.Raise(ActionAchievementUpdated, new GP_AchievementResult(id, GP_GamesStatusCodes.STATUS_OK)));
	}

	public void ShowLeaderBoardsUI()
	{
		// what the screen shows, one log line (the start prints it)
		string shown = "Google Play leaderboards: " + leaderboards.Count;
		foreach (var board in leaderboards.Values)
		{
			var today = board.GetCurrentPlayerScore(GPBoardTimeSpan.TIME_SPAN_DAILY, GPCollectionType.GLOBAL);
			shown += "\n  " + board.Id + ": best today " + (today != null ? today.LongScore.ToString() : "-");
		}
		Debug.Log(shown);
	}

	public void ShowAchievementsUI()
	{
		Debug.Log("Google Play achievements unlocked: " + achievements.Count + string.Concat(achievements.Select(a => "\n  " + a.Id)));
	}
}

// ---------------- local notifications ----------------

public class LocalNotificationTemplate
{
	public int id;
	public string title;
	public string message;
	public DateTime fireDate;

	public LocalNotificationTemplate(int id, string title, string message, DateTime fireDate)
	{
		this.id = id;
		this.title = title;
		this.message = message;
		this.fireDate = fireDate;
	}
}

public class AndroidNotificationBuilder
{
	public int Id { get; private set; }
	public string Title { get; private set; }
	public string Message { get; private set; }
	public int Time { get; private set; }

	public AndroidNotificationBuilder(int id, string title, string message, int time)
	{
		Id = id;
		Title = title;
		Message = message;
		Time = time;
	}

	/// <summary>
	/// The argument is ignored here, as in ShowIfAppIsForeground below, where the plugin sets these
	/// options on the notification.
	/// </summary>
	public void SetRepeating(bool repeating)
	{
	}

	public void ShowIfAppIsForeground(bool show)
	{
	}
}

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
	readonly List<LocalNotificationTemplate> scheduled = new List<LocalNotificationTemplate>();

	public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
	{
		scheduled.RemoveAll(n => n.id == builder.Id);
		// The notification is only stored and logged; it never fires or shows, unlike an Android
		// local notification.
		var n = new LocalNotificationTemplate(builder.Id, builder.Title, builder.Message, DateTime.Now.AddSeconds(builder.Time));
		scheduled.Add(n);
		Debug.Log("Notification " + n.id + " scheduled at " + n.fireDate.ToString("u") + ": " + n.title + ": " + n.message);
		return n.id;
	}

	public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
	{
		var now = DateTime.Now;
		return scheduled.FindAll(n => includeAll || n.fireDate > now);
	}

	public void CancelLocalNotification(int id, bool clearFromPrefs)
	{
		scheduled.RemoveAll(n => n.id == id);
	}

	public void CancelAllLocalNotifications()
	{
		scheduled.Clear();
	}
}

// ---------------- native dialogs ----------------

public enum AndroidDialogResult
{
	PositiveClick,
	NegativeClick,
	RATED,
	REMIND,
	DECLINED
}

public enum AndroidDialogTheme
{
	ThemeDeviceDefaultDark
}

public abstract class BaseAndroidPopup
{
	public event Action<AndroidDialogResult> ActionComplete = delegate { };

	public string Title { get; protected set; }
	public string Message { get; protected set; }
	public string[] Buttons { get; protected set; }

	// the result for the host's answer, or null when the dialog has no such button
	internal abstract AndroidDialogResult? ResultOf(string answer);

	internal virtual void Complete(AndroidDialogResult result)
	{
		ActionComplete(result);
	}

	public override string ToString()
	{
		return GetType().Name + " \"" + Title + "\": " + Message + " [" + string.Join(" | ", Buttons) + "]";
	}
}

// the open native dialogs; the host answers the top one
public static class NativeDialogs
{
	static readonly List<BaseAndroidPopup> open = new List<BaseAndroidPopup>();
	// the dialogs show over the running engine: after Engine.Reset (a new start) none is open
	static GameObject overlay;

	public static BaseAndroidPopup Open
	{
		get
		{
			if (!overlay) open.Clear();
			return open.Count > 0 ? open[open.Count - 1] : null;
		}
	}

	internal static void Show(BaseAndroidPopup popup)
	{
		if (!overlay)
		{
			open.Clear();
			overlay = new GameObject("NativeDialogs");
			UnityEngine.Object.DontDestroyOnLoad(overlay);
		}
		// No dialog is drawn here; the host answers it through NativeDialogs.Answer, not a player
		// tapping a button.
		open.Add(popup);
		Debug.Log("Native dialog: " + popup);
	}

	// answer: positive | negative | neutral | rate | remind | decline; false when no dialog is open or it has no such button
	public static bool Answer(string answer)
	{
		var popup = Open;
		if (popup == null)
		{
			Debug.LogWarning("No native dialog is open");
			return false;
		}
		var result = popup.ResultOf((answer ?? string.Empty).Trim().ToLowerInvariant());
		if (result == null)
		{
			Debug.LogWarning("Native dialog " + popup + " has no answer " + answer);
			return false;
		}
		open.Remove(popup);
		Debug.Log("Native dialog answered " + result.Value + ": " + popup.Title);
		popup.Complete(result.Value);
		return true;
	}
}

public class AndroidMessage : BaseAndroidPopup
{
	public static AndroidMessage Create(string title, string message)
	{
		return Create(title, message, "Ok");
	}

	public static AndroidMessage Create(string title, string message, string ok)
	{
		var popup = new AndroidMessage { Title = title, Message = message, Buttons = new[] { ok } };
		NativeDialogs.Show(popup);
		return popup;
	}

	internal override AndroidDialogResult? ResultOf(string answer)
	{
		if (answer == "positive") return AndroidDialogResult.PositiveClick;
		return null;
	}
}

public class AndroidDialog : BaseAndroidPopup
{
	public static AndroidDialog Create(string title, string message, string yes, string no)
	{
		var popup = new AndroidDialog { Title = title, Message = message, Buttons = new[] { yes, no } };
		NativeDialogs.Show(popup);
		return popup;
	}

	internal override AndroidDialogResult? ResultOf(string answer)
	{
		if (answer == "positive") return AndroidDialogResult.PositiveClick;
		if (answer == "negative") return AndroidDialogResult.NegativeClick;
		return null;
	}
}

public class AndroidRateUsPopUp : BaseAndroidPopup
{
	public string Url { get; private set; }

	public static AndroidRateUsPopUp Create(string title, string message, string url)
	{
		var popup = new AndroidRateUsPopUp { Title = title, Message = message, Url = url, Buttons = new[] { "Rate", "Later", "No, thanks" } };
		NativeDialogs.Show(popup);
		return popup;
	}

	internal override AndroidDialogResult? ResultOf(string answer)
	{
		if (answer == "rate" || answer == "positive") return AndroidDialogResult.RATED;
		if (answer == "remind" || answer == "neutral") return AndroidDialogResult.REMIND;
		if (answer == "decline" || answer == "negative") return AndroidDialogResult.DECLINED;
		return null;
	}

	internal override void Complete(AndroidDialogResult result)
	{
		if (result == AndroidDialogResult.RATED) Application.OpenURL(Url);
		base.Complete(result);
	}
}

public static class AN_PoupsProxy
{
	public static void showMessage(string title, string message, AndroidDialogTheme theme)
	{
		// The theme is ignored here.
		AndroidMessage.Create(title, message);
	}
}

// ---------------- share intent ----------------

public static class AndroidSocialGate
{
	// writes the shared text and image under persistentDataPath/Share
	public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern = "")
	{
		// No Android share chooser opens here; the files stand in for what would be shared.
		string dir = Path.Combine(Application.persistentDataPath, "Share");
		Directory.CreateDirectory(dir);
		string name = "share_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
		File.WriteAllText(Path.Combine(dir, name + ".txt"), caption + "\n" + message + "\n" + packageNamePattern + "\n");
		if (texture != null) File.WriteAllBytes(Path.Combine(dir, name + ".png"), texture.EncodeToPNG());
		Debug.Log("Share intent \"" + caption + "\": " + message + " -> " + Path.Combine(dir, name));
	}
}

// ---------------- permissions ----------------

public enum AN_Permission
{
	WRITE_EXTERNAL_STORAGE
}

public enum AN_PermissionState
{
	PERMISSION_GRANTED
}

public class AN_GrantPermissionsResult
{
	public Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState { get; private set; }

	public AN_GrantPermissionsResult(Dictionary<AN_Permission, AN_PermissionState> states)
	{
		RequestedPermissionsState = states;
	}
}

public class PermissionsManager : Singleton<PermissionsManager>
{
	public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted = delegate { };

	// every permission is granted on this device
	public static bool IsPermissionGranted(AN_Permission permission)
	{
		return true;
	}

	public void RequestPermissions(params AN_Permission[] permissions)
	{
		var states = new Dictionary<AN_Permission, AN_PermissionState>();
		// Each requested permission is granted at once, with none of the system prompts Android
		// shows for runtime permissions.
		foreach (var p in permissions) states[p] = AN_PermissionState.PERMISSION_GRANTED;
		Later(() => NativeCallbacks.Raise(ActionPermissionsRequestCompleted, new AN_GrantPermissionsResult(states)));
	}
}
