namespace Garvelix.Aviation.Loaders;

/// <summary>
/// Provides whether skydata should be used in the plan view or not.
/// </summary>
public enum SkyDataQuality : byte
{
	/// <summary>
	/// Valid is zero, so a default-initialised value reads as Valid.
	/// </summary>
	Valid,
	UnderDevelopment,
}
