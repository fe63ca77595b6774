namespace Garvelix.Aviation;

/// <summary>
/// Represents the different possibilities for vertical navigation labels.
/// </summary>
public enum VerticalNavigationLabel
{
	/// <summary>
	/// No label.
	/// </summary>
	None,

	/// <summary>
	/// Top of climb.
	/// </summary>
	TopOfClimb,

	/// <summary>
	/// Top of the descent.
	/// </summary>
	TopOfDescent,

	/// <summary>
	/// Bottom of climb.
	/// </summary>
	BottomOfClimb,

	/// <summary>
	/// Bottom of descent.
	/// </summary>
	BottomOfDescent,

	/// <summary>
	/// A climb from one cruising level to a higher one.
	/// </summary>
	IncreaseAltitude,

	/// <summary>
	/// A descent from one cruising level to a lower one.
	/// </summary>
	DecreaseAltitude,
}
