/*
 * Turns a parsed NOTAM into something drawable by reading its two-part code and scraping
 * coordinates, distances and keywords from its cleaned item E text. The entry extension picks a
 * strategy per code. Some strategies build replacement geometries from the scraped points:
 * polylines, position markers, circles or shapes parsed from the text. Others return references
 * that later search existing airspace by hints or by identifiers pulled from the text. Helper
 * predicates classify the text as a route, a set of sites or an area, and the order in which they
 * run decides which shape wins. All representation classes share an abstract base holding the
 * NOTAM, and graphical ones add an action saying how the original NOTAM is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Garvelix.Mapping;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.Aviation.Managers
{
	public static class NotamExtensions
	{
		/// <summary>
		/// Returns null when no strategy applies. The out count is set to 2 or 3 for the code
		/// families that scrape coordinates, even when null is returned, and stays 0 for the
		/// others. Warnings only come from text geometry scraping.
		/// </summary>
		public static NotamRepresentation CreateImplicitGraphicalRepresentation(this Notam notam, out int requireCoordinates, out string warnings)
		{
			warnings = null;
			requireCoordinates = 0;
			// A radius of 999 ends processing before any code is examined, so null and a zero
			// count are returned.
			if (notam.Radius == 999)
			{
				return null;
			}
			CoordinateScrapingMatch[] matches;
			// Most cases break to the shared null return when their pattern fails; the reference
			// cases return directly.
			switch (notam.Code1)
			{
				case "AE":
				case "AC":
					// This pair only sets the count; it builds no geometry and falls through to
					// null.
					if (notam.Code2 == "CA")
					{
						requireCoordinates = 3;
					}
					break;
				case "WV":
				case "WT":
					requireCoordinates = 2;
					String cleanItemE = CleanItemE(notam.ItemE);
					matches = ScrapingUtilities.FindCleanCoordinateMatches(cleanItemE);
					// Two or more scraped points are drawn as one directional polyline in text
					// order, replacing the original.
					if (matches.Length >= 2)
					{
						return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(matches), 0.5f) }, GraphicalNotamOriginalAction.HideOriginal);
					}
					break;
				case "WC":
				case "WG":
				case "WY":
					requireCoordinates = 3;
					cleanItemE = CleanItemE(notam.ItemE);
					matches = ScrapingUtilities.FindCleanCoordinateMatches(cleanItemE);
					// With three or more points a route wins first; otherwise shapes are parsed
					// from the text. If that parse returns null, the next test still sees at least
					// two points, so the points are shown as markers beside the original.
					if (matches.Length >= 3)
					{
						if (IsLikelyRoute(matches, cleanItemE))
						{
							return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new DirectionalPolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(matches), 0.5f) }, GraphicalNotamOriginalAction.HideOriginal);
						}
						Geometry[] list = GeometryScraping.GetNotamGeometriesFromText(cleanItemE, matches, null, false, out warnings);
						if (list != null)
						{
							return new NotamAlternateGeometryRepresentation(notam, list, GraphicalNotamOriginalAction.HideOriginal);
						}
					}
					if (matches.Length >= 2)
					{
						return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(matches)), GraphicalNotamOriginalAction.ShowOriginal);
					}
					// A single point counts only when its distance from the NOTAM position is
					// below 1; it then becomes a circle around that point.
					if (matches.Length == 1 && GreatCircle.CalculateDistance(matches[0].Position, notam.Position) < 1)
					{
						return CreatePreciseCircleRepresentation(matches[0], notam);
					}
					break;
				case "WE":
				case "WB":
				case "WU":
				case "WZ":
				case "WD":
				case "WP":
				case "WA":
				case "RA":
				case "WM":
				case "WW":
				case "RO":
					requireCoordinates = 3;
					// The polygon-or-polyline helper decides everything here, and its null result
					// is passed back as is.
					return CreatePolygonOrPolyline(notam, out warnings, out matches);
				case "RT":
					requireCoordinates = 3;
					NotamRepresentation answer = CreatePolygonOrPolyline(notam, out warnings, out matches);
					// A loose airspace reference is the fallback only when nothing was drawn, no
					// coordinates were found at all and the second code is neither XX nor TT. Text
					// with coordinates that produced no shape stays null.
					if (answer == null && notam.Code2 != "XX" && notam.Code2 != "TT" && matches.Length == 0)
					{
						answer = new NotamLooseReferenceToExistingAirspace(notam);
					}
					return answer;
				case "RD":
					requireCoordinates = 3;
					answer = CreatePolygonOrPolyline(notam, out warnings, out matches);
					// Same fallback as the RT case, without the second-code filter.
					if (answer == null && matches.Length == 0)
					{
						answer = new NotamLooseReferenceToExistingAirspace(notam);
					}
					return answer;
				case "RP":
				case "RM":
				case "RR":
					// These families scrape nothing; for the listed second codes the airspace is
					// looked up later from identifiers in the text.
					if (notam.Code2 == "CA" || notam.Code2 == "CD" || notam.Code2 == "CH")
					{
						return new NotamLooseReferenceToExistingAirspace(notam);
					}
					break;
				case "AR":
					if (notam.Code2 == "CA")
					{
						requireCoordinates = 2;
						cleanItemE = CleanItemE(notam.ItemE);
						matches = ScrapingUtilities.FindCleanCoordinateMatches(cleanItemE);
						// Points are drawn as a plain polyline rather than the directional kind.
						if (matches.Length >= 2)
						{
							return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(matches)) }, GraphicalNotamOriginalAction.HideOriginal);
						}
					}
					break;
				case "AZ":
					// Builds two hints, one per zone type, both keyed on the single item A
					// location identifier with an empty subtype. Without a single item A nothing
					// is returned.
					if (notam.SingleItemA != null)
					{
						NotamAirspaceSearchHint atzHint = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(AirspaceType.Atz, String.Empty), new String[] { notam.SingleItemA.Identifier }, null);
						NotamAirspaceSearchHint matzHint = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(AirspaceType.Matz, String.Empty), new String[] { notam.SingleItemA.Identifier }, null);
						return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { atzHint, matzHint });
					}
					break;
				case "OB":
					if (notam.Code2 == "CE")
					{
						cleanItemE = CleanItemE(notam.ItemE);
						matches = ScrapingUtilities.FindCleanCoordinateMatches(cleanItemE);
						// Found coordinates replace the original with markers; with none, the
						// NOTAM's own position is marked and the original kept as an outline.
						if (matches.Length >= 1)
						{
							return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(matches)), GraphicalNotamOriginalAction.HideOriginal);
						}
						else
						{
							return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(new EarthPosition[] { notam.Position }), GraphicalNotamOriginalAction.ShowOutlineOnly);
						}
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Shared strategy for area-like codes. It returns null when no shape is found and always
		/// hands back the scraped matches, so callers can tell an empty text from an unparsable
		/// one. For three or more points the tests run in a fixed order: explicit route phrases,
		/// then a list of sites, then the route heuristic, then text geometry parsing with its flag
		/// set to true.
		/// </summary>
		private static NotamAlternateGeometryRepresentation CreatePolygonOrPolyline(Notam notam, out string warnings, out CoordinateScrapingMatch[] coordinateMatches)
		{
			warnings = null;
			String cleanItemE = CleanItemE(notam.ItemE);
			coordinateMatches = ScrapingUtilities.FindCleanCoordinateMatches(cleanItemE);
			if (coordinateMatches.Length >= 3)
			{
				// This check reads the raw item E; its patterns use \s, so line breaks still
				// match.
				if (IsDefinitelyRoute(coordinateMatches, notam.ItemE))
				{
					// Likely either sides of line or routes (but not along lines).
					return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
				}
				if (IsLikelyMultipleSites(notam, cleanItemE))
				{
					return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)), GraphicalNotamOriginalAction.ShowOutlineOnly);
				}
				if (IsLikelyRoute(coordinateMatches, cleanItemE))
				{
					// Probably routes (but not along lines which are the main exception).
					return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
				}
				Geometry[] list = GeometryScraping.GetNotamGeometriesFromText(cleanItemE, coordinateMatches, null, true, out warnings);
				if (list != null)
				{
					return new NotamAlternateGeometryRepresentation(notam, list, GraphicalNotamOriginalAction.HideOriginal);
				}
			}
			else if (coordinateMatches.Length == 2)
			{
				// Two points listed as sites become markers. Two distinct points otherwise become
				// a line, and two identical points produce nothing.
				if (IsLikelyMultipleSites(notam, cleanItemE))
				{
					return new NotamAlternateGeometryRepresentation(notam, PositionGeometry.CreateForPositions(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)), GraphicalNotamOriginalAction.ShowOutlineOnly);
				}
				else if (coordinateMatches[0].Position != coordinateMatches[1].Position)
				{
					return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new PolylineGeometry(ScrapingUtilities.ConvertCoordinateMatches(coordinateMatches)) }, GraphicalNotamOriginalAction.HideOriginal);
				}
			}
			else if (coordinateMatches.Length == 1 && GreatCircle.CalculateDistance(coordinateMatches[0].Position, notam.Position) < 1)
			{
				// Reached only with exactly one point whose distance from the NOTAM position is
				// below 1.
				return CreatePreciseCircleRepresentation(coordinateMatches[0], notam);
			}
			// Zero points, or one point farther away, end here.
			return null;
		}
		/// <summary>
		/// Case-insensitive whole-word search for the phrase following sites; the NOTAM argument is
		/// not consulted.
		/// </summary>
		private static bool IsLikelyMultipleSites(Notam notam, string itemE)
		{
			if (Regex.IsMatch(itemE, @"\bfollowing\ssites\b", RegexOptions.IgnoreCase))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a circle at the scraped point. A distance in the text counts only when a keyword
		/// tags it (RADIUS or WITHIN before, RADIUS, CENTERED or AROUND after) and it sits near the
		/// coordinate. Exactly one such distance below the NOTAM radius plus 1 sets the circle
		/// size; otherwise the NOTAM radius is used. Example: radius 5 with one tagged distance 3
		/// gives 3, since 3 &lt; 6; a single 7, or two tagged distances, gives 5.
		/// </summary>
		private static NotamAlternateGeometryRepresentation CreatePreciseCircleRepresentation(CoordinateScrapingMatch coordinateMatch, Notam notam)
		{
			// Both keywords are optional in the pattern, so bare distances also match; the keyword
			// checks below discard them.
			string distancePattern = @"\b((RADIUS|WITHIN)?\s+)?" + ScrapingUtilities.distanceMatch + @"(\s+(RADIUS|CENTERED|AROUND)?)?\b";
			// Match indexes come from the cleaned text, the same text the coordinate index refers
			// to, so their positions can be compared.
			MatchCollection matches = Regex.Matches(CleanItemE(notam.ItemE), distancePattern, RegexOptions.IgnoreCase);
			List<double> postulatedDistances = new List<double>();
			foreach (Match match in matches)
			{
				String value = match.Value.Trim();
				bool requiresLongDescription = false;
				if (value.StartsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) || value.StartsWith("WITHIN", StringComparison.InvariantCultureIgnoreCase))
				{
					// Drops the leading keyword up to the first whitespace character.
					value = value.Substring(value.IndexOfAny(new char[] { ' ', '\r', '\n', '\t' }) + 1).Trim();
					requiresLongDescription = true;
				}
				if (value.EndsWith("RADIUS", StringComparison.InvariantCultureIgnoreCase) || value.EndsWith("CENTERED", StringComparison.InvariantCultureIgnoreCase) || value.EndsWith("AROUND", StringComparison.InvariantCultureIgnoreCase))
				{
					// Drops the trailing keyword from the last whitespace character on.
					value = value.Substring(0, value.LastIndexOfAny(new char[] { ' ', '\r', '\n', '\t' })).Trim();
					requiresLongDescription = true;
				}
				if (requiresLongDescription)
				{
					// Nearness window of 30 characters. A distance before the point must end no
					// more than 30 characters before the point starts; one after it must start no
					// more than 30 characters past the point's end. Example: a point at index 40
					// with length 15 accepts later distances starting at up to 85.
					bool isRadiusBeforeCoordinate = match.Index < coordinateMatch.Index && !(match.Index + match.Length < coordinateMatch.Index - 30);
					bool isRadiusAfterCoordinate = match.Index > coordinateMatch.Index && !(match.Index > (coordinateMatch.Index + coordinateMatch.Length) + 30);
					if (isRadiusBeforeCoordinate || isRadiusAfterCoordinate)
					{
						// Values the distance scraper cannot read come back as NaN and are
						// skipped.
						double postulatedDistance = ScrapingUtilities.ScrapeDistance(value);
						if (!Double.IsNaN(postulatedDistance))
						{
							postulatedDistances.Add(postulatedDistance);
						}
					}
				}
			}
			if (postulatedDistances.Count == 1 && postulatedDistances[0] < notam.Radius + 1)
			{
				return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new CircleGeometry(coordinateMatch.Position, postulatedDistances[0]) }, GraphicalNotamOriginalAction.HideOriginal);
			}
			else
			{
				return new NotamAlternateGeometryRepresentation(notam, new Geometry[] { new CircleGeometry(coordinateMatch.Position, notam.Radius) }, GraphicalNotamOriginalAction.HideOriginal);
			}
		}

		/// <summary>
		/// Skips whitespace from start, returns the next run of non-whitespace characters and moves
		/// start just past it, clamped to the last index. It returns null once the skip reaches the
		/// last index.
		/// </summary>
		private static String GetWordAfter(String s, ref int start)
		{
			while (start < s.Length - 1 && Char.IsWhiteSpace(s, start))
			{
				start++;
			}
			if (start == s.Length - 1)
			{
				return null;
			}
			int end;
			for (end = start + 1; end < s.Length - 1 && !Char.IsWhiteSpace(s, end); end++)
			{
			}
			if (end < s.Length - 1 && Char.IsWhiteSpace(s, end))
			{
				end--;
			}
			string word = s.Substring(start, end - start + 1);
			start = Math.Min(end + 1, s.Length - 1);
			return word;
		}
		/// <summary>
		/// Mirror of GetWordAfter scanning leftwards. It skips whitespace, collects the run of
		/// non-whitespace ending at start and moves start to just before it, not below 0. It
		/// returns null once start reaches index 0.
		/// </summary>
		private static String GetWordBefore(String s, ref int start)
		{
			while (start > 0 && Char.IsWhiteSpace(s, start))
			{
				start--;
			}
			if (start == 0)
			{
				return null;
			}
			int end;
			for (end = start - 1; end > 0 && !Char.IsWhiteSpace(s, end); end--)
			{
			}
			if (end >= 0 && Char.IsWhiteSpace(s, end))
			{
				end++;
			}
			string word = s.Substring(end, start - end + 1);
			start = Math.Max(end - 1, 0);
			return word;
		}

		/// <summary>
		/// Turns CRLF and LF line breaks into spaces and collapses runs of spaces to one, so
		/// coordinate indexes and phrase tests see single-spaced text. Example: A, CRLF, two
		/// spaces, B becomes A followed by three spaces and B, and then A B. Tabs and lone CR are
		/// left as they are.
		/// </summary>
		public static String CleanItemE(String itemE)
		{
			itemE = itemE.Replace("\r\n", " ").Replace("\n", " ");
			while(itemE.IndexOf("  ") != -1)
			{
				itemE = itemE.Replace("  ", " ");
			}
			return itemE;
		}


		/// <summary>
		/// Only the two phrases decide; the positions are not consulted.
		/// </summary>
		private static bool IsDefinitelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			if (Regex.IsMatch(itemE, @"\beither\sside\sof\sline\b", RegexOptions.IgnoreCase))
			{
				return true;
			}
			if (Regex.IsMatch(itemE, @"\balong\sthe\sline\b", RegexOptions.IgnoreCase))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Guesses whether the points describe a path rather than a closed area, and a list that
		/// returns to its first point counts as an area. Keyword tests then run in order, and the
		/// first hit wins. WITHIN just before the first point, WITHIN AREA or WI AREA mean area;
		/// ROUTING or LOW LEVEL CORR mean route; LATERAL LIMITS means area.
		/// </summary>
		private static bool IsLikelyRoute(CoordinateScrapingMatch[] positions, string itemE)
		{
			// The list is closed when the last point equals the first, or, in the loop below, when
			// any later point repeats the first.
			bool allPointsInList = positions.Length >= 3 && positions[0].Position == positions[positions.Length - 1].Position;
			if (!allPointsInList)
			{
				for (int i = 1; i < positions.Length; i++)
				{
					if (positions[i].Position == positions[0].Position)
					{
						allPointsInList = true;
					}
				}
			}

			// Compares the six characters ending one character before the first point, which is
			// the space in text such as WITHIN followed by the coordinate. The index test keeps
			// the substring start inside the text.
			if (positions[0].Index > 10 && StringComparer.InvariantCultureIgnoreCase.Compare(itemE.Substring(positions[0].Index - 7, 6), "WITHIN") == 0)
			{
				return false;
			}
			if (itemE.IndexOf("WITHIN AREA", StringComparison.OrdinalIgnoreCase) != -1 || itemE.IndexOf("WI AREA", StringComparison.OrdinalIgnoreCase) != -1)
			{
				return false;
			}
			if (itemE.IndexOf("ROUTING", StringComparison.OrdinalIgnoreCase) != -1)
			{
				return true;
			}
			if (itemE.IndexOf("LOW LEVEL CORR", StringComparison.OrdinalIgnoreCase) != -1)
			{
				return true;
			}
			if (itemE.IndexOf("LATERAL LIMITS", StringComparison.OrdinalIgnoreCase) != -1)
			{
				return false;
			}
			return !allPointsInList;
		}

	}

	/// <summary>
	/// Shared instance through Instance; it carries no NOTAM and hides the original.
	/// </summary>
	public class NotamSelfRepresentation : NotamGraphicalRepresentation
	{
		public static readonly NotamSelfRepresentation Instance = new NotamSelfRepresentation();

		public NotamSelfRepresentation()
			: base(null, GraphicalNotamOriginalAction.HideOriginal)
		{
		}
		public override string Description
		{
			get
			{
				return "Self";
			}
		}
	}

	/// <summary>
	/// Tags a NOTAM as applying to named runways; the identifier list must hold at least one entry.
	/// </summary>
	public class NotamRunwayReferenceRepresentation : NotamRepresentation
	{
		string[] runwayIdentifiers;
		bool resolved;
		public NotamRunwayReferenceRepresentation(Notam notam, string[] runwayIdentifiers)
			: base(notam)
		{
			if (runwayIdentifiers == null || runwayIdentifiers.Length < 1)
			{
				throw new ArgumentException();
			}
			this.runwayIdentifiers = runwayIdentifiers;
		}

		/// <summary>
		/// Case-insensitive ordinal comparison against each stored identifier.
		/// </summary>
		public bool AppliesTo(string runwayDesignator)
		{
			foreach (string singleIdentifier in RunwayIdentifiers)
			{
				if (StringComparer.OrdinalIgnoreCase.Compare(singleIdentifier, runwayDesignator) == 0)
				{
					return true;
				}
			}
			return false;
		}

		public override string Description
		{
			get
			{
				return "Runway " + string.Join(", ", runwayIdentifiers);
			}
		}
		public string[] RunwayIdentifiers
		{
			get
			{
				return runwayIdentifiers;
			}
		}

		/// <summary>
		/// Plain flag with no logic here; it starts false.
		/// </summary>
		public bool Resolved
		{
			get
			{
				return resolved;
			}
			set
			{
				resolved = value;
			}
		}
	}

	/// <summary>
	/// Airspace type to look for, plus an optional subtype; a null subtype makes IsMatch skip the
	/// subtype test.
	/// </summary>
	public class NotamAirspaceTypeSearchHint
	{
		public AirspaceType MajorType;
		public string SubType;
		public NotamAirspaceTypeSearchHint(AirspaceType majorType, string subType)
		{
			this.MajorType = majorType;
			this.SubType = subType;
		}

		public override String ToString()
		{
			// Renders the enum name, then the subtype in parentheses when it is non-empty.
			string answer = MajorType.ToString();
			if (SubType != null && SubType.Length > 0)
			{
				answer += " (" + SubType + ")";
			}
			return answer;
		}
	}

	/// <summary>
	/// Criteria for picking existing airspace: a type and identifiers. Names are stored but take no
	/// part in matching and are not kept by deserialized hints.
	/// </summary>
	public class NotamAirspaceSearchHint
	{
		public NotamAirspaceTypeSearchHint AcceptableType;
		public string[] AcceptableIdentifiers;
		public string[] AcceptableNames;
		public NotamAirspaceSearchHint(NotamAirspaceTypeSearchHint acceptableType, string[] acceptableIdentifiers, string[] acceptableNames)
		{
			if (acceptableType == null)
			{
				throw new ArgumentNullException("acceptableType");
			}
			this.AcceptableType = acceptableType;
			this.AcceptableIdentifiers = acceptableIdentifiers;
			this.AcceptableNames = acceptableNames;
		}

		public override String ToString()
		{
			return "Search Hint " + AcceptableType.ToString() + ", " + String.Join(", ", AcceptableIdentifiers);
		}

		/// <summary>
		/// Accepts identifiers of at least four characters whose first three are letters and whose
		/// fourth is a digit, for example ABC1.
		/// </summary>
		static bool IsAirspaceIdentifierValidIcaoIdentifier(string identifier)
		{
			if (identifier.Length < 4)
			{
				return false;
			}
			if (!Char.IsLetter(identifier, 0) || !Char.IsLetter(identifier, 1) || !Char.IsLetter(identifier, 2) || !Char.IsDigit(identifier, 3))
			{
				return false;
			}
			return true;
		}

		static bool AreAirspaceIdentifersAllIcaoIdentifiers(string[] identifiers)
		{
			foreach (string identifier in identifiers)
			{
				if (!IsAirspaceIdentifierValidIcaoIdentifier(identifier))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The type is compared only when the major type is known and there are several identifiers
		/// or the single one passes IcaoEntity.IsValidIdentifier. For danger and restricted areas
		/// whose identifiers all pass the letters-then-digit test, the subtype is ignored. After
		/// the type gate, a hit needs a case-insensitive identifier match, and an empty identifier
		/// list always yields false.
		/// </summary>
		public bool IsMatch(AirspaceEntity airspace)
		{
			if (AcceptableType != null && AcceptableType.MajorType != AirspaceType.Unknown && 
				(AcceptableIdentifiers.Length != 1 || IcaoEntity.IsValidIdentifier(AcceptableIdentifiers[0])))
			{
				// Match types.
				bool checkSubtype = (AcceptableType.SubType != null);
				if (AcceptableType.MajorType == AirspaceType.DangerArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
				{
					checkSubtype = false;
				}
				if (AcceptableType.MajorType == AirspaceType.RestrictedArea && AreAirspaceIdentifersAllIcaoIdentifiers(AcceptableIdentifiers))
				{
					checkSubtype = false;
				}
				if (airspace.Type != AcceptableType.MajorType || (checkSubtype && airspace.SubType != AcceptableType.SubType))
				{
					return false;
				}
			}

			// Try to find a matching identifier.
			if (AcceptableIdentifiers.Length > 0)
			{
				bool foundIdentifierMatch = false;
				foreach (string acceptableIdentifier in AcceptableIdentifiers)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Compare(airspace.Identifier, acceptableIdentifier) == 0)
					{
						foundIdentifierMatch = true;
						break;
					}
				}
				if (foundIdentifierMatch)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Layout: type byte, subtype string, identifier count byte and identifiers, then name
		/// count byte and names, with a zero count when names are null. Deserialize reads the same
		/// order.
		/// </summary>
		public void Serialize(BinaryWriter writer)
		{
			writer.Write((byte)AcceptableType.MajorType);
			writer.Write(AcceptableType.SubType);
			writer.Write((byte)AcceptableIdentifiers.Length);
			foreach (string identifier in AcceptableIdentifiers)
			{
				writer.Write(identifier);
			}
			if (AcceptableNames != null)
			{
				writer.Write((byte)AcceptableNames.Length);
				foreach (string name in AcceptableNames)
				{
					writer.Write(name);
				}
			}
			else
			{
				writer.Write((byte)0x00);
			}
		}

		public static NotamAirspaceSearchHint Deserialize(BinaryReader reader)
		{
			AirspaceType type = (AirspaceType)reader.ReadByte();
			string subtype = reader.ReadString();

			// Counts are single bytes, so each list read here holds at most 255 entries.
			string[] identifiers = new string[(int)reader.ReadByte()];
			for (int i = 0; i < identifiers.Length; i++)
			{
				identifiers[i] = reader.ReadString();
			}
			byte nameCount = reader.ReadByte();
			// Names are read only to move the reader past them; the rebuilt hint has null names.
			for (int i = 0; i < nameCount; i++)
			{
				reader.ReadString();
			}

			return new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(type, subtype), identifiers, null);
		}
	}

	/// <summary>
	/// References existing airspace through one or more explicit search hints; at least one hint is
	/// required.
	/// </summary>
	public class NotamHintedReferenceToExistingAirspace : NotamReferenceToExistingAirspace
	{
		NotamAirspaceSearchHint[] searchHints;
		public NotamHintedReferenceToExistingAirspace(Notam notam, NotamAirspaceSearchHint[] searchHints)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			if (searchHints == null || searchHints.Length < 1)
			{
				throw new ArgumentException();
			}
			this.searchHints = searchHints;
		}

		/// <summary>
		/// Wraps bare identifiers in one hint of Unknown type, which IsMatch treats as
		/// identifier-only; IsLegacy recognises this shape.
		/// </summary>
		public static NotamHintedReferenceToExistingAirspace LegacyFromIdentifersOnly(Notam notam, string[] identifiers)
		{
			NotamAirspaceSearchHint legacyHint = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(AirspaceType.Unknown, String.Empty), identifiers, null);
			return new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { legacyHint });
		}

		public bool IsLegacy
		{
			get
			{
				return searchHints.Length == 1 && searchHints[0].AcceptableType.MajorType == AirspaceType.Unknown;
			}
		}

		protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
		{
			// The search area is the NOTAM clipping region inflated by 20 nautical miles, wider
			// than the 10 used by the loose reference.
			SphereRegion nearbyRegion = Notam.ClippingRegion.InflateNauticalMiles(20);
			return PerformSearch(airspaceManager, nearbyRegion, searchHints);
		}

		public NotamAirspaceSearchHint[] SearchHints
		{
			get
			{
				return searchHints;
			}
		}

		public override string Description
		{
			get
			{
				string[] descriptions = new string[searchHints.Length];
				for (int i = 0; i < descriptions.Length; i++)
				{
					descriptions[i] = searchHints[i].ToString();
				}
				return "Reference to " + String.Join(", ", descriptions);
			}
		}
	}

	/// <summary>
	/// References existing airspace whose identifiers are pulled from item E at search time.
	/// </summary>
	public class NotamLooseReferenceToExistingAirspace : NotamReferenceToExistingAirspace
	{
		public NotamLooseReferenceToExistingAirspace(Notam notam)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
		}
		/// <summary>
		/// Maps the airspace type to short and long name forms, then tries three identifier
		/// patterns in turn against the raw item E. Each hit is normalised into an identifier, and
		/// the search runs within the clipping region inflated by 10. Types without a name form, or
		/// text with no hit, give null. The patterns are case-sensitive.
		/// </summary>
		protected override AirspaceEntity[] MatchCore(AirspaceManager airspaceManager)
		{
			string moreDetails;
			AirspaceType type = GetAirspaceTypeFromNotam(Notam, out moreDetails);
			if (moreDetails == null)
			{
				moreDetails = String.Empty;
			}
			// The first two characters of the FIR identifier are the prefix for the identifiers
			// built below.
			string firIdentifier = Notam.Fir.Identifier.Substring(0, 2);
			string shortType = null;
			string longType = null;
			if (type == AirspaceType.RestrictedArea && this.Notam.ItemE.StartsWith("TEMPORARY RESERVED AREA", StringComparison.InvariantCultureIgnoreCase))
			{
				shortType = "TRA";
				longType = "TEMPORARY RESERVED AREA";
			}
			else if (type == AirspaceType.Unknown && this.Notam.ItemE.StartsWith("MILITARY OPERATING AREA", StringComparison.InvariantCultureIgnoreCase))
			{
				longType = "MILITARY OPERATING AREA";
				shortType = @"(TSA|TRA)";
			}
			else
			{
				switch (type)
				{
					case AirspaceType.DangerArea:
						shortType = "D";
						longType = "DANGER AREA";
						break;
					case AirspaceType.RestrictedArea:
						shortType = "(R|TSA)";
						longType = "RESTRICTED AREA";
						break;
					case AirspaceType.ProhibitedArea:
						shortType = "P";
						longType = "PROHIBITED AREA";
						break;
					default:
						return null;
				}
			}

			// Builds the optional divider group ( |-)?, which allows a space, a hyphen or nothing
			// between parts.
			char[] legalDividingCharacters = new char[] { ' ', '-' };
			string dividers = @"(";
			foreach (char divider in legalDividingCharacters)
			{
				dividers += (dividers.Length != 1 ? "|" : string.Empty) + divider;
			}
			dividers += @")?";

			bool addFirPrefix = false;
			bool isQuoted = false;
			// Example with prefix XY for a danger area: the pattern matches XY D123 or XY-D-123,
			// and both become XYD123 once the dividers are removed.
			string refPattern = @"\b" + firIdentifier + dividers + shortType + dividers + @"([0-9]{1,4})([0-9A-Z]+)?\b";
			MatchCollection matches = Regex.Matches(Notam.ItemE, refPattern);
			if (matches.Count == 0)
			{
				// Second form: the long name, then the short type, as in DANGER AREA D 123. The
				// long name is stripped, the dividers removed and the prefix added, giving XYD123.
				refPattern = @"\b" + longType + " " + shortType + dividers + @"([0-9]{1,4})([0-9A-Z]+)?\b";
				matches = Regex.Matches(Notam.ItemE, refPattern);
				if (matches.Count > 0)
				{
					addFirPrefix = true;
				}
			}
			if (matches.Count == 0)
			{
				// Third form: the long name followed by a quoted identifier, as in DANGER AREA
				// 'ABC'. After the name is stripped the quotes are cut off, leaving ABC with no
				// prefix.
				refPattern = @"\b" + longType + @"\s('|"")([0-9A-Z]+)('|"")";
				matches = Regex.Matches(Notam.ItemE, refPattern);
				if (matches.Count > 0)
				{
					isQuoted = true;
				}
			}
			if (matches.Count == 0)
			{
				return null;
			}
			List<string> identifiers = new List<string>();
			foreach (Match notamMatch in matches)
			{
				String id = notamMatch.Value;
				if (id.StartsWith(longType + " ", StringComparison.InvariantCultureIgnoreCase))
				{
					id = id.Substring(longType.Length + 1);
				}
				if (isQuoted)
				{
					id = id.Substring(1, id.Length - 2);
				}
				foreach (char divider in legalDividingCharacters)
				{
					id = id.Replace(divider.ToString(), string.Empty);
				}
				// The prefix is added only for the second form, and only when the identifier does
				// not already start with it.
				if (addFirPrefix && !id.StartsWith(firIdentifier))
				{
					id = firIdentifier + id;
				}
				identifiers.Add(id);
			}
			if (identifiers.Count < 1)
			{
				return null;
			}
			SphereRegion nearbyRegion = Notam.ClippingRegion.InflateNauticalMiles(10);

			// A null subtype here makes IsMatch compare the major type alone.
			NotamAirspaceSearchHint hint = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(type, null), identifiers.ToArray(), null);
			return PerformSearch(airspaceManager, nearbyRegion, new NotamAirspaceSearchHint[] { hint });
		}

		public override string Description
		{
			get
			{
				return "Loose Reference";
			}
		}
	}

	/// <summary>
	/// Graphical representation backed by a list of existing airspace; Description reports its
	/// count.
	/// </summary>
	public class NotamAirspaceRepresentation : NotamGraphicalRepresentation
	{
		List<AirspaceEntity> airspace;
		public NotamAirspaceRepresentation(Notam notam, List<AirspaceEntity> airspace)
			: base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			this.airspace = airspace;
		}
		public override string Description
		{
			get
			{
				return "Explicit Airspace (" + airspace.Count.ToString() + ")";
			}
		}
		public List<AirspaceEntity> Airspace
		{
			get
			{
				return airspace;
			}
		}
	}


	/// <summary>
	/// Graphical representation drawn from replacement geometries, which must be non-null and
	/// non-empty.
	/// </summary>
	public class NotamAlternateGeometryRepresentation : NotamGraphicalRepresentation
	{
		Geometry[] alternateGeometries;
		public bool ClippedToFirs;
		public NotamAlternateGeometryRepresentation(Notam notam, Geometry[] alternateGeometries, GraphicalNotamOriginalAction originalAction)
			: base(notam, originalAction)
		{
			if (alternateGeometries == null)
			{
				throw new ArgumentNullException("alternateGeometries");
			}
			if (alternateGeometries.Length == 0)
			{
				throw new ArgumentException("alternateGeometries");
			}
			this.alternateGeometries = alternateGeometries;
		}

		public override string Description
		{
			get
			{
				string[] descriptions = new string[alternateGeometries.Length];
				for (int i = 0; i < descriptions.Length; i++)
				{
					descriptions[i] = alternateGeometries[i].ToString();
				}
				return "Alternate Geometry, " + string.Join(", ", descriptions);
			}
		}
		
		public Geometry[] AlternateGeometries
		{
			get
			{
				return alternateGeometries;
			}
		}
	}

	/// <summary>
	/// Adds how the original NOTAM drawing is treated: hidden, shown, or shown as an outline only,
	/// as chosen by the factory above.
	/// </summary>
	public abstract class NotamGraphicalRepresentation : NotamRepresentation
	{
		GraphicalNotamOriginalAction originalAction;
		protected NotamGraphicalRepresentation(Notam notam, GraphicalNotamOriginalAction originalAction)
			: base(notam)
		{
			this.originalAction = originalAction;
		}
		public GraphicalNotamOriginalAction OriginalAction
		{
			get
			{
				return originalAction;
			}
		}
	}

	/// <summary>
	/// Base of all representations, holding the NOTAM it describes. The internal constructor limits
	/// subclasses to this assembly, and the self representation passes null.
	/// </summary>
	public abstract class NotamRepresentation
	{
		Notam notam;
		public abstract string Description
		{
			get;
		}
		internal NotamRepresentation(Notam notam)
		{
			this.notam = notam;
		}
		public Notam Notam
		{
			get
			{
				return notam;
			}
		}
	}
}
