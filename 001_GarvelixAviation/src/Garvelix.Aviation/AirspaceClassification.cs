namespace Garvelix.Aviation;

/// <summary>
/// The ICAO class of an airspace. Stored as a byte; 255 is never a class.
/// </summary>
public enum AirspaceClassification : byte
{
	/// <summary>
	/// Class A.
	/// </summary>
	A,

	/// <summary>
	/// Class B.
	/// </summary>
	B,

	/// <summary>
	/// Class C.
	/// </summary>
	C,

	/// <summary>
	/// Class D.
	/// </summary>
	D,

	/// <summary>
	/// Class E.
	/// </summary>
	E,

	/// <summary>
	/// Class F.
	/// </summary>
	F,

	/// <summary>
	/// Class G.
	/// </summary>
	G,

	/// <summary>
	/// A class outside the ICAO classes.
	/// </summary>
	Other,

	/// <summary>
	/// The class is not known.
	/// </summary>
	Unknown,
}
