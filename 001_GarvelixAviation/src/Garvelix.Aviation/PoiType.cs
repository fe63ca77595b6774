namespace Garvelix.Aviation;

/// <summary>
/// The types of point of interest. Stored as a byte in the point geography files.
/// </summary>
public enum PoiType : byte
{
	/// <summary>
	/// A stately home.
	/// </summary>
	StatelyHome,

	/// <summary>
	/// A castle.
	/// </summary>
	Castle,

	/// <summary>
	/// A race track.
	/// </summary>
	RaceTrack,

	/// <summary>
	/// A monument.
	/// </summary>
	Monument,
}
