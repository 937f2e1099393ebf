// Each turn value: the run direction and the rotation (euler) DirectionChanger.SetNewDirection gives it.
public enum Directions
{
	None,
	Forward,			// the start: right, (0, 0, 0)
	ForwardHorizontal,	// right, (0, 0, 0)
	ForwardVertical,	// right, (-90, 0, 0)
	RightHorizontal,	// back, (0, 90, 0)
	RightVertical,		// back, (-90, 90, 0)
	LeftHorizontal,		// forward, (0, -90, 0)
	LeftVertical,		// forward, (90, -90, 0)
	UpForward,			// up, (0, 0, 90)
	UpLeft				// up, (0, -90, 90)
}
