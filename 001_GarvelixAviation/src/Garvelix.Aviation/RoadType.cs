namespace Garvelix.Aviation;

/// <summary>
/// Provides the types of road that are used by the OSMR (“OpenStreetMap Road”) format.
/// </summary>
public enum RoadType : byte
{
	/// <summary>
	/// Explicit byte codes from 0 to 6; keep each number unchanged when adding road types.
	/// </summary>
	Motorway = 0x00,
	Trunk = 0x01,
	Primary = 0x02,
	Secondary = 0x03,
	Tunnel = 0x04,
	SlipRoad = 0x05,
	Local = 0x06,
}
