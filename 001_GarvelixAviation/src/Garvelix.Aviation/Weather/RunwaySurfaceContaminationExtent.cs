using System.ComponentModel;

namespace Garvelix.Aviation.Weather;

/// <summary>
/// Provides the possible levels of the runway surface contamination extent.
/// </summary>
public enum RunwaySurfaceContaminationExtent
{
	/// <summary>
	/// No member is zero, so a default value matches none; keep the explicit numbers 1, 2, 5, 9,
	/// 10.
	/// </summary>
	[Description("Less than 10% of runway")]
	PercentLess10 = 1,

	[Description("11% - 25% of runway")]
	Percent11to25 = 2,

	[Description("26% - 50% of runway")]
	Percent26to50 = 5,

	[Description("51% - 100% of runway")]
	Percent51to100 = 9,

	[Description("Not reported")]
	NotReported = 10,
}
