/*
 * Boots the host's scene on a reset engine and checks where it lands: each test starts from
 * Fresh.Engine, runs one simulated second, then reads UIController's screen, GameSession's main
 * skin and the player, and expects Engine.LastException to stay null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start: the host's scene boots to the first screen, or to the main menu once a main skin is saved.
[Collection("Engine")]
public class BootTests
{
    static void BootWithMainSkin()
    {
        // The scene is held back until the prefs below are saved, so they are already stored when
        // it boots.
        Fresh.Engine(loadScene: false);
        PlayerPrefs.SetInt("LastMainSkinID", Skins.ScenePlayerID);
        // Two minutes ahead, less the second of running, shows as about 01:59 on the title timer,
        // inside the 0[12] minutes the pattern below allows.
        PlayerPrefs.SetString("SkinExpireTime", DateTime.UtcNow.AddMinutes(2).ToString());
        PlayerPrefs.Save();
        Scene.Load();
        Engine.Run(1f);
    }

    [Fact]
    public void FreshStartBootsToTheInitialScreen()
    {
        Fresh.Engine();
        Engine.Run(1f);
        Assert.Null(Engine.LastException);
        Assert.Equal(UIController.SCREEN_INIT, UIController.Instance.Screen);
        Assert.True(UIController.Instance.ui_firstScreen.activeInHierarchy);
        Assert.Null(GameSession.Instance.MainSkinPrefab);
        Assert.Equal(300, GameController.Instance.player.ID);
    }

    [Fact]
    public void SavedMainSkinBootsToMainWithItsTimer()
    {
        BootWithMainSkin();
        Assert.Null(Engine.LastException);
        Assert.Equal(UIController.SCREEN_MAIN, UIController.Instance.Screen);
        Assert.Equal(Skins.ScenePlayerID, GameSession.Instance.MainSkinPrefab.ID);
        var timer = UIController.Instance.lbl_TitleTimer;
        Assert.True(timer.gameObject.activeInHierarchy);
        Assert.Matches(@"^0[12]:\d\d$", timer.GetComponentInChildren<Text>().text);
    }
}
