namespace Garvelix.Aviation;

/// <summary>
/// The types of radio navigation aid.
/// </summary>
public enum RadioAidType
{
	/// <summary>
	/// A VOR.
	/// </summary>
	Vor,

	/// <summary>
	/// A VOR with a DME.
	/// </summary>
	VorDme,

	/// <summary>
	/// An NDB.
	/// </summary>
	Ndb,

	/// <summary>
	/// A DME.
	/// </summary>
	Dme,

	/// <summary>
	/// A locator.
	/// </summary>
	Locator,

	/// <summary>
	/// A TACAN.
	/// </summary>
	Tacan,

	/// <summary>
	/// A VOR with a TACAN.
	/// </summary>
	VorTac,

	/// <summary>
	/// An ILS.
	/// </summary>
	Ils,
}
