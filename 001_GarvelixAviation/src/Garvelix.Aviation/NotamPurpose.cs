namespace Garvelix.Aviation;

/// <summary>
/// The purpose of a NOTAM (Q-line purpose letters). Stored as a byte.
/// </summary>
public enum NotamPurpose : byte
{
	/// <summary>
	/// A purpose that could not be read.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// Selected for immediate attention of aircraft operators (N).
	/// </summary>
	N,

	/// <summary>
	/// Selected for the pre-flight information bulletin (B).
	/// </summary>
	B,

	/// <summary>
	/// Operationally significant for IFR flights (O).
	/// </summary>
	O,

	/// <summary>
	/// Miscellaneous, not for briefing (M).
	/// </summary>
	M,

	/// <summary>
	/// A checklist (K).
	/// </summary>
	Checklist,

	/// <summary>
	/// Purposes B and O.
	/// </summary>
	BO,

	/// <summary>
	/// Purposes N and B.
	/// </summary>
	NB,

	/// <summary>
	/// Purposes N, B and O.
	/// </summary>
	NBO,
}
