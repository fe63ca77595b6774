namespace Garvelix.Aviation;

/// <summary>
/// The types of mass measurement.
/// </summary>
public enum MassType
{
	/// <summary>
	/// Kilograms.
	/// </summary>
	Kilograms,

	/// <summary>
	/// Pounds.
	/// </summary>
	Pounds,
}
