namespace Garvelix.Aviation
{
    /// <summary>
    /// An airfield detail that carries a text, which the aerodrome files store with it.
    /// </summary>
    public interface IAirfieldDetailText
    {
        /// <summary>
        /// Gets the text shown with the detail.
        /// </summary>
        string Text { get; }
    }
}
