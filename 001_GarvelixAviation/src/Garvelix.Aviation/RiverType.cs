namespace Garvelix.Aviation;

/// <summary>
/// The sizes of river, named after the largest scale at which they are shown. Stored as a byte in the geography files.
/// </summary>
public enum RiverType : byte
{
	/// <summary>
	/// Shown up to 1:1,000,000.
	/// </summary>
	LargeLE1M,

	/// <summary>
	/// Shown up to 1:750,000.
	/// </summary>
	MediumLE750K,

	/// <summary>
	/// Shown up to 1:500,000.
	/// </summary>
	SmallLE500K,

	/// <summary>
	/// Shown up to 1:350,000.
	/// </summary>
	TinyLE350K,

	/// <summary>
	/// Shown up to 1:250,000.
	/// </summary>
	TinyLE250K,
}
