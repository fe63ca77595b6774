namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides a list of possible definitions for the time that a timesheet starts.
	/// </summary>
	public enum TimesheetTimeType
	{
		/// <summary>
		/// This timesheet begins at a specified time of day (which will not vary for seasonal performance).
		/// </summary> 
		Explicit,

		/// <summary>
		/// This timesheet begins relative to sunrise.
		/// </summary>
		RelativeToSunrise,

		/// <summary>
		/// This timesheet begins relative to sunset.
		/// </summary>
		RelativeToSunset,
	}
}
