#pragma warning disable 1591

namespace Garvelix.Aviation.Weather;

/// <summary>
/// An enumerated type providing the eight compass points (as used for wind direction).
/// </summary>
public enum CompassPoint
{
    /// <summary>
    /// North
    /// </summary>
    North,
    /// <summary>
    /// North-East
    /// </summary>
    NorthEast,
    /// <summary>
    /// East
    /// </summary>
    East,
    /// <summary>
    /// South-East
    /// </summary>
    SouthEast,
    /// <summary>
    /// South
    /// </summary>
    South,
    /// <summary>
    /// South-West
    /// </summary>
    SouthWest,
    /// <summary>
    /// West
    /// </summary>
    West,
    /// <summary>
    /// North-West
    /// </summary>
    NorthWest,
}
