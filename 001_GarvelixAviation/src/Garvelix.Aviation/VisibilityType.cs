namespace Garvelix.Aviation;

/// <summary>
/// The types of visibility measurement used.
/// </summary>
public enum VisibilityType
{
	/// <summary>
	/// Metres
	/// </summary>
	Metres,

	/// <summary>
	/// Statute miles.
	/// </summary>
	StatuteMiles,
}
