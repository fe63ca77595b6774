namespace Garvelix.Aviation;

/// <summary>
/// The directions in which an airway may be flown. Stored in a byte of the packed airway data.
/// </summary>
public enum AirwayDirection : byte
{
	/// <summary>
	/// The airway may be flown in both directions along its single line.
	/// </summary>
	Unidirectional = 0,

	/// <summary>
	/// Only from the first point to the last.
	/// </summary>
	Forwards,

	/// <summary>
	/// Only from the last point to the first.
	/// </summary>
	Backwards,
}
