namespace Garvelix.Mapping
{
	/// <summary>
	/// Represents the geometry of an area.
	/// </summary>
	public abstract class AreaGeometry : MultiplePointsGeometry
	{
		/// <summary>
		/// Protected so that only derived area types, such as polygons, can create one.
		/// </summary>
		protected AreaGeometry() : base()
		{
		}
	}
}
