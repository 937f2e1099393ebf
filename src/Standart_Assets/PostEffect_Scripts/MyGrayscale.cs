/// <summary>
/// Full-screen image effect that copies each rendered frame through the base class's material and
/// has no parameters of its own.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class MyGrayscale : UnityStandardAssets.ImageEffects.ImageEffectBase
{
    void OnRenderImage(UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination)
    {
        UnityEngine.Graphics.Blit(source, destination, material);
    }
}
