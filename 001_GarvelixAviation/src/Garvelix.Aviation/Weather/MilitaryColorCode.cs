namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Provides a list of military colour codes.
	/// </summary>
	public enum MilitaryColorCode
	{
		NotSpecified,
		Black,
		Blue,
		White,
		Green,
		Yellow,
		Amber,
		Red,
	}
}
