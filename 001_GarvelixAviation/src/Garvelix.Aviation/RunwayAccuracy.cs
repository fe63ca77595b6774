namespace Garvelix.Aviation;

/// <summary>
/// Provides the source of the runway data.
/// </summary>
public enum RunwayAccuracy : byte
{
	/// <summary>
	/// Unknown accuracy of runway.
	/// </summary>
	Unknown,

	/// <summary>
	/// Official runway data.
	/// </summary>
	Official,

	/// <summary>
	/// Runway data from an aerial survey.
	/// </summary>
	AerialSurvey,

	/// <summary>
	/// Reported runway data.
	/// </summary>
	Reported,
}
