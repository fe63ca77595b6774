using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Provides static methods for manipulating bearings in degrees.
	/// </summary>
	public static class BearingUtilities
	{
		/// <summary>
		/// Categorises the specified direction.
		/// </summary>
		public static DirectionCategory CategoriseDirection(double bearing)
		{
			// Maps the bearing to (-180, 180]. Example: 300 becomes -60, which is Left.
			bearing = Normalize(bearing);
			if (bearing > 180)
			{
				bearing -= 360;
			}

			// Ahead is open at both ±45. -45 is Left and 45 is Right, while -105 and 105 are
			// Behind.
			if (bearing > -45 && bearing < 45)
			{
				return DirectionCategory.Ahead;
			}
			else if (bearing > -105 && bearing <= -45)
			{
				return DirectionCategory.Left;
			}
			else if (bearing >= 45 && bearing < 105)
			{
				return DirectionCategory.Right;
			}
			
			return DirectionCategory.Behind;
		}

		/// <summary>
		/// Gets the compass point that corresponds to the specified bearing (using abbreviations, e.g., "N"/"NE").
		/// </summary>
		/// <param name="bearingFrom">The bearing to get the compass point for.</param>
		public static string GetCompassPoint(double bearingFrom)
		{
			return GetCompassPoint(bearingFrom, false);
		}

		/// <summary>
		/// Gets the compass point that corresponds to the specified bearing (using full words, e.g., "North"/"North East").
		/// </summary>
		/// <param name="bearingFrom">The bearing to get the compass point for.</param>
		/// <param name="verbose">A value indicating whether the compass point is verbose or not.</param>
		public static string GetCompassPoint(double bearingFrom, bool verbose)
		{
			bearingFrom = Normalize(bearingFrom);
			// Eight 45° sectors, each including its lower bound. Example: 22.5 is NE.
			if (bearingFrom >= 337.5 || bearingFrom < 22.5)
			{
				return verbose ? "North" : "N";
			}
			else if (bearingFrom >= 22.5 && bearingFrom < 67.5)
			{
				return verbose ? "North East" : "NE";
			}
			else if (bearingFrom >= 67.5 && bearingFrom < 112.5)
			{
				return verbose ? "East" : "E";
			}
			else if (bearingFrom >= 112.5 && bearingFrom < 157.5)
			{
				return verbose ? "South East" : "SE";
			}
			else if (bearingFrom >= 157.5 && bearingFrom < 202.5)
			{
				return verbose ? "South" : "S";
			}
			else if (bearingFrom >= 202.5 && bearingFrom < 247.5)
			{
				return verbose ? "South West" : "SW";
			}
			else if (bearingFrom >= 247.5 && bearingFrom < 292.5)
			{
				return verbose ? "West" : "W";
			}
			else
			{
				return verbose ? "North West" : "NW";
			}
		}

		/// <summary>
		/// Determines whether the two specified angles are within the specified tolerance of each other.
		/// </summary>
		/// <param name="angle1">The first angle to compare.</param>
		/// <param name="angle2">The second angle to compare.</param>
		/// <param name="tolerance">The bearing tolerance to use.</param>
		public static bool AreAnglesClose(double angle1, double angle2, double tolerance)
		{
			return Math.Abs(GetDifference(angle1, angle2)) <= tolerance;
		}

		/// <summary>
		/// Gets the difference between two bearings.
		/// </summary>
		/// <param name="bearing1">The first bearing.</param>
		/// <param name="bearing2">The second bearing.</param>
		public static double GetDifference(double bearing1, double bearing2)
		{
			bearing1 = Normalize(bearing1);
			bearing2 = Normalize(bearing2);

			// Signed clockwise change from bearing1 to bearing2, in [-180, 180]. Example: 350 to
			// 10 gives 20, and 10 to 350 gives -20. Exactly opposite bearings give +180 or -180
			// depending on order.
			if (bearing2 > bearing1 + 180)
			{
				return bearing2 - (bearing1 + 360);
			}
			else if (bearing2 < bearing1 - 180)
			{
				return bearing2 + 360 - bearing1;
			}
			else
			{
				return bearing2 - bearing1;
			}
		}

		/// <summary>
		/// Determines whether the specified bearing is to the left of another bearing.
		/// </summary>
		/// <param name="bearing">The source bearing.</param>
		/// <param name="testBearing">The bearing to test against.</param>
		public static bool IsToTheLeftOf(double bearing, double testBearing)
		{
			// True when testBearing lies anticlockwise of bearing.
			return GetDifference(bearing, testBearing) < 0;
		}

		/// <summary>
		/// Normalizes the specified angle so that the bearing lies between -180 and 180 degrees.
		/// </summary>
		/// <param name="bearing">The value to normalize.</param>
		public static double Normalize180(double bearing)
		{
			// C# % keeps the dividend's sign, so -370 gives -10. The result lies in [-180, 180).
			// Example: 190 becomes -170.
			bearing %= 360;

			if (bearing < -180)
			{
				bearing += 360;
			}
			if (bearing >= 180)
			{
				bearing -= 360;
			}

			return bearing;
		}

		/// <summary>
		/// Normalizes a bearing so that it lies between 0 and 360 degrees.
		/// </summary>
		/// <param name="bearing">The value to normalize.</param>
		public static double Normalize(double bearing)
		{
			// Result lies in [0, 360). Example: -30 becomes 330.
			double remainder = bearing % 360;
			if (remainder < 0)
			{
				remainder += 360;
			}

			return remainder;
		}

		/// <summary>
		/// Determines if the arc containes another arc.
		/// </summary>
		public static bool ArcContainsArc(double thisLongitudeStart, double thisLongitudeSpan, double thatLongitudeStart, double thatLongitudeSpan)
		{
			// If our span covers the whole circle then it contains any other arc
			if (thisLongitudeSpan >= 360)
			{
				return true;
			}

			// If their span is greater than ours then it can't be inside
			if (thatLongitudeSpan > thisLongitudeSpan)
			{
				return false;
			}

			// Pass this and that longitudes in to see if their start and end points lie within our arc
			double diff = GetDifference(thisLongitudeStart, thatLongitudeStart);
			// A non-negative diff means that arc starts inside ours, so only its end needs
			// checking. Example: this 10/50 and that 20/30 gives 40 ≤ 50.
			if (diff >= 0)
			{
				return (diff + thatLongitudeSpan) <= thisLongitudeSpan;
			}
			else
			{
				// We need to account for a case where our arc could cross 180 which, when normalised will lie between -180 and 180; if this happens then
				// the other arc may also lie within ours.
				return (thisLongitudeSpan >= 180) && ((thisLongitudeSpan - 360) > (diff + thatLongitudeSpan));
			}
		}

		/// <summary>
		/// Determines if the arcs intersect.
		/// </summary>
		public static bool ArcIntersectsArc(double thisLongitudeStart, double thisLongitudeSpan, double thatLongitudeStart, double thatLongitudeSpan)
		{
			// If either span covers the whole circle then the arcs intersect
			if (thisLongitudeSpan >= 360 || thatLongitudeSpan >= 360)
			{
				return true;
			}

			// Normalize start longitudes
			thisLongitudeStart = Normalize180(thisLongitudeStart);
			thatLongitudeStart = Normalize180(thatLongitudeStart);

			// Check start and end points of arcs against each other
			if (thatLongitudeStart >= thisLongitudeStart)
			{
				if (thatLongitudeStart < thisLongitudeStart + thisLongitudeSpan)
				{
					return true;
				}
				// Handles an arc whose end passes 180 and wraps to the negative side.
				if ((thatLongitudeStart + thatLongitudeSpan) > 180 && Normalize180(thatLongitudeStart + thatLongitudeSpan) > thisLongitudeStart)
				{
					return true;
				}
			}
			else
			{
				if (thisLongitudeStart < thatLongitudeStart + thatLongitudeSpan)
				{
					return true;
				}
				if ((thisLongitudeStart + thisLongitudeSpan) > 180 && Normalize180(thisLongitudeStart + thisLongitudeSpan) > thatLongitudeStart)
				{
					return true;
				}
			}

			// No intersection
			return false;
		}

		/// <summary>
		/// Determines if the arc contains the specified longitude.
		/// </summary>
		public static bool ArcContainsAngle(double longitudeStart, double longitudeSpan, double longitudeInDegrees)
		{
			longitudeStart = Normalize180(longitudeStart);
			longitudeInDegrees = Normalize180(longitudeInDegrees);
			// Lifts the angle by 360 when it is below the start. The range is half-open. Example:
			// start 170, span 20, angle -175 becomes 185, which is inside.
			if (longitudeInDegrees < longitudeStart)
			{
				longitudeInDegrees += 360;
			}

			return longitudeInDegrees >= longitudeStart && longitudeInDegrees < (longitudeStart + longitudeSpan);
		}
	}
}
