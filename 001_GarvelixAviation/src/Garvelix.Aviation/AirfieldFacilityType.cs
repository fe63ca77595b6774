namespace Garvelix.Aviation;

/// <summary>
/// Who operates an airfield. Stored in four bits of the aerodrome flags and as a number in the aerodrome files.
/// </summary>
public enum AirfieldFacilityType
{
	/// <summary>
	/// A general airfield.
	/// </summary>
	Airfield,

	/// <summary>
	/// A civilian airfield (letter C).
	/// </summary>
	Civilian,

	/// <summary>
	/// A military airfield (letter M).
	/// </summary>
	Military,

	/// <summary>
	/// A private aerodrome (letter F).
	/// </summary>
	PrivateAerodrome,
}
