namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides a list of possible definitions for the begin and end date limits.
	/// </summary>
	public enum TimesheetDateType
	{
		/// <summary>
		/// A fixed day and month.
		/// </summary>
		Explicit,

		/// <summary>
		/// Start of daylight saving time.
		/// </summary>
		StartOfDaylightSavings,

		/// <summary>
		/// End of daylight saving time.
		/// </summary>
		EndOfDaylightSavings,
	}
}
