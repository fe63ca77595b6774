namespace Garvelix.Aviation;

/// <summary>
/// The traffic a NOTAM applies to (Q-line traffic letters). Stored as a byte.
/// </summary>
public enum NotamTraffic2 : byte
{
	/// <summary>
	/// Traffic that could not be read.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// IFR traffic (I).
	/// </summary>
	Ifr,

	/// <summary>
	/// VFR traffic (V).
	/// </summary>
	Vfr,

	/// <summary>
	/// IFR and VFR traffic (IV).
	/// </summary>
	IfrVfr,

	/// <summary>
	/// A checklist (K).
	/// </summary>
	Checklist,
}
