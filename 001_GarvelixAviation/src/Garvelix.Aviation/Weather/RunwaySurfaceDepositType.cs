/*
 * Lists runway surface deposit types with explicit values 0 to 10. Most members carry a
 * Description attribute with display text.
 */
using System.ComponentModel;

namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the possible types of deposit on the runway surface.
/// </summary>
public enum RunwaySurfaceDepositType
{
	/// <summary>
	/// ClearAndDry is 0, so a default value of this type means clear and dry.
	/// </summary>
	[Description("Clear and dry")]
	ClearAndDry = 0,

	/// <summary>
	/// Damp is the only member here without a Description attribute.
	/// </summary>
	Damp = 1,

	[Description("Wet or water patches")]
	WetOrWaterPatches = 2,

	[Description("Rime or frost < 1mm")]
	RimeOrFrostSub1MM = 3,

	[Description("Dry snow")]
	DrySnow = 4,

	[Description("Wet snow")]
	WetSnow = 5,

	[Description("Slush")]
	Slush = 6,

	[Description("Ice")]
	Ice = 7,

	[Description("Compacted or rolled snow")]
	CompactedOrRolledSnow = 8,

	[Description("Frozen ruts or ridges")]
	FrozenRutsOrRidges = 9,

	[Description("Not reported")]
	NotReported = 10,
}
