using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A course flown from a start position to a finish position, either along a great circle or a rhumb line.
	/// </summary>
	/// <remarks>Distances are in nautical miles and tracks in degrees true, on a sphere of radius <see cref="EarthPosition.EARTHRADIUS"/>.</remarks>
	public abstract class CourseBase
	{
		private EarthPosition start;
		private EarthPosition finish;
		private double distance;
		private double track;
		/// <summary>
		/// The default all-zero region means "not computed yet"; it is filled on first use.
		/// </summary>
		private SphereRegion clippingRegion;

		/// <summary>
		/// Initializes the course with its end positions, its length and its initial track.
		/// </summary>
		protected CourseBase(EarthPosition start, EarthPosition finish, double distance, double track)
		{
			this.start = start;
			this.finish = finish;
			this.distance = distance;
			this.track = track;
		}

		/// <summary>
		/// Gets the position the course starts at.
		/// </summary>
		public EarthPosition Start { get { return this.start; } }

		/// <summary>
		/// Gets the position the course finishes at.
		/// </summary>
		public EarthPosition Finish { get { return this.finish; } }

		/// <summary>
		/// Gets the length of the course, in nautical miles.
		/// </summary>
		public double Distance { get { return this.distance; } }

		/// <summary>
		/// Gets the track at the start of the course, in degrees true.
		/// </summary>
		public double Track { get { return this.track; } }

		/// <summary>
		/// Gets a region covering every position along the course.
		/// </summary>
		public SphereRegion ClippingRegion
		{
			get
			{
				if (this.clippingRegion.IsEmpty)
				{
					// A great circle can reach further north or south than its ends, so the region is built from points along it.
					this.clippingRegion = new SphereRegion(GetPositions(Math.Max(this.distance / 64, 1.0)));
				}

				return this.clippingRegion;
			}
		}

		/// <summary>
		/// Gets the position the given distance in nautical miles along the course from its start.
		/// </summary>
		public abstract EarthPosition GetPositionAtDistance(double distance);

		/// <summary>
		/// Gets the position at the given fraction of the course, 0 being the start and 1 the finish.
		/// </summary>
		public EarthPosition GetPositionAtFraction(double fraction)
		{
			return GetPositionAtDistance(this.distance * fraction);
		}

		/// <summary>
		/// Gets evenly spaced positions along the course, from its start to its finish, no more than the given distance apart.
		/// </summary>
		public EarthPosition[] GetPositions(double maximumSpacing)
		{
			double[] arcLengths;
			return GetPositions(maximumSpacing, out arcLengths);
		}

		/// <summary>
		/// Gets evenly spaced positions along the course, from its start to its finish, no more than the given distance apart,
		/// with the distance of each one from the start.
		/// </summary>
		public EarthPosition[] GetPositions(double maximumSpacing, out double[] arcLengths)
		{
			// At least one step, so even a zero-length course yields both the start and the
			// finish.
			int steps = Math.Max((int)Math.Ceiling(this.distance / maximumSpacing), 1);
			EarthPosition[] positions = new EarthPosition[steps + 1];
			arcLengths = new double[steps + 1];

			for (int i = 0; i <= steps; i++)
			{
				// Each arc length is the distance times i / steps, so the values are evenly spaced
				// and the last one equals the distance.
				arcLengths[i] = this.distance * i / steps;
				// The finish is used as it is, so the last position does not drift through
				// rounding in GetPositionAtDistance.
				positions[i] = (i == steps) ? this.finish : GetPositionAtDistance(arcLengths[i]);
			}

			return positions;
		}

		/// <summary>
		/// Calculates the distance of a position from the course, negative to the left, and how far along the course it lies abeam.
		/// </summary>
		/// <returns>The cross-track error in nautical miles, or NaN if the position does not lie abeam a point between the start and the finish.</returns>
		public double CalculateCrossTrackError(EarthPosition position, out double distanceAlongTrack)
		{
			double crossTrackError = CalculateCrossTrackErrorFromLine(position, out distanceAlongTrack);
			// Both ends count as on the course. A point abeam beyond either end gives NaN.
			if (distanceAlongTrack < 0 || distanceAlongTrack > this.distance)
			{
				return double.NaN;
			}

			return crossTrackError;
		}

		/// <summary>
		/// Calculates the distance of a position from the course extended beyond its ends, negative to the left, and the
		/// distance along the course, negative behind the start, of the point abeam the position.
		/// </summary>
		protected abstract double CalculateCrossTrackErrorFromLine(EarthPosition position, out double distanceAlongTrack);
	}
}
