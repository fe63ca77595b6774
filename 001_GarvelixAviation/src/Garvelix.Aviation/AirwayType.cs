namespace Garvelix.Aviation;

/// <summary>
/// The kinds of airway. Stored in a byte of the packed airway data. Sections of a type below LongAirwayUnmapped are not put on the map.
/// </summary>
public enum AirwayType : byte
{
	/// <summary>
	/// The type is not known.
	/// </summary>
	Unknown = 0,

	/// <summary>
	/// A class A airway.
	/// </summary>
	ClassA,

	/// <summary>
	/// A class B airway.
	/// </summary>
	ClassB,

	/// <summary>
	/// A class C airway.
	/// </summary>
	ClassC,

	/// <summary>
	/// A class D airway.
	/// </summary>
	ClassD,

	/// <summary>
	/// A class E airway.
	/// </summary>
	ClassE,

	/// <summary>
	/// A class E airway that is also a transponder mandatory zone.
	/// </summary>
	ClassETmz,

	/// <summary>
	/// The first type whose sections are put on the map.
	/// </summary>
	LongAirwayUnmapped,

	/// <summary>
	/// An ATS route.
	/// </summary>
	AtsRoute,

	/// <summary>
	/// A VFR route.
	/// </summary>
	VfrRoute,

	/// <summary>
	/// A helicopter route.
	/// </summary>
	HeliRoute,

	/// <summary>
	/// A military route.
	/// </summary>
	MilitaryRoute,

	/// <summary>
	/// A GAFOR route.
	/// </summary>
	GaforRoute,

	/// <summary>
	/// A route through a mountain pass.
	/// </summary>
	PassRoute,

	/// <summary>
	/// An airway of the overview layer; mapped but not found by designator.
	/// </summary>
	HugeAirway,

	/// <summary>
	/// An upper airway of the overview layer; mapped but not found by designator.
	/// </summary>
	HugeAirwayHiGram,

	/// <summary>
	/// A lower airway of the overview layer; mapped but not found by designator.
	/// </summary>
	HugeAirwayLowGram,

	/// <summary>
	/// A navigation track of the overview layer; mapped but not found by designator.
	/// </summary>
	HugeNavtrack,

	/// <summary>
	/// An upper navigation track of the overview layer; mapped but not found by designator.
	/// </summary>
	HugeNavtrackhigram,
}
