namespace Garvelix.Aviation;

/// <summary>
/// The kind of business found at a spot on an airfield; the values are those stored in the aerodrome files.
/// </summary>
public enum AirfieldBusinessType : byte
{
}
