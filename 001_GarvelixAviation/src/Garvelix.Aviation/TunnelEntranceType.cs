namespace Garvelix.Aviation;

/// <summary>
/// Provides a list of types of tunnel entrance.
/// </summary>
public enum TunnelEntranceType : byte
{
	/// <summary>
	/// The tunnel entrance is for a railway.
	/// </summary>
	Railway,

	/// <summary>
	/// The tunnel entrance is for a road.
	/// </summary>
	Road,
}
