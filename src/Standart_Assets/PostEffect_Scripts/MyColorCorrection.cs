/// <summary>
/// Full-screen image effect that draws each frame through the base class's material. Init sets the
/// material's _Color, and when UpdateColor is on, _Color is re-applied every rendered frame so
/// inspector edits show at once.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class MyColorCorrection : UnityStandardAssets.ImageEffects.ImageEffectBase
{
    public UnityEngine.Color color;
    public bool TakeScreenshot;
    public bool UpdateColor;

    public void Init()
    {
        material.SetColor("_Color", color);
    }

    private void OnRenderImage(UnityEngine.RenderTexture source, UnityEngine.RenderTexture destination)
    {
        if (UpdateColor)
        {
            material.SetColor("_Color", color);
        }
        UnityEngine.Graphics.Blit(source, destination, material);
    }
}
