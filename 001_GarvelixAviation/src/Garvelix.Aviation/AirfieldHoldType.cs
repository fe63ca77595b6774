namespace Garvelix.Aviation;

/// <summary>
/// The kind of an airfield hold; the values are those stored in the aerodrome files and must stay below 128, whose bit flags a flipped label.
/// </summary>
public enum AirfieldHoldType : byte
{
}
