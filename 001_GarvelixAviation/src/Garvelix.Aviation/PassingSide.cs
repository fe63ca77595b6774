namespace Garvelix.Aviation;

/// <summary>
/// The side of the route on which a point is passed.
/// </summary>
public enum PassingSide
{
	/// <summary>
	/// The point is passed on the left.
	/// </summary>
	Left,

	/// <summary>
	/// The point is passed on the right.
	/// </summary>
	Right,
}
