using Garvelix.Mapping;

namespace Garvelix.Aviation;

/// <summary>
/// A reference to an airfield by its ICAO identifier and position, which outlives reloads of the chart data.
/// </summary>
public class WeakAirfieldReference
{
	/// <summary>
	/// Creates a new reference to an airfield.
	/// </summary>
	/// <param name="icao">The ICAO identifier of the airfield, or null if it has none.</param>
	/// <param name="position">The position of the airfield.</param>
	public WeakAirfieldReference(IcaoEntity icao, EarthPosition position)
	{
		Icao = icao;
		Position = position;
	}

	/// <summary>
	/// Gets the ICAO identifier of the airfield, or null if it has none.
	/// </summary>
	public IcaoEntity Icao { get; }

	/// <summary>
	/// Gets the position of the airfield.
	/// </summary>
	public EarthPosition Position { get; }
}
