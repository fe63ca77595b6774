namespace Garvelix.Aviation
{
    /// <summary>
    /// An airfield detail that has a surface, which the aerodrome files store with it.
    /// </summary>
    public interface IAirfieldDetailSurface
    {
        /// <summary>
        /// Gets the kind of surface.
        /// </summary>
        AirfieldSurfaceType Surface { get; }
    }
}
