namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the possible states for GAFOR routes.
/// </summary>
public enum GaforRouteState : byte
{
	/// <summary>
	/// Unknown is zero; the other states follow in declaration order, Closed through Clear.
	/// </summary>
	Unknown,
	Closed,
	Marginal,
	Difficult,
	Open,
	Clear,
}
