/*
 * Turns free-text airspace descriptions (coordinate lists with arcs, circles and border-following
 * legs) into area geometries, and can pair each one with the vertical limits found in the same
 * text. Both public entry points group coordinate matches through ScrapingUtilities and convert
 * each group with ConvertCoordinateGroupToGeometry. They treat any warning recorded on the shared
 * ScrapingParameters as failure. Conversion walks consecutive coordinate matches and sorts the
 * text between them by keywords. For each leg it adds a point, builds an arc step, or traces a FIR
 * outline through FollowStateBoundary, FollowPolygon and the closest-point helpers. Vertical
 * limits are parsed separately as pairs and assigned to polygons by where they sit in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Scraping
{
	#region class GeometryScraping
	
	/// <summary>
	/// Stateless helpers: everything a call needs arrives as arguments, and problems are reported
	/// by adding warnings to a ScrapingParameters object, which callers inspect through HasWarnings
	/// after each step.
	/// </summary>
	internal static class GeometryScraping
	{
        /// <param name="airspaces">May be null.</param>
        public static Geometry[] GetNotamGeometriesFromText(string text, CoordinateScrapingMatch[] coordinateMatches, IEnumerable<AirspaceEntity> airspaces, bool allowMultiPolygons, out string warnings)
        {
            // Examples of notam geometries: A92744/11, A88666/11, A94907/11.

            bool allowOpenPolygons = false;
            // The Index > 10 guard keeps the Substring start (Index - 7) non-negative. The six
            // characters compared end one character before the first coordinate, so "WITHIN"
            // followed by a single space directly before the coordinate switches open polygons on.
            if (coordinateMatches[0].Index > 10 && StringComparer.InvariantCultureIgnoreCase.Compare(text.Substring(coordinateMatches[0].Index - 7, 6), "WITHIN") == 0)
            {
                allowOpenPolygons = true;
            }

            // A fresh parameter object is used, so only warnings raised during this call count.
            // Open polygons are accepted without a warning when the WITHIN prefix was found, and
            // rejected otherwise.
            var p = new ScrapingParameters { AllowOpenPolygons = allowOpenPolygons, WarnAboutOpenPolygons = false };
            var groups = ScrapingUtilities.GetCoordinateGroupsFromMatches(text, coordinateMatches, p);
            if (p.HasWarnings || groups.Length == 0)
            {
                warnings = p.Warnings;
                return null;
            }

            // Several groups are only accepted when the caller asks for multi-polygons; otherwise
            // the text is rejected instead of choosing one group.
            if (groups.Length > 1 && !allowMultiPolygons)
            {
                warnings = "Too many polygons detected.";
                return null;
            }

            // Groups are converted in order, and the first one that records a warning discards the
            // whole result, so no partial array is returned.
            var geometries = new Geometry[groups.Length];
            for (int i = 0; i < geometries.Length; i++)
            {
                geometries[i] = ConvertCoordinateGroupToGeometry(text, groups[i], airspaces, p);
                if (p.HasWarnings)
                {
                    warnings = p.Warnings;
                    return null;
                }
            }

            warnings = null;
            return geometries;
        }

        /// <summary>
        /// An empty array means either that no coordinates were found or that scraping failed;
        /// failures also add a warning to p. Because p.HasWarnings is tested after conversion,
        /// warnings already on p before this call also produce an empty result.
        /// </summary>
        public static GeometryVerticalPair[] GetGeometriesFromText(string text, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
        {
            var coordinateGroups = ScrapingUtilities.GetCoordinateGroupsFromText(text, p);
            if (coordinateGroups.Length == 0)
            {
                return new GeometryVerticalPair[0];
            }

            // Each polygon needs exactly one vertical limit pair, because polygons and limits are
            // paired by their order in the text.
            var verticalMatches = GetVerticalGeometriesFromText(text);
            if (verticalMatches.Length != coordinateGroups.Length)
            {
                p.AddWarning("Vertical limit count differs from polygon count.");
                return new GeometryVerticalPair[0];
            }

            for (int i = 0; i < coordinateGroups.Length; i++)
            {
                // Each vertical match must start between the end of the previous group and the
                // start of the next. Example: with groups spanning 10..40 and 100..130, the first
                // limit must start within 0..100 and the second within 40..text.Length.
                int minIndex = i == 0
                    ? 0
                    : coordinateGroups[i - 1].Start + coordinateGroups[i - 1].Length;
                int maxIndex = i < coordinateGroups.Length - 1
                    ? coordinateGroups[i + 1].Start
                    : text.Length;
                if (verticalMatches[i].Index < minIndex || verticalMatches[i].Index > maxIndex)
                {
                    p.AddWarning("Vertical limits are separated from polygons.");
                    return new GeometryVerticalPair[0];
                }
            }

            var geometries = new AreaGeometry[coordinateGroups.Length];
            for (int i = 0; i < geometries.Length; i++)
            {
                // Conversion can return null or record a warning (for example a radius mismatch)
                // while still returning a geometry; both cases reject the whole text.
                geometries[i] = ConvertCoordinateGroupToGeometry(text, coordinateGroups[i], airspaces, p);
                if (geometries[i] == null || p.HasWarnings)
                {
                    return new GeometryVerticalPair[0];
                }
            }

            // Pairing by index relies on the earlier checks that counts match and that each limit
            // lies next to its polygon.
            var result = new List<GeometryVerticalPair>();
            for (int i = 0; i < coordinateGroups.Length; i++)
            {
                var geometry = geometries[i];
                result.Add(new GeometryVerticalPair(geometry, verticalMatches[i].VerticalGeometry));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the smallest index at which any of the strings occurs, or -1 when none does. For
        /// example, searching "ARC CLOCKWISE" for CIRCLE and CLOCKWISE gives 4. int.MaxValue serves
        /// as the "not found yet" sentinel.
        /// </summary>
        static int IndexOfAny(string text, string[] any, StringComparison comparison)
        {
            int result = int.MaxValue;
            foreach (string s in any)
            {
                int index = text.IndexOf(s, comparison);
                if (index != -1 && index < result)
                {
                    result = index;
                }
            }

            if (result != int.MaxValue)
            {
                return result;
            }
            return -1;
        }

        /// <summary>
        /// Looks for CIRCLE or CLOCKWISE wording in the group's text before its first coordinate.
        /// When the second coordinate is introduced by "BETWEEN", it copies that coordinate's text
        /// to just before the keyword and swaps the first two matches, so the arc logic sees that
        /// coordinate first. Returns true when nothing needs changing or the rewrite succeeded, and
        /// false for forms it declines.
        /// </summary>
        static bool CheckForUKGeometry(ref string text, ref CoordinateGroup coordinateGroup)
        {
            try
            {
                // United Kingdom-specific format for specifying the geometry, as seen in
                // A93571/11, A92792/11 and A92451/11.

                // If we detect this, we change the text so that the rest of the code can handle it
                // as though the text had the standard format.

                // First check if this is needed.
                int indexOfUKGeometry = IndexOfAny(text.Substring(coordinateGroup.Start, coordinateGroup.CoordinateMatches[0].Index - coordinateGroup.Start), new string[] { "CIRCLE", "CLOCKWISE", "ANTICLOCKWISE", "ANTI-CLOCKWISE" }, StringComparison.InvariantCultureIgnoreCase);
                if (indexOfUKGeometry == -1)
                {
                    // No specification, so nothing to do here.
                    return true;
                }

                // The search ran on a substring that starts at the group start, so the offset is
                // added back to get an index into the full text.
                indexOfUKGeometry += coordinateGroup.Start;

                // At least three matches are needed for the rewritten sequence. A keyword index
                // under 20 leaves too little room before it for the overwrite below.
                if (indexOfUKGeometry < 20 || coordinateGroup.CoordinateMatches.Length < 3)
                {
                    return false;
                }

                var newMatches = new List<CoordinateScrapingMatch>(coordinateGroup.CoordinateMatches);

                string textBeforeSecondMatch = coordinateGroup.GetTextBefore(text, 1).Trim();
                if (StringComparer.InvariantCultureIgnoreCase.Compare(textBeforeSecondMatch, "BETWEEN") != 0)
                {
                    // Other situations are too complex to deal with, so assume none of these forms,
                    // and bail out.
                    return false;
                }

                string originalDistance = text.Substring(coordinateGroup.CoordinateMatches[1].Index, coordinateGroup.CoordinateMatches[1].Length);
                // The characters just before the keyword are overwritten, keeping the text length
                // unchanged. Example: with a 9-character match text and the keyword at 100,
                // characters 89..99 become " " + match text + " ", so the keyword and every later
                // match index stay where they were.
                text = text.Substring(0, indexOfUKGeometry - originalDistance.Length - 2) + " " + originalDistance + " " + text.Substring(indexOfUKGeometry);

                // Switch first and second items.
                newMatches.Insert(0, newMatches[1]);
                // The Insert turned [m0, m1, m2, ...] into [m1, m0, m1, m2, ...]; removing index 2
                // drops the duplicate, leaving [m1, m0, m2, ...].
                newMatches.RemoveAt(2);

                // Change the index of the first item.
                var first = newMatches[0];
                // Points the moved match at its copy inside the rewritten text: 100 - 9 - 1 = 90
                // in the example above, right after the inserted space. Its length is unchanged,
                // because the copied text has the same length.
                first.Index = indexOfUKGeometry - originalDistance.Length - 1;
                newMatches[0] = first;

                // newMatches[1] now holds the group's original first coordinate. A closing repeat
                // of it at the end is replaced by the position that was moved to the front. The
                // replacement keeps its text index and gets length zero.
                if (newMatches[newMatches.Count - 1].Position == newMatches[1].Position)
                {
                    // The circle is closed - don't handle this case twice!
                    newMatches[newMatches.Count - 1] = new CoordinateScrapingMatch(newMatches[0].Position, newMatches[newMatches.Count - 1].Index, 0);
                }

                // The reordered matches are written back through the ref parameter so the caller's
                // conversion uses them.
                coordinateGroup.CoordinateMatches = newMatches.ToArray();
                return true;
            }
            catch
            {
                // Any exception, such as an out-of-range substring, is reported as a form that
                // cannot be handled.
                return false;
            }
        }

        /// <summary>
        /// Returns null after recording a warning when the group cannot be converted or crosses the
        /// dateline. A self-intersecting result only gets a warning and is still returned. A text
        /// rewritten by CheckForUKGeometry stays local to this method, because the string parameter
        /// is only reassigned.
        /// </summary>
        public static AreaGeometry ConvertCoordinateGroupToGeometry(string text, CoordinateGroup coordinateGroup, IEnumerable<AirspaceEntity> airspaces, ScrapingParameters p)
        {
            var steps = new List<ComplexGeometryStep>();

            if (!CheckForUKGeometry(ref text, ref coordinateGroup))
            {
                p.AddWarning("UK-specific formatting of geometry detected, aborting.");
                return null;
            }

            // The first match always becomes the starting point, so the group must contain at
            // least one match.
            steps.Add(new ComplexGeometryStep(coordinateGroup.CoordinateMatches[0].Position));

            bool complexGeometry = false;

            for (int i = 1; i < coordinateGroup.CoordinateMatches.Length; i++)
            {
                var toMatch = coordinateGroup.CoordinateMatches[i];

                int prevEnd = coordinateGroup.CoordinateMatches[i - 1].Index + coordinateGroup.CoordinateMatches[i - 1].Length;
                // The text between the end of the previous match and the start of this one decides
                // how the two points are joined.
                string between = text.Substring(prevEnd, coordinateGroup.CoordinateMatches[i].Index - prevEnd);
                
                if (between.IndexOf("ANTICLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("CLOCKWISE", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("ARC ", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    // Arc wording can continue past the current match (for example the radius
                    // after the centre), so the text up to the next match is appended before
                    // searching.
                    if (i < coordinateGroup.CoordinateMatches.Length - 1)
                    {
                        // We might not get what we need if we don't consider the text after the match (e.g. A5055/10).
                        int nextStart = coordinateGroup.CoordinateMatches[i].Index + coordinateGroup.CoordinateMatches[i].Length;
                        between += " " + text.Substring(nextStart, coordinateGroup.CoordinateMatches[i + 1].Index - nextStart);
                    }

                    // Arcs default to clockwise; any COUNTER or ANTI in the combined text makes
                    // them anticlockwise.
                    bool clockwise = between.IndexOf("COUNTER", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                        between.IndexOf("ANTI", StringComparison.InvariantCultureIgnoreCase) == -1;

                    double maybeDist = double.NaN;
                    // A distance right after RADIUS is preferred; the whole text is only searched
                    // when that fails, to avoid picking up an unrelated number first.
                    int radiusIndex = between.IndexOf("RADIUS", StringComparison.InvariantCultureIgnoreCase);
                    if (radiusIndex != -1)
                    {
                        maybeDist = ScrapingUtilities.ScrapeDistance(between.Substring(radiusIndex));
                    }
                    if (double.IsNaN(maybeDist))
                    {
                         maybeDist = ScrapingUtilities.ScrapeDistance(between);
                    }
                    if (double.IsNaN(maybeDist))
                    {
                        // The case of starting an arc from an intersection of airspaces.
                        steps.Add(new ComplexGeometryStep(toMatch.Position));
                    }
                    else
                    {
                        // We have a distance. Let's check that the point's distance from the previous point and the distance from the previous match's finish are approximately equal...
                        var lastPoint = steps[steps.Count - 1].Point;
                        {
                            // After an arc the current location is the arc's end point, not the
                            // step's Point, so the radius check measures from ToPoint.
                            var asArc = steps[steps.Count - 1] as ComplexGeometryArcStep;
                            if (asArc != null)
                            {
                                lastPoint = asArc.ToPoint;
                            }
                        }
                        // The stated radius must agree with the computed distance to the centre
                        // within 1.0. Example: stated 5.0 and computed 5.6 passes; computed 6.2
                        // records a warning, and callers then discard the geometry.
                        double actualRadius = GreatCircle.CalculateDistance(lastPoint, toMatch.Position);
                        if (Math.Abs(actualRadius - maybeDist) >= 1.0)
                        {
                            p.AddWarning("Actual radius of " + FormattingOptions.Default.FormatDistance(actualRadius) + " differs too much from that given (" + FormattingOptions.Default.FormatDistance(maybeDist) + ").");
                        }

                        // In this form the current match is the arc centre and the next match is
                        // where the arc ends, so the loop index is advanced here to consume it.
                        var radiusPos = toMatch.Position;
                        i++;
                        if (i >= coordinateGroup.CoordinateMatches.Length)
                        {
                            p.AddWarning("Arc started but not finished.");
                            return null;
                        }
                        var arcEnd = coordinateGroup.CoordinateMatches[i].Position;
                        // An arc ending where it started describes a full circle. The repeated
                        // position is skipped and the following match becomes the end.
                        if (arcEnd == steps[steps.Count - 1].FinishPosition)
                        {
                            // This is a circle - take the next position after the duplicate!
                            i++;
                            if (i >= coordinateGroup.CoordinateMatches.Length)
                            {
                                p.AddWarning("Arc started but not finished.");
                                return null;
                            }
                            arcEnd = coordinateGroup.CoordinateMatches[i].Position;
                        }
                        // The arc step stores the centre, the stated radius, the end position and
                        // the direction; any arc makes the whole result a ComplexGeometry.
                        steps.Add(new ComplexGeometryArcStep(radiusPos, maybeDist, arcEnd, clockwise));
                        complexGeometry = true;
                    }
                }
                else if (
                    between.IndexOf("STATE BOUNDARY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("BORDER", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("STATE BDRY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("Frontière", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("FIR BDRY", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("TERRITORY DIVIDING", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    // The boundary leg runs from where the previous step finished to this match.
                    var start = steps[steps.Count - 1].FinishPosition;
                    var previous = start;
                    var finish = toMatch.Position;

                    var boundaryPositions = FollowStateBoundary(airspaces, start, finish, p);
                    if (boundaryPositions != null)
                    {
                        foreach (var r in boundaryPositions)
                        {
                            // Consecutive duplicate positions are dropped so the border trace does
                            // not repeat the start point or add zero-length edges.
                            if (r != previous)
                            {
                                steps.Add(new ComplexGeometryStep(r));
                                previous = r;
                            }
                        }
                    }
                    else
                    {
                        // If no FIR outline can be followed, the leg falls back to a straight line
                        // to the match below; the warning makes callers reject the result.
                        p.AddWarning("Failed to follow boundary.");
                    }

                    // The stated coordinate closes the leg, unless the boundary trace already
                    // ended exactly on it.
                    if (finish != previous)
                    {
                        steps.Add(new ComplexGeometryStep(finish));
                    }
                }
                else if (
                    between.IndexOf("FOLLOW", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("ALONG", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    between.IndexOf("COAST", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    // "FOLLOWING POINTS" only introduces a list of coordinates; any other follow,
                    // along or coast wording names a feature that is not traced, so it is warned
                    // about and replaced by a straight leg.
                    if (between.IndexOf("FOLLOWING POINTS", StringComparison.InvariantCultureIgnoreCase) == -1)
                    {
                        p.AddWarning("Failed to follow unknown feature to " + toMatch.Position.ToPlainString());
                    }
                    steps.Add(new ComplexGeometryStep(toMatch.Position));
                }
                else
                {
                    steps.Add(new ComplexGeometryStep(toMatch.Position));
                }
            }

            AreaGeometry result;

            // Without arcs the steps reduce to a plain list of their points, giving a
            // PolygonGeometry.
            if (complexGeometry)
            {
                result = new ComplexGeometry(steps.ToArray());
            }
            else
            {
                var positions = new EarthPosition[steps.Count];
                for (int i = 0; i < positions.Length; i++)
                {
                    positions[i] = steps[i].Point;
                }
                result = new PolygonGeometry(positions);
            }

            // A dateline crossing is rejected outright, unlike self-intersection below, which only
            // adds a warning.
            if (result.CrossesDateline)
            {
                p.AddWarning("Crossing the dateline is not supported.");
                return null;
            }

            if (GeometryUtilities.DoesSelfIntersect(result))
            {
                p.AddWarning("Resulting geometry is self-intersecting.");
            }

            return result;
        }

        /// <summary>
        /// Returns the positions between from and to along a nearby FIR outline, an empty array
        /// when they are equal, or null when no FIR outline near from can be followed.
        /// </summary>
        static EarthPosition[] FollowStateBoundary(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, EarthPosition to, ScrapingParameters p)
        {
            if (from == to)
            {
                return new EarthPosition[0];
            }

            // Out of all state boundaries, we should have one that contains both from and to.
            EarthPosition[] bestResult = null;
            double bestResultDistance = double.MaxValue;

            // The threshold is in the units returned by GreatCircle.CalculateDistance. It is used
            // both to choose candidate FIRs near from and, inside FollowPolygon, to require that
            // both ends lie close to the outline.
            const double THRESHOLD = 1.0; // For determining whether a given state boundary might be relevant.
            foreach (var fir in FindCloseFirGeometries(airspaces, from, THRESHOLD))
            {
                EarthPosition[] result;
                if (FollowPolygon(fir.GetPointsUnfiltered(), from, to, THRESHOLD, p, out result))
                {
                    // Candidates are ranked by how many positions the trace contains, not by path
                    // length; the trace with the fewest points wins.
                    double resultDist = result.Length;
                    if (resultDist < bestResultDistance)
                    {
                        bestResult = result;
                        bestResultDistance = resultDist;
                    }
                }
            }

            return bestResult;
        }

        /// <summary>
        /// Walks the polygon from the vertex or edge nearest to from to the one nearest to to, in
        /// whichever direction is clearly shorter. On success the output holds the projected start
        /// point, the vertices passed, and the projected end point; projections are included only
        /// when the closest spot lies on an edge.
        /// </summary>
        static bool FollowPolygon(EarthPosition[] polygon, EarthPosition from, EarthPosition to, double threshold, ScrapingParameters p, out EarthPosition[] intermediatePositions)
        {
            if (from == to)
            {
                intermediatePositions = new EarthPosition[0];
                return true;
            }

            int fromIdx, toIdx;
            // The intermediate positions are the positions on the polygon's
            // border closest to the target position. If unknown then the target position was exact
            // and is already present in the polygon.
            EarthPosition fromIntermediatePosition, toIntermediatePosition;

            double fromDist = GetClosestPosition(polygon, from, out fromIdx, out fromIntermediatePosition);

            // GetClosestPosition reports the index of the vertex that starts, in array order, the
            // edge holding the projection, so both indices below refer to edge starts.
            double toDist = GetClosestPosition(polygon, to, out toIdx, out toIntermediatePosition);

            // Some fudge factor?
            if (fromDist > threshold || toDist > threshold)
            {
                intermediatePositions = null;
                return false;
            }

            var inter = new List<EarthPosition>();
            if (fromIntermediatePosition != EarthPosition.Unknown)
            {
                inter.Add(fromIntermediatePosition);
            }

            // Both ends lie on the same vertex or edge, so no vertices need to be passed.
            if (fromIdx == toIdx)
            {
                if (toIntermediatePosition != EarthPosition.Unknown)
                {
                    inter.Add(toIntermediatePosition);
                }
                intermediatePositions = inter.ToArray();
                return true;
            }

            // Try to find which direction to follow the border so it is shorter, taking into account the final position of course.
            double clockwiseDist = fromIntermediatePosition != EarthPosition.Unknown
                ? GreatCircle.CalculateDistance(fromIntermediatePosition, polygon[FindNextPosition(polygon, fromIdx, 1, false)])
                : GreatCircle.CalculateDistance(polygon[fromIdx], polygon[FindNextPosition(polygon, fromIdx, 1, false)]);
            // The forward ("clockwise") length runs from the start point to the vertex after
            // fromIdx, then along each following edge until toIdx is reached.
            for (int i = FindNextPosition(polygon, fromIdx, 1, false); i != toIdx; i = FindNextPosition(polygon, i, 1, false))
            {
                clockwiseDist += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, 1, false)]);
            }
            // The backward length runs from the start projection back to fromIdx, then along each
            // edge in decreasing index order until toIdx.
            double antiClockwiseDist = fromIntermediatePosition != EarthPosition.Unknown
                ? GreatCircle.CalculateDistance(fromIntermediatePosition, polygon[fromIdx])
                : 0.0;
            for (int i = fromIdx; i != toIdx; i = FindNextPosition(polygon, i, -1, false))
            {
                antiClockwiseDist += GreatCircle.CalculateDistance(polygon[i], polygon[FindNextPosition(polygon, i, -1, false)]);
            }

            int direction;
            // One direction is chosen only when it is less than half the other. Example: 10
            // forward against 30 backward picks forward, because 10 < 15; 10 against 15 is
            // ambiguous.
            if (clockwiseDist < antiClockwiseDist * 0.5)
            {
                direction = 1;
            }
            else if (antiClockwiseDist < clockwiseDist * 0.5)
            {
                direction = -1;
            }
            else if (p.AllowAmbiguousBorderFollowDirections)
            {
                direction = (clockwiseDist <= antiClockwiseDist) ? 1 : -1;
            }
            else
            {
                // Ambiguous directions fail unless the parameters allow picking the shorter one.
                intermediatePositions = new EarthPosition[0];
                return false;
            }

            // Going forward, the start projection lies after fromIdx on its edge, so the vertex at
            // fromIdx is behind it and is skipped.
            int fromStart = fromIdx;
            if (fromIntermediatePosition != EarthPosition.Unknown && direction == 1) // clockwise
            {
                fromStart = FindNextPosition(polygon, fromStart, direction, true);
            }

            // Going backward, the end projection lies between toIdx and the next vertex, so the
            // walk stops at that next vertex before adding the projection.
            int fromEnd = toIdx;
            if (toIntermediatePosition != EarthPosition.Unknown && direction == -1) // anticlockwise
            {
                fromEnd = FindNextPosition(polygon, fromEnd, -direction, true);
            }

            // The loop adds vertices up to, but not including, fromEnd, so fromEnd is appended
            // separately afterwards.
            for (int i = fromStart; i != fromEnd; i = FindNextPosition(polygon, i, direction, false))
            {
                inter.Add(polygon[i]);
            }
            inter.Add(polygon[fromEnd]);

            if (toIntermediatePosition != EarthPosition.Unknown)
            {
                inter.Add(toIntermediatePosition);
            }

            intermediatePositions = inter.ToArray();
            return true;
        }

        /// <summary>
        /// Lazily yields the geometries of FIR airspaces whose outline passes within threshold of
        /// from; a null airspace list yields nothing.
        /// </summary>
        static IEnumerable<AreaGeometry> FindCloseFirGeometries(IEnumerable<AirspaceEntity> airspaces, EarthPosition from, double threshold)
        {
            if (airspaces != null)
            {
                foreach (var fir in airspaces)
                {
                    // A cheap test comes first: the clipping region inflated by the threshold must
                    // contain from. Only then is the exact distance to the outline computed.
                    if (fir.Type == AirspaceType.Fir)
                    {
                        // Check if within the approximate clipping region.
                        var region = fir.Geometry.ClippingRegion.InflateNauticalMiles(threshold);
                        if (region.Contains(from))
                        {
                            // Deeper check: is 'from' close to the boundary of the polygon?
                            int positionIndex;
                            EarthPosition intermediatePosition;
                            if (GetClosestPosition(fir.Geometry.GetPointsUnfiltered(), from, out positionIndex, out intermediatePosition) < threshold)
                            {
                                yield return fir.Geometry;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the vertex nearest to target, then tests the edges to the next and the previous
        /// distinct vertex. An edge wins only when its cross-track distance is below 80% of the
        /// vertex distance and below the other edge's. positions must be non-empty, otherwise index
        /// -1 is used below.
        /// </summary>
        static double GetClosestPosition(EarthPosition[] positions, EarthPosition target, out int positionIndex, out EarthPosition intermediatePosition)
        {
            double closestDist = double.MaxValue;
            positionIndex = -1;
            for (int i = 0; i < positions.Length; i++)
            {
                double dist = GreatCircle.CalculateDistance(target, positions[i]);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    positionIndex = i;
                }
            }

            // Neighbours are looked up with enforceDifferentPosition so that repeated vertices do
            // not give a zero-length edge.
            int nextPos = FindNextPosition(positions, positionIndex, 1, true);
            EarthPosition nextIntermediatePosition;
            double nextDist = FindDistanceFromLineSegment(positions[positionIndex], positions[nextPos], target, out nextIntermediatePosition);

            int previousPos = FindNextPosition(positions, positionIndex, -1, true);
            EarthPosition previousIntermediatePosition;
            double previousDist = FindDistanceFromLineSegment(positions[positionIndex], positions[previousPos], target, out previousIntermediatePosition);

            // Example: vertex distance 1.0, next edge 0.7 and previous edge 0.9 picks the next
            // edge, because 0.7 < 0.8 and 0.7 < 0.9. A next edge of 0.85 would leave the vertex
            // itself as the answer.
            if (double.IsNaN(nextDist) && double.IsNaN(previousDist))
            {
                intermediatePosition = EarthPosition.Unknown;
                return closestDist;
            }
            else if (
                double.IsNaN(previousDist) && nextDist < closestDist * 0.8 ||
                !double.IsNaN(previousDist) && !double.IsNaN(nextDist) && nextDist < previousDist && nextDist < closestDist * 0.8)
            {
                intermediatePosition = nextIntermediatePosition;
                return nextDist;
            }
            else if (
                double.IsNaN(nextDist) && previousDist < closestDist * 0.8 ||
                !double.IsNaN(nextDist) && !double.IsNaN(previousDist) && previousDist < nextDist && previousDist < closestDist * 0.8)
            {
                // The index moves back so that it names the start of the chosen edge, the rule
                // FollowPolygon relies on.
                positionIndex = previousPos;
                intermediatePosition = previousIntermediatePosition;
                return previousDist;
            }
            else
            {
                intermediatePosition = EarthPosition.Unknown;
                return closestDist;
            }
        }

        /// <summary>
        /// Returns the absolute cross-track distance of target from the great circle through start
        /// and finish. The foot point is found by travelling the along-track distance from start on
        /// the initial heading. A NaN distance is passed on with an Unknown foot point.
        /// </summary>
        static double FindDistanceFromLineSegment(EarthPosition start, EarthPosition finish, EarthPosition target, out EarthPosition intermediatePosition)
        {
            double crossTrackErrorAlongTrack;
            double dist = Math.Abs(new GreatCircle(start, finish).CalculateCrossTrackError(target, out crossTrackErrorAlongTrack));
            if (double.IsNaN(dist))
            {
                intermediatePosition = EarthPosition.Unknown;
                return dist;
            }
            intermediatePosition = GreatCircle.CalculatePosition(start, GreatCircle.CalculateHeading(start, finish), crossTrackErrorAlongTrack);
            return dist;
        }

        /// <summary>
        /// Steps one index in the given direction, wrapping at both ends. Example: length 4, start
        /// 3, direction 1 gives 0. With enforceDifferentPosition it keeps stepping past positions
        /// equal to the start one.
        /// </summary>
        static int FindNextPosition(EarthPosition[] positions, int start, int direction, bool enforceDifferentPosition)
        {
            int i = start;
            do
            {
                i += direction;
                if (i == positions.Length)
                {
                    i = 0;
                }
                else if (i == -1)
                {
                    i = positions.Length - 1;
                }

                if (!enforceDifferentPosition || positions[i] != positions[start])
                {
                    return i;
                }
            } while (i != start);
            // Every position equals the start one, so no distinct neighbour exists.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Parses vertical positions in text order and pairs them two by two into lower/upper
        /// limits. It returns an empty array when the count is zero or odd, or when any pair is
        /// separated by 15 or more characters.
        /// </summary>
        public static VerticalGeometryMatch[] GetVerticalGeometriesFromText(string text)
        {
            var result = new List<VerticalGeometryMatch>();
            var positionMatches = new List<VerticalPositionMatch>();
            foreach (Match match in ScrapingUtilities.FindVerticalPositionMatches(text))
            {
                var vp = VerticalPosition.Parse(match.Value);
                // Matches that do not parse to a valid position are dropped before pairing, so
                // they do not shift the pairs.
                if (vp != VerticalPosition.Invalid)
                {
                    positionMatches.Add(new VerticalPositionMatch(vp, match.Index, match.Value.Length));
                }
            }

            // With exactly three positions where the second and third are both surface, the third
            // is treated as a repeat and removed, leaving one pair.
            if (positionMatches.Count == 3 && positionMatches[1].VerticalPosition == VerticalPosition.Surface && positionMatches[2].VerticalPosition == VerticalPosition.Surface)
            {
                positionMatches.RemoveAt(2);
            }

            if (positionMatches.Count == 0 || (positionMatches.Count % 2) == 1)
            {
                return result.ToArray();
            }

            for (int i = 0; i < positionMatches.Count; i += 2)
            {
                string between = text.Substring(positionMatches[i].Index + positionMatches[i].Length, positionMatches[i + 1].Index - (positionMatches[i].Index + positionMatches[i].Length));

                // Runs of dashes are collapsed to one, so a range written with a long dash between
                // its limits still fits the length limit.
                for (; between.IndexOf("--") != -1; between = between.Replace("--", "-")) { }

                // A pair counts as one range only when fewer than 15 characters separate its two
                // positions; one failed pair discards every pair.
                if (between.Length < 15)
                {
                    VerticalGeometry vg;
                    // Comparing altitudes at 0 orders the limits so the lower one comes first,
                    // whichever order the text used.
                    if (positionMatches[i].VerticalPosition.GetAltitude(0) > positionMatches[i + 1].VerticalPosition.GetAltitude(0))
                    {
                        vg = new VerticalGeometry(positionMatches[i + 1].VerticalPosition, positionMatches[i].VerticalPosition);
                    }
                    else
                    {
                        vg = new VerticalGeometry(positionMatches[i].VerticalPosition, positionMatches[i + 1].VerticalPosition);
                    }
                    // The index is that of the pair's first position in the text;
                    // GetGeometriesFromText uses it to place the range between polygons.
                    result.Add(new VerticalGeometryMatch(vg, positionMatches[i].Index));
                }
                else
                {
                    return new VerticalGeometryMatch[0];
                }
            }

            return result.ToArray();
        }
    }

    #endregion

    #region struct VerticalPositionMatch

    /// <summary>
    /// A parsed vertical position together with the start index and length of the text it came
    /// from.
    /// </summary>
    internal struct VerticalPositionMatch
    {
        public VerticalPosition VerticalPosition;
        public int Index;
        public int Length;

        public VerticalPositionMatch(VerticalPosition verticalPosition, int index, int length)
        {
            VerticalPosition = verticalPosition;
            Index = index;
            Length = length;
        }
    }

    #endregion

    #region struct VerticalGeometryMatch

    /// <summary>
    /// A lower/upper range together with the text index of its first position.
    /// </summary>
    internal struct VerticalGeometryMatch
    {
        public VerticalGeometry VerticalGeometry;
        public int Index;

        public VerticalGeometryMatch(VerticalGeometry verticalGeometry, int index)
        {
            VerticalGeometry = verticalGeometry;
            Index = index;
        }
    }

    #endregion

    #region struct GeometryVerticalPair

    /// <summary>
    /// One scraped area paired with its vertical limits.
    /// </summary>
    internal struct GeometryVerticalPair
    {
        public AreaGeometry Geometry;
        public VerticalGeometry VerticalGeometry;

        public GeometryVerticalPair(AreaGeometry geometry, VerticalGeometry verticalGeometry)
        {
            Geometry = geometry;
            VerticalGeometry = verticalGeometry;
        }
    }

    #endregion
}
