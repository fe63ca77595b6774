using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A line with a direction marker of a given size.
	/// </summary>
	public class DirectionalPolylineGeometry : PolylineGeometry
	{
		private float markerSize;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectionalPolylineGeometry"/> class, corresponding to a collection of points; with the specified marker size [between 0 and 1].
		/// </summary>
		public DirectionalPolylineGeometry(EarthPosition[] points, float markerSize)
			: base(points)
		{
			// Stored unchecked; keeping it within 0 to 1 is left to the caller.
			this.markerSize = markerSize;
		}

		/// <summary>
		/// Gets the marker size, a value between 0 and 1.
		/// </summary>
		public float MarkerSize { get { return this.markerSize; } }
	}

	/// <summary>
	/// A polyline represented simply as a set of points.
	/// </summary>
	public class PolylineGeometry : MultiplePointsGeometry
	{
		private EarthPosition[] points;

		/// <summary>
		/// Initializes a new instance of the <see cref="PolylineGeometry"/> class with the specified points.
		/// </summary>
		public PolylineGeometry(EarthPosition[] points, SphereRegion clippingRegion)
		{
			if (points == null)
			{
				throw new ArgumentNullException("points");
			}
			// Fewer than two points cannot form a line, and GetPosition relies on index 0
			// existing.
			if (points.Length < 2)
			{
				throw new ArgumentException("points");
			}

			this.points = points;

			// Only perform bounds detection if this is needed
			if (!clippingRegion.IsEmpty)
			{
				// A supplied region is taken as-is and the points are not scanned; otherwise each
				// point widens the range through AddRangePoint.
				this.ClippingRegion = clippingRegion;
			}
			else
			{
				for (int i = 0; i < points.Length; ++i)
				{
					AddRangePoint(points[i]);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PolylineGeometry"/> class with the specified points.
		/// </summary>
		public PolylineGeometry(EarthPosition[] points)
			: this(points, SphereRegion.Empty)
		{
		}

		/// <inheritdoc />
		public override bool ContainsPosition(EarthPosition position)
		{
			// Not applicable
			return false;
		}

		/// <inheritdoc />
		public override EarthPosition GetPosition()
		{
			// The constructor guarantees at least two points, so index 0 always exists.
			return points[0];
		}

		/// <summary>
		/// Gets the points making up this instance.
		/// </summary>
		public EarthPosition[] Points { get { return this.points; } }

		protected override EarthPosition[] CalculatePoints()
		{
			// Returns the stored array itself, the same one exposed by Points.
			return points;
		}

		public override string ToString()
		{
			return "Polyline (" + points.Length.ToString() + " Points)";
		}
	}

	/// <summary>
	/// An area bounded by a boundary.
	/// </summary>
	public class CircleGeometry : AreaGeometry
	{
		private EarthPosition centre;
		private double radius;
		private double milesPerPoint = Double.NaN;

		/// <summary>
		/// Initializes a new instance of the <see cref="CircleGeometry"/> class, corresponding to an area that inscribes a
		/// circle of the specified radius around the specified centre position.
		/// </summary>
		public CircleGeometry(EarthPosition centre, double radius, SphereRegion clippingRegion)
		{
			this.centre = centre;
			this.radius = radius;

			// Only calculate the bounds if we've not been given these
			if (!clippingRegion.IsEmpty && (clippingRegion.LongitudeStart != -180 || clippingRegion.LongitudeSpan != 360))
			{
				// A region covering the whole longitude range (start -180, span 360) is treated
				// like an empty one and replaced by the radius-based bounds below.
				ClippingRegion = clippingRegion;
			}
			else
			{
				// Set clipping region to maximum extents, this is faster and more accurate than automatic range detection
				// since it exploits the fact that we know the actual maximum distance from the centre, but is a lossy
				// implementation since there is some overdraw - however, it is fast and accurate.
				ClippingRegion = new SphereRegion(centre, radius);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircleGeometry"/> class, corresponding to an area that inscribes a
		/// circle of the specified radius around the specified centre position.
		/// </summary>
		public CircleGeometry(EarthPosition centre, double radius)
			: this(centre, radius, SphereRegion.Empty)
		{
		}

		/// <inheritdoc/>
		public override bool ContainsPosition(EarthPosition position)
		{
			return base.ContainsPosition(position);
		}

		private static EarthPosition[] GetCirclePoints(EarthPosition centre, double radius, int pointCount)
		{
			// A zero count gives an empty array; a negative one makes the allocation throw.
			EarthPosition[] points = new EarthPosition[pointCount];
			for (int i = 0; i < points.Length; ++i)
			{
				// Evenly spaced bearings that stop short of 360: with 4 points they are 0, 90, 180
				// and 270, so the first point is not repeated at the end.
				double bearing = ((double)i / (double)points.Length) * 360;
				points[i] = GreatCircle.CalculatePosition(centre, bearing, radius);
			}
			return points;
		}

		public double MilesPerPoint
		{
			get { return this.milesPerPoint; }
			set { this.milesPerPoint = value; }
		}

		/// <summary>
		/// Gets the centre of this circle.
		/// </summary>
		public EarthPosition Centre { get { return this.centre; } }

		/// <summary>
		/// Gets the radius of this circle.
		/// </summary>
		public double Radius { get { return this.radius; } }

		protected override EarthPosition[] CalculatePoints()
		{
			int pointCount = GeometryUtilities.GetCirclePointCount(this.Radius);
			return GetCirclePoints(this.Centre, this.Radius, pointCount);
		}

		public override EarthPosition GetPosition()
		{
			return Centre;
		}

		public override string ToString()
		{
			return "Circle (" + Centre.ToPlainString() + ", Radius " + Radius.ToString() + ")";
		}
	}
}
