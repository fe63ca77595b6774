namespace Garvelix.Aviation;

/// <summary>
/// The intensity of runway approach lighting; stored in two bits of the runway data, so values stay below 4.
/// </summary>
public enum LightingIntensity : byte
{
}
