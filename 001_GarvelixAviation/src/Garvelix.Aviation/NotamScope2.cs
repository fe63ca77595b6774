namespace Garvelix.Aviation;

/// <summary>
/// The scope of a NOTAM (Q-line scope letters). Stored as a byte.
/// </summary>
public enum NotamScope2 : byte
{
	/// <summary>
	/// No scope was set.
	/// </summary>
	Unset = 0,

	/// <summary>
	/// Aerodrome (A).
	/// </summary>
	Aerodrome,

	/// <summary>
	/// En-route (E).
	/// </summary>
	Enroute,

	/// <summary>
	/// Navigation warning (W).
	/// </summary>
	Warning,

	/// <summary>
	/// Aerodrome and en-route (AE).
	/// </summary>
	AerodromeEnroute,

	/// <summary>
	/// Aerodrome and navigation warning (AW).
	/// </summary>
	AerodromeWarning,

	/// <summary>
	/// A checklist (K).
	/// </summary>
	Checklist,

	/// <summary>
	/// En-route, applying in one direction.
	/// </summary>
	DirectionalEnroute,

	/// <summary>
	/// A navigation aid.
	/// </summary>
	Navigation,

	/// <summary>
	/// A scope that could not be read.
	/// </summary>
	Unknown,
}
