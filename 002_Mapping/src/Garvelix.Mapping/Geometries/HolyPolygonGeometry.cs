namespace Garvelix.Mapping
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A polygon geometry that may have holes.
	/// </summary>
	public class HolyPolygonGeometry : AreaGeometry
	{
		/// <summary>
		/// Offset into points where each ring starts, in ascending order. Entry 0 is the boundary
		/// and later entries are holes.
		/// </summary>
		private int[] startIndices;
		private EarthPosition[] points;

		public HolyPolygonGeometry( EarthPosition[] points, int[] startIndices, SphereRegion clippingRegion )
		{
			if( points == null )
			{
				throw new ArgumentNullException( "points" );
			}

			this.points = points;
			this.startIndices = startIndices;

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
				foreach( EarthPosition position in points )
				{
					// Grows the range to cover every point, including the hole points.
					this.AddRangePoint( position );
				}
			}
		}

		public HolyPolygonGeometry( EarthPosition[] points, int[] startIndices )
			: this( points, startIndices, SphereRegion.Empty )
		{
		}

		/// <summary>
		/// Gets the number of points for the given index (0 is the boundary, > 0 is a hole).
		/// </summary>
		public int GetNumberOfPoints( int holeIndex )
		{
			// The last ring runs to the end of points. For example, with 10 points and
			// startIndices {0, 6}, ring 0 has 6 points and ring 1 has 4.
			if( holeIndex < this.startIndices.Length - 1 )
			{
				return this.startIndices[ holeIndex + 1 ] - this.startIndices[ holeIndex ];
			}

			return this.Points.Length - this.startIndices[ holeIndex ];
		}

		/// <summary>
		/// Ensures the points are in the expected direction.
		/// </summary>
		public override void EnsureClockwise()
		{
			// Rebuilt ring by ring. Reversing only flips the order within a ring, so every ring
			// keeps its length and startIndices stays valid.
			var newPoints = new List<EarthPosition>();
			for( int i = 0; i < startIndices.Length; ++i )
			{
				int startIndex = startIndices[ i ];
				int length = ( i < startIndices.Length - 1 ) ? ( startIndices[ i + 1 ] - startIndex ) : ( points.Length - startIndex );
				var temporaryPoints = new EarthPosition[ length ];
				Array.Copy( points, startIndices[ i ], temporaryPoints, 0, length );

				if( i == 0 )
				{
					// boundary.
					PolygonDirection direction = GeometryUtilities.GetPolygonDirection( temporaryPoints );
					// The boundary must end up clockwise. Holes are handled the opposite way
					// below.
					if( direction == PolygonDirection.Anticlockwise )
					{
						Array.Reverse( temporaryPoints );
					}

					newPoints.AddRange( temporaryPoints );
				}
				else
				{
					// hole.
					PolygonDirection direction = GeometryUtilities.GetPolygonDirection( temporaryPoints );
					// Holes must end up anticlockwise, the opposite of the boundary.
					if( direction == PolygonDirection.Clockwise )
					{
						Array.Reverse( temporaryPoints );
					}

					newPoints.AddRange( temporaryPoints );
				}
			}

			points = newPoints.ToArray();
			// Called because points now refers to a new array.
			this.InvalidatePoints();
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

		public int[] StartIndices
		{
			get
			{
				return this.startIndices;
			}
		}

		protected override EarthPosition[] CalculatePoints()
		{
			return this.points;
		}

		/// <summary>
		/// Gets the individual polygons of the geometry.
		/// </summary>
		public EarthPosition[][] GetPolygons()
		{
			// Each ring is copied into a new array, so replacing entries in the result does not
			// change points.
			EarthPosition[][] results = new EarthPosition[ this.startIndices.Length ][];

			for( int i = 0; i < this.startIndices.Length; ++i )
			{
				int length = ( i < this.startIndices.Length - 1 ) ? ( this.startIndices[ i + 1 ] - this.startIndices[ i ] ) : ( this.points.Length - this.startIndices[ i ] );
				var temporaryPoints = new EarthPosition[ length ];
				Array.Copy( this.points, this.startIndices[ i ], temporaryPoints, 0, length );
				results[ i ] = temporaryPoints;
			}

			return results;
		}

		/// <summary>
		/// Returns a value indicating whether the given position is inside the polygon.
		/// </summary>
		public override bool ContainsPosition( EarthPosition position )
		{
			// Cheap range test first, which skips the per-ring polygon tests for positions
			// outside.
			if( !this.ClippingRegion.Contains( position ) )
			{
				return false;
			}

			// add 360 to negative longitudes if they are relative to 180 degrees longitude (center of the world).
			// this makes PointInPolygon behave when the polygon crosses the Date Line.
			if( this.CrossesDateline && position.LongitudeInDegrees < 0 )
			{
				// For example, -170 becomes 190, so it lies on the same side as the adjusted
				// polygon points.
				position.LongitudeInDegrees += 360;
			}

			var polygons = this.GetPolygons();
			// Each ring is adjusted with the same dateline flag so that its longitudes match the
			// shifted position.
			polygons[ 0 ] = MultiplePointsGeometry.GetPointsAdjustedForDateline( polygons[ 0 ], this.CrossesDateline );
			if( !GeometryUtilities.PointInPolygon( polygons[ 0 ], position ) )
			{
				return false;
			}

			for( int i = 1; i < polygons.Length; ++i )
			{
				polygons[ i ] = MultiplePointsGeometry.GetPointsAdjustedForDateline( polygons[ i ], this.CrossesDateline );

				if( GeometryUtilities.PointInPolygon( polygons[ i ], position ) )
				{
					// location is inside a hole.
					return false;
				}
			}

			return true;
		}

		public override string ToString()
		{
			return "Holy Polygon (" + this.startIndices.Length.ToString() + ")";
		}

		public override EarthPosition GetPosition()
		{
			// Throws if points is empty. Otherwise the first boundary point stands for the
			// geometry.
			return this.points[ 0 ];
		}
	}
}
