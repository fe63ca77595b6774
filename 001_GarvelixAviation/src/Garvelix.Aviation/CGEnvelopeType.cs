namespace Garvelix.Aviation;

/// <summary>
/// The kind of centre of gravity envelope of an aircraft.
/// </summary>
public enum CGEnvelopeType
{
}
