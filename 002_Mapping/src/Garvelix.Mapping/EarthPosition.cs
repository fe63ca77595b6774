using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Represents a position on the earth.
	/// </summary>
	/// <remarks>Coordinates are represented in an unprojected spherical coordinate system - typically WGS84, but without the grit.</remarks>
	[Serializable]
	public struct EarthPosition
	{
		/// <summary>
		/// An empty position that represents an unknown position.
		/// </summary>
		public static readonly EarthPosition Unknown = new EarthPosition { LongitudeInDegrees = float.NaN, LatitudeInDegrees = float.NaN };

		/// <summary>
		/// A position representing the North Pole.
		/// </summary>
		public static readonly EarthPosition NorthPole = new EarthPosition(0, 90);
		/// <summary>
		/// A position representing the South Pole.
		/// </summary>
		public static readonly EarthPosition SouthPole = new EarthPosition(0, -90);
		/// <summary>
		/// A fixed reference position.
		/// </summary>
		public static readonly EarthPosition PelroZo = new EarthPosition(-2.46627, 50.965927);
		/// <summary>
		/// A fixed reference position at Compton Abbas.
		/// </summary>
		public static readonly EarthPosition ComptonAbbas = new EarthPosition(-2.15361118, 50.9672241);

		/// <summary>
		/// The equatorial earth radius in nautical miles.
		/// </summary>
		public const double EARTHRADIUS = 3443.919807316; // in NM
		public const double DEGTORAD = (Math.PI / 180);
        public const double RADTODEG = (180 / Math.PI);

        /// <summary>
        /// Both coordinates are public, mutable and stored as float, so a value carries only about
        /// seven significant digits. The constructor's double arguments lose precision beyond that.
        /// </summary>
        public float LatitudeInDegrees;
		public float LongitudeInDegrees;

		/// <summary>
		/// Constructs a position from the given latitude and longitude in degrees.
		/// </summary>
		public EarthPosition(double longitudeInDegrees, double latitudeInDegrees)
			: this()
		{
			// Longitude comes first in the argument list. The narrowing casts mean that a value
			// such as 50.9672241 is held only as the nearest float.
			LongitudeInDegrees = (float)longitudeInDegrees;
			LatitudeInDegrees = (float)latitudeInDegrees;
		}
        /// <summary>
        /// Creates a position from the given longitude and latitude in radians.
        /// </summary>
        public static EarthPosition FromRadians(double longitudeInRadians, double latitudeInRadians)
        {
            // Example: PI / 2 radians becomes 90 degrees. The result is narrowed to float like any
            // constructed position.
            return new EarthPosition(longitudeInRadians * RADTODEG, latitudeInRadians * RADTODEG);
        }
        /// <summary>
        /// Converts a position to a single 64-bit integer, with a resolution of one arc second.
        /// </summary>
        public static long ConvertToLong(EarthPosition position)
		{
			// Only a position with both coordinates NaN matches Unknown here (see ==). Its code is
			// long.MinValue, which ConvertFromLong checks before anything else.
			if (position == Unknown)
			{
				return long.MinValue;
			}

			// Position width is 360, height is 180; with this as a basis, map each onto eight bytes
			long x = (long)Math.Round((position.LongitudeInDegrees + 180) * 60 * 60); // 0 to 360 in rounded seconds, max of 1,296,000
			long y = (long)Math.Round((position.LatitudeInDegrees + 90) * 60 * 60); // 0 to 180 in rounded seconds, max of 648,000

			// Latitude 90 (y of 648,000) would run into the next longitude, so it is stored as a negative number
			if (y == 648000)
			{
				// The + 1 keeps longitude -180 (x = 0) from encoding as 0, which is the code for
				// (-180, -90). Example: (0, 90) gives x = 648,000 and is stored as -648,001.
				return -(x + 1);
			}

			// y stays below 648,000 here, so the division and remainder in ConvertFromLong
			// separate the two parts again. Example: (0, 0) gives 648,000 * 648,000 + 324,000 =
			// 419,904,324,000, well inside a long.
			return (x * 648000) + y;
		}

		/// <summary>
		/// Converts an integer back into a <see cref="EarthPosition"/>.
		/// </summary>
		public static EarthPosition ConvertFromLong(long position)
		{
			if (position == long.MinValue)
			{
				return Unknown;
			}

			if (position < 0)
			{
				// This undoes the negative encoding. Example: -648,001 gives 648,000 seconds, and
				// 180 - 180 = 0 degrees longitude at latitude 90.
				return new EarthPosition(((-position - 1) / 60.0 / 60.0) - 180, 90);
			}

			// Decoding is exact only to the arc second that ConvertToLong rounded to.
			long x = position / 648000;
			long y = position % 648000;
			return new EarthPosition((x / 60.0 / 60.0) - 180, (y / 60.0 / 60.0) - 90);
		}

		/// <summary>
		/// Determines whether the difference in longitude between two points is greater than 90 degrees.
		/// </summary>
		public static bool CrossesDateline(EarthPosition p1, EarthPosition p2)
		{
			// The result is true only when one longitude is east of 90 and the other west of -90,
			// in either order. Example: 10 and 120 give false, while 100 and -100 give true.
			if (p1.LongitudeInDegrees > 90 && p2.LongitudeInDegrees < -90)
			{
				return true;
			}
			else if (p1.LongitudeInDegrees < -90 && p2.LongitudeInDegrees > 90)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rounds the specified position to the nearest arc second.
		/// </summary>
		/// <returns>The new position.</returns>
		public static EarthPosition RoundToDms(EarthPosition position)
		{
			// Both coordinates are rounded to whole arc seconds. Example: 0.00014 degrees is 0.504
			// seconds, which becomes 1 second, or about 0.000278 degrees.
			int longitudeSeconds = (int)Math.Round(position.LongitudeInDegrees * 3600);
			int latitudeSeconds = (int)Math.Round(position.LatitudeInDegrees * 3600);

			return new EarthPosition(longitudeSeconds / 3600.0, latitudeSeconds / 3600.0);
		}

		/// <summary>
		/// The bounds are inclusive. NaN fails every comparison, so Unknown is never valid and
		/// ToStringDms returns an empty string for it.
		/// </summary>
		public static bool IsValid(EarthPosition position)
		{
			return position.LongitudeInDegrees >= -180 && position.LongitudeInDegrees <= 180 && position.LatitudeInDegrees >= -90 && position.LatitudeInDegrees <= 90;
		}

		public double LatitudeInRadians
		{
			get { return LatitudeInDegrees * DEGTORAD; }
			// The setter narrows to float, the same as the constructor does.
			set { LatitudeInDegrees = (float)(value * RADTODEG); }
		}
		public double LongitudeInRadians
		{
			get { return LongitudeInDegrees * DEGTORAD; }
			set { LongitudeInDegrees = (float)(value * RADTODEG); }
		}

		public override int GetHashCode()
		{
			// == lets neighbouring floats within a degree of zero match, so such coordinates add nothing to the hash
			return ((Math.Abs(LongitudeInDegrees) <= 1 ? 0 : LongitudeInDegrees.GetHashCode()) ^ (Math.Abs(LatitudeInDegrees) <= 1 ? 0 : LatitudeInDegrees.GetHashCode()));
		}

		private static bool TryParseDouble(string input, CultureInfo cultureInfo, out double result)
		{
			// NumberStyles.Float accepts surrounding white space, a sign, a decimal point and an
			// exponent, but not thousands separators.
			return double.TryParse(input, NumberStyles.Float, cultureInfo, out result);
		}

		/// <summary>
		/// Attempts to parse non-standard formats for latitude/longitude. Useful when parsing user input or old data.
		/// </summary>
		public static EarthPosition ParseForgiving(string data)
		{
			// The invariant culture uses "," as its list separator and "." as its decimal
			// separator.
			return ParseForgiving(data, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Attempts to parse non-standard formats for latitude/longitude using the specific cultureInfo instance. Useful when parsing user input or old data.
		/// </summary>
		public static EarthPosition ParseForgiving(string data, CultureInfo cultureInfo)
		{
			// 12735, 51753
			if (data.IndexOf(cultureInfo.TextInfo.ListSeparator) != -1)
			{
				// This is the plain decimal form "lat, lon", split at the first list separator,
				// with latitude first. The bounds here are exclusive, so exactly +-90 or +-180, or
				// a failed parse, falls through to the hemisphere-letter forms below.
				string part1 = data.Substring(0, data.IndexOf(cultureInfo.TextInfo.ListSeparator)).Trim();
				string part2 = data.Substring(data.IndexOf(cultureInfo.TextInfo.ListSeparator) + cultureInfo.TextInfo.ListSeparator.Length).Trim();

				double lat;
				double lon;

				if (TryParseDouble(part1, cultureInfo, out lat) && TryParseDouble(part2, cultureInfo, out lon) && lat > -90 && lat < 90 && lon > -180 && lon < 180)
				{
					return new EarthPosition(lon, lat);
				}
			}
			// Check space exists
			if (data.IndexOf(' ') == -1)
			{
				// The hemisphere-letter forms need a space between the two parts. Splitting
				// happens at the first space only.
				return EarthPosition.Unknown;
			}

			// For each part
			string latPart = data.Substring(0, data.IndexOf(' ')).Trim();
			// Lengths are checked before the letter is removed. So "N51" is rejected, while
			// "N51.5" passes and is later decoded as whole degrees.
			if (latPart.Length < 5)
			{
				return EarthPosition.Unknown;
			}
			string lonPart = data.Substring(data.IndexOf(' ') + 1).Trim();
			if (lonPart.Length < 6)
			{
				return EarthPosition.Unknown;
			}

			// Detect direction
			int latDirection = 0;
			// Letters are matched case-sensitively, and the letter may lead or trail. A lowercase
			// letter gives Unknown.
			if (latPart.StartsWith("N") || latPart.StartsWith("S"))
			{
				latDirection = (latPart[0] == 'N') ? 1 : -1;
				latPart = latPart.Substring(1);
			}
			else if (latPart.EndsWith("N") || latPart.EndsWith("S"))
			{
				latDirection = (latPart[latPart.Length - 1] == 'N') ? 1 : -1;
				latPart = latPart.Substring(0, latPart.Length - 1);
			}
			else
			{
				return EarthPosition.Unknown;
			}

			int lonDirection = 0;
			if (lonPart.StartsWith("W") || lonPart.StartsWith("E"))
			{
				lonDirection = (lonPart[0] == 'E') ? 1 : -1;
				lonPart = lonPart.Substring(1);
			}
			else if (lonPart.EndsWith("W") || lonPart.EndsWith("E"))
			{
				lonDirection = (lonPart[lonPart.Length - 1] == 'E') ? 1 : -1;
				lonPart = lonPart.Substring(0, lonPart.Length - 1);
			}
			else
			{
				return EarthPosition.Unknown;
			}

			// Only FormatException is caught. The length checks below already keep every Substring
			// within bounds.
			try
			{
				// Decode fractional digits
				double latFraction = 0;
				if (latPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator) != -1)
				{
					// The fraction runs from the culture's decimal separator to the end, parsed
					// with a leading "0" (".35" becomes "0.35"). It is in units of the last whole
					// field: seconds, minutes or degrees.
					latFraction = double.Parse("0" + latPart.Substring(latPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator)), cultureInfo);
					latPart = latPart.Substring(0, latPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator));
				}
				double lonFraction = 0;
				if (lonPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator) != -1)
				{
					lonFraction = double.Parse("0" + lonPart.Substring(lonPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator)), cultureInfo);
					lonPart = lonPart.Substring(0, lonPart.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator));
				}

				// Decode positions
				double lat;
				// The digit count chooses the format: 6 is DDMMSS, 4 is DDMM and 1 to 3 is
				// degrees. Any other count gives Unknown. Minutes and seconds are not
				// range-checked. Example: "505123.5" gives 50 + 51/60 + 23.5/3600 = 50.856528.
				if (latPart.Length == 6)
				{
					// DMS
					lat = double.Parse(latPart.Substring(0, 2), cultureInfo);
					lat += double.Parse(latPart.Substring(2, 2), cultureInfo) / 60;
					lat += double.Parse(latPart.Substring(4, 2), cultureInfo) / 3600;
					lat += latFraction / 3600;
				}
				else if (latPart.Length == 4)
				{
					// DMM
					lat = double.Parse(latPart.Substring(0, 2), cultureInfo);
					lat += double.Parse(latPart.Substring(2, 2), cultureInfo) / 60;
					lat += latFraction / 60;
				}
				else if (latPart.Length >= 1 && latPart.Length <= 3)
				{
					// Degrees
					lat = double.Parse(latPart, cultureInfo) + latFraction;
				}
				else
				{
					return EarthPosition.Unknown;
				}
				lat *= latDirection;

				double lon;
				// Longitude uses three-digit degrees, so 7 digits is DDDMMSS and 5 is DDDMM.
				if (lonPart.Length == 7)
				{
					// DMS
					lon = double.Parse(lonPart.Substring(0, 3), cultureInfo);
					lon += double.Parse(lonPart.Substring(3, 2), cultureInfo) / 60;
					lon += double.Parse(lonPart.Substring(5, 2), cultureInfo) / 3600;
					lon += lonFraction / 3600;
				}
				else if (lonPart.Length == 5)
				{
					// DMM
					lon = double.Parse(lonPart.Substring(0, 3), cultureInfo);
					lon += double.Parse(lonPart.Substring(3, 2), cultureInfo) / 60;
					lon += lonFraction / 60;
				}
				else if (lonPart.Length >= 1 && lonPart.Length <= 3)
				{
					// Degrees
					lon = double.Parse(lonPart, cultureInfo) + lonFraction;
				}
				else
				{
					return EarthPosition.Unknown;
				}
				lon *= lonDirection;

				// Validate
				if (lon < -180 || lon > 180 || lat < -90 || lat > 90)
				{
					return EarthPosition.Unknown;
				}

				return new EarthPosition(lon, lat);
			}
			catch (FormatException)
			{
				return EarthPosition.Unknown;
			}
		}

		/// <summary>
		/// Parses the specified data in the format ddmmss.sN/S dddmmss.sE/W.
		/// </summary>
		public static EarthPosition Parse(string data)
		{
			if (null == data)
			{
				throw new ArgumentNullException("data");
			}

			if (data.Length == 0)
			{
				return Unknown;
			}

			// 000000.0000N 0000000.0000E
			// 000000.0000S 0000000.0000W
			int lonStart = 8;
			int pointLength = 2;
			if (data.Length == 22)
			{
				lonStart = 11;
				pointLength = 5;
			}
			else if (data.Length == 12)
			{
				lonStart = 6;
			}
			else if (data.Length != 16)
			{
				throw new ArgumentException("Specified data does not appear to be a latitude/longitude pair.");
			}

			// Move trailing N/S/E/W characters to the start of each part, separated by a single space
			if (lonStart == 8 && Char.IsLetter(data, 6) && Char.IsLetter(data, 15))
			{
				// After this rewrite the hemisphere letter sits at index 0 and at lonStart,
				// whichever side it came from. The rewrite happens only when both positions hold
				// letters, because leading-letter input already has that layout.
				data = data[6] + data.Substring(0, 6) + " " + data[15] + data.Substring(8, 7);
			}
			else if (lonStart == 11 && Char.IsLetter(data, 9) && Char.IsLetter(data, 21))
			{
				data = data[9] + data.Substring(0, 9) + " " + data[21] + data.Substring(11, 10);
			}
			else if (lonStart == 6 && Char.IsLetter(data, 4) && Char.IsLetter(data, 11))
			{
				data = data[4] + data.Substring(0, 4) + " " + data[11] + data.Substring(6, 5);
			}

			if (data.IndexOf(',') != -1)
			{
                // This lets comma decimals such as "23,45" parse under the invariant culture.
                data = data.Replace(',', '.');
			}

			// The positions are fixed: index 1-2 holds degrees, 3-4 minutes and 5 onward seconds.
			// The 12-character form has no seconds.
			double latPos = double.Parse(data.Substring(1, 2), CultureInfo.InvariantCulture);
			latPos += double.Parse(data.Substring(3, 2), CultureInfo.InvariantCulture) / 60;
			if (lonStart >= 8)
			{
				latPos += double.Parse(data.Substring(5, pointLength), CultureInfo.InvariantCulture) / 3600;
			}
			// Any letter other than S or s counts as north, and below, any letter other than W or
			// w counts as east.
			if ((data[0] == 'S') || (data[0] == 's'))
			{
				latPos = -latPos;
			}

			double lonPos = double.Parse(data.Substring(lonStart + 1, 3), CultureInfo.InvariantCulture);
			lonPos += double.Parse(data.Substring(lonStart + 4, 2), CultureInfo.InvariantCulture) / 60;
			if (lonStart >= 8)
			{
				lonPos += double.Parse(data.Substring(lonStart + 6, pointLength), CultureInfo.InvariantCulture) / 3600;
			}
			if ((data[lonStart] == 'W') || (data[lonStart] == 'w'))
			{
				lonPos = -lonPos;
			}

			return new EarthPosition(lonPos, latPos);
		}

		/// <summary>
		/// Wraps the specified longitude so that it lies in the region of -PI to PI, and returns the value.
		/// The value calculated is equivalent to:
		/// 
		/// while (longitude < -Math.PI)
		///		longitude += PI * 2
		///	while (longitude > Math.PI)
		///		longitude -= PI * 2
		///		
		/// ... but has constant time execution.
		/// </summary>
		public static double WrapLongitudeRadians(double longitude)
		{
			// % keeps the sign of the dividend, so the result lies in (-2PI, 2PI) and one
			// correction is enough. Example: 7 becomes 0.717, and -4 becomes 2.283.
			longitude %= (Math.PI * 2);
			if (longitude < -Math.PI)
			{
				longitude += (Math.PI * 2);
			}
			else if (longitude > Math.PI)
			{
				longitude -= (Math.PI * 2);
			}
			return longitude;
		}

		private static double mod(double y, double x)
		{
			return y - Math.Floor(y / x) * x;
		}

		public override bool Equals(object obj)
		{
			if (obj is EarthPosition)
			{
				// Boxed positions compare through ==, including its tolerance.
				return (EarthPosition)obj == this;
			}

			return base.Equals(obj);
		}

		/// <summary>
		/// Determines whether two positions are the approximately, to a great degree of precision.
		/// </summary>
		public static bool operator ==(EarthPosition left, EarthPosition right)
		{
			// A pair of all-NaN positions counts as equal so that Unknown == Unknown holds, even
			// though NaN never equals NaN.
			if ((float.IsNaN(left.LongitudeInDegrees) && float.IsNaN(left.LatitudeInDegrees)) && (float.IsNaN(right.LongitudeInDegrees) && float.IsNaN(right.LatitudeInDegrees)))
			{
				return true;
			}
			else if (left.LongitudeInDegrees == right.LongitudeInDegrees && left.LatitudeInDegrees == right.LatitudeInDegrees)
			{
				return true;
			}
			else if (Math.Abs(left.LongitudeInDegrees - right.LongitudeInDegrees) < 0.0000001 && Math.Abs(left.LatitudeInDegrees - right.LatitudeInDegrees) < 0.0000001)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether two positions are different, they do not match to a degree of precision.
		/// </summary>
		public static bool operator !=(EarthPosition left, EarthPosition right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		public string ToString(CultureInfo cultureInfo)
		{
			// All the ToString variants give DMS with two decimal places of seconds. The culture
			// only affects the decimal separator.
			return ToStringDms(cultureInfo, 2);
		}
		/// <summary>
		/// Returns a string representation of this instance, as <see cref="CultureInfo.InvariantCulture"/>.
		/// </summary>
		public override string ToString()
		{
			return ToStringDms(CultureInfo.InvariantCulture, 2);
		}

		/// <summary>
		/// A string without a culture-specific list separator.
		/// </summary>
		public string ToPlainString()
		{
			return ToStringDms(CultureInfo.InvariantCulture, 2);
		}

		/// <summary>
		/// Converts the instance to degrees, minutes and decimal minutes such as N5051.35 W00245.56.
		/// </summary>
		public string ToStringDm(CultureInfo cultureInfo, int decimalPlaces)
		{
			// Unknown gives an empty string.
			if (this == Unknown)
			{
				return string.Empty;
			}

			// Rounding is applied to the total minutes first, so a carry reaches the degrees.
			// Example: 50.99999 with 2 places is 3059.9994 minutes, which rounds to 3060.00 and
			// prints "N5100.00".
			double degreeLatitude = Math.Round(Math.Abs(LatitudeInDegrees) * 60, decimalPlaces) / 60;
			int degreeLat = (int)degreeLatitude;
			double minutesLat = Math.Round((degreeLatitude - degreeLat) * 60, decimalPlaces);
			string decPointsLat = minutesLat.ToString("f" + decimalPlaces.ToString(), cultureInfo);
			// A single-digit value is padded. Example: "5.35" has a non-digit at index 1 and
			// becomes "05.35", and with 0 places "5" becomes "05".
			if ((decPointsLat.Length == 1) || ((decimalPlaces != 0) && (!char.IsDigit(decPointsLat, 1))))
			{
				decPointsLat = "0" + decPointsLat;
			}

			double degreeLongitude = Math.Round(Math.Abs(LongitudeInDegrees) * 60, decimalPlaces) / 60;
			int degreeLon = (int)degreeLongitude;
			double minutesLon = Math.Round((degreeLongitude - degreeLon) * 60, decimalPlaces);
			string decPointsLon = minutesLon.ToString("f" + decimalPlaces.ToString(), cultureInfo);
			if ((decPointsLon.Length == 1) || ((decimalPlaces != 0) && (!char.IsDigit(decPointsLon, 1))))
			{
				decPointsLon = "0" + decPointsLon;
			}

			// The test is > 0, so a coordinate of exactly 0 takes S or W.
			return ((LatitudeInDegrees > 0) ? "N" : "S") + degreeLat.ToString("00", cultureInfo) + decPointsLat + " " + ((LongitudeInDegrees > 0) ? "E" : "W") + degreeLon.ToString("000", cultureInfo) + decPointsLon;
		}

		/// <summary>
		/// Converts the instance to a degrees, minutes and decimal arc seconds style string.
		/// </summary>
		public string ToStringDms(CultureInfo cultureInfo, int decimalPlaces)
		{
			if (!IsValid(this))
			{
				return string.Empty;
			}

			// Example: with 2 places pow10 is 360,000 units per degree, one unit per last printed
			// digit of the seconds.
			double pow10 = 3600;
			if (decimalPlaces > 0)
			{
				pow10 *= Math.Pow(10, decimalPlaces);
			}

			// Ensure that when the value is rounded, it's decimal part is adequate - e.g., rounding to 2
			// decimal places means multiplying by at least 100
			double degreeLatitude = Math.Round(Math.Abs(LatitudeInDegrees) * pow10) / pow10;
			int degreeLat = (int)degreeLatitude;
			// Rounding to 6 places absorbs binary error before truncating. Without it, 30.9999999
			// minutes would truncate to 30 and print as 60 seconds.
			double minutesLat = Math.Round((degreeLatitude - degreeLat) * 60, 6);
			int arcMinutesLat = (int)minutesLat;
			double arcSecondsLat = Math.Round(Math.Round((minutesLat - arcMinutesLat) * 60, 6), decimalPlaces);
			string decPointsLat = arcSecondsLat.ToString("f" + decimalPlaces.ToString(), cultureInfo);
			if ((decPointsLat.Length == 1) || ((decimalPlaces != 0) && (!char.IsDigit(decPointsLat, 1))))
			{
				decPointsLat = "0" + decPointsLat;
			}

			double degreeLongitude = Math.Round(Math.Abs(LongitudeInDegrees) * pow10) / pow10;
			int degreeLon = (int)degreeLongitude;
			double minutesLon = Math.Round((degreeLongitude - degreeLon) * 60, 6);
			int arcMinutesLon = (int)minutesLon;
			double arcSecondsLon = Math.Round(Math.Round((minutesLon - arcMinutesLon) * 60, 6), decimalPlaces);
			string decPointsLon = arcSecondsLon.ToString("f" + decimalPlaces.ToString(), cultureInfo);
			if ((decPointsLon.Length == 1) || ((decimalPlaces != 0) && (!char.IsDigit(decPointsLon, 1))))
			{
				decPointsLon = "0" + decPointsLon;
			}

			return ((LatitudeInDegrees > 0) ? "N" : "S") + degreeLat.ToString("00", cultureInfo) + arcMinutesLat.ToString("00", cultureInfo) + decPointsLat + " " + ((LongitudeInDegrees > 0) ? "E" : "W") + degreeLon.ToString("000", cultureInfo) + arcMinutesLon.ToString("00", cultureInfo) + decPointsLon;
		}
	}
}
