namespace Garvelix.Aviation.Weather;

/// <summary>
/// An enumeration providing all of the possible values for weather shown at airfields.
/// </summary>
/// <remarks>
/// <para>The data for these weather types comes from Metar reports.</para>
/// </remarks>
public enum WeatherVariant
{
    /// <summary>
    /// Normal
    /// </summary>
    Normal,
    /// <summary>
    /// Shallow fog.
    /// </summary>
    Shallow,
    /// <summary>
    /// Covering parts of the aerodrome.
    /// </summary>
    Patches,
    /// <summary>
    /// Drifting snow
    /// </summary>
    Drifting,
    /// <summary>
    /// Blowing dust
    /// </summary>
    Blowing,
    /// <summary>
    /// Supercooled water.
    /// </summary>
    Supercooled,
    /// <summary>
    /// Partial covering over the aerodrome.
    /// </summary>
    PartialCoveringAerodrome,
}
