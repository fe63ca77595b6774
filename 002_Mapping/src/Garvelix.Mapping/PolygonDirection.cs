namespace Garvelix.Mapping
{
	/// <summary>
	/// A direction of travel in a polygon.
	/// </summary>
	public enum PolygonDirection
	{
		/// <summary>
		/// Clockwise rotation
		/// </summary>
		Clockwise,
		/// <summary>
		/// Anticlockwise rotation
		/// </summary>
		Anticlockwise
	}
}
