/*
 * Runs the daily-mission-complete screen. Init swaps the camera background colour, hides the game
 * objects, starts the "Claim" animation and hides all three counter labels. ShowReward and
 * ShowCounters read the last shields and snails rewards from DailyMissionController to choose an
 * animator state and the labels to fill. GoBack undoes the screen and opens the shop. The
 * initialized flag pairs Init with Unload, so the saved camera colour is captured and restored
 * only once per showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDailyComplete : MonoBehaviour {
	public Animator anim;

	public Animator animReward;

	public Color bgColor = Color.red;

	public AudioClip newskinClip;

	[Space(5)]
	public Text lbl_shields;
	public Text lbl_snails;
	public Text lbl_single;

	private Color prevCameraColor;
	private bool initialized = false;

	public void Init() {
		if (initialized)
			return;

		initialized = true;

		// The colour is saved here so that Unload can restore it.
		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = bgColor;

		GameController.Instance.HideAllGameobjects();

		anim.enabled = true;
		anim.Play("Claim", 0, 0f);


		lbl_snails.gameObject.SetActive(false);
		lbl_shields.gameObject.SetActive(false);
		lbl_single.gameObject.SetActive(false);

		animReward.Play("Idle", 0, 0f);
	}


	public AudioClip sfxReward;

	public void ShowReward () {

		SfxController.PlaySound(sfxReward);

		// When both rewards are positive, "Both" is played and the single-reward branch below is
		// skipped.
		if (DailyMissionController.Instance.LastShieldsReward > 0 && DailyMissionController.Instance.LastSnailsReward > 0)
		{
			animReward.Play("Both");
			return;
		}

		// Any case without a positive shields reward plays "Snail", including when both rewards
		// are zero.
		if (DailyMissionController.Instance.LastShieldsReward > 0)
			animReward.Play("Shield");
		else
			animReward.Play("Snail");		
	}

	public void ShowCounters () {
		// One label is used when exactly one reward is positive: shields 3 and snails 0 shows "3"
		// on lbl_single. Every other case, including both zero, shows the two separate labels.
		if (DailyMissionController.Instance.LastShieldsReward > 0 && DailyMissionController.Instance.LastSnailsReward == 0) // only shields
		{
			lbl_single.gameObject.SetActive(true);
			lbl_single.text = DailyMissionController.Instance.LastShieldsReward.ToString();
		}
		else if (DailyMissionController.Instance.LastSnailsReward > 0 && DailyMissionController.Instance.LastShieldsReward == 0) // only snail
		{
			lbl_single.gameObject.SetActive(true);
			lbl_single.text = DailyMissionController.Instance.LastSnailsReward.ToString();
		}
		else
		{
			lbl_shields.gameObject.SetActive(true);
			lbl_shields.text = DailyMissionController.Instance.LastShieldsReward.ToString();
			lbl_snails.gameObject.SetActive(true);
			lbl_snails.text = DailyMissionController.Instance.LastSnailsReward.ToString();
		}
			
		UIController.Instance.anim.Play("UIDailyComplete",0,0f);	
		
	}
	public void GoBack () {
		UIController.Instance.anim.Play("UIScreenColorFade");

		// Unload runs before the object is deactivated so the camera colour and the hidden game
		// objects are restored first.
		Unload();
		gameObject.SetActive(false);
		UIController.Instance.uiShop.gameObject.SetActive(true);
		UIController.Instance.uiShop.Init();
		UIController.Instance.Screen = "SHOP";
	}

	/// <summary>
	/// full has no effect here. A second call returns early until Init runs again.
	/// </summary>
	public void Unload(bool full = false) {
		if (!initialized)
			return;
		initialized = false;

		Camera.main.backgroundColor = prevCameraColor;

		GameController.Instance.mainCamera.enabled = true;

		GameController.Instance.ShowGameobjects();

		anim.enabled = false;
	}	
}
