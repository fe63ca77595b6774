namespace Garvelix.Aviation;

/// <summary>
/// The way an approach joins an airfield circuit.
/// </summary>
public enum CircuitJoinType
{
}
