namespace Garvelix.Aviation;

/// <summary>
/// The flight rules a journey is flown under.
/// </summary>
public enum JourneyFlightRules
{
	/// <summary>
	/// Visual flight rules.
	/// </summary>
	Vfr,

	/// <summary>
	/// Instrument flight rules.
	/// </summary>
	Ifr,

	/// <summary>
	/// Partly visual, partly instrument flight rules.
	/// </summary>
	Mixed,
}
