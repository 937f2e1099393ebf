/// <summary>
/// Choice of color correction mode, with None for no correction.
/// </summary>
public enum ColorCorrectionType
{
    None,
    Color,
    Grayscale
}
