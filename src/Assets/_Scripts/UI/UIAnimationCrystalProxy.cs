using UnityEngine;

public class UIAnimationCrystalProxy : MonoBehaviour
{
    public int index;

    // event in the clip: this crystal lights up
    public void PlayUnlockParticleEffect()
    {
        UIPanelCrystals panel = GetComponentInParent<UIPanelCrystals>();
        panel.UpdateSprite(index, true);
        panel.PlayUnlockParticleEffect(index);
    }

    // event at the clip's end: the next crystal, or the panel's callback once none is left
    public void PlayUnlockAnims()
    {
        GetComponentInParent<UIPanelCrystals>().PlayUnlockAnims();
    }
}
