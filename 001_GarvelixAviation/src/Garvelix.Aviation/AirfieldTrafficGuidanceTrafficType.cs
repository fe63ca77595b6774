using System;

namespace Garvelix.Aviation;

/// <summary>
/// The kinds of traffic an airfield traffic guidance level applies to. Values must stay below 128: the files add 128 when a qualifier follows.
/// </summary>
[Flags]
public enum AirfieldTrafficGuidanceTrafficType : byte
{
	/// <summary>
	/// The level applies to all traffic.
	/// </summary>
	Unspecified = 0,

	/// <summary>
	/// Powered aeroplanes.
	/// </summary>
	NormalPoweredAircraft = 1,

	/// <summary>
	/// Gliders.
	/// </summary>
	Gliders = 2,

	/// <summary>
	/// Helicopters.
	/// </summary>
	Helicopters = 4,

	/// <summary>
	/// Microlights.
	/// </summary>
	Microlights = 8,

	/// <summary>
	/// Autogyros.
	/// </summary>
	AutoGyros = 16,
}
