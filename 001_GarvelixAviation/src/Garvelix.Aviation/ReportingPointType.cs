namespace Garvelix.Aviation;

/// <summary>
/// The types of reporting point. Stored in a byte of the packed reporting point data.
/// </summary>
public enum ReportingPointType : byte
{
	/// <summary>
	/// A visual reporting point.
	/// </summary>
	VisualReportingPoint,

	/// <summary>
	/// A mandatory visual reporting point; stored as a visual reporting point with the mandatory flag.
	/// </summary>
	Mandatory,

	/// <summary>
	/// A reporting point of an aerodrome.
	/// </summary>
	ReportingPoint,

	/// <summary>
	/// A helicopter reporting point.
	/// </summary>
	HelicopterReportingPoint,

	/// <summary>
	/// A disused airfield used as a reporting point.
	/// </summary>
	DisusedAirfield,

	/// <summary>
	/// A point designated by an aerodrome.
	/// </summary>
	AerodromeDesignatedPoint,

	/// <summary>
	/// An airways (instrument) reporting point.
	/// </summary>
	AirwaysReportingPoint,

	/// <summary>
	/// A glider turning point.
	/// </summary>
	GliderTurningPoint,
}
