namespace Garvelix.Aviation
{
    /// <summary>
    /// An airfield detail that has a border, which the aerodrome files store with it.
    /// </summary>
    public interface IAirfieldDetailBorder
    {
        /// <summary>
        /// Gets the kind of border.
        /// </summary>
        AirfieldSurfaceBorderType Border { get; }
    }
}
