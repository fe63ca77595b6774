/*
 * Pulls distances, nautical-mile radii, frequencies, altitudes, vertical limits and
 * latitude/longitude pairs out of free text with regular expressions. Coordinates flow from
 * FindCoordinateMatches, or from separate latitude and longitude searches, through CleanCoordinate
 * and EarthPosition.ParseForgiving into CoordinateScrapingMatch values.
 * GetCoordinateGroupsFromMatches splits those into closed CoordinateGroup runs and reports
 * failures as ScrapingParameters warnings. The shared pattern fragments are built once by the
 * static constructor, which the runtime runs before any member of the class is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Scraping
{
	internal static class ScrapingUtilities
	{
		#region Constructors

		/// <summary>
		/// Each separator allows an optional space, an optional symbol and another optional space,
		/// so "5130" and "51 30" both fit. Latitude takes two degree digits and longitude two or
		/// three, then two minute digits with up to four decimals, then optional seconds whose
		/// decimal mark may be a dot or a comma.
		/// </summary>
		static ScrapingUtilities()
		{
			string separator1 = @"( )?(º|°|°)?( )?";
			string separator2 = @"( )?(’|'|’)?( )?";
			string separator3 = @"( )?(”|""|''|’’)?( )?";
			latitudeNumbers = "([0-9]{2})" + separator1 + "([0-9]{2})(\\.[0-9]{1,4})?" + separator2 + "(([0-9]{2})((\\.|,)[0-9]{1,5})?)?" + separator3;
			longitudeNumbers = "([0-9]{2,3})" + separator1 + "([0-9]{2})(\\.[0-9]{1,4})?" + separator2 + "(([0-9]{2})((\\.|,)[0-9]{1,5})?)?" + separator3;
			// The hemisphere letter may come before or after the digits, with an optional space,
			// e.g. N5130 or 5130 N.
			latitudeMatch = "((N|S)( )?" + latitudeNumbers + "|" + latitudeNumbers + "( )?(N|S))";
			longitudeMatch = "((E|W)( )?" + longitudeNumbers + "|" + longitudeNumbers + "( )?(E|W))";
			// The number is up to four digits, with an optional prefix of up to four digits ending
			// in a dot or comma, so both 2,5 KM and 12.5NM match.
			distanceMatch = @"([0-9]{1,4}(\.|\,))?([0-9]{1,4})( )?(NM|NMS|NAUTICAL MILES|M|METRES|KM)";
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the first distance in nautical miles, or NaN when nothing matches or the number
		/// fails to parse.
		/// </summary>
		public static double ScrapeDistance(string text)
		{
			Match match = Regex.Match(text, @"\b" + distanceMatch + @"\b", RegexOptions.IgnoreCase);
			if (!match.Success)
			{
				return Double.NaN;
			}

			// Walks back from the end to the last digit to split the number from the unit; e.g. "5
			// KM" gives "5" and "KM", and 5 × 0.539956803 ≈ 2.7 NM.
			int len = match.Value.Length - 1;
			while (len > 0 && !Char.IsDigit(match.Value, len))
			{
				len--;
			}
			string numberString = match.Value.Substring(0, len + 1);
			string typeString = match.Value.Substring(len + 1).Trim();

			double lenResult;
			// A decimal comma becomes a dot so that invariant parsing reads 2,5 as 2.5.
			if (!Double.TryParse(numberString.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out lenResult))
			{
				return Double.NaN;
			}

			if (StringComparer.InvariantCultureIgnoreCase.Compare(typeString, "M") == 0 ||
				StringComparer.InvariantCultureIgnoreCase.Compare(typeString, "METRES") == 0)
			{
				// There are 1852 metres to a nautical mile, so 926 M returns 0.5.
				lenResult = lenResult / 1852;
				return lenResult;
			}
			else if (StringComparer.InvariantCultureIgnoreCase.Compare(typeString, "KM") == 0)
			{
				lenResult = lenResult * 0.539956803;
				return lenResult;
			}
			else
			{
				// NM type
				return lenResult;
			}
		}

		public static int[] FindNauticalMileMatches(string data)
		{
			// Matches one to three digits followed by upper-case NM only. The last two characters
			// are cut and the rest trimmed, so "25 NM" yields 25. "1234NM" gives no match because
			// no word boundary lies inside the digits.
			MatchCollection mcMatches = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
			int[] iRadii = new int[mcMatches.Count];
			for (int i = 0; i < mcMatches.Count; i++)
			{
				string s = mcMatches[i].Value;
				iRadii[i] = Int32.Parse(s.Substring(0, s.Length - 2).Trim(), CultureInfo.InvariantCulture);
			}
			return iRadii;
		}

		public static decimal[] FindFrequencyMatches(string data)
		{
			// Only three-digit whole parts with one to three decimals count, such as 118.7 or
			// 122.800; a bare 118 is skipped.
			MatchCollection mcMatches = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})\b");
			decimal[] decFrequencies = new decimal[mcMatches.Count];
			for (int i = 0; i < mcMatches.Count; i++)
			{
				string s = mcMatches[i].Value;
				decFrequencies[i] = Decimal.Parse(s, CultureInfo.InvariantCulture);
			}
			return decFrequencies;
		}

		public static float[] FindAltitudeMatches(string data)
		{
			// The unit must be FT, ft, M or m exactly, so a mixed-case unit such as Ft doesn't
			// match.
			MatchCollection matches = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
			float[] altitudes = new float[matches.Count];
			for (int i = 0; i < matches.Count; i++)
			{
				string s = matches[i].Value;
				bool metric = false;
				if (s.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase))
				{
					s = s.Substring(0, s.Length - 2).Trim();
				}
				else if (s.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
				{
					s = s.Substring(0, s.Length - 1).Trim();
					metric = true;
				}
				altitudes[i] = Single.Parse(s, CultureInfo.InvariantCulture);
				if (metric)
				{
					// Metres become feet: 300 m gives 300 / 0.3048 ≈ 984.25 ft.
					altitudes[i] /= 0.3048F;
				}
			}
			return altitudes;
		}

		public static EarthPosition[] ConvertCoordinateMatches(CoordinateScrapingMatch[] matches)
		{
			EarthPosition[] positions = new EarthPosition[matches.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				// Positions come out in the same order as the matches.
				positions[i] = matches[i].Position;
			}
			return positions;
		}

		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(
			string data)
		{
			// Enables the fallback that pairs latitudes and longitudes found apart.
			return FindCleanCoordinateMatches(data, true);
		}

		public static CoordinateScrapingMatch[] FindCleanCoordinateMatches(
			string data,
			bool allowSeparatedLatLons)
		{
			// Combined pairs with the latitude first take priority; the separate search runs only
			// when no combined pair is found.
			MatchCollection mcMatches = FindCoordinateMatches(data);

			if (mcMatches.Count != 0)
			{
				CoordinateScrapingMatch[] positions =
					new CoordinateScrapingMatch[mcMatches.Count];

				for (int i = 0; i < mcMatches.Count; i++)
				{
					EarthPosition ep =
						EarthPosition.ParseForgiving(CleanCoordinate(mcMatches[i].Value));
					positions[i] =
						new CoordinateScrapingMatch(ep, mcMatches[i].Index, mcMatches[i].Value.Length);
					// A single unparsable match discards every result, so callers get either all
					// positions or none.
					if (ep == EarthPosition.Unknown)
					{
						// Sometimes there can be mismatches
						return new CoordinateScrapingMatch[0];
					}
				}

				return positions;
			}
			else if (allowSeparatedLatLons)
			{
				MatchCollection latitudes =
					Regex.Matches(data, @"\b" + latitudeMatch + @"\b");
				MatchCollection longitudes =
					Regex.Matches(data, @"\b" + longitudeMatch + @"\b");

				// The i-th latitude is paired with the i-th longitude, so the counts must agree;
				// unequal counts give an empty result.
				if (latitudes.Count != 0 && longitudes.Count == latitudes.Count)
				{
					CoordinateScrapingMatch[] positions =
						new CoordinateScrapingMatch[latitudes.Count];

					for (int i = 0; i < latitudes.Count; i++)
					{
						int index;
						int length;
						// The span runs from whichever part comes first to the end of the other,
						// so either order is accepted; overlapping parts give an empty result.
						if (longitudes[i].Index + longitudes[i].Length <= latitudes[i].Index)
						{
							index = longitudes[i].Index;
							length = (latitudes[i].Index + latitudes[i].Value.Length) - longitudes[i].Index;
						}
						else if (latitudes[i].Index + latitudes[i].Length <= longitudes[i].Index)
						{
							index = latitudes[i].Index;
							length = (longitudes[i].Index + longitudes[i].Value.Length) - latitudes[i].Index;
						}
						else
						{
							return new CoordinateScrapingMatch[0];
						}

						EarthPosition ep =
							EarthPosition.ParseForgiving(
								CleanCoordinate(latitudes[i].Value + " " + longitudes[i].Value));
						positions[i] = new CoordinateScrapingMatch(ep, index, length);
						if (ep == EarthPosition.Unknown)
						{
							return new CoordinateScrapingMatch[0];
						}
					}
					return positions;
				}
				else
				{
					return new CoordinateScrapingMatch[0];
				}
			}
			else
			{
				return new CoordinateScrapingMatch[0];
			}
		}

		public static MatchCollection FindVerticalPositionMatches(string data)
		{
			string flightLevelString =
				@"(FL( )?([0-9]{2,3}))";
			string vfAltitudeString =
				@"(([0-9]{2,5})( )?((FT AGL)|(FT ASFC)|(FT AMSL)|(FT MSL)|FT|AMSL|MSL|AGL))";
			string metricAltitudeString =
				@"(([0-9]{2,5})( )?((M AGL)|(M ASFC)|(M AMSL)|(M MSL)|M))";
			// The input is upper-cased first, so match values are upper case. Flight levels are
			// tried before metric heights and then heights in feet, and SFC, GND, UNL or MSL also
			// match on their own.
			return
				Regex.Matches(data.ToUpperInvariant(), @"\b(" + flightLevelString + @"|" + metricAltitudeString + @"|" + vfAltitudeString + @"|SFC|GND|UNL|MSL)\b");
		}

		/// <summary>
		/// Flight levels are upper-cased with spaces removed, so "fl 95" becomes "FL95". Heights
		/// ending in FT AGL or FT ASFC are rewritten to end in AGL, e.g. "1500 FT ASFC" gives "1500
		/// AGL". Other text is returned unchanged.
		/// </summary>
		public static string CleanVerticalPosition(string data)
		{
			if (data.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
			{
				return data.ToUpper(CultureInfo.InvariantCulture).Replace(" ", String.Empty);
			}
			else
			{
				if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase))
				{
					data = data.Substring(0, data.Length - 6).Trim() + " AGL";
				}
				if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase))
				{
					data = data.Substring(0, data.Length - 7).Trim() + " AGL";
				}
				return data;
			}
		}

		public static MatchCollection FindCoordinateMatches(string data)
		{
			// The latitude must come first, optionally followed by whitespace and a comma or
			// hyphen before the longitude.
			string regex = @"\b" + latitudeMatch + @"(\s*)?(,|-)?(\s*)?" + longitudeMatch + @"\b";
			return Regex.Matches(data, regex);
		}

		public static string CleanCoordinate(string originalCoordinate)
		{
			// Commas right after N or S are kept as separators by swapping them to a caret for a
			// moment; every other comma is treated as a decimal mark and becomes a dot.
			originalCoordinate = originalCoordinate.Replace("N,", "N^").Replace("S,", "S^").Replace(",", ".").Replace("N^", "N,").Replace("S^", "S,");
			// Records whether the raw text has a space as its third character, for use in the last
			// step; this needs at least three characters.
			bool lonLatFormat = originalCoordinate[2] == ' ';

			string coordinate = String.Empty;
			// Keeps only digits, hemisphere letters and dots, dropping spaces and symbols.
			for (int i = 0; i < originalCoordinate.Length; i++)
			{
				if (Char.IsDigit(originalCoordinate, i) ||
					originalCoordinate[i] == 'N' ||
					originalCoordinate[i] == 'S' ||
					originalCoordinate[i] == 'E' ||
					originalCoordinate[i] == 'W' ||
					originalCoordinate[i] == '.')
				{
					coordinate += originalCoordinate[i];
				}
			}

			// A trailing E or W means the letters follow the numbers, so the space goes after the
			// N or S; otherwise it goes before the E or W. E.g. "51 30 N 001 20 E" becomes "5130N
			// 00120E".
			if (coordinate.EndsWith("E") || coordinate.EndsWith("W"))
			{
				int nsIdx = coordinate.IndexOfAny(new char[] { 'N', 'S' });
				if (nsIdx != -1)
				{
					coordinate = coordinate.Substring(0, nsIdx + 1) + " " + coordinate.Substring(nsIdx + 1);
				}
			}
			else
			{
				int ewIdx = coordinate.IndexOfAny(new char[] { 'E', 'W' });
				if (ewIdx != -1)
				{
					coordinate = coordinate.Substring(0, ewIdx) + " " + coordinate.Substring(ewIdx);
				}
			}

			int spaceIndex = coordinate.IndexOf(' ');

			// A dot left just before the space is dropped.
			if (spaceIndex > 0 && coordinate[spaceIndex - 1] == '.')
			{
				coordinate = coordinate.Substring(0, spaceIndex - 1) + coordinate.Substring(spaceIndex);
				spaceIndex--;
			}

			if (spaceIndex > 0)
			{
				string lon = coordinate.Substring(spaceIndex + 1);
				// A seven-character longitude gets a zero added to its degrees: "N513000 E123000"
				// becomes "N513000 E0123000", and "513000N 123000E" becomes "513000N 0123000E".
				if (lon.Length == 7 && lon[6] == 'E')
				{
					coordinate = coordinate.Substring(0, spaceIndex + 1) + "0" + lon;
				}
				else if (lon.Length == 7 && lon[0] == 'E')
				{
					coordinate = coordinate.Substring(0, spaceIndex + 2) + "0" + lon.Substring(1);
				}
			}

			int nsIndex = coordinate.IndexOf(' ');
			int ewIndex = coordinate.Length - nsIndex - 1;

			// When the raw text had a space as its third character and the part before the space
			// is exactly one character longer than the part after it, the first two characters are
			// dropped.
			if (nsIndex != ewIndex - 1 && lonLatFormat && nsIndex - 2 == ewIndex - 1)
			{
				coordinate = coordinate.Substring(2);
			}

			return coordinate;
		}

		public static bool ContainsStateBoundaries(string text)
		{
			// Line breaks become spaces and runs of spaces collapse, so "STATE\nBOUNDARY" or
			// "STATE  BORDER" still match, ignoring case.
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1) { text = text.Replace("  ", " "); }

			if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1) { return true; }
			if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1) { return true; }
			return false;
		}

		public static bool ContainsArcsOrStateBoundaries(string text)
		{
			text = text.Replace("\r\n", " ").Replace("\n", " ");
			while (text.IndexOf("  ") != -1) { text = text.Replace("  ", " "); }
			try
			{
				// ARC must be a whole upper-case word, while CLOCKWISE is found anywhere and in
				// any case, so ANTICLOCKWISE counts too.
				MatchCollection mc = Regex.Matches(text, @"\b(ARC)\b");
				if (mc.Count != 0)
				{
					return true;
				}
				if (text.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1) { return true; }
				if (text.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1) { return true; }
				if (text.IndexOf("STATE BORDER", StringComparison.InvariantCultureIgnoreCase) != -1) { return true; }
			}
			catch (NullReferenceException)
			{
				// This is fine!
				return true;
			}
			return false;
		}

		public static CoordinateGroup[] GetCoordinateGroupsFromMatches(string originalText, CoordinateScrapingMatch[] matches, ScrapingParameters p)
		{
			List<CoordinateGroup> groups = new List<CoordinateGroup>();

			// Walking back from the end drops a last match that sits straight after an opening
			// bracket and is followed by text starting " RADIUS", e.g. "(N5130 E00120 RADIUS 5
			// NM)". After each removal the next index is the new last one, so several such
			// trailing matches can go.
			for (int i = matches.Length - 1; i >= 0; i--)
			{
				string leftText, rightText;
				if (matches[i].IsBracketed(originalText, out leftText, out rightText) &&
					i == matches.Length - 1 &&
					leftText.Length == 0 &&
					rightText.StartsWith(" RADIUS", StringComparison.InvariantCultureIgnoreCase))
				{
					List<CoordinateScrapingMatch> positionList = new List<CoordinateScrapingMatch>(matches);
					positionList.RemoveAt(i);
					matches = positionList.ToArray();
				}
			}

			if (matches.Length == 0)
			{
				p.AddWarning("No coordinates found.");
				return new CoordinateGroup[0];
			}
			int groupStart = 0;
			for (int i = 1; i < matches.Length; i++)
			{
				// A group closes when a match repeats the group's first position, and both ends
				// are kept, so positions A B C A D E F D give the groups A B C A and D E F D.
				if (matches[i].Position == matches[groupStart].Position)
				{
					List<CoordinateScrapingMatch> groupList = new List<CoordinateScrapingMatch>();
					for (int j = groupStart; j <= i; j++)
					{
						groupList.Add(matches[j]);
					}
					groups.Add(new CoordinateGroup(originalText, groupList.ToArray(), groupStart == 0));
					groupStart = i + 1;
					// Skips the match right after a closed group, because it starts the next group
					// and would otherwise be compared with itself and closed at once.
					i++;
					continue;
				}
			}

			// With open polygons allowed and no closure found, three or more matches form one
			// group. It is closed by a copy of the first position with zero length, placed just
			// after the last match.
			if (groups.Count == 0 &&
				groupStart == 0 &&
				matches.Length >= 3 &&
				p.AllowOpenPolygons)
			{
				List<CoordinateScrapingMatch> groupList = new List<CoordinateScrapingMatch>();
				for (int j = groupStart; j < matches.Length; j++)
				{
					groupList.Add(matches[j]);
				}
				groupList.Add(new CoordinateScrapingMatch(
					matches[0].Position,
					matches[matches.Length - 1].Index + matches[matches.Length - 1].Length,
					0));
				groups.Add(new CoordinateGroup(originalText, groupList.ToArray(), true));
				groupStart = matches.Length;

				if (p.WarnAboutOpenPolygons)
					p.AddWarning("Polygon was not closed.");
			}

			if (groups.Count == 0)
			{
				p.AddWarning("Polygon was not closed.");
				return new CoordinateGroup[0];
			}

			// Leftover matches are accepted only when exactly one remains and it either equals the
			// last group's final position or, with a single group, lies inside that closed group.
			if (groupStart < matches.Length)
			{
				CoordinateGroup cg = groups[groups.Count - 1];
				if (!(groupStart == matches.Length - 1 &&
					matches[groupStart].Position == cg.CoordinateMatches[cg.CoordinateMatches.Length - 1].Position ||
					groups.Count == 1 &&
					groupStart == matches.Length - 1 &&
					GroupIsPolygonAndContainsPosition(groups[0], matches[groupStart].Position)))
				{
					p.AddWarning("Polygon was not closed.");
					return new CoordinateGroup[0];
				}
			}

			foreach (CoordinateGroup cg in groups)
			{
				// The count includes the closing repeat, so A B A passes but A A fails.
				if (cg.CoordinateMatches.Length < 3)
				{
					p.AddWarning("Not enough coordinates in group.");
					return new CoordinateGroup[0];
				}
			}

			return groups.ToArray();
		}

		private static bool GroupIsPolygonAndContainsPosition(CoordinateGroup coordinateGroup, EarthPosition position)
		{
			EarthPosition[] positions = new EarthPosition[coordinateGroup.CoordinateMatches.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i] = coordinateGroup.CoordinateMatches[i].Position;
			}
			// The group must start and end at the same position before the point-in-polygon test
			// counts.
			return positions[0] == positions[positions.Length - 1] &&
				GeometryUtilities.PointInPolygon(positions, position);
		}

		public static CoordinateGroup[] GetCoordinateGroupsFromText(string text, ScrapingParameters p)
		{
			// Searches with the separate latitude/longitude fallback enabled, then groups the
			// results; any warnings are added to p.
			return GetCoordinateGroupsFromMatches(text, FindCleanCoordinateMatches(text), p);
		}

		#endregion

		#region Statics

		/// <summary>
		/// Pattern fragments filled in by the static constructor and read by the search methods.
		/// </summary>
		public static string latitudeNumbers;
		public static string longitudeNumbers;
		public static string latitudeMatch;
		public static string longitudeMatch;
		public static string distanceMatch;

		#endregion
	}
}
