namespace Garvelix.Aviation.Loaders;

/// <summary>
/// Shapes geography type allows for different processing of the shape object.
/// </summary>
internal enum PointGeographyType
{
	RailwayTunnelEntrance = 0,
	/// <summary>
	/// No member has the value 1; keep the explicit numbers when adding members.
	/// </summary>
	SceneryLabel = 2,
	InstrumentFan = 3,
	MountainPass = 4,
	RoadTunnelEntrance = 5,
	RoadLabel2 = 6,
	PointOfInterest = 7,
}
