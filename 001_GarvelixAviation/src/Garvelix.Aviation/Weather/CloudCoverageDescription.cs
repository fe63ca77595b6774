using System;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Provides a description of the overall cloud coverage in general terms.
	/// </summary>
	[Flags]
	public enum CloudCoverageDescription
	{
		/// <summary>
		/// Absent is zero, so HasFlag(Absent) is always true; Cavok and NoSignificantCloud take 1
		/// and 2.
		/// </summary>
		Absent = 0,
		Cavok,
		NoSignificantCloud,
		SkyClear = 4,
	}
}
