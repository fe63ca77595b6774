namespace Garvelix.Aviation;

/// <summary>
/// The direction of the turns of an airfield circuit.
/// </summary>
public enum CircuitDirection
{
	/// <summary>
	/// Left-hand circuit.
	/// </summary>
	LeftHand,

	/// <summary>
	/// Right-hand circuit.
	/// </summary>
	RightHand,
}
