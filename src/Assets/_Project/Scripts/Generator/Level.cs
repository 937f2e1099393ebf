/*
 * Holds one level's data. `Blocks` is the ordered config list that the generator walks in place of
 * random picks. It also holds music clips, loaded by `LoadAssets` from `Resources` paths and
 * dropped again by `UnloadAssets`, and per-level title placement and spawn overrides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Level : MonoBehaviour
{
    public BlockConfig[] Blocks;
    public int Length;
    
    [NonSerialized]
    public AudioClip MusicClip;
    [NonSerialized]
    public AudioClip MenuMusicClip;
    
    public string MusicClipPath;
    public string MenuMusicClipPath;
    
    [NonSerialized]
    public MusicVisualizer MusicVisualizer;

    public bool IsTutorialLevel;

    [Space(10)]
    public bool UseCustomTitlePos;
    public Vector3 CustomTitlePos;
    public Vector3 CustomTitleRot;

    public void LoadAssets()
    {
        if (MusicClipPath != null && MusicClipPath.Length > 0)
        {
            // `Resources.Load` paths take no extension, so the text after the last dot is cut; for
            // example, "Music/track.ogg" becomes "Music/track".
            var ind = MusicClipPath.LastIndexOf(".");
            var path = ind >= 0 ? MusicClipPath.Remove(ind) : MusicClipPath;
            MusicClip = Resources.Load<AudioClip>(path);
            // `LoadAudioData` loads the clip's sample data now rather than on first play.
            if (MusicClip)
                MusicClip.LoadAudioData();
        }
        if (MenuMusicClipPath != null && MenuMusicClipPath.Length > 0)
        {
            var ind = MenuMusicClipPath.LastIndexOf(".");
            var path = ind >= 0 ? MenuMusicClipPath.Remove(ind) : MenuMusicClipPath;
            MenuMusicClip = Resources.Load<AudioClip>(path);
            if (MenuMusicClip)
                MenuMusicClip.LoadAudioData();
        }

        MusicVisualizer = GetComponent<MusicVisualizer>();
    }

    public void UnloadAssets()
    {
        // Only a loaded `MusicClip` triggers the cleanup; a level that has only a menu clip keeps
        // its reference.
        if (MusicClip)
        {
            MusicClip = null;
            MenuMusicClip = null;
            GameController.Instance.CleanResources();
        }
    }

    public List<GameStateRecord> GameStateRecords = new List<GameStateRecord>();

    public bool isGenerated = false;

    public int ColsCountChangeOffset = -1;

    public float PlayerMaxSpeed = -1;
    public float PlayerStartSpeed = -1;

}
