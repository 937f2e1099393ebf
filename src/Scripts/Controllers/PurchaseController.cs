/*
 * Drives in-app purchases through the Android billing plugin. Buttons call the Buy methods, which
 * log an analytics event and either start a purchase or, when billing is not connected, remember
 * it as pending and connect. Init subscribes the purchase, setup and consume handlers, registers
 * every product with its consumable or non-consumable type, and connects. A successful setup
 * fetches product details, and that result caches localized prices in PlayerPrefs and replays
 * owned purchases. Consumable packs are consumed first and granted only when the consume callback
 * succeeds, while other products are granted as soon as the purchase result arrives, all through
 * UnlockProducts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PurchaseController : MonoBehaviour {

	/// <summary>
	/// When set, extra logs and Android message boxes report store responses and loaded products.
	/// </summary>
	public bool DebugMode;

	/// <summary>
	/// Each id set is matched only by its AndroidPurchaseID here, against SKUs returned by the
	/// billing client.
	/// </summary>
	public SkinPurchaseIDs purchaseNOADSids;
    public SkinPurchaseIDs purchaseSpecialOfferids;

    [Space(5)]
    public SkinPurchaseIDs purchaseSnailsids;
    public SkinPurchaseIDs purchaseShieldsids;

    [Space(5)]
    public SkinPurchaseIDs purchaseSnailsBIGids;
    public SkinPurchaseIDs purchaseShieldsBIGids;

    /// <summary>
    /// Set by the constructor, so Instance returns the most recently constructed controller.
    /// </summary>
    static PurchaseController _instance;


    /// <summary>
    /// Guards Init so the handlers are subscribed and the products registered only once, even if
    /// another object calls Init before Start does.
    /// </summary>
    private bool isInited = false;
    /// <summary>
    /// Set by BuyAndroid when a purchase is requested while billing is disconnected;
    /// OnBillingConnected buys PendingPurchaseID after a successful setup and clears the flag
    /// whatever the result.
    /// </summary>
    private bool IsPurchasePending;
    private string PendingPurchaseID;
	public static PurchaseController Instance{
		get {
			return _instance;
		}
	}

	public PurchaseController() {
		_instance = this;
	}
	
	#region Service functions


	// Use this for initialization
	void Start () {
		Init();
	}
	

	public void Init() {
		if (isInited) {
			return;
		}
		isInited = true;

		InitAndroid();
	}
	#endregion
	
	#region Buy-Restore logic
    public void BuyNOADS(){
        Debug.LogError("=========");
        BuyItem(purchaseNOADSids, "NOADS");
        // Replays every already owned purchase in the inventory, or only starts a connection when
        // billing is not connected.
        RestoreAndroid();
    }

    /// <summary>
    /// Amounts granted per purchase by UnlockProducts; the BIG pair below works the same way with
    /// 45 by default.
    /// </summary>
    public int SnailsForPurchase = 10;
    public int ShiedldsForPurchase = 10;
    public void BuySnails(){
        BuyItem(purchaseSnailsids, "Snails");
    }
    public void BuyShields(){
        BuyItem(purchaseShieldsids, "Shields");
    }

    public int SnailsBIGForPurchase = 45;
    public int ShiedldsBIGForPurchase = 45;
    public void BuySnailsBIG()
    {
        BuyItem(purchaseSnailsBIGids, "SnailsBig");
    }
    public void BuyShieldsBIG()
    {
        BuyItem(purchaseShieldsBIGids, "ShieldsBig");
    }

    public void BuySpecialOffer(){
        BuyItem(purchaseSpecialOfferids, "SPECIAL");
    }

    /// <summary>
    /// skinName only labels the analytics event; the product actually bought is chosen by
    /// purchaseIDs.
    /// </summary>
    public void BuyItem(SkinPurchaseIDs purchaseIDs, string skinName) {
		AnalyticsController.LogEvent(AnalyticsEvents.BUY_SKIN, new Dictionary<string, string> {
			{AnalyticsParams.SKIN_NAME, skinName},
			{AnalyticsParams.SCREEN, UIController.Instance.Screen},
		});
        BuyAndroid(purchaseIDs);
    }
    /// <summary>
    /// Grants the product whose SKU is productIdentifier. Every call first disables interstitials,
    /// so any granted product, consumables included, sets that flag. Pack and special-offer SKUs
    /// are checked first and return early, and the no-ads SKU returns with only the flag set. Any
    /// other SKU is looked up among the skin prefabs; restored is true when called from
    /// RestoreAndroid, so replayed skins do not open the level-complete screen.
    /// </summary>
    private void UnlockProducts(string productIdentifier, bool restored = false) {
        Debug.Log("Unlock product " + productIdentifier);
        Player unlockedSkin = null;
        AdsController.Instance.DisableInterstitials = true;
        if (productIdentifier == purchaseSnailsids.AndroidPurchaseID)
        {
			BonusesController.Instance.AddSnail(SnailsForPurchase, BonusesController.BonusesSource.Purchase);
			return;
        }
        if (productIdentifier == purchaseSnailsBIGids.AndroidPurchaseID)
        {
			BonusesController.Instance.AddSnail(SnailsBIGForPurchase, BonusesController.BonusesSource.Purchase);
            return;
        }

        if (productIdentifier == purchaseShieldsids.AndroidPurchaseID)
        {
			BonusesController.Instance.AddShield(ShiedldsForPurchase, BonusesController.BonusesSource.Purchase);
            return;
        }
        if (productIdentifier == purchaseShieldsBIGids.AndroidPurchaseID)
        {
			BonusesController.Instance.AddShield(ShiedldsBIGForPurchase, BonusesController.BonusesSource.Purchase);
            return;
        }
        if (productIdentifier == purchaseSpecialOfferids.AndroidPurchaseID)
        {
            GameSession.Instance.OnSpecialOfferBought();
            return;
        }
        if (productIdentifier == purchaseNOADSids.AndroidPurchaseID)
        {
            return;
        }

        // The first prefab whose Android id matches wins; when none matches, unlockedSkin stays
        // null and the analytics event records the missing SKU instead of a name.
        List<Player> list = GameController.Instance.skinsController.playerPrefabs;
        for (int i = 0; i < list.Count; i++) {
            if (productIdentifier == list[i].PurchaseIds.AndroidPurchaseID) {
                unlockedSkin = list[i];
                break;
            }
        }

        AnalyticsController.LogEvent(AnalyticsEvents.BUY_SKIN_DONE, new Dictionary<string, string> {
            {AnalyticsParams.SKIN_NAME, unlockedSkin ? unlockedSkin.name : "Purchased skin with pid = " + productIdentifier + " not found"},
        });

        if (unlockedSkin) {
            GameController.Instance.skinsController.UnlockSkin(unlockedSkin.ID);
			// The achievement report is deferred through Timer.Start and uses the skin captured by
			// the closure.
			StartCoroutine(Timer.Start (1, false, () => {
				GamecenterController.Instance.ReportAchievement(unlockedSkin.AchievementIds, 100);
			}));
            if (!restored) {
                UIController.Instance.ShowLevelCompleteScreenAfterPurchase(unlockedSkin);   
            }
        } else {
            Debug.LogError("Purchased skin with pid = " + productIdentifier + " not found");
		}

	}

	/// <summary>
	/// Entry for a restore button; runs the same inventory replay that follows a store data load.
	/// </summary>
	public void Restore() {
		RestoreAndroid();
	}

	#endregion
	

	#region AndroidIAP Logic

	/// <summary>
	/// Handlers are subscribed before the client check, so they stay attached even when the method
	/// returns early for a missing client, in which case no product is registered and no connection
	/// is made.
	/// </summary>
	void InitAndroid () {
		AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;       //product was sucsesfuly purchased
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;   //billing connected
		AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;			//product was consumed (you can't consume SUBSCRIPTIONS or NON-CONSUMABLE)

		if (AndroidInAppPurchaseManager.Client == null) {
			Debug.LogError ("PurchaseController: no android client");
			return;
		}


		// Skins use the default NON_CONSUMABLE type, as do no-ads and the special offer; only the
		// four snail and shield packs are consumable, and that set must match isConsumableSKU.
		List<Player> list = GameController.Instance.skinsController.playerPrefabs;
		for (int i = 0; i < list.Count; i++) {
			if (list[i].PurchaseIds.IOSPurchaseID != string.Empty) {
				AddProductAndroid(list[i].PurchaseIds.AndroidPurchaseID, list[i].Label);
			}
		}
        AddProductAndroid(purchaseNOADSids.AndroidPurchaseID, "NO ADS");
        AddProductAndroid(purchaseSpecialOfferids.AndroidPurchaseID, "SPECIAL OFFER");
        AddProductAndroid(purchaseSnailsids.AndroidPurchaseID, "Snails", AN_InAppType.CONSUMABLE);
        AddProductAndroid(purchaseShieldsids.AndroidPurchaseID, "Shields", AN_InAppType.CONSUMABLE);
        AddProductAndroid(purchaseSnailsBIGids.AndroidPurchaseID, "Snails Big", AN_InAppType.CONSUMABLE);
        AddProductAndroid(purchaseShieldsBIGids.AndroidPurchaseID, "Shields Big", AN_InAppType.CONSUMABLE);


        // The connection result arrives in OnBillingConnected.
        AndroidInAppPurchaseManager.Client.Connect();
	}
    /// <summary>
    /// Builds a product template from the SKU, display name and type and adds it to the client; the
    /// type defaults to non-consumable.
    /// </summary>
    private void AddProductAndroid(string id, string name, AN_InAppType type = AN_InAppType.NON_CONSUMABLE) {
	    GoogleProductTemplate p = new GoogleProductTemplate();
	    p.ProductType = type;
	    p.SKU = id;
	    p.Title = name;

        AndroidInAppPurchaseManager.Client.AddProduct(p);
	}

	//you should also call this function if you wont to reload all data manualy
	private void UpdateStoreData() {
		if(DebugMode) {
			Debug.Log("UpdateStoreData");
		}

	
		foreach(GoogleProductTemplate tpl in AndroidInAppPurchaseManager.Client.Inventory.Products) {

			if(tpl.ProductType == AN_InAppType.CONSUMABLE) {
				Debug.Log(tpl.SKU + " is Consumable");
			}

			if(tpl.SKU.Equals(purchaseSpecialOfferids.AndroidPurchaseID)) {
				String price = tpl.LocalizedPrice;
				PlayerPrefs.SetString("SPECIALPRICE", price);
				Debug.Log("Found droid starter pack product : price: " + price);

			} else if(tpl.SKU.Equals(purchaseSnailsids.AndroidPurchaseID)) {
                String price = tpl.LocalizedPrice;
                PlayerPrefs.SetString("SNAILSPRICE", price);
                
                Debug.Log("Loaded product: " + tpl.Title + " " + tpl.LocalizedPrice);

            } else if (tpl.SKU.Equals(purchaseShieldsids.AndroidPurchaseID)) {
                String price = tpl.LocalizedPrice;
                PlayerPrefs.SetString("SHIELDSPRICE", price);

                Debug.Log("Loaded product: " + tpl.Title + " " + tpl.LocalizedPrice);

            } else if (tpl.SKU.Equals(purchaseSnailsBIGids.AndroidPurchaseID)) {
                String price = tpl.LocalizedPrice;
                PlayerPrefs.SetString("SNAILSPRICEBIG", price);

                Debug.Log("Loaded product: " + tpl.Title + " " + tpl.LocalizedPrice);

            } else if (tpl.SKU.Equals(purchaseShieldsBIGids.AndroidPurchaseID)) {
                String price = tpl.LocalizedPrice;
                PlayerPrefs.SetString("SHIELDSPRICEBIG", price);

                Debug.Log("Loaded product: " + tpl.Title + " " + tpl.LocalizedPrice);

            } else if (DebugMode) {
				Debug.Log("Loaded product: " + tpl.Title + " " + tpl.LocalizedPrice);
			}

		}
        RestoreAndroid();
    }

	/// <summary>
	/// Skips when a retrieval is already running, so the finish handler is not subscribed twice;
	/// the handler removes itself when called, so each retrieval delivers one result.
	/// </summary>
	private void RetriveProducts() {
		if(AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess) {
			return;
		}
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
		AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
	}
	
	//---------------ANDROID LIStNERS ---------------
	

	private void OnRetrieveProductsFinised(BillingResult result) {

		// Unsubscribing first keeps this retrieval's handler from also firing for later
		// retrievals.
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;

		if(result.IsSuccess) {
			//we can retrive owned items for android here
			UpdateStoreData();
		} else if(DebugMode) {
			AndroidMessage.Create("OnRetrieve Connection Responce", result.Response.ToString() + " " + result.Message);
		}
	}
	 /// <summary>
	 /// Detaches itself, so only the first setup result after subscription reaches this method. On
	 /// success it requests product details and issues a pending purchase; on failure with a
	 /// purchase pending it shows a localized message chosen by internet reachability.
	 /// </summary>
	 private void OnBillingConnected(BillingResult result) {
	 
	 	AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
	 	if(result.IsSuccess) {
			//we can retrive owned items for android here
	 		RetriveProducts();

			if(IsPurchasePending) {
				AndroidInAppPurchaseManager.Client.Purchase(PendingPurchaseID);
			}
	 	} else if(IsPurchasePending) {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				ShowMessage("msgbox_iap_nointernet_title", "msgbox_iap_nointernet_content");
			} else {
				ShowMessage("msgbox_iap_store_init_fail_title", "msgbox_iap_store_init_fail_content");
			}

			Debug.LogError("Store init fail " + result.Message);
	    } 

	    if(DebugMode) {
			AndroidMessage.Create("Connection Responce", result.Response.ToString() + " " + result.Message);
	    } 

		// Cleared on every path, so a pending purchase is tried at most once per setup result.
		IsPurchasePending = false;
		Debug.Log("Connection Responce: " + result.Response.ToString() + " " + result.Message);
	 }
	 
     /// <summary>
     /// Consumables are consumed rather than granted here, and OnProductConsumed grants them once
     /// the consume succeeds; anything else is granted at once. Failures with a response of 1 or
     /// below show nothing.
     /// </summary>
     private void OnProductPurchased(BillingResult result) {
		if(result.IsSuccess) {

            if (isConsumableSKU(result.Purchase.SKU)) {
                AndroidInAppPurchaseManager.Client.Consume(result.Purchase.SKU);
                Debug.Log("Consume 4 " + result.Purchase.SKU);
            } else {
                UnlockProducts(result.Purchase.SKU);
                Debug.Log("UnlockProducts 4 " + result.Purchase.SKU);
            }
        } else if (result.Response > 1) {
			if(result.Response == 7) {//7 = item already owned

				// An already owned item is handled like a fresh purchase, but only when its state
				// is PURCHASED.
				if(result.Purchase.State == GooglePurchaseState.PURCHASED) {
                    if (isConsumableSKU(result.Purchase.SKU)) {
                        AndroidInAppPurchaseManager.Client.Consume(result.Purchase.SKU);
                        Debug.Log("Consume 3 " + result.Purchase.SKU);
                    } else {
                        UnlockProducts(result.Purchase.SKU);
                        Debug.Log("UnlockProducts 3 " + result.Purchase.SKU);
                    }
                }

            } else if (result.Response != 64531) { //64531 = user cencelled dialog
				AndroidMessage.Create("Product Purchase Failed", result.Response.ToString() + " " + result.Message);
			}
		}
		Debug.Log("Purchased Responce: " + result.Response.ToString() + " " + result.Message);
    }

    //this listner will only happen of you consume a product using AndroidInAppPurchaseManager.instance.consume(sku) method.
    private void OnProductConsumed(BillingResult result) {
		if(result.IsSuccess) {
            UnlockProducts(result.Purchase.SKU);
            Debug.Log("UnlockProducts 0 " + result.Purchase.SKU);
        } else {
			if(result.Response != 64531) { //64531 = user cencelled dialog
				AndroidMessage.Create("Product Cousume Failed", result.Response.ToString() + " " + result.Message);
			}
		}
		Debug.Log("Cousume Responce: " + result.Response.ToString() + " " + result.Message);
	}

    /// <summary>
    /// Lists the four SKUs that InitAndroid registers as CONSUMABLE; a pack SKU missing here would
    /// be granted without being consumed.
    /// </summary>
    private bool isConsumableSKU(string SKU) {
        if (SKU == purchaseShieldsids.AndroidPurchaseID || SKU == purchaseSnailsids.AndroidPurchaseID || SKU == purchaseShieldsBIGids.AndroidPurchaseID || SKU == purchaseSnailsBIGids.AndroidPurchaseID)
        {
            return true;
        } else
        {
            return false;
        }
    }

	/// <summary>
	/// When connected, every PURCHASED inventory entry is consumed if it is a pack or granted with
	/// restored set if not; when disconnected it only starts a connection and replays nothing.
	/// </summary>
	private void RestoreAndroid() {
		if (AndroidInAppPurchaseManager.Client.IsConnected) {
			foreach (GooglePurchaseTemplate tpl in AndroidInAppPurchaseManager.Client.Inventory.Purchases) {
			    if (tpl.State == GooglePurchaseState.PURCHASED) {

				    if (isConsumableSKU(tpl.SKU)) {
					    AndroidInAppPurchaseManager.Client.Consume(tpl.SKU);
					    Debug.Log("Consume 1 " + tpl.SKU);
				    } else {
					    UnlockProducts(tpl.SKU, true);
					    Debug.Log("UnlockProducts 1 " + tpl.SKU);
					    if (DebugMode)
						    Debug.Log("UnlockProducts " + tpl.SKU);
				    }

				}
			}
		} else {
			AndroidInAppPurchaseManager.Client.Connect ();
		}

    }

	/// <summary>
	/// Ids with an empty Android id are ignored. When connected, a small snail or shield pack that
	/// the inventory already holds is consumed instead of bought, so the earlier purchase is
	/// granted through OnProductConsumed; otherwise the purchase flow starts. When disconnected,
	/// the id is stored as pending and a connection is started, and OnBillingConnected buys it
	/// after a successful setup.
	/// </summary>
	private void BuyAndroid(SkinPurchaseIDs purchaseIDs) {
        Debug.Log("BuyItem " + purchaseIDs);
        if (!purchaseIDs.AndroidPurchaseID.Equals(string.Empty)) {
			if (AndroidInAppPurchaseManager.Client.IsConnected) {
		        if (purchaseIDs.AndroidPurchaseID == purchaseShieldsids.AndroidPurchaseID || purchaseIDs.AndroidPurchaseID == purchaseSnailsids.AndroidPurchaseID) {
		            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(purchaseIDs.AndroidPurchaseID)) {
                        AndroidInAppPurchaseManager.Client.Consume(purchaseIDs.AndroidPurchaseID);
                        Debug.Log("Consume 2 " + purchaseIDs.AndroidPurchaseID);
                        return;
                    }
		        }
                AndroidInAppPurchaseManager.Client.Purchase(purchaseIDs.AndroidPurchaseID);
		        
		    } else {
		        IsPurchasePending = true;
		        PendingPurchaseID = purchaseIDs.AndroidPurchaseID;

		        if (DebugMode) {
		            AndroidMessage.Create("Store init failed", "Please try later");
		        }

		        AndroidInAppPurchaseManager.Client.Connect();
		    }
		}
	}

	#endregion


	#region Dialogs

	/// <summary>
	/// Looks up the title, body and OK button text by localization key and shows them in a native
	/// Android dialog; being static, it works without an instance.
	/// </summary>
	public static void ShowMessage(string titleKey, string contentKey) {
		SmartLocalization.LanguageManager LM = SmartLocalization.LanguageManager.Instance;
		string title = LM.GetTextValue(titleKey);
		string content = LM.GetTextValue(contentKey);
		string okButton = LM.GetTextValue("msgbox_btn_ok");
		AndroidMessage.Create(title, content, okButton);
	}
	#endregion

}
