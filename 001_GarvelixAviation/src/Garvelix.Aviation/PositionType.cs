namespace Garvelix.Aviation;

/// <summary>
/// The ways a position is formatted.
/// </summary>
public enum PositionType
{
	/// <summary>
	/// Degrees, minutes and seconds.
	/// </summary>
	Dms,

	/// <summary>
	/// Degrees and decimal minutes.
	/// </summary>
	Dm,

	/// <summary>
	/// Decimal degrees.
	/// </summary>
	Degrees,
}
