namespace Garvelix.Aviation;

/// <summary>
/// Options that control how important a place is relative to others, allowing different sizes of town to be shown or not at a given range.
/// </summary>
public enum TownImportance : byte
{
	/// <summary>
	/// Show towns below 2 million people.
	/// </summary>
	ShowBelow2Mil = 1,

	/// <summary>
	/// Show towns below 1 million people.
	/// </summary>
	ShowBelow1Mil,

	/// <summary>
	/// Show towns below 750 thousand people.
	/// </summary>
	ShowBelow750k,

	/// <summary>
	/// Show towns below 500 thousand people.
	/// </summary>
	ShowBelow500k,

	/// <summary>
	/// Show towns below 350 thousand people.
	/// </summary>
	ShowBelow350k,

	/// <summary>
	/// Show towns below 250 thousand people.
	/// </summary>
	ShowBelow250k,

	/// <summary>
	/// Show towns below 100 thousand people.
	/// </summary>
	ShowBelow100k,

	/// <summary>
	/// A major local place; this and all more important towns are always offered as waypoints.
	/// </summary>
	MajorLocal,

	/// <summary>
	/// A village or hamlet, the least important kind of place.
	/// </summary>
	VillageHamlet,
}
