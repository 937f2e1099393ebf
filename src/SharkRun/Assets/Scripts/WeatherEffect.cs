/*
 * Runs a weather effect that follows the player: LateUpdate copies the player's position, and
 * direction changes copy its rotation. Awake gathers the child particle systems and audio sources
 * once, inactive ones included. Game events start or stop them all together through Run. Mute's
 * setting survives restarts because Run reapplies it before each Play, and Reset stops everything
 * and clears live particles.
 */
using UnityEngine;

public class WeatherEffect : MonoBehaviour
{
    private ParticleSystem[] particles;
    private AudioSource[] sounds;
    private bool running;
    private bool muted;

    void Awake()
    {
        particles = GetComponentsInChildren<ParticleSystem>(true);
        sounds = GetComponentsInChildren<AudioSource>(true);
    }

    public void Reset()
    {
        Run(false);
        foreach (var ps in particles)
        {
            ps.Clear();
        }
    }

    public void OnGameStarts()
    {
        Run(true);
    }

    public void OnPlayerStartMoving()
    {
        Run(true);
    }

    public void OnPlayerStops()
    {
        Run(false);
    }

    public void OnPlayerChangedDirection()
    {
        Player player = GameController.Instance.player;
        if (player)
        {
            transform.rotation = player.transform.rotation;
        }
    }

    public void Mute(bool mute)
    {
        muted = mute;
        foreach (var source in sounds)
        {
            source.mute = muted;
        }
    }

    void Run(bool on)
    {
        // Ignores a repeat of the current state, so sounds are not restarted from the beginning
        // while already running.
        if (running == on)
        {
            return;
        }

        running = on;
        foreach (var ps in particles)
        {
            if (on)
            {
                ps.Play();
            }
            else
            {
                ps.Stop();
            }
        }
        foreach (var source in sounds)
        {
            if (on)
            {
                source.mute = muted;
                source.Play();
            }
            else
            {
                source.Stop();
            }
        }
    }

    void LateUpdate()
    {
        Player player = GameController.Instance.player;
        if (player)
        {
            transform.position = player.transform.position;
        }
    }
}
