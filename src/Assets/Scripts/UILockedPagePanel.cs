/*
 * Shows a locked collection page with the player's collected crystal count and the count needed to
 * unlock it. A dev-only action can unlock the next page.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILockedPagePanel : MonoBehaviour {
	public Text lbl_crystalsCurrent;
	public Text lbl_crystalsTotal;

	private int pageIndex;

	public void Init(int _pageIndex) {
		pageIndex = _pageIndex;

		lbl_crystalsCurrent.text = GameController.Instance.skinsController.CollectedCrystalsCount.ToString();
		// The clamp keeps the lookup in range: with 3 entries, page 5 reads index 2.
		int lastUnlocked = Mathf.Clamp(_pageIndex, 0, GameController.Instance.skinsController.PageUnlockCrystalsCount.Length - 1);
		lbl_crystalsTotal.text = GameController.Instance.skinsController.PageUnlockCrystalsCount[lastUnlocked].ToString();
	}

	public void DevUnlock () {
		if (!GameController.Instance.DEV_MODE)
			return;

		GameController.Instance.skinsController.devUnlockPage(pageIndex + 1);

		// In DEV_MODE, page pageIndex + 1 is unlocked while pageIndex is stored as the last
		// unlocked index.
		SkinsManager.LastUnlockedPageIndex = pageIndex;

		UIController.Instance.uiCollection.PageUnlock();
	}
}
