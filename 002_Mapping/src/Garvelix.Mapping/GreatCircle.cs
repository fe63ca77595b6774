using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A course along a great circle, the shortest way between two positions on the sphere.
	/// </summary>
	public class GreatCircle : CourseBase
	{
		/// <summary>
		/// Creates the great circle course from the start position to the finish position.
		/// </summary>
		public GreatCircle(EarthPosition start, EarthPosition finish)
			: base(start, finish, CalculateDistance(start, finish), CalculateHeading(start, finish))
		{
		}

		/// <summary>
		/// Gets the position the given distance in nautical miles along the course from its start.
		/// </summary>
		public override EarthPosition GetPositionAtDistance(double distance)
		{
			return CalculatePosition(Start, Track, distance);
		}

		/// <summary>
		/// Calculates the cross-track error of a position from the great circle through the start and finish.
		/// </summary>
		protected override double CalculateCrossTrackErrorFromLine(EarthPosition position, out double distanceAlongTrack)
		{
			return CalculateCrossTrackError(Start, Finish, position, out distanceAlongTrack);
		}

		/// <summary>
		/// Calculates the angle in radians subtended at the earth's centre by two positions (haversine formula).
		/// </summary>
		private static double CalculateAngle(EarthPosition start, EarthPosition finish)
		{
			double latitude1 = start.LatitudeInRadians;
			double latitude2 = finish.LatitudeInRadians;
			double sinLatitude = Math.Sin((latitude2 - latitude1) / 2);
			double sinLongitude = Math.Sin((finish.LongitudeInRadians - start.LongitudeInRadians) / 2);
			double a = sinLatitude * sinLatitude + Math.Cos(latitude1) * Math.Cos(latitude2) * sinLongitude * sinLongitude;
			// Rounding can push the root slightly above 1 for nearly antipodal positions, and Asin
			// would then return NaN, so it is capped at 1.
			return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
		}

		/// <summary>
		/// Calculates the great circle distance between two positions, in nautical miles.
		/// </summary>
		public static double CalculateDistance(EarthPosition start, EarthPosition finish)
		{
			return CalculateAngle(start, finish) * EarthPosition.EARTHRADIUS;
		}

		/// <summary>
		/// Calculates the initial heading, in degrees true from 0 to 360, of the great circle from one position to another.
		/// </summary>
		public static double CalculateHeading(EarthPosition start, EarthPosition finish)
		{
			double latitude1 = start.LatitudeInRadians;
			double latitude2 = finish.LatitudeInRadians;
			double longitudeDifference = finish.LongitudeInRadians - start.LongitudeInRadians;
			double y = Math.Sin(longitudeDifference) * Math.Cos(latitude2);
			double x = Math.Cos(latitude1) * Math.Sin(latitude2) - Math.Sin(latitude1) * Math.Cos(latitude2) * Math.Cos(longitudeDifference);
			// Atan2 returns -180 to 180 degrees. For example, -90 becomes 270 after normalizing.
			return BearingUtilities.Normalize(Math.Atan2(y, x) * EarthPosition.RADTODEG);
		}

		/// <summary>
		/// Calculates the position reached by following a great circle from a start position on the given initial heading
		/// (degrees) for the given distance (nautical miles).
		/// </summary>
		public static EarthPosition CalculatePosition(EarthPosition start, double heading, double distance)
		{
			double latitude1 = start.LatitudeInRadians;
			double angle = distance / EarthPosition.EARTHRADIUS;
			double course = heading * EarthPosition.DEGTORAD;
			double latitude2 = Math.Asin(Math.Sin(latitude1) * Math.Cos(angle) + Math.Cos(latitude1) * Math.Sin(angle) * Math.Cos(course));
			double longitude2 = start.LongitudeInRadians + Math.Atan2(Math.Sin(course) * Math.Sin(angle) * Math.Cos(latitude1),
				Math.Cos(angle) - Math.Sin(latitude1) * Math.Sin(latitude2));
			// Adding the longitude change can pass ±π, so the result is wrapped back into range.
			return EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(longitude2), latitude2);
		}

		/// <summary>
		/// Calculates the position at the given fraction of the great circle from one position to another.
		/// </summary>
		public static EarthPosition InterpolateCourse(EarthPosition start, EarthPosition finish, double fraction)
		{
			// A fraction of 0 gives the start and 1 gives the finish. Values outside 0 to 1 extend
			// the same great circle past either end.
			return CalculatePosition(start, CalculateHeading(start, finish), CalculateDistance(start, finish) * fraction);
		}

		/// <summary>
		/// Calculates the distance in nautical miles of a position from the great circle through two positions, negative to the left.
		/// </summary>
		public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position)
		{
			double distanceAlongTrack;
			return CalculateCrossTrackError(start, finish, position, out distanceAlongTrack);
		}

		/// <summary>
		/// Calculates the distance in nautical miles of a position from the great circle through two positions, negative to the left,
		/// and the distance from the start, negative behind it, of the point on the great circle abeam the position.
		/// </summary>
		public static double CalculateCrossTrackError(EarthPosition start, EarthPosition finish, EarthPosition position, out double distanceAlongTrack)
		{
			double angle = CalculateAngle(start, position);
			// The difference may fall outside ±180 degrees, but Sin and Cos are periodic, so it
			// needs no normalizing.
			double courseDifference = (CalculateHeading(start, position) - CalculateHeading(start, finish)) * EarthPosition.DEGTORAD;
			// The sign follows sin(courseDifference). For example, a finish bearing 90 and a
			// position bearing 80 give -10 degrees, which is negative and so to the left.
			double crossTrackAngle = Math.Asin(Math.Sin(angle) * Math.Sin(courseDifference));
			// Cap for the same reason: when the position lies on the line, the ratio can exceed 1
			// by rounding and Acos would give NaN.
			double alongTrackAngle = Math.Acos(Math.Min(1, Math.Cos(angle) / Math.Cos(crossTrackAngle)));

			// A course difference beyond 90 degrees either way means the position lies behind the
			// start, so the along-track distance is made negative.
			distanceAlongTrack = (Math.Cos(courseDifference) < 0 ? -alongTrackAngle : alongTrackAngle) * EarthPosition.EARTHRADIUS;
			return crossTrackAngle * EarthPosition.EARTHRADIUS;
		}

		/// <summary>
		/// Calculates where the great circles leaving two positions on the given headings cross; of the two crossings on
		/// the sphere, the one nearer the positions. Returns <see cref="EarthPosition.Unknown"/> if the great circles are the same.
		/// </summary>
		public static EarthPosition CalculateIntersection(EarthPosition position1, double heading1, EarthPosition position2, double heading2)
		{
			double[] normal1 = GetNormal(position1, heading1);
			double[] normal2 = GetNormal(position2, heading2);
			double x = normal1[1] * normal2[2] - normal1[2] * normal2[1];
			double y = normal1[2] * normal2[0] - normal1[0] * normal2[2];
			double z = normal1[0] * normal2[1] - normal1[1] * normal2[0];
			// The cross product of the two normals lies along the line through both crossings. A
			// near-zero length means the two planes coincide, so there is no single crossing.
			if (Math.Sqrt(x * x + y * y + z * z) < 1e-12)
			{
				return EarthPosition.Unknown;
			}

			double[] vector1 = GetVector(position1);
			double[] vector2 = GetVector(position2);
			// The vector and its negation are the two antipodal crossings. The one kept lies on
			// the side of the positions' summed vectors. If the positions are antipodal that sum
			// is zero, and the first is kept.
			if (x * (vector1[0] + vector2[0]) + y * (vector1[1] + vector2[1]) + z * (vector1[2] + vector2[2]) < 0)
			{
				x = -x;
				y = -y;
				z = -z;
			}

			// The vector is not unit length, but Atan2 depends only on ratios, so both angles come
			// out right without normalizing.
			return EarthPosition.FromRadians(Math.Atan2(y, x), Math.Atan2(z, Math.Sqrt(x * x + y * y)));
		}

		/// <summary>
		/// Gets the unit vector from the earth's centre to a position.
		/// </summary>
		private static double[] GetVector(EarthPosition position)
		{
			double latitude = position.LatitudeInRadians;
			double longitude = position.LongitudeInRadians;
			return new double[] { Math.Cos(latitude) * Math.Cos(longitude), Math.Cos(latitude) * Math.Sin(longitude), Math.Sin(latitude) };
		}

		/// <summary>
		/// Gets the normal of the plane of the great circle leaving a position on a heading.
		/// </summary>
		private static double[] GetNormal(EarthPosition position, double heading)
		{
			double latitude = position.LatitudeInRadians;
			double longitude = position.LongitudeInRadians;
			double course = heading * EarthPosition.DEGTORAD;
			// This vector is perpendicular to both the position vector and the heading's direction
			// there.
			return new double[]
			{
				Math.Sin(longitude) * Math.Cos(course) - Math.Sin(latitude) * Math.Cos(longitude) * Math.Sin(course),
				-Math.Cos(longitude) * Math.Cos(course) - Math.Sin(latitude) * Math.Sin(longitude) * Math.Sin(course),
				Math.Cos(latitude) * Math.Sin(course)
			};
		}
	}
}
