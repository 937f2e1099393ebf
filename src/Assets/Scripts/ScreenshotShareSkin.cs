/*
 * Shows one skin with its localized name, difficulty rating and crystal panel, and shares text
 * built from that skin's label.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using SmartLocalization.Editor;

public class ScreenshotShareSkin: ScreenshotShare {
	public Transform Container;
	public Text lbl_skinname;
	public Text lbl_difficulty;
	public UIPanelCrystals cryPanel;
	Player skin;

	public static string ShareLinkAndroid =  "https://app.example/skin";

	/// <summary>
	/// Overloads rather than overrides the base Init; the previously spawned skin is destroyed
	/// before a new one is spawned into Container.
	/// </summary>
	public void Init(Player skinPrefab){
		base.Init ();
		lbl_skinname.text = skinPrefab.Label;
		var s = lbl_skinname.GetComponent<LocalizedText> ();
		s.ChangeKey ("lbl_skin_" + skinPrefab.name, true);
		lbl_difficulty.GetComponent<LocalizedText> ().ChangeKey ("lbl_rating_" + skinPrefab.Rating.ToString ().ToLower(), true);
		if (skin) {
			Destroy (skin.gameObject);
		}
		skin=UIController.Instance.SpawnSkinForUI (skinPrefab, Container, true, false);

		cryPanel.Init (skinPrefab, true, null);
	}

	public override void Unload(){
		base.Unload ();
		if (skin) {
			Destroy (skin.gameObject);
		}
	}

	protected override string getShareText(){
		// Reads the label of the spawned copy, so Init must have run first.
		var text = skin.Label + "! " + ScreenshotShare.hashtag + " ";
		text += ShareLinkAndroid;
		return text;
	}
}
