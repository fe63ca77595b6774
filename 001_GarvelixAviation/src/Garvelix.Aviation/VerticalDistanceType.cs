namespace Garvelix.Aviation;

/// <summary>
/// The types of distance measurement used by vertical distances.
/// </summary>
public enum VerticalDistanceType
{
	/// <summary>
	/// Feet
	/// </summary>
	Feet,

	/// <summary>
	/// Meters
	/// </summary>
	Metres,
}
