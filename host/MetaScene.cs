// The meta screens' part of the scene (Scene.Load calls it before the scene wakes): the collection's pages for the
// placeholder skins, the claw's place above the belt, a localized settings title, and typing
// into the dev panel's fields for the host's "press".
using System;
using System.Linq;
using SmartLocalization.Editor;
using UnityEngine;
using UnityEngine.UI;

public static class MetaScene
{
    public static void Load(GameController gc, UIController ui)
    {
        ui.gameObject.AddComponent<FieldInput>();

        // six skins on pages of 2 x 2: two pages, the second unlocked by the scene's PageUnlockCrystalsCount[1] crystals
        gc.skinsController.SkinsPerPage = 4;
        ui.uiCollection.PageHeight = 2;

        // the claw hangs above the middle of the belt, where the chosen skin stops
        var claw = ui.uiSkinsMachineCotrnol.Claw;
        claw.machine = ui.uiSkinsMachineCotrnol;
        claw.transform.localPosition = new Vector3(0f, 3f, 0f);

        // the daily button shows only once the menu finds a daily mission due (UIMenuController.OnDailyAvaibilityChanged)
        ui.uiMenu.btn_daily.gameObject.SetActive(false);
        ui.uiMenu.btn_daily_empty.gameObject.SetActive(false);

        ui.uiSettingsControl.transform.Find("lbl_settings_title").gameObject.AddComponent<LocalizedText>().localizedKey = "lbl_settings";
    }
}

// The player's typing, for the host's "press": FieldInput.Type NAME TEXT writes an active InputField, FieldInput.Flip NAME flips a Toggle.
public class FieldInput : MonoBehaviour
{
    public void Type(string arg)
    {
        var parts = arg.Split(new[] { ' ' }, 2);
        Find<InputField>(parts[0]).text = parts.Length > 1 ? parts[1] : string.Empty;
    }

    public void Flip(string name)
    {
        var toggle = Find<Toggle>(name);
        toggle.isOn = !toggle.isOn;
    }

    static T Find<T>(string name) where T : Component
    {
        var found = Program.AllObjects().Where(g => g && g.activeInHierarchy && g.name == name).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c);
        if (found == null) throw new ArgumentException("no active " + typeof(T).Name + " " + name);
        return found;
    }
}
