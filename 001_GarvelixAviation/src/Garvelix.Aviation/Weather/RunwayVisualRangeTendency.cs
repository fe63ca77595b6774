namespace Garvelix.Aviation.Weather;

/// <summary>
/// The possible tendencies for a runway visual range value.
/// </summary>
public enum RunwayVisualRangeTendency
{
	/// <summary>
	/// NoChange is zero, so an unset tendency reads as no change.
	/// </summary>
	NoChange,
	Down,
	Up,
}
