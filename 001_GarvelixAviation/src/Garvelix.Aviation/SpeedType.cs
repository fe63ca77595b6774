namespace Garvelix.Aviation;

/// <summary>
/// The types of speed measurement.
/// </summary>
public enum SpeedType
{
	/// <summary>
	/// Knots is zero, so an unset speed type means knots.
	/// </summary>
	Knots,
	MilesPerHour,
	KilometresPerHour,
}
