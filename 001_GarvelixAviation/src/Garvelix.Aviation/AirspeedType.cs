namespace Garvelix.Aviation;

/// <summary>
/// Whether airspeeds are given as indicated or true airspeed.
/// </summary>
public enum AirspeedType
{
	/// <summary>
	/// Indicated airspeed.
	/// </summary>
	Indicated,

	/// <summary>
	/// True airspeed.
	/// </summary>
	True,
}
