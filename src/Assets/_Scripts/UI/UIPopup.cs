/*
 * Base behaviour for popups. Show activates the popup, stores the close callback and records the
 * popup as LastOpenedPopup. OnClose deactivates it, runs the callback and clears that record if it
 * still points here. When SwitchCanvasToOverlay is set, enabling switches the shared UI canvas to
 * screen-space overlay and disabling returns it to screen-space camera. Escape closes the popup.
 */
using UnityEngine;

public class UIPopup : MonoBehaviour 
{
    /// <summary>
    /// Only one popup is tracked. Closing an earlier popup leaves a later one recorded, because the
    /// record is cleared only when it points at the closing popup.
    /// </summary>
    public static UIPopup LastOpenedPopup = null;
	
	protected System.Action closeCallback;
    public bool SwitchCanvasToOverlay = true;

    protected virtual void OnEnable()
    {
        if (SwitchCanvasToOverlay)
        {
            UIController.Instance.UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }
    }

    protected virtual void OnDisable()
    {
        if (SwitchCanvasToOverlay)
        {
            UIController.Instance.UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        }
    }

    public virtual void OnClose() 
	{
		// Deactivating first triggers OnDisable, so the canvas mode is restored before the
		// callback runs.
		gameObject.SetActive(false);
		
		if(closeCallback != null)
			closeCallback();

		if (LastOpenedPopup == this)
			LastOpenedPopup = null;
	}
	public virtual void Show(System.Action onClose = null)
    {
        gameObject.SetActive(true);
        closeCallback = onClose;
        LastOpenedPopup = this;
    }

    protected virtual void Update()
    {
        if (!gameObject.activeInHierarchy)   return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClose();
        }
    }
}
