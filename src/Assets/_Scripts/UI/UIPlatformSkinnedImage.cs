/*
 * At start, gives this object's Image the iOS sprite on the iPhone player and the Android sprite
 * on every other platform, including the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlatformSkinnedImage : MonoBehaviour 
{
	public Sprite AndroidSprite = null;
	public Sprite IosSprite = null;
	
	private void Start()
	{
		GetComponent<Image>().sprite = Application.platform == RuntimePlatform.IPhonePlayer ? IosSprite : AndroidSprite;
	}
}
