/*
 * Sends the player to the store page to rate the game, either directly or through a native Android
 * rate dialog, and records in PlayerPrefs whether the direct link was used. The static methods
 * read the store URL through the instance that the constructor registers.
 */
using UnityEngine;

public class RateTool : MonoBehaviour {

	private static RateTool _instance;
    
    public string IOSRateURL =  "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software";
    public string IOSRateURL7 = "itms-apps://itunes.apple.com/app/idAPP_ID";

    public string AndtoidRateUrl = "market://details?id=com.bundle.name";


	/// <summary>
	/// Saved immediately on set, so the flag persists even if the app is closed right after leaving
	/// for the store.
	/// </summary>
	public bool WasRateClicked {
		get {
			return PlayerPrefsX.GetBool("WasRateButtonClicked", false);
		}
		set {
			PlayerPrefsX.SetBool("WasRateButtonClicked", value);
			PlayerPrefs.Save();
		}
	}

	#region Service methods

	RateTool() {
		_instance = this;
	}


	public static RateTool Instance {
		get {
			return _instance;
		}
	}



	#endregion
	
	#region Application rate logic

	public static void RateAppPopup() {
		string title = "Like this game?";
		string message = "Please rate to support future updates!";

		AndroidRateUsPopUp rateDialog = AndroidRateUsPopUp.Create(title, message, RateTool.Instance.AndtoidRateUrl);
		rateDialog.ActionComplete += OnRatePopUpCloseAndroid;
	}


	/// <summary>
	/// Logs which button closed the dialog and echoes the result in a popup; WasRateClicked is not
	/// changed on this path.
	/// </summary>
	private static void OnRatePopUpCloseAndroid(AndroidDialogResult result) {
		switch (result) {
			case AndroidDialogResult.RATED: 
				Debug.Log("RATED button pressed");
				break;
			case AndroidDialogResult.REMIND: 
				Debug.Log("REMIND button pressed");
				break;
			case AndroidDialogResult.DECLINED: 
				Debug.Log("DECLINED button pressed");
				break;
		}

		AN_PoupsProxy.showMessage("Result", result.ToString() + " button pressed", default(AndroidDialogTheme));
	}



	public static void RateAppDirect() {

		
		string appUrl = RateTool.Instance.AndtoidRateUrl;

		Debug.Log("****** REDIRECTING TO RATE URL: " + appUrl);

		Application.OpenURL(appUrl);
		
        if (RateTool.Instance) {
            RateTool.Instance.WasRateClicked = true;
        }
    }
    #endregion
}
