namespace Garvelix.Aviation;

/// <summary>
/// Provides a list of possible values for the type of elevation data.
/// </summary>
public enum SpotElevationType : byte
{
	/// <summary>
	/// The elevation data has been obtained from a survey.
	/// </summary>
	Surveyed,

	/// <summary>
	/// The elevation of the point was derived from nearby data.
	/// </summary>
	Derived,

	/// <summary>
	/// The point is a mountain summit.
	/// </summary>
	Mountain,
}
