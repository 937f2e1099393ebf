/*
 * Captures a camera image and hands it to the Android share intent. TakeShot arms a flag, and the
 * next LateUpdate renders the camera into an offscreen texture. It then either calls the caller's
 * callback or starts FinishShare. FinishShare runs a coroutine on GameController that waits for
 * the static canBeFinished flag, builds text through the overridable getShareText, shares, and
 * calls Unload, which destroys the texture.
 */
using UnityEngine;
using System.Collections;
using System;
using SA.Common.Pattern;
using AndroidNative;
using SA.Common.Data;
using UnityEngine.UI;
using SmartLocalization;


public class ScreenshotShare: MonoBehaviour {

	static bool canBeFinished;

	public Camera photocamera;

	[NonSerialized]
	public Texture2D screenShot;

	[Space(5)]
	public int resWidth = 1024;
	public int resHeight = 3300;
	bool takeShot;
	System.Action screenshotreadyCallback;

	public static string ShareLinkIOS = "https://app.example/ios";
	public static string ShareLinkAndroid =  "https://app.example/android";
	public static string hashtag =  "#UpTheWall";

	public virtual void Init(){
		gameObject.SetActive (true);
	}

	public virtual void Unload(){
		gameObject.SetActive (false);
		Destroy (screenShot);
		screenShot = null;
	}
	public static string ScreenShotName(int width, int height) {
		return string.Format("{0}/screen_{1}x{2}_{3}.png", 
			Application.dataPath+"/../", 
			width, height, 
			System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	public static void CheckPermission(){
		if (!PermissionsManager.IsPermissionGranted(AN_Permission.WRITE_EXTERNAL_STORAGE)) {
			// The handler removes itself on completion, so each request gets one callback.
			PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
			PermissionsManager.Instance.RequestPermissions (AN_Permission.WRITE_EXTERNAL_STORAGE);
		} else {
			canBeFinished = true;
		}
	}

	static void HandleActionPermissionsRequestCompleted (AN_GrantPermissionsResult res)
	{
		Debug.Log ("HandleActionPermissionsRequestCompleted");
		PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;
		if (res.RequestedPermissionsState.ContainsKey (AN_Permission.WRITE_EXTERNAL_STORAGE)) {
			Debug.Log (res.RequestedPermissionsState [AN_Permission.WRITE_EXTERNAL_STORAGE]);
		} else {
			Debug.Log ("no key");
		}
		// Sets the flag whatever the permission result, so a waiting share goes ahead either way.
		canBeFinished = true;
	}

	public void TakeShot(System.Action _screenshotreadyCallback = null){
		screenshotreadyCallback = _screenshotreadyCallback;
		// Capture is deferred to LateUpdate, which Unity runs after every Update in the frame.
		takeShot = true;
		canBeFinished = true;
	}

	void LateUpdate()
	{
		if (takeShot) {
			takeShot = false;
			if (photocamera == null) {
				photocamera = Camera.main;
			}
			// RenderTexture
			RenderTexture rt = new RenderTexture (resWidth, resHeight, 24);
			RenderTexture defaultTexture = photocamera.targetTexture;
			// Redirects the camera into an offscreen texture of resWidth by resHeight. Its
			// previous target and the active render texture are restored afterwards, so other
			// rendering keeps its own targets.
			photocamera.targetTexture = rt;
			screenShot = new Texture2D (resWidth, resHeight, TextureFormat.RGB24, false);
			photocamera.Render ();
			var defaultRT = RenderTexture.active;
			RenderTexture.active = rt;
			// ReadPixels copies from the active render texture, so rt must be active here; Apply
			// uploads the copied pixels to the texture.
			screenShot.ReadPixels (new Rect (0f, 0f, resWidth, resHeight), 0, 0);
			screenShot.Apply ();
			photocamera.targetTexture = defaultTexture;
			RenderTexture.active = defaultRT;
			Destroy (rt);
			gameObject.SetActive (false);

			if (screenshotreadyCallback != null) {
				screenshotreadyCallback ();
			} else {
				FinishShare ();
			}
		}
	}

	protected virtual string getShareText(){
		var text = hashtag + " ";
		text += ShareLinkAndroid;
		return text;
	}

	public void FinishShare(){
		Debug.Log ("Finish share " + canBeFinished);
		// Runs on GameController because this object was deactivated after capture, and Unity does
		// not run coroutines on inactive objects.
		GameController.Instance.StartCoroutine (finishShare ());
	}

	IEnumerator finishShare(){
		while (!canBeFinished) {
			yield return null;
		}
		var text = getShareText();

		AndroidSocialGate.StartShareIntent ("Share",
			text,
			screenShot,
			string.Empty);
		
		Unload ();
	}
}
