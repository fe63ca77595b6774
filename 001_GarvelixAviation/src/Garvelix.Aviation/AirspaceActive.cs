namespace Garvelix.Aviation;

/// <summary>
/// When an airspace is active. Stored as a byte; the text format writes EVERYDAY, WEEKDAY, NOTAM, AUP or UNKNOWN.
/// </summary>
public enum AirspaceActive : byte
{
	/// <summary>
	/// No activity was given (written as UNKNOWN).
	/// </summary>
	Unspecified = 0,

	/// <summary>
	/// Active every day.
	/// </summary>
	EveryDay,

	/// <summary>
	/// Active on weekdays.
	/// </summary>
	WeekDay,

	/// <summary>
	/// Activated by NOTAM.
	/// </summary>
	ByNotam,

	/// <summary>
	/// Activated by the airspace use plan.
	/// </summary>
	ByAup,

	/// <summary>
	/// Activity not to be shown.
	/// </summary>
	Unknown,
}
