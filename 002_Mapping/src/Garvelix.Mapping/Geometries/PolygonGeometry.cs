namespace Garvelix.Mapping
{
	using System;
	using System.Linq;

	/// <summary>
	/// Represents a geometry for a polygon.
	/// </summary>
	public class PolygonGeometry : AreaGeometry
	{
		private EarthPosition[] points;

		public PolygonGeometry( EarthPosition[] points, SphereRegion clippingRegion ) : base()
		{
			if( points == null )
			{
				throw new ArgumentNullException( "points" );
			}
			// Fewer than three points cannot enclose an area.
			if( points.Length < 3 )
			{
				throw new ArgumentException( "points" );
			}

			this.points = points;

			// we can only optimize clipping if we are given a clipping region.
			// we also don't bother optimizing it if the clipping region is that of the whole world,
			// which can happen if, e.g., the geometry crosses dateline.
			if( !clippingRegion.IsEmpty && ( clippingRegion.LongitudeStart != -180 || clippingRegion.LongitudeSpan != 360 ) )
			{
				this.ClippingRegion = clippingRegion;
			}
			else
			{
				// we need to calculate it ourselves.
				for( int i = 0; i < points.Length; ++i )
				{
					this.AddRangePoint( points[ i ] );
				}
			}
		}

		public PolygonGeometry( EarthPosition[] points )
			: this( points, SphereRegion.Empty )
		{
		}

		/// <summary>
		/// Ensures the points are clockwise.
		/// </summary>
		public override void EnsureClockwise()
		{
			// Only anticlockwise input is reversed; any other direction leaves the points
			// unchanged.
			if( GeometryUtilities.GetPolygonDirection( this.GetPointsUnfiltered() ) == PolygonDirection.Anticlockwise )
			{
				this.Reverse();
			}
		}

		public override EarthPosition GetPosition()
		{
			// The constructor guarantees at least three points, so index 0 always exists.
			return this.points[ 0 ];
		}

		/// <summary>
		/// The points of the polygon.
		/// </summary>
		public EarthPosition[] Points
		{
			get
			{
				return this.points;
			}
		}

		protected override EarthPosition[] CalculatePoints()
		{
			return this.points;
		}

		public override string ToString()
		{
			return "Polygon (" + this.points.Length.ToString() + " Points)";
		}

		private void Reverse()
		{
			// Reverses in place, so the array given to the constructor and returned by Points
			// changes too.
			Array.Reverse( this.points );
			this.InvalidatePoints();
		}
	}
}
