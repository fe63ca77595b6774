namespace Garvelix.Aviation;

/// <summary>
/// The kinds of airfield traffic guidance.
/// </summary>
public enum AirfieldTrafficGuidanceType : byte
{
	/// <summary>
	/// A circuit around the runway.
	/// </summary>
	LateralCircuit = 0,
}
