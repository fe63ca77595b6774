using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// A course along a rhumb line, crossing every meridian at the same angle: a straight line on a Mercator chart.
	/// </summary>
	public class RhumbLine : CourseBase
	{
		/// <summary>
		/// Creates the rhumb line course from the start position to the finish position.
		/// </summary>
		public RhumbLine(EarthPosition start, EarthPosition finish)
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
		/// Calculates the cross-track error of a position from the rhumb line through the start and finish. Mercator keeps
		/// angles, so the perpendicular from the position to the straight course on that chart meets the course abeam the position.
		/// </summary>
		protected override double CalculateCrossTrackErrorFromLine(EarthPosition position, out double distanceAlongTrack)
		{
			// Wrapping the longitude difference makes the course take the shorter way across the
			// antimeridian. The same wrapping at 314 keeps the position in the same frame.
			double courseX = EarthPosition.WrapLongitudeRadians(Finish.LongitudeInRadians - Start.LongitudeInRadians);
			double courseY = GetMercatorLatitude(Finish.LatitudeInRadians) - GetMercatorLatitude(Start.LatitudeInRadians);
			double positionX = EarthPosition.WrapLongitudeRadians(position.LongitudeInRadians - Start.LongitudeInRadians);
			double positionY = GetMercatorLatitude(position.LatitudeInRadians) - GetMercatorLatitude(Start.LatitudeInRadians);

			double lengthSquared = courseX * courseX + courseY * courseY;
			// This projects the position onto the course in Mercator coordinates: 0 is the start,
			// 1 is the finish, and values outside 0..1 lie beyond either end. A zero-length course
			// gives 0, which avoids dividing by zero.
			double fraction = (lengthSquared == 0) ? 0 : (positionX * courseX + positionY * courseY) / lengthSquared;
			// This inverts the stretched latitude with 2·atan(exp(y)) − π/2 to get back a latitude
			// in radians.
			EarthPosition abeam = EarthPosition.FromRadians(
				EarthPosition.WrapLongitudeRadians(Start.LongitudeInRadians + fraction * courseX),
				2 * Math.Atan(Math.Exp(GetMercatorLatitude(Start.LatitudeInRadians) + fraction * courseY)) - Math.PI / 2);

			// The along-track distance is negative for positions abeam a point behind the start.
			distanceAlongTrack = (fraction < 0 ? -1 : 1) * CalculateDistance(Start, abeam);
			double crossTrackError = GreatCircle.CalculateDistance(abeam, position);
			// The sign comes from the 2D cross product, with x east and y north. For a northbound
			// course, a position to the east gives a positive error, so right of track is
			// positive.
			return (positionX * courseY - positionY * courseX < 0) ? -crossTrackError : crossTrackError;
		}

		/// <summary>
		/// Gets the Mercator projection's stretched latitude for a latitude in radians.
		/// </summary>
		private static double GetMercatorLatitude(double latitude)
		{
			// ln(tan(π/4 + φ/2)) is 0 at the equator and grows without bound towards the poles,
			// where it is infinite.
			return Math.Log(Math.Tan(Math.PI / 4 + latitude / 2));
		}

		/// <summary>
		/// Gets the ratio between the change of latitude and the change of stretched latitude along a rhumb line,
		/// which shrinks the change of longitude to a distance.
		/// </summary>
		private static double GetStretchRatio(double latitude1, double latitude2)
		{
			double mercatorDifference = GetMercatorLatitude(latitude2) - GetMercatorLatitude(latitude1);
			// For nearly equal latitudes the ratio tends to cos(latitude). Falling back to that
			// avoids 0/0 on east–west courses. At 60° the ratio is 0.5, so a degree of longitude
			// counts as half a degree of arc.
			return (Math.Abs(mercatorDifference) > 1e-12) ? (latitude2 - latitude1) / mercatorDifference : Math.Cos(latitude1);
		}

		/// <summary>
		/// Calculates the rhumb line distance between two positions, in nautical miles.
		/// </summary>
		public static double CalculateDistance(EarthPosition start, EarthPosition finish)
		{
			double latitudeDifference = finish.LatitudeInRadians - start.LatitudeInRadians;
			double longitudeDifference = EarthPosition.WrapLongitudeRadians(finish.LongitudeInRadians - start.LongitudeInRadians);
			double ratio = GetStretchRatio(start.LatitudeInRadians, finish.LatitudeInRadians);
			// The angular distance is the hypotenuse of the latitude change and the shrunk
			// longitude change, scaled by EARTHRADIUS to give nautical miles.
			return Math.Sqrt(latitudeDifference * latitudeDifference + ratio * ratio * longitudeDifference * longitudeDifference) * EarthPosition.EARTHRADIUS;
		}

		/// <summary>
		/// Calculates the constant heading, in degrees true from 0 to 360, of the rhumb line from one position to another.
		/// </summary>
		public static double CalculateHeading(EarthPosition start, EarthPosition finish)
		{
			double longitudeDifference = EarthPosition.WrapLongitudeRadians(finish.LongitudeInRadians - start.LongitudeInRadians);
			double mercatorDifference = GetMercatorLatitude(finish.LatitudeInRadians) - GetMercatorLatitude(start.LatitudeInRadians);
			// Atan2(east, north) measures clockwise from north. Due west gives −90°, which
			// normalizes to 270.
			return BearingUtilities.Normalize(Math.Atan2(longitudeDifference, mercatorDifference) * EarthPosition.RADTODEG);
		}

		/// <summary>
		/// Calculates the position reached by holding the given heading (degrees) from a start position for the given distance (nautical miles).
		/// </summary>
		public static EarthPosition CalculatePosition(EarthPosition start, double heading, double distance)
		{
			double angle = distance / EarthPosition.EARTHRADIUS;
			double course = heading * EarthPosition.DEGTORAD;
			double latitude1 = start.LatitudeInRadians;
			// The latitude change depends only on the north component of the course.
			double latitude2 = latitude1 + angle * Math.Cos(course);
			// The ratio uses the destination latitude, so the longitude change matches the one
			// CalculateDistance assumes between the same two latitudes.
			double longitude2 = start.LongitudeInRadians + angle * Math.Sin(course) / GetStretchRatio(latitude1, latitude2);
			return EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(longitude2), latitude2);
		}

		/// <summary>
		/// Calculates the position at the given fraction of the rhumb line from one position to another.
		/// </summary>
		public static EarthPosition InterpolateCourse(EarthPosition start, EarthPosition finish, double fraction)
		{
			return CalculatePosition(start, CalculateHeading(start, finish), CalculateDistance(start, finish) * fraction);
		}
	}
}
