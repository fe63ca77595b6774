namespace Garvelix.Aviation;

/// <summary>
/// The types of liquid volume measurement.
/// </summary>
public enum LiquidVolumeType
{
	/// <summary>
	/// Litres.
	/// </summary>
	Litres,

	/// <summary>
	/// US gallons.
	/// </summary>
	USGallons,

	/// <summary>
	/// Imperial gallons.
	/// </summary>
	ImperialGallons,
}
