#region Using Directives
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.CompilerServices; 
#endregion

namespace Garvelix.Mapping
{
	/// <summary>
	/// Represents a region on a sphere, constrained by latitude and longitude.
	/// </summary>
	[Serializable]
	public struct SphereRegion
	{
		#region Initialization
		/// <summary>
		/// 21639 / 360 gives about 60.1 nautical miles per degree of arc.
		/// </summary>
		const double EARTHCIRCUMFERENCENM = 21639.0;

		/// <summary>
		/// An empty region.
		/// </summary>
		public static readonly SphereRegion Empty;

		/// <summary>
		/// The western edge of the region, in degrees.
		/// </summary>
		public double LongitudeStart;

		/// <summary>
		/// The northern edge of the region, in degrees.
		/// </summary>
		public double FurthestNorth;

		/// <summary>
		/// The amount of longitude, in degrees, that the region covers eastwards from <see cref="LongitudeStart"/>.
		/// </summary>
		public double LongitudeSpan;

		/// <summary>
		/// The southern edge of the region, in degrees.
		/// </summary>
		public double FurthestSouth;

		/// <summary>
		/// Creates a new <see cref="SphereRegion"/> object covering the area from
		/// the given radius nautical miles distant from the given centre.
		/// </summary>
		/// <param name="centre">A centre location.</param>
		/// <param name="radiusNm">Nautical miles as the crow flies.</param>
		public SphereRegion(EarthPosition centre, double radiusNm)
			: this(new EarthPosition[]
				{
					GreatCircle.CalculatePosition(centre, 0, radiusNm),
					GreatCircle.CalculatePosition(centre, 90, radiusNm),
					GreatCircle.CalculatePosition(centre, 180, radiusNm),
					GreatCircle.CalculatePosition(centre, 270, radiusNm)
				})
		{
		}

		/// <summary>
		/// Creates a new <see cref="SphereRegion"/> object covering the area from
		/// a collection of <see cref="EarthPosition"/> objects.
		/// </summary>
		/// <param name="positions">A collection of one or more positions.</param>
		public SphereRegion(IEnumerable<EarthPosition> positions)
		{
			// An empty sequence leaves all four fields zero, so the result reports IsEmpty.
			if (positions == null)
				throw new ArgumentNullException("positions");

			LongitudeStart = 0;
			LongitudeSpan = 0;
			FurthestNorth = 0;
			FurthestSouth = 0;

			bool first = true;
			foreach (EarthPosition position in positions)
			{
				// The first position seeds the region and the rest widen it. For longitudes 90 or
				// more apart the result can depend on the order of the positions.
				if (first)
				{
					LongitudeStart = position.LongitudeInDegrees;
					LongitudeSpan = 0;
					FurthestNorth = position.LatitudeInDegrees;
					FurthestSouth = position.LatitudeInDegrees;
					first = false;
				}
				else
					AddRangePoint(position);
			}
		}

		/// <summary>
		/// Creates a new <see cref="SphereRegion"/> object from a single <see cref="EarthPosition"/> object.
		/// </summary>
		/// <param name="position">The position to use for the region.</param>
		public SphereRegion(EarthPosition position)
		{
			LongitudeStart = position.LongitudeInDegrees;
			LongitudeSpan = 0;
			FurthestNorth = position.LatitudeInDegrees;
			FurthestSouth = position.LatitudeInDegrees;
		}

		/// <summary>
		/// Returns a region that covers the given coordinates, north, west, etc.
		/// </summary>
		/// <param name="furthestWest">Degrees.</param>
		/// <param name="furthestNorth">Degrees.</param>
		/// <param name="furthestEast">Degrees.</param>
		/// <param name="furthestSouth">Degrees.</param>
		/// <returns></returns>
		public static SphereRegion FromWNES(double furthestWest, double furthestNorth, double furthestEast, double furthestSouth)
		{
			// No normalization is done. To get a positive span across the dateline, east must
			// exceed 180: west 170 with east 190 gives span 20.
			return new SphereRegion
			{
				FurthestNorth = furthestNorth, 
				FurthestSouth = furthestSouth, 
				LongitudeStart = furthestWest, 
				LongitudeSpan = furthestEast - furthestWest, 
			};
		} 
		#endregion

		/// <summary>
		/// Indicates whether this is an empty region. This happens when the start longitude,
		/// longitude span and both latitude bounds are all zero.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				// A single-point region at latitude 0, longitude 0 also reports empty.
				return LongitudeStart == 0 && LongitudeSpan == 0 && FurthestNorth == 0 && FurthestSouth == 0;
			}
		}

		/// <summary>
		/// Indicates whether this region extends over the dateline.
		/// </summary>
		public bool CrossesDateline
		{
			get
			{
				// For example, start 170 with span 20 reaches 190, which is past 180.
				return BearingUtilities.Normalize180(LongitudeStart) + LongitudeSpan > 180;
			}
		}

		/// <summary>
		/// Gets an enumeration of longitudes, starting with the western edge
		/// and incrementing to the eastern edge. The parameters can be true
		/// or false, depending on whether the start or end values are floor()
		/// or ceil()'ed.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<int> GetLongitudeSpread(bool startFloor, bool stopFloor)
		{
			int start = startFloor ? 
				(int) Math.Floor(LongitudeStart) : 
				(int) Math.Ceiling(LongitudeStart);

			int stop = stopFloor ? 
				(int) Math.Floor(LongitudeStart + LongitudeSpan) : 
				(int) Math.Ceiling(LongitudeStart + LongitudeSpan);

			// Both ends are inclusive. With start 170.5, span 20, startFloor true and stopFloor
			// false, the loop runs from 170 to 191 (22 values), and each value is normalized
			// before it is returned.
			for (int i = start; i <= stop; i++)
				yield return (int) Math.Round(BearingUtilities.Normalize180(i));
		}

		/// <summary>
		/// Calculates a serialized string of this object.
		/// </summary>
		public string SerializeToString()
		{
			// The field order is start, south, longitude span, latitude span, and
			// DeserializeFromString reads it back in that order. Six-decimal rounding means a
			// round trip can fail == when values carry more digits.
			return LongitudeStart.ToString("f6", CultureInfo.InvariantCulture) + "," +
				FurthestSouth.ToString("f6", CultureInfo.InvariantCulture) + "," +
				LongitudeSpan.ToString("f6", CultureInfo.InvariantCulture) + "," +
				LatitudeSpan.ToString("f6", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Creates a SphereRegion object from a serialized string.
		/// </summary>
		public static SphereRegion DeserializeFromString(string s)
		{
			string[] chunks = s.Split(',');
			// Anything other than exactly four fields is rejected. double.Parse throws on a
			// malformed number.
			if (chunks.Length != 4)
				throw new FormatException();
			double longitudeStart = double.Parse(chunks[0], CultureInfo.InvariantCulture);
			double furthestSouth = double.Parse(chunks[1], CultureInfo.InvariantCulture);
			double longitudeSpan = double.Parse(chunks[2], CultureInfo.InvariantCulture);
			double latitudeSpan = double.Parse(chunks[3], CultureInfo.InvariantCulture);
			// North is rebuilt as south plus the latitude span.
			return FromSpan(longitudeStart, longitudeSpan, furthestSouth, furthestSouth + latitudeSpan);
		}

		/// <summary>
		/// Returns the coordinates for debug purposes.
		/// </summary>
		public override string ToString()
		{
			return "Lon " + LongitudeStart.ToString("f6", CultureInfo.InvariantCulture) +
				" span " + LongitudeSpan.ToString("f6", CultureInfo.InvariantCulture) + 
				", Lat " + FurthestSouth.ToString("f6", CultureInfo.InvariantCulture) +
				" - " + FurthestNorth.ToString("f6", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets a value indicating the amount of latitude which this region spans.
		/// </summary>
		public double LatitudeSpan
		{
			get
			{
				return FurthestNorth - FurthestSouth;
			}
		}

		/// <summary>
		/// Gets an <see cref="EarthPosition"/> object corresponding to the mid-point between
		/// the furthest south and furthest north latitudes, and the start longitude and longitude
		/// span concatenated.
		/// </summary>
		public EarthPosition Centre
		{
			get
			{
				EarthPosition position = new EarthPosition(
					LongitudeStart + LongitudeSpan / 2.0, 
					(FurthestSouth + FurthestNorth) / 2);
				// Start plus half the span can pass 180, so the longitude is wrapped.
				position.LongitudeInRadians = EarthPosition.WrapLongitudeRadians(position.LongitudeInRadians);
				return position;
			}
		}

		/// <summary>
		/// Returns the hash value for the <see cref="LongitudeStart"/> value. These objects
		/// are rarely used as keys anyway.
		/// </summary>
		public override int GetHashCode()
		{
			// Regions equal under == share LongitudeStart, so their hashes agree.
			return LongitudeStart.GetHashCode();
		}

		/// <summary>
		/// Determines whether an object equals this one.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is SphereRegion)
				return (SphereRegion) obj == this;
			// Any other type falls to ValueType.Equals, which returns false when the type differs.
			return base.Equals(obj);
		}

		/// <summary>
		/// Determines whether a <see cref="SphereRegion"/> object equals this one.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		public static bool operator ==(SphereRegion left, SphereRegion right)
		{
			// These are exact double comparisons with no wrapping, so start -180 and start 180
			// count as different.
			return left.LongitudeStart == right.LongitudeStart 
				&& left.LongitudeSpan == right.LongitudeSpan 
				&& left.FurthestNorth == right.FurthestNorth 
				&& left.FurthestSouth == right.FurthestSouth;
		}

		/// <summary>
		/// Indicates whether a <see cref="SphereRegion"/> does not equal another.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		public static bool operator !=(SphereRegion left, SphereRegion right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Calculates the length of the longest dimension.
		/// </summary>
		public double CalculateApproximateLargestDimensionNm()
		{
			return Math.Max(
				GetApproximateWidth(), 
				GetApproximateHeight());
		}

		/// <summary>
		/// Gets the height of this region in nautical miles.
		/// </summary>
		public double GetApproximateHeight()
		{
			return (FurthestNorth - FurthestSouth) * (EARTHCIRCUMFERENCENM / 360);
		}

		/// <summary>
		/// Gets the width of this region in nautical miles at its midline.
		/// </summary>
		public double GetApproximateWidth()
		{
			double angle = FurthestNorth - FurthestSouth; // Latitude width of vertical arc
			double latitude = Math.Abs(FurthestSouth + angle / 2); // Midline of arc
			double factor = latitude / 90.0;
			// factor * PI / 2 is the midline latitude in radians. Example: a 10 degree span at a
			// 60 degree midline gives 601.1 * cos 60° ≈ 300.5 nm.
			return LongitudeSpan * (EARTHCIRCUMFERENCENM / 360) * Math.Cos(factor * Math.PI / 2);
		}

		/// <summary>
		/// Indicates whether this region wholly contains the given one.
		/// </summary>
		/// <param name="region">Gets a value indicating whether this region wholly contains another one.</param>
		public bool Contains(SphereRegion region)
		{
			if (region.FurthestSouth < this.FurthestSouth)
				return false;

			if (region.FurthestNorth > this.FurthestNorth)
				return false;

			return BearingUtilities.ArcContainsArc(LongitudeStart, LongitudeSpan, 
				region.LongitudeStart, region.LongitudeSpan);
		}

		/// <summary>
		/// Indicates whether this region intersects with the given one.
		/// </summary>
		/// <param name="region">A region.</param>
		public bool IntersectsWith(SphereRegion region)
		{
			if (region.FurthestNorth < this.FurthestSouth)
				return false;

			if (region.FurthestSouth > this.FurthestNorth)
				return false;

			return BearingUtilities.ArcIntersectsArc(LongitudeStart, LongitudeSpan, 
				region.LongitudeStart, region.LongitudeSpan);
		}

		/// <summary>
		/// Indicates whether the given point is within the region.
		/// </summary>
		/// <param name="position">A point on the earth's surface.</param>
		public bool Contains(EarthPosition position)
		{
			// South is inclusive and north exclusive, so a point on the northern edge is outside,
			// and a region whose south equals its north contains no point.
			if (position.LatitudeInDegrees < FurthestSouth || position.LatitudeInDegrees >= FurthestNorth)
				return false;

			return BearingUtilities.ArcContainsAngle(LongitudeStart, LongitudeSpan, position.LongitudeInDegrees);
		}

		/// <summary>
		/// Modifies the <see cref="FurthestNorth"/>, <see cref="FurthestSouth"/>, <see cref="LongitudeStart"/> and
		/// <see cref="LongitudeSpan"/> values so that the region is expanded towards the given location.
		/// </summary>
		/// <param name="position">A position.</param>
		public void AddRangePoint(EarthPosition position)
		{
			if (position.LatitudeInDegrees < FurthestSouth)
				FurthestSouth = position.LatitudeInDegrees;
			if (position.LatitudeInDegrees > FurthestNorth)
				FurthestNorth = position.LatitudeInDegrees;

			// Calculate an un-wrapped span between the two points.
			double lonSpan = Math.Abs(LongitudeStart - position.LongitudeInDegrees);

			// Under 90 degrees apart, longitudes are treated as plain numbers. Otherwise the
			// wrapped difference decides which end grows.
			if (lonSpan < 90)
			{
				// Add longitude to start?
				if (position.LongitudeInDegrees < LongitudeStart)
				{
					// When we expand region coverage downwards, we must bound the amount
					// added by the lowest permitted longitude of -180 degrees. Also, any
					// addition is subtracted from LongitudeStart so that it is left as 
					// the lower bound.
					double add = this.LongitudeStart - Math.Max(position.LongitudeInDegrees, -180f);
					this.LongitudeStart -= add;
					this.LongitudeSpan += add;
				}

				// Add longitude to end?
				if (position.LongitudeInDegrees > LongitudeStart + LongitudeSpan)
					LongitudeSpan = position.LongitudeInDegrees - LongitudeStart;
			}
			else
			{
				// First we work out whether the new longitude is closer to the start or end
				// of the existing circle.
				double lonCentre = LongitudeStart + LongitudeSpan / 2;
				double difCentre = BearingUtilities.GetDifference(lonCentre, position.LongitudeInDegrees);

				if (difCentre < 0) // Closer to start, work with start
				{
					// The start moves only when the point lies before it; a point already inside
					// changes nothing.
					double dif = BearingUtilities.GetDifference(LongitudeStart, position.LongitudeInDegrees);
					if (dif < 0)
					{
						// The start is normalized again while the span grows by the same amount,
						// so the eastern end stays put.
						LongitudeStart = BearingUtilities.Normalize180(LongitudeStart + dif);
						LongitudeSpan -= dif; // Since dif will be negative, we need to subract it.
					}
				}
				else if (difCentre > 0) // Closer to end, work with end
				{
					double dif = BearingUtilities.GetDifference(LongitudeStart + LongitudeSpan, position.LongitudeInDegrees);
					// Only a point past the eastern end lengthens the span.
					if (dif > 0)
						LongitudeSpan += dif;
				}

				// If it's directly opposite the middle, no adjustment to either start or span occurs.
			}
		}

		/// <summary>
		/// Forms a union between two spherical regions.
		/// </summary>
		/// <param name="region1">A region.</param>
		/// <param name="region2">A region.</param>
		public static SphereRegion Union(SphereRegion region1, SphereRegion region2)
		{
			SphereRegion result = new SphereRegion();
			result.FurthestSouth = Math.Min(region1.FurthestSouth, region2.FurthestSouth);
			result.FurthestNorth = Math.Max(region1.FurthestNorth, region2.FurthestNorth);

			// With equal spans, region2 is taken as large and region1 as small.
			SphereRegion large = region1.LongitudeSpan > region2.LongitudeSpan ? region1 : region2;
			SphereRegion small = region1.LongitudeSpan > region2.LongitudeSpan ? region2 : region1;

			if (BearingUtilities.ArcIntersectsArc(large.LongitudeStart, large.LongitudeSpan, 
				small.LongitudeStart, small.LongitudeSpan))
			{
				double startOverlap = BearingUtilities.GetDifference(large.LongitudeStart, 
					small.LongitudeStart + small.LongitudeSpan / 2);
				double endOverlap = BearingUtilities.GetDifference(large.LongitudeStart + large.LongitudeSpan, 
					small.LongitudeStart + small.LongitudeSpan / 2);

				// The centre of the small arc decides whether to grow from the large arc's start
				// or from its end.
				if (Math.Abs(startOverlap) < Math.Abs(endOverlap))
				{
					// Clamping at zero means the union never shrinks the large arc.
					double difference = Math.Max(
						-BearingUtilities.GetDifference(large.LongitudeStart, small.LongitudeStart), 0);
					result.LongitudeStart = large.LongitudeStart - difference;
					result.LongitudeSpan = large.LongitudeSpan + difference;
					return Correct(result);
				}
				else
				{
					double difference = Math.Max(
						BearingUtilities.GetDifference(large.LongitudeStart + large.LongitudeSpan, 
							small.LongitudeStart + small.LongitudeSpan), 0);
					result.LongitudeStart = large.LongitudeStart;
					result.LongitudeSpan = large.LongitudeSpan + difference;
					return Correct(result);
				}
			}
			else
			{
				// Decide whether close to start
				double startOverlap = BearingUtilities.GetDifference(large.LongitudeStart, 
					small.LongitudeStart + small.LongitudeSpan);
				double endOverlap = BearingUtilities.GetDifference(large.LongitudeStart + large.LongitudeSpan, 
					small.LongitudeStart);
				if (Math.Abs(startOverlap) < Math.Abs(endOverlap))
				{
					// Disjoint arcs: the start moves back by the gap plus the whole small span. A
					// gap of 20 with a small span of 10 moves it back 30.
					double difference = Math.Abs(startOverlap) + small.LongitudeSpan;
					result.LongitudeStart = large.LongitudeStart - difference;
					result.LongitudeSpan = large.LongitudeSpan + difference;
					return Correct(result);
				}
				else
				{
					double difference = Math.Abs(endOverlap) + small.LongitudeSpan;
					result.LongitudeStart = large.LongitudeStart;
					result.LongitudeSpan = large.LongitudeSpan + difference;
					return Correct(result);
				}
			}
		}

		/// <summary>
		/// Returns a corrected version of the given sphere.
		/// </summary>
		private static SphereRegion Correct(SphereRegion result)
		{
			result.LongitudeStart = BearingUtilities.Normalize180(result.LongitudeStart);
			// A span over a full turn is capped at 360.
			if (result.LongitudeSpan > 360)
				result.LongitudeSpan = 360;
			return result;
		}

		/// <summary>
		/// Returns a version of the sphere that's enlarged by the given amount nautical miles in all directions.
		/// </summary>
		/// <param name="distanceNm">A distance in nautical miles.</param>
		public SphereRegion InflateNauticalMiles(double distanceNm)
		{
			SphereRegion result = new SphereRegion();

			// Latitude uses 60 nm per degree and is clamped at the poles.
			result.FurthestNorth = Math.Min(FurthestNorth + distanceNm / 60.0, 90);
			result.FurthestSouth = Math.Max(FurthestSouth - distanceNm / 60.0, -90);

			// There are 360 * 60 nautical miles per revolution. However, the poles are mapped
			// to span the range of longitudes so that the circumference is zero at these points.
			// This variable works out how many degrees to take into account closer to the poles.
			double latitudeNearestEquator;
			// A region that straddles the equator is widened by the equatorial amount, because its
			// widest parallel is there.
			if (FurthestNorth > 0 && FurthestSouth < 0)
				latitudeNearestEquator = 0;
			else
				latitudeNearestEquator = Math.Min(Math.Abs(FurthestNorth), Math.Abs(FurthestSouth));

			double factor = Math.Abs(latitudeNearestEquator) / 90.0;
			// This is 1 / cos(latitude). At 60 degrees it is 2, so 60 nm adds 2 degrees on each
			// side. It grows without bound as the latitude nears 90.
			double convert = 1.0 / (Math.Cos (factor * Math.PI / 2));

			double offsetDegrees = distanceNm / 60.0 * convert;

			result.LongitudeStart = BearingUtilities.Normalize180(LongitudeStart - offsetDegrees);
			// The span grows by the offset on both sides, and the start moves west by one offset.
			result.LongitudeSpan = LongitudeSpan + offsetDegrees * 2;

			return result;
		}

		/// <summary>
		/// Creates a new SphereRegion object from a set of values specified in degrees.
		/// </summary>
		public static SphereRegion FromSpan(double longitudeStart, double longitudeSpan, double furthestSouth, double furthestNorth)
		{
			// No normalization or range checks are applied.
			return new SphereRegion
			{
				LongitudeStart = longitudeStart,
				LongitudeSpan = longitudeSpan,
				FurthestSouth = furthestSouth,
				FurthestNorth = furthestNorth
			};
		}
	}
} 
