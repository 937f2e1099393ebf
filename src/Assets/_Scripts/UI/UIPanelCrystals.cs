/*
 * Shows a row of crystal images for a skin's collection progress and animates the crystals gained
 * since the skin was last shown. Awake tells each crystal's animation proxy its index. Init works
 * out how many crystals are already lit and how many wait to animate, then marks the skin as seen.
 * Each PlayUnlockAnims call animates one crystal, and a call made when none remain invokes the
 * callback given to Init. PlayUnlockParticleEffect moves the single shared particle system onto a
 * given crystal.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPanelCrystals : MonoBehaviour 
{
	public Image[] Crystals;
	public Sprite spr_crystal;
	public Sprite spr_crystal_off;
	public ParticleSystem psCrystal;
    /// <summary>
    /// Crystals still to animate, counted down by each PlayUnlockAnims call.
    /// </summary>
    private int waitingUnlocks;
    private int unlockedBefore;
    /// <summary>
    /// Next crystal to animate. It starts at unlockedBefore and advances with each animation.
    /// </summary>
    private int nextUnlockIndex;
    public bool NotifyEnabled;
    private System.Action callback;
    public AudioClip[] Sounds;
    public AudioSource audioSrc;

    private void Awake()
    {
        for(int i = 0; i < Crystals.Length; i++)
        {
            UIAnimationCrystalProxy proxy = Crystals[i].GetComponent<UIAnimationCrystalProxy>();
            if(proxy)
            {
                proxy.index = i;
            }
        }
    }

    public int WaitingUnlocks {get {return waitingUnlocks;}}

    public void Init(Player _skin, bool noanim = false, System.Action OnUnlockAnimsEnded = null)
	{
        // A missing or hidden skin hides the whole panel and leaves the counters and callback from
        // any earlier Init in place.
        if (!_skin || _skin.IsHidden)
		{
			gameObject.SetActive(false);
			return;
		}
		callback = OnUnlockAnimsEnded;

        if (noanim)
        {
            waitingUnlocks = 0;
        }
        else
        {
            // Example: max 5 and before 3 give 2 waiting unlocks and unlockedBefore 3. Crystals
            // 0-2 start lit, and 3 and 4 animate. With noanim, unlockedBefore equals max, so every
            // collected crystal is lit at once.
            waitingUnlocks = (int)(_skin.CollectedCrystalsMax - _skin.CollectedCrystalsBefore);
        }
		unlockedBefore = (int)_skin.CollectedCrystalsMax - waitingUnlocks;
		// Recording the max as already seen means a later Init for the same skin finds nothing new
		// to animate.
		_skin.CollectedCrystalsBefore = _skin.CollectedCrystalsMax;

        nextUnlockIndex = unlockedBefore;

        // The loop bound is CrystalsCountPerLevel rather than Crystals.Length, so the array needs
        // at least that many images.
        for (int i = 0; i < SkinsManager.CrystalsCountPerLevel; ++i)
		{
            UpdateSprite(i, i < unlockedBefore);

            var anim = Crystals[i].GetComponent<Animator>();
            if (anim)
            {
                // Restarting Idle clears any unlock pose left from an earlier run.
                anim.Play("Idle", 0, 0f);
            }
		}
        if(psCrystal)
        {
            psCrystal.Stop();
            psCrystal.Clear();
        }
	}

	public void UpdateSprite(int index, bool isUnlocked)
	{
		Crystals[index].sprite = isUnlocked ? spr_crystal : spr_crystal_off;
	}
	
	public void PlayUnlockAnims()
	{
        // The callback needs one more call than there are waiting unlocks. With 2 waiting, the
        // third call fires it.
        if (waitingUnlocks <= 0)
        {
			if (callback != null)
			{
				callback();
			}
			return;
		}

        Crystals[nextUnlockIndex].GetComponent<Animator>().Play("CrystalUnlock", 0, 0f);
        // Sounds are matched to crystal position, and the sound is skipped when the array is too
        // short for this index.
        if(Sounds != null && Sounds.Length > nextUnlockIndex)
        {
            SfxController.PlaySound(Sounds[nextUnlockIndex], audioSrc, true, false);
        }

        waitingUnlocks--;
        nextUnlockIndex++;
	}

    public void PlayUnlockParticleEffect(int index)
    {
        if (!psCrystal) return;
        psCrystal.gameObject.SetActive(true);
        // The localPosition set right after overrides the kept world position, placing the effect
        // at a fixed offset from the crystal.
        psCrystal.transform.SetParent(Crystals[index].transform, true);
        psCrystal.transform.localPosition = new Vector3(-5f, 10f, -100f);
        // Stopping before Play restarts the emission even if the effect was still running.
        psCrystal.Stop();
        psCrystal.Play();
    }
}
