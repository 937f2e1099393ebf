/*
 * Applies the player's look to the scene. SwitchEnvironment copies night mode, theme and camera
 * colour, shows the sky, replaces the weather effect and ends by calling ApplyGraphicsQuality.
 * That method enables colour correction or grayscale according to the player unless graphics
 * quality is low. HideGameEnv and ShowGameEnv toggle the sky and the weather, and the hidden flag
 * is remembered so that a switch while hidden keeps them inactive. The sky rotates only between
 * EnableSkyMovement and DisableSkyMovement, and SwitchEnvironment stops it.
 */
using System;
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read the current night mode without a reference to this component.
    /// </summary>
    public static bool NightMode;

    [NonSerialized]
    public Theme theme;

    public GameObject Sky;
    public float SkyRotationSpeed = 1f;

    [Space(5)]
    public MyColorCorrection colorCorrection;
    public MyGrayscale grayscale;

    [NonSerialized]
    public WeatherEffect CurrentWeatherEffect;

    [NonSerialized]
    public Color CameraBgColorIngame;

    private bool skyEnabled;
    private bool skyMoving;
    private bool gameEnvHidden;

    public bool IsSkyEnabled
    {
        get { return skyEnabled; }
    }

    public void SwitchEnvironment()
    {
        Player player = GameController.Instance.player;

        NightMode = player.NightMode;
        theme = player.theme;

        CameraBgColorIngame = player.CameraBackground;
        Camera cam = Camera.main;
        if (cam)
        {
            cam.backgroundColor = CameraBgColorIngame;
        }

        skyEnabled = Sky != null;
        skyMoving = false;
        if (Sky)
        {
            Sky.SetActive(!gameEnvHidden);
        }

        // The old effect is destroyed first, so at most one weather effect exists.
        RemoveWeather();
        if (player.WeatherEffectPrefab)
        {
            CurrentWeatherEffect = Instantiate(player.WeatherEffectPrefab);
            player.WeatherEffect = CurrentWeatherEffect;
            CurrentWeatherEffect.Mute(!SfxController.Instance.SoundOn);
            CurrentWeatherEffect.gameObject.SetActive(!gameEnvHidden);
        }

        ApplyGraphicsQuality();
    }

    public void ApplyGraphicsQuality()
    {
        Player player = GameController.Instance.player;
        bool low = GameController.Instance.LowGraphicsQuality;
        // With no player the type is None, which turns both effects off.
        ColorCorrectionType type = player ? player.ColorCorrection : ColorCorrectionType.None;

        if (colorCorrection)
        {
            colorCorrection.enabled = !low && type == ColorCorrectionType.Color;
            if (player)
            {
                colorCorrection.color = player.ColorCorrectionColor;
                // Init runs after the colour is set.
                colorCorrection.Init();
            }
        }
        if (grayscale)
        {
            grayscale.enabled = !low && type == ColorCorrectionType.Grayscale;
        }
    }

    public void RemoveWeather()
    {
        if (!CurrentWeatherEffect)
        {
            return;
        }

        Player player = GameController.Instance.player;
        // The player's reference is cleared only if it still points to this effect.
        if (player && player.WeatherEffect == CurrentWeatherEffect)
        {
            player.WeatherEffect = null;
        }
        Destroy(CurrentWeatherEffect.gameObject);
        CurrentWeatherEffect = null;
    }

    public void EnableSkyMovement()
    {
        skyMoving = true;
    }

    public void DisableSkyMovement()
    {
        skyMoving = false;
    }

    public void HideGameEnv()
    {
        gameEnvHidden = true;
        if (skyEnabled)
        {
            Sky.SetActive(false);
        }
        if (CurrentWeatherEffect)
        {
            CurrentWeatherEffect.gameObject.SetActive(false);
        }
    }

    public void ShowGameEnv()
    {
        gameEnvHidden = false;
        if (skyEnabled)
        {
            Sky.SetActive(true);
        }
        if (CurrentWeatherEffect)
        {
            CurrentWeatherEffect.gameObject.SetActive(true);
        }
    }

    void Update()
    {
        if (skyMoving && skyEnabled)
        {
            // Turns the sky SkyRotationSpeed degrees per second around its own up axis.
            Sky.transform.Rotate(Vector3.up, SkyRotationSpeed * Time.deltaTime);
        }
    }
}
