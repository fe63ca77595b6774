namespace Garvelix.Aviation;

/// <summary>
/// The kinds of airframe an aircraft can have, used for its map symbol and for the traffic guidance that applies to it.
/// </summary>
public enum AircraftSymbolType
{
	/// <summary>
	/// A powered fixed-wing aeroplane.
	/// </summary>
	Aeroplane,

	/// <summary>
	/// A glider.
	/// </summary>
	Glider,

	/// <summary>
	/// A helicopter.
	/// </summary>
	Helicopter,

	/// <summary>
	/// A microlight.
	/// </summary>
	Microlight,

	/// <summary>
	/// An autogyro.
	/// </summary>
	AutoGyro,
}
