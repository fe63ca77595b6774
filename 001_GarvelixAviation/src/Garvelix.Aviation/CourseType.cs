namespace Garvelix.Aviation;

/// <summary>
/// How a leg runs between its two turning points.
/// </summary>
public enum CourseType
{
	/// <summary>
	/// The shortest way over the earth.
	/// </summary>
	GreatCircle,

	/// <summary>
	/// A line of constant true track.
	/// </summary>
	RhumbLine,
}
