using System.ComponentModel;

namespace Garvelix.Aviation.Weather;

/// <summary>
/// An enumeration providing all of the possible values for weather shown at airfields.
/// </summary>
/// <remarks>
/// <para>The data for these weather types comes from Metar reports.</para>
/// </remarks>
public enum WeatherType
{
    /// <summary>
    /// Drizzle
    /// </summary>
    Drizzle,
    /// <summary>
    /// Rain
    /// </summary>
    Rain,
    /// <summary>
    /// Snow
    /// </summary>
    Snow,
    /// <summary>
    /// Hail
    /// </summary>
    Hail,
    /// <summary>
    /// Squalls.
    /// </summary>
    Squalls,
    /// <summary>
    /// Small hail or snow pellets
    /// </summary>
    [Description("Small Hail")]
    SmallHail,
    /// <summary>
    /// Snow grains. Rice like particles.
    /// </summary>
    [Description("Snow Grains")]
    SnowGrains,
    /// <summary>
    /// Diamond dust / Ice Crystals
    /// </summary>
    [Description("Diamond Dust")]
    DiamondDust,
    /// <summary>
    /// Ice pellets (sleet)
    /// </summary>
    [Description("Ice Pellets")]
    IcePellets,
    /// <summary>
    /// Mist
    /// </summary>
    Mist,
    /// <summary>
    /// Fog
    /// </summary>
    Fog,
    /// <summary>
    /// Smoke
    /// </summary>
    Smoke,
    /// <summary>
    /// Haze
    /// </summary>
    Haze,
    /// <summary>
    /// Volcanic Ash
    /// </summary>
    [Description("Volcanic Ash")]
    VolcanicAsh,
    /// <summary>
    /// Widespread dust
    /// </summary>
    [Description("Widespread Dust")]
    WidespreadDust,
    /// <summary>
    /// Sand
    /// </summary>
    Sand,
    /// <summary>
    /// Sandstorm
    /// </summary>
    Sandstorm,
    /// <summary>
    /// Dust storm
    /// </summary>
    Duststorm,
    /// <summary>
    /// Tornado / Water Spout
    /// </summary>
    [Description("Funnel Cloud")]
    FunnelCloud,
    /// <summary>
    /// Showers. Check METAR reports for specifics.
    /// </summary>
    Showers,
    /// <summary>
    /// Thunder storm
    /// </summary>
    Thunderstorm,
    /// <summary>
    /// Unknown precipitation
    /// </summary>
    [Description("Unknown Precipitation")]
    UnknownPrecipitation,
    /// <summary>
    /// Dust devils
    /// </summary>
    [Description("Dust Devil")]
    DustDevil,
}
