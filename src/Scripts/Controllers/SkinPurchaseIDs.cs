/*
 * A serializable pair of store product IDs, printed as "android/ios".
 */
using System;

[Serializable]
public class SkinPurchaseIDs {
	public string AndroidPurchaseID = string.Empty;
	public string IOSPurchaseID = string.Empty;

	public override string ToString() {
		return AndroidPurchaseID + "/" + IOSPurchaseID;
	}
}
