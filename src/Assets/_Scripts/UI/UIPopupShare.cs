/*
 * Shows a share preview texture in a RawImage, cropped to fit the image's proportions. OnShare
 * finishes sharing through the collection screen's share object and then closes. Closing clears
 * the texture, unloads the share data and shows the collection's share button again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupShare : UIPopup
{
    public RawImage img_share_preview_raw;

    public void Show(Texture2D sprShare, System.Action onClose = null)
    {
        Show(onClose);

        RectTransform imgRt = img_share_preview_raw.GetComponent<RectTransform>();
        // Ratio of the texture's aspect to the frame's aspect. For example, a 1080x1920 texture
        // (0.5625) in a 540x540 frame (1) gives 0.5625.
        float scKoeff = ((float)sprShare.width / sprShare.height) / (imgRt.sizeDelta.x / imgRt.sizeDelta.y);

        img_share_preview_raw.texture = sprShare;
        // The visible window starts at 0.2 of the texture height and spans scKoeff of it. In the
        // example above, that shows rows from 20% to 76.25%.
        img_share_preview_raw.uvRect = new Rect(0, 0.2f, 1, scKoeff);
    }
	
    public override void OnClose()
	{
        base.OnClose();
        img_share_preview_raw.texture = null;
        UIController.Instance.uiCollection.share.Unload();
        UIController.Instance.uiCollection.btn_share.gameObject.SetActive(true);
    }

    public void OnShare()
	{
        UIController.Instance.uiCollection.share.FinishShare();
        OnClose();
    }
}
