namespace Garvelix.Aviation
{
	/// <summary>
	/// The terrain elevation at one point sampled along a route.
	/// </summary>
	public struct EnrouteElevationEntry
	{
		/// <summary>
		/// The index of the route (leg) the point lies on.
		/// </summary>
		public int RouteIndex { get; set; }

		/// <summary>
		/// The distance of the point along the route, in nautical miles.
		/// </summary>
		public float Distance { get; set; }

		/// <summary>
		/// The highest terrain at the point, in feet (0 where there is no terrain data).
		/// </summary>
		public float Elevation { get; set; }

		/// <summary>
		/// The highest terrain or spot elevation within the horizontal terrain clearance either side of the point, in feet.
		/// </summary>
		public float MaximumElevation { get; set; }
	}
}
