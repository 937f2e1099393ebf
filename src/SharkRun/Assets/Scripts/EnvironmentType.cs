/// <summary>
/// Names three environment kinds: Day, Night and Moon.
/// </summary>
public enum EnvironmentType
{
    Day,
    Night,
    Moon
}
