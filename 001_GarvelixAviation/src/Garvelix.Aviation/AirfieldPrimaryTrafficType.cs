namespace Garvelix.Aviation;

/// <summary>
/// The main kind of traffic an airfield serves. Stored in four bits of the aerodrome flags; 0 (unknown) is the default.
/// </summary>
public enum AirfieldPrimaryTrafficType
{
	/// <summary>
	/// The traffic type is not known.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// An aerodrome for aeroplanes (letter A).
	/// </summary>
	Airfield,

	/// <summary>
	/// A heliport (letter H).
	/// </summary>
	Heliport,

	/// <summary>
	/// A seaplane base (letter S).
	/// </summary>
	SeaplaneBase,

	/// <summary>
	/// A microlight site (letter M).
	/// </summary>
	MicrolightSite,

	/// <summary>
	/// A disused airfield (letter D).
	/// </summary>
	Disused,

	/// <summary>
	/// A gliding site (letter G).
	/// </summary>
	GlidingSite,

	/// <summary>
	/// A ballooning site (letter B).
	/// </summary>
	BallooningSite,
}
