namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides a list of the different possible visual range value specifiers.
/// </summary>
public enum RunwayVisualRangeValueQuantifier
{
	/// <summary>
	/// LessThan is zero, so an unset quantifier reads as LessThan, not Exactly.
	/// </summary>
	LessThan,
	Exactly,
	MoreThan,
}
