// The services' part of the scene (Scene.Load calls it before the scene wakes): the store's product ids, the Google Play
// leaderboard and achievement ids, the analytics keys, the leaderboard and achievement buttons, the bundle loader's button.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ServicesScene
{
    public const string Store = "com.bundle.name.";
    public const string DistanceBoard = "leaderboard_distance", CrystalsBoard = "leaderboard_crystals";

    public static void Load(GameController gc, UIController ui)
    {
        var purchases = PurchaseController.Instance;
        purchases.purchaseNOADSids = Ids("noads");
        purchases.purchaseSpecialOfferids = Ids("special_offer");
        purchases.purchaseSnailsids = Ids("snails");
        purchases.purchaseShieldsids = Ids("shields");
        purchases.purchaseSnailsBIGids = Ids("snails_big");
        purchases.purchaseShieldsBIGids = Ids("shields_big");

        // each skin is a product and an achievement (the scene's own Player as its prefab)
        foreach (var skin in Resources.LoadAll<Player>("Skins").Concat(Scene.Roots.Select(r => r.GetComponent<Player>()).Where(p => p)))
        {
            skin.PurchaseIds = Ids("skin_" + skin.ID);
            skin.AchievementIds = new GamecenterIDs { AndroidId = "achievement_skin_" + skin.ID };
        }

        var games = GamecenterController.Instance;
        games.LeaderboardDistanceIds = new GamecenterIDs { AndroidId = DistanceBoard };
        games.LeaderboardCrystalIds = new GamecenterIDs { AndroidId = CrystalsBoard };

        AnalyticsController.Instance.IOS_API_KEY = "YOUR_FLURRY_IOS_KEY";
        AnalyticsController.Instance.ANDROID_API_KEY = "YOUR_FLURRY_ANDROID_KEY";

        var menu = ui.uiMenu;
        Button(menu.btns_top_left, "btn_leaderboards", "LEADERBOARDS").onClick.AddListener(games.ShowLeaderboards);
        Button(menu.btns_top_left, "btn_achievements", "ACHIEVEMENTS").onClick.AddListener(games.ShowAchievments);

        // the update's skins, loaded from the bundle by the dev panel's button (Resources first, as the loader does)
        var loader = AssetsBundleLoader.Instance;
        loader.AssetsToLoad = new[] { "Skins/Update1/Daily" };
        loader.btn = Button(menu.dev_panel.transform, "btn_dev_load_bundle", "LOAD BUNDLE");
        loader.btn.onClick.AddListener(gc.skinsController.LoadBundledSkins);
    }

    static SkinPurchaseIDs Ids(string product)
    {
        return new SkinPurchaseIDs { AndroidPurchaseID = Store + product, IOSPurchaseID = Store + product };
    }

    static Button Button(Transform parent, string name, string caption)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.layer = LayerMask.NameToLayer("UI");
        go.transform.SetParent(parent, false);
        go.AddComponent<Image>();
        var label = new GameObject("caption", typeof(RectTransform));
        label.transform.SetParent(go.transform, false);
        label.AddComponent<Text>().text = caption;
        return go.AddComponent<Button>();
    }
}
