namespace Garvelix.Aviation;

/// <summary>
/// The kinds of mapped airfield detail drawn as an area or a line. The value is the type byte of the aerodrome files.
/// </summary>
public enum AirfieldDetail2DType : byte
{
	/// <summary>
	/// A paved or grass surface.
	/// </summary>
	Surface,

	/// <summary>
	/// The main perimeter of the airfield.
	/// </summary>
	MainPerimeter,

	/// <summary>
	/// A building.
	/// </summary>
	Building,

	/// <summary>
	/// The signal square.
	/// </summary>
	SignalSquare,

	/// <summary>
	/// A surface with a border.
	/// </summary>
	BorderedSurface,

	/// <summary>
	/// A border line.
	/// </summary>
	BorderLine,

	/// <summary>
	/// A label drawn along a line.
	/// </summary>
	LineLabel,

	/// <summary>
	/// A holding point or area.
	/// </summary>
	Hold,

	/// <summary>
	/// A taxiway centreline.
	/// </summary>
	TaxiwayCentreline,

	/// <summary>
	/// A noise sensitive area.
	/// </summary>
	NoiseSensitiveArea,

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

	/// <summary>
	/// Traffic guidance such as a circuit.
	/// </summary>
	TrafficGuidance,
}
