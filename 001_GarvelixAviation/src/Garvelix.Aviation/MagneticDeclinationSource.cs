namespace Garvelix.Aviation;

/// <summary>
/// Where the magnetic declination of a radio aid comes from.
/// </summary>
public enum MagneticDeclinationSource
{
	/// <summary>
	/// Calculated from the magnetic model.
	/// </summary>
	Calculated,

	/// <summary>
	/// Given by the radio aid data.
	/// </summary>
	Specified,
}
