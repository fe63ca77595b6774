namespace Garvelix.Aviation;

/// <summary>
/// Defines the possible time coordinate systems used for time sheets.
/// </summary>
public enum TimeReferenceSystem
{
	/// <summary>
	/// Coordinated Universal Time (UTC). There is no leap second in UTC.
	/// </summary>
	UTC,

	/// <summary>
	/// UTC with leap second.
	/// </summary>
	/// <remarks>
	/// All equipments using the UTCW system will have to apply a number of seconds to their own system every 30 June and 31 December at 23.59.00 UTC. It is at this very specific time that all the UTCW-based equipments (including IRS etc.) shall take into account the algebraic value of the leap second. In the UTCW system, the standard 60-second minute (00 to 59) will be replaced with a 61-second minute (00 to 60).
	/// </remarks>
	UTCW,
}
