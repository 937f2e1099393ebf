using UnityEngine;

public class MusicVisualizer : MonoBehaviour
{
    public static int VisibleMusicPlatformsCount;
    public static float MusicVisualValue;
    public static float RandomHeight;

    public float BeatsPerMinute = 120f;
    public float Height = 0.5f;
    public float RandomAmplitude = 0.1f;

    public void Init()
    {
        MusicVisualValue = 0f;
        RandomHeight = 0f;
    }

    // Called by SfxController for the visualizer in use (and by the engine): the value is read from the music's time.
    public void Update()
    {
        AudioSource music = SfxController.Instance ? SfxController.Instance.MusicPlayer : null;
        if (!music || !music.isPlaying || VisibleMusicPlatformsCount == 0)
        {
            MusicVisualValue = 0f;
            RandomHeight = 0f;
            return;
        }

        float beat = music.time * BeatsPerMinute / 60f;
        float phase = beat - Mathf.Floor(beat);
        MusicVisualValue = Height * (1f - phase) * (1f - phase);
        RandomHeight = RandomAmplitude;
    }
}
