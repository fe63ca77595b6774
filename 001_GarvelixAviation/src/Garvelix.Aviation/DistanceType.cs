namespace Garvelix.Aviation;

/// <summary>
/// The types of distance measurement.
/// </summary>
public enum DistanceType
{
	/// <summary>
	/// Nautical miles.
	/// </summary>
	NauticalMiles,

	/// <summary>
	/// Statute miles.
	/// </summary>
	StatuteMiles,

	/// <summary>
	/// Kilometres.
	/// </summary>
	Kilometres,
}
