namespace Garvelix.Aviation;

/// <summary>
/// The kind of an airfield surface; the values are those stored in the aerodrome files.
/// </summary>
public enum AirfieldSurfaceType : byte
{
}
