namespace Garvelix.Mapping
{
	using System;
	using System.Linq;

	/// <summary>
	/// Represents a geometry containing multiple points.
	/// </summary>
	public abstract class MultiplePointsGeometry : Geometry
	{
		/// <summary>
		/// Kept in step with clippingRegion: both AddRangePoint and the ClippingRegion setter
		/// recompute it whenever the region changes.
		/// </summary>
		private float largestDimensionNm;
		private SphereRegion clippingRegion;

		private EarthPosition[] points;
		private bool pointsCrossDateline;

		/// <summary>
		/// Calculates the points of the geometry.
		/// </summary>
		protected abstract EarthPosition[] CalculatePoints();

		protected MultiplePointsGeometry() : base()
		{
		}

		/// <summary>
		/// Ensures the points are in the expected direction.
		/// </summary>
		public virtual void EnsureClockwise()
		{
		}

		protected void AddRangePoint( EarthPosition position )
		{
			// An empty region is replaced by one built around the first point. Later points widen
			// the existing region.
			if( this.clippingRegion.IsEmpty )
			{
				this.clippingRegion = new SphereRegion( position );
			}
			else
			{
				this.clippingRegion.AddRangePoint( position );
			}

			// Recomputed after every added point, so LargestDimensionNm always reflects the region
			// as it stands.
			this.largestDimensionNm = ( float )this.clippingRegion.CalculateApproximateLargestDimensionNm();
		}

		/// <summary>
		/// Gets the approximate size of the geometry, in nautical miles.
		/// If the geometry is a circle, this gives its diameter.
		/// </summary>
		public float LargestDimensionNm
		{
			get
			{
				return this.largestDimensionNm;
			}
		}

		/// <summary>
		/// Gets the clipping region of the geometry.
		/// </summary>
		public SphereRegion ClippingRegion
		{
			get
			{
				// Reading the region before any range point or region has been set throws instead
				// of handing back an empty region.
				if( this.clippingRegion.IsEmpty )
				{
					throw new InvalidOperationException();
				}

				return this.clippingRegion;
			}
			protected set
			{
				if( value.IsEmpty )
				{
					throw new ArgumentNullException( "value" );
				}

				this.clippingRegion = value;
				this.largestDimensionNm = ( float )this.clippingRegion.CalculateApproximateLargestDimensionNm();
			}
		}

		/// <summary>
		/// Returns a value indicating whether the points of this geometry cross dateline, and whether we needed to
		/// adjust them internally.
		/// </summary>
		public bool CrossesDateline
		{
			get
			{
				// The flag is only set while the points are calculated, so the calculation is
				// forced before it is read.
				this.GetPointsUnfiltered();
				return this.pointsCrossDateline;
			}
		}

		public override bool IsInside( SphereRegion clippingRegion )
		{
			if( this.clippingRegion.IsEmpty )
			{
				throw new InvalidOperationException();
			}

			return this.clippingRegion.IntersectsWith( clippingRegion );
		}

		/// <summary>
		/// Gets the points associated with this geometry.
		/// Unlike the other methods, there is no built-in filtering based on dateline, so some points might be
		/// in neighbouring 360 degree slices (like west of -180 or east of 180).
		/// </summary>
		public EarthPosition[] GetPointsUnfiltered()
		{
			// The cached array is returned until InvalidatePoints clears it. Callers get the same
			// instance every time.
			if( this.points != null )
			{
				return this.points;
			}

			// the calculateion will almost always work with GetPoints() instead of GetPointsUnfiltered(), because the
			// calculation will most likely work with the region within which the geometry should be shown.
			// note: we don't need a lock here because it doesn't really matter if the calculation is executed more
			// than once between threads; the points are only kept once they are checked and the dateline handled.
			EarthPosition[] points = this.CalculatePoints();
			if( points == null )
			{
				// if that happens, the concrete implementation of CalculatePoints() is flawed.
				throw new InvalidOperationException( this.GetType().FullName );
			}

			// make sure none of the points are invalid and also find smallest and largest longitude.
			double smallestLongitude = double.MaxValue;
			double largestLongitude = double.MinValue;
			foreach( EarthPosition position in points )
			{
				if( !EarthPosition.IsValid( position ) )
				{
					throw new GeometryException( "Geometry returned an invalid position." );
				}

				smallestLongitude = Math.Min( smallestLongitude, position.LongitudeInDegrees );
				largestLongitude = Math.Max( largestLongitude, position.LongitudeInDegrees );
			}

			// Only the smallest and largest longitudes are passed to the dateline test, not each
			// edge.
			this.pointsCrossDateline = GeometryUtilities.CrossesDateline( smallestLongitude, largestLongitude );

			// Both longitude extremes are added at the region's current northern edge. This widens
			// the longitude range without changing the latitude range.
			if( this.pointsCrossDateline )
			{
				// this is very important for culling.
				this.clippingRegion.AddRangePoint( new EarthPosition( -180, this.ClippingRegion.FurthestNorth ) );
				this.clippingRegion.AddRangePoint( new EarthPosition( 180, this.ClippingRegion.FurthestNorth ) );
			}

			// The cache is assigned only after validation and dateline handling. A concurrent
			// caller can never see unchecked points.
			this.points = points;
			return this.points;
		}

		/// <summary>
		/// Invalidates the points.
		/// </summary>
		protected void InvalidatePoints()
		{
			// The next GetPointsUnfiltered call recalculates the points and re-evaluates
			// CrossesDateline.
			this.points = null;
		}

		/// <summary>
		/// Returns a value indicating whether the given position is within this geometry.
		/// </summary>
		public virtual bool ContainsPosition( EarthPosition position )
		{
			// The cheap bounding-region test runs first. The polygon test is skipped for positions
			// outside it.
			if( !this.ClippingRegion.Contains( position ) )
			{
				return false;
			}

			var adjustedPoints = GetPointsAdjustedForDateline( this.GetPointsUnfiltered(), this.CrossesDateline );

			// add 360 to negative longitudes if they are relative to 180 degree longitude (center of the world).
			// this makes PointInPolygon behave when the polygon crosses the Date Line.
			if( this.CrossesDateline && position.LongitudeInDegrees < 0 )
			{
				// The tested position is shifted by the same rule as the polygon, so both lie in
				// one 0 to 360 frame. Example: -170 becomes 190.
				position.LongitudeInDegrees += 360;
			}

			return GeometryUtilities.PointInPolygon( adjustedPoints, position );
		}

		/// <summary>
		/// Gets the points adjusted for dateline if necessary.
		/// This means all points of longitudes &lt; 0 will get 360 added.
		/// </summary>
		/// <param name="positions"></param>
		/// <param name="crossesDateline"></param>
		public static EarthPosition[] GetPointsAdjustedForDateline( EarthPosition[] positions, bool crossesDateline )
		{
			if( crossesDateline )
			{
				// this point crosses the Date Line or either Prime Meridian or 180 degrees longitude.
				// we need to convert south negative longitudes to 180 plus their remainder so that they will work with
				// coordinate calculations. When converting back to lat/lon/to draw, we look for longitudes greater than
				// 180 and convert them back to south negative.
				var results = new EarthPosition[ positions.Length ];
				// When there is no crossing, the caller receives the very array passed in, so it
				// must not be modified.
				Array.Copy( positions, 0, results, 0, positions.Length );

				// add 360 to negative longitudes if they are relative to 180 degree longitude (center of the world).
				// this makes PointInPolygon behave when the polygon crosses the Date Line.
				for( int i = 0; i < results.Length; ++i )
				{
					if( results[ i ].LongitudeInDegrees < 0 )
					{
						// Example: a polygon spanning 170 to -175 becomes 170 to 185, which is
						// continuous for planar tests.
						results[ i ].LongitudeInDegrees += 360;
					}
				}

				return results;
			}

			return positions;
		}

		public override string ToString()
		{
			return "Multiple Points (" + this.GetPointsUnfiltered().Length.ToString() + ")";
		}
	}
}
