namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides a list of cloud coverage levels using the Okta scale.
/// </summary>
public enum CloudCoverage
{
	/// <summary>
	/// Members are ordinals 0 to 3 in rising coverage, not okta counts.
	/// </summary>
	Few,
	Scattered,
	Broken,
	Overcast,
}
