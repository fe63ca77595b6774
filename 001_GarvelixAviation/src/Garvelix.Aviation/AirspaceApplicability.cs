using System;

namespace Garvelix.Aviation;

/// <summary>
/// The traffic an airspace applies to. Stored as 16 bits in the files and as a byte in the airspace entity.
/// </summary>
[Flags]
public enum AirspaceApplicability : ushort
{
	/// <summary>
	/// The airspace applies to all traffic.
	/// </summary>
	Unspecified = 0,

	/// <summary>
	/// Gliders.
	/// </summary>
	Gliders = 1,

	/// <summary>
	/// Helicopters.
	/// </summary>
	Helicopters = 2,

	/// <summary>
	/// Microlights.
	/// </summary>
	Microlights = 4,

	/// <summary>
	/// Flights at night.
	/// </summary>
	NightFlying = 8,

	/// <summary>
	/// The applicability is not known and is not shown.
	/// </summary>
	Unknown = 16,
}
