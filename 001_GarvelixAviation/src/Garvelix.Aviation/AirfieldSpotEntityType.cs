namespace Garvelix.Aviation;

/// <summary>
/// The kinds of mapped airfield detail drawn at a single position. The value is the type byte of the aerodrome files.
/// </summary>
public enum AirfieldSpotEntityType : byte
{
	/// <summary>
	/// A named helicopter landing area.
	/// </summary>
	HelicopterLandingArea,

	/// <summary>
	/// A business such as a restaurant or a maintenance company.
	/// </summary>
	Business,

	/// <summary>
	/// A windsock.
	/// </summary>
	Windsock,

	/// <summary>
	/// A yellow C marking the place to report to.
	/// </summary>
	YellowC,

	/// <summary>
	/// An aerodrome beacon.
	/// </summary>
	Beacon,

	/// <summary>
	/// A fuel pump.
	/// </summary>
	FuelPump,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	Reserved1,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	Reserved2,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	Reserved3,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	Reserved4,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	Reserved5,

	/// <summary>
	/// Reserved for a later kind followed by a byte; skipped when read.
	/// </summary>
	ReservedByte1,

	/// <summary>
	/// Reserved for a later kind followed by a byte; skipped when read.
	/// </summary>
	ReservedByte2,

	/// <summary>
	/// Reserved for a later kind followed by a byte; skipped when read.
	/// </summary>
	ReservedByte3,

	/// <summary>
	/// Reserved for a later kind followed by a string; skipped when read.
	/// </summary>
	ReservedString1,

	/// <summary>
	/// Reserved for a later kind followed by a string; skipped when read.
	/// </summary>
	ReservedString2,

	/// <summary>
	/// Reserved for a later kind followed by a string; skipped when read.
	/// </summary>
	ReservedString3,

	/// <summary>
	/// Reserved for a later kind followed by a byte and a string; skipped when read.
	/// </summary>
	ReservedByteString1,

	/// <summary>
	/// Reserved for a later kind followed by a byte and a string; skipped when read.
	/// </summary>
	ReservedByteString2,

	/// <summary>
	/// Reserved for a later kind followed by a byte and a string; skipped when read.
	/// </summary>
	ReservedByteString3,

	/// <summary>
	/// Reserved for an obstacle, followed by a byte and a height; skipped when read.
	/// </summary>
	ReservedObstacle,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	ReservedEmpty1,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	ReservedEmpty2,

	/// <summary>
	/// Reserved for a later kind without data; skipped when read.
	/// </summary>
	ReservedEmpty3,
}
