namespace Garvelix.Aviation;

/// <summary>
/// The types of length measurement.
/// </summary>
public enum LengthType
{
	/// <summary>
	/// Feet.
	/// </summary>
	Feet,

	/// <summary>
	/// Metres.
	/// </summary>
	Metres,
}
