namespace Garvelix.Aviation;

/// <summary>
/// Provides the different possibilities for how far the viewed terrain can be.
/// </summary>
public enum TerrainClipping : byte
{
	/// <summary>
	/// Values count up from zero in declaration order, and the enum is stored as a byte.
	/// </summary>
	LocalViewOnly,
	WorldViewOnly,
	AllViews,
	DoNotDisplayOnWorldView,
}
