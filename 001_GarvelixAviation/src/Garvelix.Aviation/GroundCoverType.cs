namespace Garvelix.Aviation;

/// <summary>
/// The types of ground cover. Stored as a byte in the geography files.
/// </summary>
public enum GroundCoverType : byte
{
	/// <summary>
	/// Sand.
	/// </summary>
	Sand,

	/// <summary>
	/// A lake or other inland water.
	/// </summary>
	InlandWaterBody,

	/// <summary>
	/// A wide river drawn as an area.
	/// </summary>
	InlandWaterRiver,

	/// <summary>
	/// A body of water on an island.
	/// </summary>
	IslandWaterBody,

	/// <summary>
	/// Built-up area.
	/// </summary>
	Urban,

	/// <summary>
	/// Industrial area.
	/// </summary>
	Industrial,

	/// <summary>
	/// Mines and dumps.
	/// </summary>
	MinesDumps,

	/// <summary>
	/// Woodland.
	/// </summary>
	Trees,

	/// <summary>
	/// Dense woodland.
	/// </summary>
	TreesDarker,

	/// <summary>
	/// Medium woodland.
	/// </summary>
	TreesMiddle,
}
