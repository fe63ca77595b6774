namespace Garvelix.Aviation;

/// <summary>
/// The kind of border drawn around an airfield surface; the values are those stored in the aerodrome files.
/// </summary>
public enum AirfieldSurfaceBorderType : byte
{
}
