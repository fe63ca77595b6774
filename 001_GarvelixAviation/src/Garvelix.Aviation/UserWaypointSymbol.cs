namespace Garvelix.Aviation;

/// <summary>
/// An enumeration containing all of the different possible options for user waypoint symbols.
/// </summary>
public enum UserWaypointSymbol
{
	Circle,
	Square,
	Diamond,
	CrossHorizontal,
	CrossDiagonal,

	/// <summary>
	/// Numbering runs on without gaps across groups: BlueDot is 5, BlueFlag is 12.
	/// </summary>
	BlueDot,
	RedDot,
	GreenDot,
	WhiteDot,
	YellowDot,
	PurpleDot,
	OrangeDot,

	BlueFlag,
	RedFlag,
	GreenFlag,
	WhiteFlag,
	YellowFlag,
	PurpleFlag,
	OrangeFlag,
}
