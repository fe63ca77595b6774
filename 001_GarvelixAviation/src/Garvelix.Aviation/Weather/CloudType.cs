namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the type of cloud.
/// </summary>
public enum CloudType
{
	/// <summary>
	/// Unknown is zero, so an unset cloud type reads as Unknown.
	/// </summary>
	Unknown,
	Cumulus,
	ToweringCumulus,
	Altocumulus,
	Cumulonimbus,
	Cirrus,
	Stratocumulus,
}
