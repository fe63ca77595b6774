namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the state of weather from, say, +PRECIP to -PRECIP.
/// </summary>
public enum WeatherStrength
{
	/// <summary>
	/// Light is zero, so an unset strength reads as light.
	/// </summary>
	Light,
	Moderate,
	Heavy,
}
