namespace Garvelix.Aviation;

/// <summary>
/// Whether an airfield is open to the public. Stored in two bits of the aerodrome flags and as a byte in the aerodrome files.
/// </summary>
public enum AirfieldAvailability : byte
{
	/// <summary>
	/// The availability is not known.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// The airfield is available to the public.
	/// </summary>
	Public = 1,

	/// <summary>
	/// The airfield is private (prior permission required).
	/// </summary>
	Private = 2,
}
