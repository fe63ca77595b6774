namespace Garvelix.Mapping
{
	/// <summary>
	/// Describes general directions.
	/// </summary>
	public enum DirectionCategory
	{
		/// <summary>
		/// The direction is ahead of the reference.
		/// </summary>
		Ahead,
		/// <summary>
		/// The direction is left of the reference.
		/// </summary>
		Left,
		/// <summary>
		/// The direction is right of the reference.
		/// </summary>
		Right,
		/// <summary>
		/// The direction is behind the reference.
		/// </summary>
		Behind
	}
}
