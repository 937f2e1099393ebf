/// <summary>
/// Directions a move can take, with None for no direction.
/// </summary>
public enum Directions
{
	None,
	Forward,
	ForwardHorizontal,
	ForwardVertical,
	RightHorizontal,
	RightVertical,
	LeftHorizontal,
	LeftVertical,
	UpForward,
	UpLeft
}
