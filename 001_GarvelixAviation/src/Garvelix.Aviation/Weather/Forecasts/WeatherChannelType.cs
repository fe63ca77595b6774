namespace Garvelix.Aviation.Weather.Forecasts;

/// <summary>
/// Mapping channel file types to mapping channel enummeration.
/// </summary>
public enum WeatherChannelType : byte
{
	/// <summary>
	/// Explicit byte values from 0 to 5; keep them fixed when adding channels.
	/// </summary>
	VisibilityMetres = 0,
	CeilingFeetAgl = 1,
	CloudTopsFeetAmsl = 2,
	WindDirection = 3,
	WindSpeed = 4,
	HeightZeroDegreeIsotherm = 5,
}
