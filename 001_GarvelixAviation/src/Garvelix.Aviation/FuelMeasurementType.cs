namespace Garvelix.Aviation;

/// <summary>
/// Whether an aircraft's fuel is measured by volume or by weight.
/// </summary>
public enum FuelMeasurementType
{
	/// <summary>
	/// Fuel is measured by volume.
	/// </summary>
	Volume = 0,

	/// <summary>
	/// Fuel is measured by weight.
	/// </summary>
	Weight = 1,
}
