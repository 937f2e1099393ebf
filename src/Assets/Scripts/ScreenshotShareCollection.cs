/*
 * Lays out every non-hidden player skin in a centred grid with total and unlocked counts, for a
 * collection screenshot; Unload destroys the spawned skins.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections.Generic;

public class ScreenshotShareCollection: ScreenshotShare {
	public int ColsCount;
	public float SkinGap=1f;
	public Text lbl_totalcount;
	public Text lbl_unlocked;
	public Transform Container;
	GameObject[] skins;
	public static string ShareLinkAndroid =  "https://app.example/collection";
	public Material LockedSkinMat;


	public override void Init(){
		base.Init ();
		lbl_totalcount.text = GameController.Instance.skinsController.playerPrefabs.Count.ToString ("D2");
		lbl_unlocked.text = (GameController.Instance.skinsController.playerPrefabs.Count - GameController.Instance.skinsController.LockedSkinsCount).ToString ("D2");
		var l = new List<Player>(GameController.Instance.skinsController.playerPrefabs);
		// Unlocked skins come first, since true compares greater than false and the operands are
		// reversed; ties fall back to ascending SortingOrder.
		l.Sort ((a,b)=>{
			if( a.IsUnlocked == b.IsUnlocked ){
				return a.SortingOrder.CompareTo(b.SortingOrder);
			}else{
				return b.IsUnlocked.CompareTo (a.IsUnlocked);
			}
		} );
		if (skins == null) {
			skins = new GameObject[l.Count];
		}
		GameController.Instance.LockedSkinMat = LockedSkinMat;
		var pos = new Vector3 (0, SkinGap, 0);
		int shown = 0;
		for (int i = 0; i < l.Count; i++) {
			if (l [i].IsHidden) {
				continue;
			}
			if (skins [i]) {
				Destroy (skins [i].gameObject);
			}
			// Every ColsCount shown skins, a new row starts one SkinGap lower and x is reset so
			// the row is centred: with ColsCount 3 and SkinGap 1, x runs -1, 0, 1 and the first
			// row sits at y 0.
			if (shown++ % ColsCount == 0) {
				pos.x = -(ColsCount-1) / 2f*SkinGap;
				pos.y+=-SkinGap;
			}
			skins [i]=UIController.Instance.SpawnSkinForUI (l[i], Container, false,false).gameObject;
			skins [i].transform.localPosition = pos;
			pos.x += SkinGap;
		}
	}

	public override void Unload(){
		base.Unload ();
		if (skins != null) {
			foreach (var skin in skins) {
				if (skin) {
					Destroy (skin.gameObject);
				}
			}
			skins = null;
		}
	}

	/// <summary>
	/// Uses this class's ShareLinkAndroid, which hides the base field of the same name.
	/// </summary>
	protected override string getShareText(){
		var text = LanguageManager.Instance.GetTextValue("share_collection_text") + " " + ScreenshotShare.hashtag + " ";
		text += ShareLinkAndroid;
		return text;
	}
}
