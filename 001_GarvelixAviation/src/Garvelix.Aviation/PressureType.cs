namespace Garvelix.Aviation;

/// <summary>
/// The types of pressure measurement; the default value (0) is hectopascals.
/// </summary>
public enum PressureType
{
	/// <summary>
	/// Inches of mercury.
	/// </summary>
	Inches = 1,
}
