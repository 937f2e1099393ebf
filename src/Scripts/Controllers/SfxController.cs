/*
 * Plays sound effects and music through Unity AudioSources and holds the sound and music settings.
 * SoundOn and MusicOn load from PlayerPrefs in Awake; turning sound off stops both effect sources
 * and mutes the current weather effect, while the music flag only mutes the music source.
 * ChangeMusicTrack picks a menu or level clip and, in game, which music visualizer is active, and
 * Update drives that visualizer every frame.
 */
using System;
using UnityEngine;

public class SfxController : MonoBehaviour {
    /// <summary>
    /// Assigned in the constructor; the static play and stop methods read it, so they need a
    /// constructed controller.
    /// </summary>
    public static SfxController _instance;

    public AudioSource SoundPlayer;
    public AudioSource AudioSrcAccelerator;

    public AudioClip ButtonClickClip;

    [Space(10f)]
    public AudioClip DeathSound;
    public AudioClip StartSound;
    public AudioClip[] PlayerMoveSounds;
    public AudioClip AccelSound;
    public AudioClip DeaccSound;
    public AudioClip FinishSound;

    [Space(10f)]
    public MusicVisualizer gloabalMusicVisualizer;
    MusicVisualizer currentMusicVisualizer;


    public AudioSource MusicPlayer;
    public AudioClip[] MusicClips;
    public string[] MusicClipsNames;
    public AudioClip MenuMusicClip;
    public AudioClip ForceMusicClip;

    /// <summary>
    /// The SoundOn value saved by MuteSound for UnmuteSound to restore.
    /// </summary>
    bool premuteSoundValue;

    public static SfxController Instance {
        get {
            return _instance;
        }
    }


    bool _soundOn = true;
    public bool SoundOn {
        get {
            return _soundOn;
        }
        set {
            _soundOn = value;
            // The setter also runs from Awake, so GameController.Instance and its envController
            // must already exist when this object awakes.
            if (GameController.Instance.envController.CurrentWeatherEffect) {
                GameController.Instance.envController.CurrentWeatherEffect.Mute(!_soundOn);
            }
            if (!_soundOn) {
                StopSound();
                StopSound(AudioSrcAccelerator);
            }
        }
    }


    bool _MusicOn = true;
    public bool MusicOn {
        get {
            return _MusicOn;
        }
        set {
            _MusicOn = value;
            MusicPlayer.mute = !_MusicOn;
        }
    }

    void Update() {
        if (currentMusicVisualizer && currentMusicVisualizer.enabled) {
            currentMusicVisualizer.Update();
        }
    }

    #region PUBLIC METHODS

    public SfxController() {
        _instance = this;
    }

    public static void PlaySound(AudioClip[] clips, AudioSource audioSrc = null, bool interrupt = true, bool loop = false) {
        if (Instance.SoundOn == false || clips == null || clips.Length == 0) {
            return;
        }
        // Picks one clip uniformly; Random.Range with ints excludes the maximum, so three clips
        // give index 0, 1 or 2.
        AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        PlaySound(clip, audioSrc, interrupt, loop);
    }

    /// <summary>
    /// Without a given source, SoundPlayer is used and non-looping clips play as one-shots; a given
    /// or looping source has its clip replaced. With interrupt false, a busy source is left alone
    /// and the new clip is dropped.
    /// </summary>
    public static void PlaySound(AudioClip clip, AudioSource audioSrc = null, bool interrupt = true, bool loop = false) {
        if (Instance.SoundOn == false || clip == null) {
            return;
        }

        bool useOneShot = false;

        if (!audioSrc) {
            audioSrc = _instance.SoundPlayer;
            if (!loop) {
                useOneShot = true;
            }
        }
        if (audioSrc.isPlaying) {
            if (interrupt) {
                audioSrc.Stop();
            } else {
                return;
            }
        }

        if (useOneShot) {
            audioSrc.PlayOneShot(clip);
        } else {
            audioSrc.clip = clip;
            audioSrc.loop = loop;
            audioSrc.Play();
        }
    }

    /// <summary>
    /// Also clears loop, so the source is left non-looping.
    /// </summary>
    public static void StopSound(AudioSource audioSrc = null) {
        if (!audioSrc) {
            audioSrc = _instance.SoundPlayer;
        }
        audioSrc.Stop();
        audioSrc.loop = false;
    }
    #endregion

    void Awake() {
        // Missing settings default to 1, so sound and music start enabled; any nonzero stored
        // value reads as on.
        SoundOn = System.Convert.ToBoolean(PlayerPrefs.GetInt("settings_sound", 1));
        MusicOn = System.Convert.ToBoolean(PlayerPrefs.GetInt("settings_music", 1));
    }

    /// <summary>
    /// With interrupt false, whatever is already playing keeps playing. In game, ForceMusicClip
    /// overrides the level's clip, and a level with its own clip and an enabled visualizer replaces
    /// the global visualizer. In the menu, the level's menu clip wins over MenuMusicClip, and a
    /// clip that is already loaded is not restarted. Play is skipped while music is off, so the
    /// clip stays assigned without playing.
    /// </summary>
    public void ChangeMusicTrack(bool ingame, bool interrupt = true) {
        if (interrupt == false && MusicPlayer.isPlaying) {
            return;
        }
        AudioClip clip = null;
        bool isChangingTrack = true;
        if (ingame) {
            gloabalMusicVisualizer.gameObject.SetActive(true);
            currentMusicVisualizer = gloabalMusicVisualizer;

            if (ForceMusicClip) {
                MusicPlayer.clip = ForceMusicClip;
            } else {
                Level level = GameController.Instance.Spawn.CurrentLevel;
                if (level) {
                    clip = level.MusicClip;
                }
                if (clip && level.MusicVisualizer && level.MusicVisualizer.enabled) {
                    level.MusicVisualizer.Init();
                    gloabalMusicVisualizer.gameObject.SetActive(false);
                    currentMusicVisualizer = level.MusicVisualizer;
                }
                MusicPlayer.clip = clip;
            }


        } else {
            AudioClip musicMenu = MenuMusicClip;
            if (GameController.Instance.Spawn.CurrentLevel && GameController.Instance.Spawn.CurrentLevel.MenuMusicClip) {
                musicMenu = GameController.Instance.Spawn.CurrentLevel.MenuMusicClip;
            }
            if (musicMenu != MusicPlayer.clip) {
                MusicPlayer.clip = musicMenu;    
            } else {
                isChangingTrack = false;
            }
        }
        if (isChangingTrack && MusicOn) {
            MusicPlayer.Play();
        }
    }

    public void StopMusic() {
        MusicPlayer.Stop();
        MusicPlayer.clip = null;
    }

    public void MuteMusic() {
        MusicPlayer.mute = true;
    }
    /// <summary>
    /// Restores the mute from the music setting rather than unmuting outright, so music stays
    /// silent while it is switched off.
    /// </summary>
    public void UnmuteMusic() {
        MusicPlayer.mute = !MusicOn;
    }


    /// <summary>
    /// Each call records the current SoundOn, so UnmuteSound restores the value from the latest
    /// MuteSound.
    /// </summary>
    public void MuteSound() {
        premuteSoundValue = SoundOn;
        SoundOn = false;
    }
    public void UnmuteSound() {
        SoundOn = premuteSoundValue;
    }


    /// <summary>
    /// AudioListener.pause pauses all audio, music included, except sources set to ignore listener
    /// pause.
    /// </summary>
    public void Pause() {
        AudioListener.pause = true;
    }

    public void Unpause() {
        AudioListener.pause = false;
    }

    public void PlayButtonClick() {
        if (SoundOn)
            SoundPlayer.PlayOneShot(ButtonClickClip);
    }
}
