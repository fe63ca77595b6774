namespace Garvelix.Aviation;

/// <summary>
/// Provides a list of values for the type of scenery label entity.
/// </summary>
public enum SceneryLabelType : byte
{
	/// <summary>
	/// Implicit byte values from zero; reordering members changes each member's number.
	/// </summary>
	Landscape1,
	Landscape2,
	Landscape3,
	Landscape4,
	Landscape5,
	Landscape6,
	Waterscape1,
	Waterscape2,
	Waterscape3,
	Waterscape4,
	Waterscape5,
	Waterscape6,
	River1,
	River2,
	River3,
	MountainSummit,
	Country,
}
