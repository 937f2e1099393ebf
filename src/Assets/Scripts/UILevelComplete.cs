/*
 * Shows the level-complete screen for a newly won skin. Init labels and localizes the skin name,
 * replaces any earlier preview with a fresh spawned one, recolours the camera, hides the game
 * objects and starts the crystals panel. If unlocks are waiting, their animations play after 0.5
 * s, and the panel's completion callback moves to the collection 0.5 s later. Otherwise the move
 * happens after 2 s. Update pins the skin container to the center rect every frame, and Unload
 * reverses Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelComplete : MonoBehaviour {
	public Text lbl_skinname;
	public RectTransform center;
	public Transform skinContainer;

	[System.NonSerialized]
	public Player CurSkinView;

	private bool offsetFound = false;
	private Vector3 skinPosOffset;

	public Animator anim;
	public Color bgColor = Color.red;

	private Color prevCameraColor;

	public void Init(Player skin) {
		if (initialized)
			return;
		initialized = true;

		lbl_skinname.text = skin.Label;
		var loc = lbl_skinname.GetComponent<SmartLocalization.Editor.LocalizedText>();
		loc.ChangeKey("lbl_skin_" + skin.name, true);

		// Destroying the old preview keeps a second Init from leaving two skin views under the
		// container.
		if (CurSkinView)
			Destroy(CurSkinView.gameObject);

		
		CurSkinView = GameController.Instance.uiController.SpawnSkinForUI(skin, skinContainer.GetChild(0), true, false);
		CurSkinView.name = "Skin";


		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = bgColor;

		GameController.Instance.HideAllGameobjects();

		anim.enabled = true;
		anim.Play("UILevelCompleteScreen", 0, 0f);

		uiCrystals.Init(skin, false, () => {
			StartCoroutine(Timer.Start(0.5f, false, () => {
				goToCollection();
			}));
			
		});

		if (uiCrystals.WaitingUnlocks > 0)
		{
			StartCoroutine(Timer.Start(0.5f, false, () => {
				uiCrystals.PlayUnlockAnims();
			}));
		}
		else
		{
			StartCoroutine(Timer.Start(2f, false, () => {
				goToCollection();
			}));
		}
		
		
		SfxController.PlaySound(newskinClip);
	}

	private bool initialized = false;

	void goToCollection() {
		UIController.Instance.anim.Play("UILevelCompleteToCollection1");
	}

	void Update()
	{
		if (!offsetFound)
		{
			offsetFound = true;
			// The offset is taken once, on the first frame. Its x is zeroed so the container's x
			// follows the center exactly while y and z keep their starting gap. For example, local
			// (5,2,0) with center (1,1,0) gives offset (0,1,0).
			skinPosOffset = skinContainer.transform.localPosition - skinContainer.transform.parent.InverseTransformPoint(center.transform.position);
			skinPosOffset.x = 0f;
		}

		skinContainer.transform.localPosition = skinPosOffset + skinContainer.transform.parent.InverseTransformPoint(center.transform.position);
	}

	public UIPanelCrystals uiCrystals;

	public AudioClip newskinClip;

	public void Unload(bool full = false) {
		// A full unload destroys the preview even when the screen is not initialized.
		if (CurSkinView && full)
			Destroy(CurSkinView.gameObject);

		if (!initialized)
			return;
		initialized = false;

		Camera.main.backgroundColor = prevCameraColor;


		GameController.Instance.mainCamera.enabled = true;

		GameController.Instance.ShowGameobjects();

		anim.enabled = false;
	}
}
