namespace Garvelix.Aviation.Weather;

/// <summary>
/// An enumeration providing the two different types of wind direction.
/// </summary>
public enum WindDirectionType
{
    /// <summary>
    /// The wind direction is a specific number of degrees.
    /// </summary>
    Specific,
    /// <summary>
    /// The wind direction is variable.
    /// </summary>
    Variable,
}
