/// <summary>
/// Names the two tutorial swipes, left and right.
/// </summary>
public enum TutorialType
{
    SwipeLeft,
    SwipeRight
}
