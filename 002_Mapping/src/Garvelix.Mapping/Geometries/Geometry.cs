namespace Garvelix.Mapping
{
	using System;

	/// <summary>
	/// Represents a geometry of a <see cref="MapObject"/>, expressed in earth coordinated.
	/// </summary>
	[Serializable]
	public abstract class Geometry
	{
		/// <summary>
		/// Returns a value indicating if this geometry is inside the given region.
		/// </summary>
		/// <param name="clippingRegion"></param>
		public abstract bool IsInside( SphereRegion clippingRegion );

		/// <summary>
		/// Returns a position representative of this geometry, or just its definition.
		/// </summary>
		public abstract EarthPosition GetPosition();
	}
}
