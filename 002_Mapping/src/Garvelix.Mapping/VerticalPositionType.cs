namespace Garvelix.Mapping
{
	/// <summary>
	/// Modes for specifying vertical position of an entity above or below sea-level.
	/// </summary>
	public enum VerticalPositionType : byte
	{
		/// <summary>
		/// Height above or below sea-level. For static entities.
		/// </summary>
		Height,

		/// <summary>
		/// Altitude above or below sea-level. For flying entities.
		/// </summary>
		Altitude,

		/// <summary>
		/// Flight Level above or below 29,000 ft. For flying entities.
		/// </summary>
		FlightLevel,

		/// <summary>
		/// No valid vertical position; the type of <see cref="VerticalPosition.Invalid"/>.
		/// </summary>
		Invalid = 7
	}
}
