namespace Garvelix.Mapping
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Represents a geometry for complex shapes.
	/// </summary>
	public class ComplexGeometry : AreaGeometry
	{
		/// <summary>
		/// One buffer is shared by every instance. It only ever grows by doubling, and is touched
		/// only under the sync lock.
		/// </summary>
		private static EarthPosition[] pointCalculation;
		private static object sync = new object();

		private ComplexGeometryStep[] steps;

		public ComplexGeometry( ComplexGeometryStep[] steps, SphereRegion clippingRegion ) : base()
		{
			// At least two steps are required, and the first must be a plain point because an arc
			// starts from the previous step's point.
			if( steps == null || steps.Length < 2 )
			{
				throw new ArgumentException();
			}

			if( steps[ 0 ] is ComplexGeometryArcStep )
			{
				// first step can't be arc.
				throw new ArgumentException();
			}

			this.steps = steps;

			// pick the smallest longitude and the largest longitude.
			// since we deal with arcs, get the points of the arcs into account too.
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
				EarthPosition lastPoint = new EarthPosition();

				foreach( ComplexGeometryStep step in steps )
				{
					ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
					if( arc != null )
					{
						foreach( EarthPosition position in ComplexGeometry.GetArcPoints( arc.Clockwise, lastPoint, arc.Point, arc.ToPoint, arc.Radius ) )
						{
							this.AddRangePoint( position );
						}

						lastPoint = arc.ToPoint;
					}
					else
					{
						this.AddRangePoint( step.Point );
						lastPoint = step.Point;
					}
				}
			}
		}

		public ComplexGeometry( ComplexGeometryStep[] steps )
			: this( steps, SphereRegion.Empty )
		{
		}

		/// <summary>
		/// Ensures the points are clockwise.
		/// </summary>
		public override void EnsureClockwise()
		{
			// note we need to pass the trimmed points due to floating point errors - bug 1443.
			if( GeometryUtilities.GetPolygonDirection( MultiplePointsGeometry.GetPointsAdjustedForDateline( this.GetPointsUnfiltered(), this.CrossesDateline ) ) == PolygonDirection.Anticlockwise )
			{
				this.Reverse();
			}
		}

		private void Reverse()
		{
			// need to calculate the centre points, then go and reverse everything.
			Dictionary<ComplexGeometryArcStep, EarthPosition> arcCentres = new Dictionary<ComplexGeometryArcStep, EarthPosition>();

			EarthPosition lastPoint = EarthPosition.Unknown;
			foreach( ComplexGeometryStep step in this.steps )
			{
				ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
				if( arc != null )
				{
					// Each arc is mapped to the point it starts from, which is the end of the
					// preceding step. That point becomes the reversed arc's end.
					arcCentres[ arc ] = lastPoint;
					lastPoint = arc.ToPoint;
				}
				else
				{
					lastPoint = step.Point;
				}
			}

			List<ComplexGeometryStep> newSteps = new List<ComplexGeometryStep>();

			lastPoint = EarthPosition.Unknown;
			// Walking backwards, each arc is preceded by its original end point and its direction
			// is flipped. Points equal to the last emitted one are skipped so no duplicates
			// appear.
			for( int i = this.steps.Length - 1; i >= 0; --i )
			{
				ComplexGeometryArcStep arc = this.steps[ i ] as ComplexGeometryArcStep;
				if( arc != null )
				{
					// add the point only if it's different to last one.
					// i.e. the previous step wasn't an arc.
					EarthPosition targetPoint = arc.ToPoint;
					EarthPosition sourcePoint = arcCentres[ arc ];

					if( lastPoint != targetPoint )
					{
						newSteps.Add( new ComplexGeometryStep( targetPoint ) );
					}

					newSteps.Add( new ComplexGeometryArcStep( arc.Point, arc.Radius, sourcePoint, !arc.Clockwise ) );
					lastPoint = sourcePoint;
				}
				else
				{
					// add the point only if it's different to the previous one.
					// i.e. the previous step wasn't an arc.
					if( this.steps[ i ].Point != lastPoint )
					{
						newSteps.Add( new ComplexGeometryStep( this.steps[ i ].Point ) );
						lastPoint = this.steps[ i ].Point;
					}
				}
			}

			this.steps = newSteps.ToArray();
			// This clears cached points so they are rebuilt from the new steps.
			this.InvalidatePoints();
		}

		public override EarthPosition GetPosition()
		{
			return this.GetPointsUnfiltered()[ 0 ];
		}

		/// <summary>
		/// The steps describing the geometry.
		/// </summary>
		public ComplexGeometryStep[] Steps
		{
			get
			{
				return this.steps;
			}
		}

		protected override EarthPosition[] CalculatePoints()
		{
			return CreatePoints();
		}

		public static IEnumerable<EarthPosition> GetArcPoints( bool clockwise, EarthPosition from, EarthPosition centre, EarthPosition to, double radius )
		{
			// find the angle we need to cover, and where our first point is.
			double from_angle = GreatCircle.CalculateHeading( centre, from );
			double to_angle = GreatCircle.CalculateHeading( centre, to );

			// Headings are in degrees. Adding 360 keeps the clockwise sweep positive. Example:
			// going from 100 to 40, 40 becomes 400, which gives a 300 sweep clockwise and -(360 +
			// 100 - 400) = -60 anticlockwise.
			if( to_angle < from_angle )
			{
				to_angle += 360;
			}

			// Equal headings drawn clockwise mean a full circle.
			if( clockwise && to_angle == from_angle )
			{
				// 360 degrees arc (counter-clockwise already covers 360 degrees below).
				to_angle += 360;
			}

			double angleBetween = ( clockwise ) ? ( to_angle - from_angle ) : ( -( 360 + from_angle - to_angle ) );

			// find out how many points we need.
			double angleStep = 360.0d / GeometryUtilities.GetCirclePointCount( radius );

			if( !clockwise )
			{
				angleStep = -angleStep;
			}

			// find our first angle, on an angle step boundary.
			// e.g. if the angle of view is 100 . angle step is 60, we need to start from 120 to fix the first to the right step.
			double initialAngle;
			if( from_angle % angleStep == 0 )
			{
				// 60 % 30 == 0 - start at 60 + 30 = 90, because we're already on a step.
				initialAngle = from_angle + angleStep;
			}
			else
			{
				// 170 / 30 = 5.67
				// 6 * 30 = 180
				// we start at 180 for 170 when step is 30 at clockwise.
				// for counter-clockwise step is -30, we start at 150
				initialAngle = ( ( int )Math.Ceiling( from_angle / angleStep ) ) * angleStep;
			}

			// the amount we've skipped.
			angleBetween -= ( initialAngle - from_angle );

			// Truncation drops any partial step, and to is appended afterwards. Example: clockwise
			// from 100 to 200 with step 30 starts at 120 with 80 left, giving 120, 150 and 180,
			// then 200.
			int pointCount = ( int )( angleBetween / angleStep ) + 1;

			for( int i = 0; i < pointCount; ++i )
			{
				yield return GreatCircle.CalculatePosition( centre, initialAngle + ( i * angleStep ), radius );
			}

			yield return to;
		}

		private EarthPosition[] CreatePoints()
		{
			lock( sync )
			{
				if( pointCalculation == null )
				{
					pointCalculation = new EarthPosition[ 128 ];
				}

				int pointCount = 0;
				EarthPosition lastPoint = EarthPosition.Unknown;

				for( int i = 0; i < this.steps.Length; ++i )
				{
					ComplexGeometryStep step = this.steps[ i ];
					ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;

					if( arcStep != null )
					{
						foreach( EarthPosition arcStepPosition in ComplexGeometry.GetArcPoints( arcStep.Clockwise, lastPoint, arcStep.Point, arcStep.ToPoint, arcStep.Radius ) )
						{
							this.AddPoint( arcStepPosition, ref pointCount );
						}

						lastPoint = arcStep.ToPoint;
					}
					else
					{
						this.AddPoint( step.Point, ref pointCount );
						lastPoint = step.Point;
					}
				}

				// only add first point if we're a polygon that doesn't have a "nth point == first point" in the end.
				// bug 1508 + 1544
				if( pointCalculation[ pointCount - 1 ] != pointCalculation[ 0 ] )
				{
					this.AddPoint( pointCalculation[ 0 ], ref pointCount );
				}

				// The points are copied out so that no caller ever holds the shared buffer.
				EarthPosition[] results = new EarthPosition[ pointCount ];
				Array.Copy( pointCalculation, results, pointCount );
				return results;
			}
		}

		private void AddPoint( EarthPosition point, ref int pointCount )
		{
			// realloc if need be.
			if( pointCount == pointCalculation.Length )
			{
				EarthPosition[] newPointCalculation = new EarthPosition[ pointCalculation.Length * 2 ];
				Array.Copy( pointCalculation, 0, newPointCalculation, 0, pointCalculation.Length );
				pointCalculation = newPointCalculation;
			}

			pointCalculation[ pointCount++ ] = point;
		}

		public override string ToString()
		{
			foreach( ComplexGeometryStep step in this.steps )
			{
				if( step is ComplexGeometryArcStep )
				{
					// Any arc makes this "Complex". Otherwise the steps are plain points and the
					// count is of points.
					return "Complex (" + this.steps.Length.ToString() + " Steps)";
				}
			}

			return "Polygon (" + this.steps.Length.ToString() + " Points)";
		}
	}
}
