using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class PenetrationCalculation
    {
        /// <summary>
        /// Used as the corridor half-width, as the radius of the begin and end polygons, and as the
        /// degrees-per-arc-point divisor.
        /// </summary>
        public const double ABEAMDISTANCE = 10;

        PenetrationCalculationParameters parameters;
        private TerrainElevationProvider terrainElevation;
        WarningThresholdOptions thresholdOptions;

        public PenetrationCalculation(PenetrationCalculationParameters parameters, TerrainElevationProvider terrainElevation, WarningThresholdOptions thresholdOptions)
        {
            this.parameters = parameters;
            this.terrainElevation = terrainElevation;
            this.thresholdOptions = thresholdOptions;
        }

        public PenetrationCalculationParameters Parameters
        {
            get { return parameters; }
        }

        public static EnrouteElevationEntry[] GetMaximumTerrainElevation(TerrainElevationProvider terrainElevation,
            CourseBase route, int routeIndex, double horizontalClearance)
        {
            double[] arcLengths;
            // Samples the route every 2.0, and arcLengths[i] is the leg-relative distance of
            // positions[i]. InjectSpotElevationIntoMaximumElevationFigures matches against these
            // leg-relative distances.
            EarthPosition[] positions = route.GetPositions(2.0, out arcLengths);

            EnrouteElevationEntry[] results = new EnrouteElevationEntry[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                float elevation = terrainElevation.GetMaximumElevationFeet(positions[i]);
                // Missing terrain counts as 0 so that the MSA still gets its vertical clearance
                // added.
                if (float.IsNaN(elevation)) elevation = 0;

                float maxElevation = elevation;

                if (horizontalClearance != 0.0)
                {
                    RhumbLine perpTrack = new RhumbLine(GreatCircle.CalculatePosition(positions[i], route.Track - 90, horizontalClearance),
                        GreatCircle.CalculatePosition(positions[i], route.Track + 90, horizontalClearance));
                    foreach (EarthPosition pos in perpTrack.GetPositions(2.0))
                    {
                        float lateralElevation = terrainElevation.GetMaximumElevationFeet(pos);
                        // NaN samples are skipped because Math.Max returns NaN when either
                        // argument is NaN, which would poison the maximum.
                        if (!float.IsNaN(lateralElevation))
                            maxElevation = Math.Max(maxElevation, lateralElevation);
                    }
                }

                results[i] = new EnrouteElevationEntry() { RouteIndex = routeIndex, Distance = (float)arcLengths[i], Elevation = elevation, MaximumElevation = maxElevation };
            }

            return results;
        }

        public PenetrationCalculationResults CalculateSync()
        {
            // With no routes or a zero-length first leg, this throws under a debugger. Otherwise
            // it returns empty, non-null results, because null is kept for cancellation.
            if (parameters.Routes.Length == 0 || parameters.Routes[0].Distance <= 0.0)
            {
                if (Debugger.IsAttached)
                    throw new NotSupportedException();
                float[] emptyMsa = new float[0];
                EnrouteElevationEntry[][] emptyEnrouteElevations = new EnrouteElevationEntry[0][];
                var emptyAirspaceresults = new List<PassedGeometryEntity<AirspaceEntity>>();
                var emptyPointList = new List<PassedPositionedEntity>();

                return new PenetrationCalculationResults() { Parameters = parameters, GeometryEntityResults = emptyAirspaceresults, SpotEntityResults = emptyPointList, Msa = emptyMsa, EnrouteElevations = emptyEnrouteElevations };
            }

            // Each leg's MSA starts at 0 and rises to its highest MaximumElevation plus
            // VerticalTerrainClearance. For example, 1200 ft of terrain with a 1000 ft clearance
            // gives 2200.
            float[] msa = new float[parameters.Routes.Length];
            EnrouteElevationEntry[][] enrouteElevations = new EnrouteElevationEntry[parameters.Routes.Length][];

            // Calculate horizontal and vertical obstacle clearances for all enroute terrain.
            for (int i = 0; i < parameters.Routes.Length; i++)
            {
                CourseBase route = parameters.Routes[i];
                // The lateral terrain sweep applies only when ExpandTerrainElevations is set.
                // Otherwise MaximumElevation equals the centreline Elevation.
                enrouteElevations[i] = GetMaximumTerrainElevation(terrainElevation, route, i, parameters.ExpandTerrainElevations ? thresholdOptions.HorizontalTerrainClearance : 0.0);
                for (int j = 0; j < enrouteElevations[i].Length; j++)
                {
                    EnrouteElevationEntry entry = enrouteElevations[i][j];
                    msa[i] = Math.Max(msa[i], entry.MaximumElevation + (float)thresholdOptions.VerticalTerrainClearance);
                }

                // A null return means the run was cancelled. Every later stage reports
                // cancellation the same way, and the caller must tell this apart from the empty
                // result above.
                if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
                    return null;
            }

            // Airspace is tested before spot entities. TestSpotEntities raises msa and injects
            // spot elevations into enrouteElevations, so the terrain MSA must be complete before
            // it runs.
            IList<PassedGeometryEntity<AirspaceEntity>> passedAirspaces = TestAirspace2<AirspaceEntity>();
            if (passedAirspaces == null) return null;

            IList<PassedPositionedEntity> passedSpotEntity = TestSpotEntities(msa, enrouteElevations);
            if (passedSpotEntity == null) return null;

            return new PenetrationCalculationResults() { Parameters = parameters, GeometryEntityResults = passedAirspaces, SpotEntityResults = passedSpotEntity, Msa = msa, EnrouteElevations = enrouteElevations };
        }

        /// <summary>
        /// The cheap whole-journey region test runs first, then the per-leg test. The break yields
        /// each airspace at most once even when several legs touch it.
        /// </summary>
        private static IEnumerable<AirspaceEntity> FilterAirspaceIntersectingJourney(IEnumerable<AirspaceEntity> inputAirspace, CourseBase[] legs)
        {
            SphereRegion journeyClippingRegion = PenetrationCalculationParameters.CreateJourneyClippingRegion(legs);
            foreach (AirspaceEntity ge in inputAirspace)
            {
                if (journeyClippingRegion.IntersectsWith(ge.Geometry.ClippingRegion))
                {
                    foreach (CourseBase route in legs)
                    {
                        if (route.ClippingRegion.IntersectsWith(ge.Geometry.ClippingRegion))
                        {
                            yield return ge;
                            break;
                        }
                    }
                }
            }
        }


        public IList<PassedGeometryEntity<T>> TestAirspace2<T>() where T : AirspaceEntity
        {
            List<PassedGeometryEntity<T>> penetratedAirspace = new List<PassedGeometryEntity<T>>(256);

            EarthPosition[][] routePoints = new EarthPosition[parameters.Routes.Length][];

            for (int i = 0; i < parameters.Routes.Length; i++)
                routePoints[i] = parameters.Routes[i].GetPositions(0.067);

            var intercepts = new List<PolygonIntercept>();

            foreach (AirspaceEntity ge in FilterAirspaceIntersectingJourney(parameters.InputAirspace, parameters.Routes))
            {
                // The cast needs every InputAirspace item to be a T. CalculateSync uses T =
                // AirspaceEntity, so it always holds there.
                T airspace = (T)ge;

                // Containment is tested at a point 0.001 along the first leg rather than at the
                // start itself, so a start lying on the boundary does not decide the state.
                EarthPosition nearStartPosition = parameters.Routes[0].GetPositionAtDistance(0.001);
                bool startsInside = airspace.Geometry.ContainsPosition(nearStartPosition);
                // The list is shared across airspaces and must be emptied before each one.
                intercepts.Clear();

                HolyPolygonGeometry polygonGeometry = ge.Geometry as HolyPolygonGeometry;

                // For dateline-crossing airspace the route longitudes are shifted into 0..360 to
                // match the polygon points from GetPointsAdjustedForDateline. For example, -170
                // becomes 190, so a polygon spanning 170..190 compares continuously.
                EarthPosition[][] routePointsLookup = GetRoutePointsAdjustedForDateline(routePoints, airspace.Geometry.CrossesDateline);

                if (polygonGeometry != null)
                {
                    // Handle polygons with holes.

                    foreach (EarthPosition[] bdy in polygonGeometry.GetPolygons())
                    {
                        EarthPosition[] polygon = MultiplePointsGeometry.GetPointsAdjustedForDateline(bdy, airspace.Geometry.CrossesDateline);

                        FindPolygonIntercepts(intercepts, airspace.Geometry.ClippingRegion, polygon, airspace.Geometry.CrossesDateline, routePointsLookup);
                    }
                }
                else
                {
                    EarthPosition[] polygon = MultiplePointsGeometry.GetPointsAdjustedForDateline(airspace.Geometry.GetPointsUnfiltered(), airspace.Geometry.CrossesDateline);

                    FindPolygonIntercepts(intercepts, airspace.Geometry.ClippingRegion, polygon, airspace.Geometry.CrossesDateline, routePointsLookup);
                }


                if (startsInside && !airspace.Geometry.ContainsPosition(parameters.Routes[0].Start)
                    && intercepts.Count != 0 && GreatCircle.CalculateDistance(intercepts[0].Position, parameters.Routes[0].Start) < 0.01)
                {
                    // The journey starts inside the airspace, but if the start position Equals an intercept, (and the airspace does not contain the start position),
                    // then it only appears to be inside the airspace because the perimeter is exterior to show threshold geometry.
                    // In cases like this we have an interior mantra which allows us to drop the intercept from this PenetaringAirspace entity.

                    intercepts.RemoveAt(0);
                }

                if (intercepts.Count == 1 && intercepts[0].Distance == 0.0)
                {
                    // Another special case: if the start position is within the airspace, then there may be two intercepts created with the start position; one legitimate case and one spurious one.
                    // This happens when the route start position is outside the airspace, except by 1 metre, and the finish position is outside the airspace by considerable distance.
                    // This condition means that the route line points are rounded to slightly inside the airspace (since the route is rounded to 36th of an arcsecond), but the esimate route line position of 1 metre
                    // certainly doesn't lie within the airspace and doesn't warrant the creation of a PenetratingAirspace. The way to check this is to get the position 1m along the route GreatCircle route,
                    // if this is outside the airspace, we can drop the intercept.

                    double legTrack = GreatCircle.CalculateHeading(parameters.Routes[0].Start, parameters.Routes[0].Finish);
                    EarthPosition firstOneMetreGreatCirclePosition = GreatCircle.CalculatePosition(parameters.Routes[0].Start, legTrack, 0.001);
                    if (airspace.Geometry.ContainsPosition(firstOneMetreGreatCirclePosition) == false)
                    {
                        intercepts.Clear();
                        startsInside = false;
                    }
                }

                // No record is made when the journey neither starts inside nor crosses the
                // airspace.
                if (intercepts.Count != 0 || startsInside)
                    CreatePenetrationDataFromDistances(penetratedAirspace, airspace, intercepts, startsInside, parameters.TotalDistance);

                if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
                    return null;
            }

            return penetratedAirspace;
        }

        /// <summary>
        /// If the geometry has moved across the dateline, then offset all longitudes in the array to positive longitude, so that arbitrary LongitudeStart
        /// and LongitudeSpan values and Min and Max Longitude SphereRegion comparisons become a possibility.
        /// </summary>
        private EarthPosition[][] GetRoutePointsAdjustedForDateline(EarthPosition[][] routePoints, bool crossesDateline)
        {
            if (crossesDateline)
            {
                EarthPosition[][] adjustedRoutePoints = new EarthPosition[routePoints.Length][];
                for (int i=0; i<adjustedRoutePoints.Length; i++)
                {
                    adjustedRoutePoints[i] = new EarthPosition[routePoints[i].Length];
                    Array.Copy(routePoints[i], 0, adjustedRoutePoints[i], 0, routePoints[i].Length);

                    for (int j = 0; j < routePoints[i].Length; j++)
                    {
                        if (adjustedRoutePoints[i][j].LongitudeInDegrees < 0)
                            adjustedRoutePoints[i][j].LongitudeInDegrees += 360;
                    }
                }

                return adjustedRoutePoints;
            }
            else
                return routePoints;
        }

        /// <summary>
        /// Gets a list of distances along the journey where the passed polygon intersects the specified route.
        /// </summary>
        private void FindPolygonIntercepts(List<PolygonIntercept> intercepts, SphereRegion polygonRegion, EarthPosition[] polygon,
            bool polygonCrossesDateline, EarthPosition[][] routePointsLookup)
        {
            if (polygon == null) throw new ArgumentNullException("polygon");
            if (routePointsLookup == null) throw new ArgumentNullException("routePointsLookup");
            if (polygonRegion.IsEmpty) throw new ArgumentNullException("polygonRegion");
            if (intercepts == null) throw new ArgumentNullException("intercepts");
            if (parameters.Routes == null) throw new ArgumentNullException("parameters.Routes");

            SphereRegion routeSector = new SphereRegion();

            // totalDistance accumulates whole leg distances, so intercept distances are measured
            // along the entire journey. Legs that are skipped still add their distance.
            double totalDistance = 0;
            for (int routeIndex = 0; routeIndex < parameters.Routes.Length; routeIndex++)
            {
                CourseBase route = parameters.Routes[routeIndex];

                if (route == null) throw new ArgumentNullException("route");

                if (!route.ClippingRegion.IntersectsWith(polygonRegion))
                {
                    totalDistance += route.Distance;
                    continue;
                }

                EarthPosition[] routePoints = routePointsLookup[routeIndex];

                // For each line segment in the route...
                for (int i = 0; i < routePoints.Length - 1; i++)
                {
                    EarthPosition routeSegmentStart = routePoints[i];
                    EarthPosition routeSegmentEnd = routePoints[i + 1];
                    routeSector = new SphereRegion(routeSegmentStart);
                    routeSector.AddRangePoint(routeSegmentEnd);

                    // Bounding-box rejection is used only for polygons that do not cross the
                    // dateline. Polygons that cross it test every route segment against every
                    // polygon edge.
                    if (!polygonCrossesDateline && !routeSector.IntersectsWith(polygonRegion))
                        continue;

                    // For each line segment in the polygon...
                    for (int j = 0, k = polygon.Length - 1; j < polygon.Length; k = j++)
                    {
                        EarthPosition polygonSegmentStart = polygon[j];
                        EarthPosition polygonSegmentEnd = polygon[k];

                        if (!polygonCrossesDateline && routeSector.FurthestNorth < polygonSegmentStart.LatitudeInDegrees && routeSector.FurthestNorth < polygonSegmentEnd.LatitudeInDegrees)
                            continue;

                        if (!polygonCrossesDateline && routeSector.FurthestSouth > polygonSegmentStart.LatitudeInDegrees && routeSector.FurthestSouth > polygonSegmentEnd.LatitudeInDegrees)
                            continue;

                        if (!polygonCrossesDateline && routeSector.LongitudeStart + routeSector.LongitudeSpan < polygonSegmentStart.LongitudeInDegrees && routeSector.LongitudeStart + routeSector.LongitudeSpan < polygonSegmentEnd.LongitudeInDegrees)
                            continue;

                        if (!polygonCrossesDateline && routeSector.LongitudeStart > polygonSegmentStart.LongitudeInDegrees && routeSector.LongitudeStart > polygonSegmentEnd.LongitudeInDegrees)
                            continue;

                        // Do the two line segments intersect?
                        EarthPosition intercept = new EarthPosition();
                        if (GeometryUtilities.DoLinesIntersect(polygonSegmentStart, polygonSegmentEnd, routeSegmentStart, routeSegmentEnd, out intercept))
                        {
                            // How far from the start of the route is the intercept?
                            double interceptDistanceFromStart;
                            // The distance is measured from the leg start along the same kind of
                            // line as the leg, so that it matches the leg's own distance figures.
                            if (route is RhumbLine)
                                interceptDistanceFromStart = totalDistance + RhumbLine.CalculateDistance(route.Start, intercept);
                            else
                                interceptDistanceFromStart = totalDistance + GreatCircle.CalculateDistance(route.Start, intercept);

                            // A NaN distance would make the sort order meaningless, so it throws
                            // with every input that produced it.
                            if (Double.IsNaN(interceptDistanceFromStart))
                                throw new Exception("Debugging PolygonIntercept Distance NaN: " + totalDistance + ", " + route.Start + ", " + intercept + ", " + polygonSegmentStart + ", " + polygonSegmentEnd + ", " + routeSegmentStart + ", route finish: " + routeSegmentEnd.LatitudeInDegrees + "lat/" + routeSegmentEnd.LongitudeInDegrees + "lon");

                            double trackOnEntry = GreatCircle.CalculateHeading(routeSegmentStart, routeSegmentEnd);

                            double trackAfterIntercept;
                            double trackBeforeIntercept;

                            // Check whether the airspace intercept is a vertex between polygon line segments or lies somewhere along a single polygon line segment.

                            if (intercept == routeSegmentStart)
                            {
                                trackAfterIntercept = trackOnEntry;

                                if (i > 0)
                                    trackBeforeIntercept = GreatCircle.CalculateHeading(routePoints[i - 1], intercept);
                                else if (routeIndex > 0)
                                    // Find the track that the aircraft arrived at this intercept on.
                                    trackBeforeIntercept = GreatCircle.CalculateHeading(routePointsLookup[routeIndex - 1][routePointsLookup[routeIndex - 1].Length - 2], intercept);
                                else
                                    // Assume for the time being that the aircraft is coming from the centreline of the corridor
                                    trackBeforeIntercept = trackOnEntry;
                            }
                            else if (intercept == routeSegmentEnd)
                            {
                                trackBeforeIntercept = trackOnEntry;

                                // A sample after the segment end exists in this leg only while i <
                                // Length - 2. Otherwise the second sample ([1]) of the next leg
                                // supplies the outgoing track.
                                if (i < routePoints.Length - 2)
                                    trackAfterIntercept = GreatCircle.CalculateHeading(intercept, routePoints[i + 2]);
                                else if (routeIndex < parameters.Routes.Length - 1)
                                    // Choose the track of the aircraft as it leaves the intercept at this leg traversal.
                                    trackAfterIntercept = GreatCircle.CalculateHeading(intercept, routePointsLookup[routeIndex + 1][1]);
                                else
                                    // Assume for the time being that the aircraft is going along the centreline of the corridor
                                    trackAfterIntercept = trackOnEntry;
                            }
                            else
                            {
                                trackBeforeIntercept = trackOnEntry;
                                trackAfterIntercept = trackOnEntry;
                            }

                            // Shifted-longitude arithmetic can produce an out-of-range intercept,
                            // so its longitude is wrapped back before it is stored or used for
                            // distances elsewhere.
                            if (polygonCrossesDateline && !EarthPosition.IsValid(intercept))
                                intercept = EarthPosition.FromRadians(EarthPosition.WrapLongitudeRadians(intercept.LongitudeInRadians), intercept.LatitudeInRadians);

                            // IsPolygonVertex allows a 0.0001 distance tolerance, but
                            // IsPolygonEdge needs exact equality with an endpoint. So every edge
                            // intercept is also a vertex intercept, but not the other way round.
                            intercepts.Add(new PolygonIntercept() { Distance = interceptDistanceFromStart, Position = intercept, TrackBeforeIntercept = trackBeforeIntercept, TrackAfterIntercept = trackAfterIntercept, RouteIndex = routeIndex, IsPolygonVertex = GreatCircle.CalculateDistance(intercept, polygonSegmentStart) < 0.0001 || GreatCircle.CalculateDistance(intercept, polygonSegmentEnd) < 0.0001, IsPolygonEdge = intercept == polygonSegmentStart || intercept == polygonSegmentEnd });
                        }
                    }
                }

                totalDistance += route.Distance;
            }
        }

        private static int SortPolygonIntercepts(PolygonIntercept p1, PolygonIntercept p2)
        {
            // Ties on distance fall through to RouteIndex, so at a shared leg junction the earlier
            // leg's intercept comes first.
            int result = p1.Distance.CompareTo(p2.Distance);
            if (result != 0)
                // It is perfectly probable to get the exact same distance on 2 intercepts.
                // Where this happens, sort manually by the route index. The routes can arrive at the intercept
                // at the same time, but since they are in sequence we should always know what the external and
                // internal states look like.
                return result;
            return p1.RouteIndex.CompareTo(p2.RouteIndex);
        }

        private void CreatePenetrationDataFromDistances<T>(List<PassedGeometryEntity<T>> penetratedAirspace, T ge, List<PolygonIntercept> intercepts, bool startsInside, double finishDistance) where T : AirspaceEntity
        {
            // Ensure that the polygon intercepts are sorted correctly, ie. according to distance along the journey.
            intercepts.Sort(SortPolygonIntercepts);

            // Removed clustered intercept vertices with the same distance.
            for (int i = intercepts.Count - 1; i > 0; i--)
                if (intercepts[i].IsPolygonVertex && intercepts[i - 1].IsPolygonVertex && Math.Abs(intercepts[i].Distance - intercepts[i - 1].Distance) < 0.0001)
                    intercepts.RemoveAt(i);

            // Remove intercepts with edges or vertices that don't penetrate or exit the airspace.
            for (int i = intercepts.Count - 1; i >= 0; i--)
            {
                // An vertex or edge intercept did not penetrate the airspace if extending the airspace edge by a small distance does not cross the airspace boundary.
                if (intercepts[i].IsPolygonVertex || intercepts[i].IsPolygonEdge)
                {
                    // Probes 0.001 behind the intercept along the reversed incoming track and
                    // 0.001 ahead along the outgoing track. If both probes have the same
                    // containment, the route only touched the boundary, so the intercept would
                    // wrongly flip the in/out state.
                    bool containedBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackBeforeIntercept - 180, 0.001));
                    bool containedAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackAfterIntercept, 0.001));

                    // Check whether it's in or out and isn't in the correct state. Remove the intercept if so.
                    if ((containedBefore && containedAfter) || (!containedBefore && !containedAfter))
                        intercepts.RemoveAt(i);
                    // Exclude the empty penetration case.
                    else if (intercepts[i].Distance == 0)
                        intercepts.RemoveAt(i);
                }
            }

            // Remove poorly positioned intercepts.
            for (int i = intercepts.Count - 1; i > 0; i--)
            {
                // After the vertex pruning, any two intercepts still within 0.0001 of each other
                // collapse to the earlier one, whatever kind they are.
                if (Math.Abs(intercepts[i].Distance - intercepts[i - 1].Distance) < 0.0001)
                    intercepts.RemoveAt(i);
            }

            // Remove crossing intercepts with identical tracks but opposing states. They're just a result of two polygon edges joining along the same track.
            for (int i = intercepts.Count - 1; i >= 1; i--)
            {
                if (intercepts[i].IsPolygonEdge && intercepts[i - 1].IsPolygonEdge)
                {
                    // An intercept may have either crossing tracks, or be tangential if tracks are equal
                    bool containedBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackBeforeIntercept - 180, 0.001));
                    bool containedAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i].Position, intercepts[i].TrackAfterIntercept, 0.001));

                    // If the track is tangential, then remove all intercepts with tracks that reciprocate intercept before track.
                    if ((containedBefore && containedAfter) || ((!containedBefore && !containedAfter)))
                        continue;

                    // The extra decrement keeps i on the element that slid down into the removed
                    // slot, and the loop's own decrement then moves on to the pair before it.
                    // Without it the next comparison would pair the wrong neighbours.
                    containedBefore = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i - 1].Position, intercepts[i - 1].TrackBeforeIntercept - 180, 0.001));
                    containedAfter = ge.Geometry.ContainsPosition(GreatCircle.CalculatePosition(intercepts[i - 1].Position, intercepts[i - 1].TrackAfterIntercept, 0.001));

                    // Check whether the intercept is tangential. If it is, but the calculated heading is not, then flag the final collinear intercept for removal.
                    if ((containedBefore && containedAfter) || (!containedBefore && !containedAfter))
                    {
                        intercepts.RemoveAt(i - 1);
                        i--;
                    }
                }
            }

            PassedGeometryEntity<T> current = null;
            // Each surviving intercept toggles the in/out state. Entering opens a
            // PassedGeometryEntity at the intercept's distance and position, and leaving closes
            // it. When the journey starts inside, the first entity opens at distance 0 with an
            // Unknown position.
            bool inside = startsInside;
            if (inside)
                current = new PassedGeometryEntity<T>(ge, 0, EarthPosition.Unknown);

            foreach (var intercept in intercepts)
            {
                if (inside)
                {
                    current.EndsDistance = intercept.Distance;
                    PopulatePenetrationDataWithPenetration(current, ge.VerticalGeometry);
                    penetratedAirspace.Add(current);
                    current = null;
                }
                else
                    current = new PassedGeometryEntity<T>(ge, intercept.Distance, intercept.Position);

                inside = !inside;
            }

            if (current != null)
            {
                current.EndsDistance = finishDistance;
                // An entity still open after the last intercept runs to the journey's finish
                // distance and is flagged as continuing past it.
                current.EndsAfterRouteFinishes = true;

                // Populate the series of points with passing timestamps.
                PopulatePenetrationDataWithPenetration(current, ge.VerticalGeometry);

                penetratedAirspace.Add(current);
            }
        }

        private void PopulatePenetrationDataWithPenetration<T>(PassedGeometryEntity<T> pe, VerticalGeometry verticalGeometry) where T : GeometryEntity
        {
            List<PassedEntityPenetration> penetrations = new List<PassedEntityPenetration>();
            PassedEntityPenetration current = null;

            // Samples every 0.1 from BeginsDistance. Because of floating accumulation, the last
            // sample may fall short of EndsDistance; any interval still open is closed at
            // EndsDistance below. An interval's end is resolved only to the 0.1 step.
            for (double dist = pe.BeginsDistance; dist <= pe.EndsDistance; dist += (0.1))
            {
                float aircraftAltitude = parameters.GetAltitude(dist);

                double maxElevation = 0;
                var positionAtDistanceAlongRoute = EarthPosition.Unknown;
                if (verticalGeometry.RequiresTerrainElevation)
                {
                    positionAtDistanceAlongRoute = parameters.GetPosition(dist);
                    maxElevation = terrainElevation.GetMaximumElevationFeet(positionAtDistanceAlongRoute);
                    // Missing terrain is treated as 0 when terrain-relative limits are resolved.
                    if (Double.IsNaN(maxElevation))
                        maxElevation = 0;
                }

                float airspaceBottom = verticalGeometry.GetBottomAltitude((float)maxElevation);
                float airspaceTop = verticalGeometry.GetTopAltitude((float)maxElevation);

                bool withinVerticalLimits = (aircraftAltitude >= airspaceBottom && aircraftAltitude <= airspaceTop);

                if (withinVerticalLimits)
                {
                    // Start a new interval if one is not already in progress
                    if (current == null)
                    {
                        EarthPosition firstPenetratingPosition;
                        // The first sample reuses the entity's BeginsPosition, which is Unknown
                        // when the journey started inside. Later samples reuse the position
                        // already fetched for terrain, when there is one.
                        if (dist == pe.BeginsDistance)
                            firstPenetratingPosition = pe.BeginsPosition;
                        else
                            firstPenetratingPosition = positionAtDistanceAlongRoute != EarthPosition.Unknown ? positionAtDistanceAlongRoute : parameters.GetPosition(dist);

                        current = new PassedEntityPenetration(firstPenetratingPosition, dist, airspaceBottom, airspaceTop);
                    }
                }
                else
                {
                    // Finish any current interval
                    if (current != null)
                    {
                        current.Finish(dist);
                        penetrations.Add(current);
                        current = null;
                    }
                }
            }

            if (current != null)
            {
                current.Finish(pe.EndsDistance);
                penetrations.Add(current);
            }

            pe.Penetrations = penetrations.ToArray();
        }

        /// <summary>
        /// Builds one closed ring: an optional arc behind the start, left-side offsets going
        /// forward, an optional arc beyond the finish, then right-side offsets coming back. Both
        /// sides are offset by corridorWidth.
        /// </summary>
        public static PolygonGeometry CreateRoutePolygon(CourseBase course, double corridorWidth, bool includeEndSemicircles)
        {
            var start = course.Start;
            var finish = course.Finish;
            double track = course.Track;
            double finishTrack;
            if (course is GreatCircle)
                finishTrack = new GreatCircle(course.Finish, course.Start).Track + 180;
            else
                // Get a track to construct the arc from the last position on the route.
                finishTrack = track;

            List<EarthPosition> pl = new List<EarthPosition>(40);

            if (includeEndSemicircles)
            {
                // Bearings run track+105, +120 … +255, which gives 11 points behind the start.
                for (double tr = track + 105; tr < track + 270; tr += 15)
                    pl.Add(GreatCircle.CalculatePosition(start, tr, corridorWidth));
            }

            var points = course.GetPositions(0.02);
            for (int i = 0; i < points.Length; i++)
            {
                double heading;
                // The last sample is the finish itself, where the heading to the finish is
                // undefined, so the arrival track is used.
                if (i == points.Length - 1)
                    heading = finishTrack;
                else if (course is GreatCircle)
                    heading = GreatCircle.CalculateHeading(points[i], finish);
                else
                    heading = track;

                // With heading toward the finish, heading-90 is the left side. On the return pass
                // the heading points toward the start, so heading-90 is the right side.
                var westStart = GreatCircle.CalculatePosition(points[i], heading - 90, corridorWidth);
                pl.Add(westStart);
            }

            if (!includeEndSemicircles)
                // Nudge the final westerly position by a few centimetres in the finish track direction to avoid the route finish position being co-incident on the perpendicular plane defined by the last few metres of westerly corridor boundary
                pl[pl.Count - 1] = GreatCircle.CalculatePosition(pl[pl.Count - 1], finishTrack, .01);

            if (includeEndSemicircles)
            {
                // This value of 75 is arbitrary; it's only visual and is necessary since a 90 degree radius from west of finish position does not coincide with 90 deg radius from finish.
                for (double track1 = finishTrack - 75; track1 < finishTrack + 90; track1 += 15)
                    pl.Add(GreatCircle.CalculatePosition(finish, track1, corridorWidth));
            }

            for (int i = points.Length - 1; i >= 0; i--)
            {
                double heading;
                // The first sample is the start itself, where the heading to the start is
                // undefined.
                if (i == 0)
                    heading = track + 180;
                else if (course is GreatCircle)
                    heading = GreatCircle.CalculateHeading(points[i], start);
                else
                    heading = track + 180;

                var eastStart = GreatCircle.CalculatePosition(points[i], heading - 90, corridorWidth);
                pl.Add(eastStart);
            }

            if (!includeEndSemicircles)
                // Nudge the final easterly position by a few centimetres in the course track direction to avoid the route start position being co-incident on the perpendicular plane defined by the first few metres of westerly corridor boundary
                pl[pl.Count - 1] = GreatCircle.CalculatePosition(pl[pl.Count - 1], track - 180, .01);

            return new PolygonGeometry(pl.ToArray());
        }

        private PolygonGeometry CreateRouteBeginSegmentPolygon(CourseBase course)
        {
            // Four points: the start, two abeam points and one point directly behind the start,
            // all ABEAMDISTANCE away.
            double previousTrack = course.Track - 180;
            EarthPosition start = course.Start;
            return new PolygonGeometry(new EarthPosition[]
            {
                start,
                GreatCircle.CalculatePosition(start, previousTrack - 90, ABEAMDISTANCE),
                GreatCircle.CalculatePosition(start, previousTrack, ABEAMDISTANCE),
                GreatCircle.CalculatePosition(start, previousTrack + 90, ABEAMDISTANCE)
            });
        }

        private PolygonGeometry CreateRouteEndSegmentPolygon(CourseBase[] routes, int routeIndex)
        {
            // Only legs followed by at least two more legs get a turn wedge. Turns sharper than
            // 175 degrees get none and return null.
            if (routeIndex < routes.Length - 2)
            {
                double track = routes[routeIndex].Track;
                double nextTrack = routes[routeIndex + 1].Track;
                double diff = BearingUtilities.GetDifference(track, nextTrack);

                if (Math.Abs(diff) <= 175)
                {
                    EarthPosition end = routes[routeIndex].Finish;

                    // Dividing by ABEAMDISTANCE (10) gives one arc point per 10 degrees of turn,
                    // truncated. For example, a 47 degree turn gives 4 arc points at +95, +105,
                    // +115 and +125 from the first abeam bearing, in a 7-point polygon.
                    int arcPointsRequired = (int)(Math.Abs(diff) / ABEAMDISTANCE);

                    EarthPosition[] polyPoints = new EarthPosition[3 + arcPointsRequired];
                    polyPoints[0] = end;

                    // The arc is swept on one side of the junction: from nextTrack+90 round to
                    // track+90 when IsToTheLeftOf(track, nextTrack) holds, otherwise from track-90
                    // round to nextTrack-90.
                    if (BearingUtilities.IsToTheLeftOf(track, nextTrack))
                    {
                        polyPoints[1] = GreatCircle.CalculatePosition(end, nextTrack + 90, ABEAMDISTANCE);

                        for (int i = 0; i < arcPointsRequired; i++)
                        {
                            double bearing = (nextTrack + 90) + 5.0 + (i * 10);
                            polyPoints[i + 2] = GreatCircle.CalculatePosition(end, bearing, ABEAMDISTANCE);
                        }

                        polyPoints[polyPoints.Length - 1] = GreatCircle.CalculatePosition(end, track + 90, ABEAMDISTANCE);
                    }
                    else
                    {
                        polyPoints[1] = GreatCircle.CalculatePosition(end, track - 90, ABEAMDISTANCE);

                        for (int i = 0; i < arcPointsRequired; i++)
                        {
                            double bearing = (track - 90) + 5.0 + (i * 10);
                            polyPoints[i + 2] = GreatCircle.CalculatePosition(end, bearing, ABEAMDISTANCE);
                        }

                        polyPoints[polyPoints.Length - 1] = GreatCircle.CalculatePosition(end, nextTrack - 90, ABEAMDISTANCE);
                    }

                    return new PolygonGeometry(polyPoints);
                }
            }
            else if (routeIndex == routes.Length - 2)
            {
                // Special logic for second-to-last route.
                double previousTrack = routes[routeIndex].Track;
                EarthPosition finish = routes[routeIndex].Finish;
                return new PolygonGeometry(new EarthPosition[]
                {
                    finish,
                    GreatCircle.CalculatePosition(finish, previousTrack - 90, ABEAMDISTANCE),
                    GreatCircle.CalculatePosition(finish, previousTrack, ABEAMDISTANCE),
                    GreatCircle.CalculatePosition(finish, previousTrack + 90, ABEAMDISTANCE)
                });
            }

            return null;
        }

        /// <summary>
        /// Skips elements that are outside the fattest point of the aircraft leg corridors.
        /// </summary>
        /// <returns>A collection of spot entities to perform penetration tests on.</returns>
        /// <remarks>The input set is typically many elements (approaching 10k) and the route(s) are likely to be many times (approaching 1k) smaller. In order to resolve all intersections between 
        /// input spot entities (eg. airports) and the predefined limit which applies to the corridor, applying the corridor constraint avoids the need to iterate the entire set of input spot 
        /// entities.</remarks>
        public static IEnumerable<SpotEntity> FilterSpotEntitiesNearJourney(IEnumerable<SpotEntity> inputSpotEntities, CourseBase[] legs)
        {
            // A spot entity outside this box, inflated by 11.0 nautical miles, is never tested
            // against any leg.
            var region = PenetrationCalculationParameters.CreateJourneyClippingRegion(legs).InflateNauticalMiles(11.0);

            foreach (var se in inputSpotEntities)
            {
                // We only need to filter out those that lie outside a sphere with simple point position. Skipping itteration on clipping regions is inherently much more computationally expensive.
                if (region.Contains(se.Position))
                    yield return se;
            }
        }

        public List<PassedPositionedEntity> TestSpotEntities(float[] msa, EnrouteElevationEntry[][] enrouteElevations)
        {
            var passingSpotEntities = new List<PassedPositionedEntity>(512);

            // Cache all the polygons up front so that they don't need to be recreated for each entity.

            PolygonGeometry[] routeCorridorPolygons = new PolygonGeometry[parameters.Routes.Length];
            PolygonGeometry[] beginSegmentPolygons = new PolygonGeometry[parameters.Routes.Length];
            PolygonGeometry[] endSegmentPolygons = new PolygonGeometry[parameters.Routes.Length];

            for (int i = 0; i < parameters.Routes.Length; i++)
            {
                CourseBase route = parameters.Routes[i];
                routeCorridorPolygons[i] = CreateRoutePolygon(route, ABEAMDISTANCE, false);
                endSegmentPolygons[i] = CreateRouteEndSegmentPolygon(parameters.Routes, i);
                // Only the leg at index 1 gets a begin-segment polygon.
                beginSegmentPolygons[i] = i == 1 ? CreateRouteBeginSegmentPolygon(route) : null;
            }

            foreach (var entity in FilterSpotEntitiesNearJourney(parameters.InputSpotEntities, parameters.Routes))
            { // for each spot entity

                // Detect routes where crossing route-leg penetrates circular position
                double baseDistanceAlongSector = 0;
                for (int i = 0; i < parameters.Routes.Length; i++)
                { // for each sector

                    CourseBase route = parameters.Routes[i];
                    PolygonGeometry fullCorridorPolygon = routeCorridorPolygons[i];
                    PolygonGeometry endCorridorPolygon = endSegmentPolygons[i];
                    PolygonGeometry beginCorridorPolygon = beginSegmentPolygons[i];

                    // A leg is skipped unless the entity lies in the clipping region of at least
                    // one of its three polygons. The skipped leg's distance is still added so
                    // later legs keep journey distances.
                    if (!fullCorridorPolygon.ClippingRegion.Contains(entity.Position)
                        && (endCorridorPolygon == null || !endCorridorPolygon.ClippingRegion.Contains(entity.Position))
                        && (beginCorridorPolygon == null || !beginCorridorPolygon.ClippingRegion.Contains(entity.Position)))
                    {
                        baseDistanceAlongSector += route.Distance;
                        continue;
                    }

                    // ref msa[i] lets the leg test raise only this leg's MSA. The leg's elevation
                    // samples are passed so a spot elevation can be injected into them.
                    bool passingInRoute = TestPassingSpotEntityOnLeg(passingSpotEntities, baseDistanceAlongSector, route, fullCorridorPolygon, entity, ref msa[i], enrouteElevations != null ? enrouteElevations[i] : null);

                    // The second to last route is shielded by the 10nm end semi circle, but needs to be shielded
                    // by the "triangle". The prev code wasn't doing this, which caused false spot penetrations.
                    bool penetratesRouteFinish = !passingInRoute && endCorridorPolygon != null && endCorridorPolygon.ContainsPosition(entity.Position) && GreatCircle.CalculateDistance(route.Finish, entity.Position) <= thresholdOptions.HorizontalTerrainClearance;
                    bool penetratesRouteStart = !passingInRoute && beginCorridorPolygon != null && beginCorridorPolygon.ContainsPosition(entity.Position) && GreatCircle.CalculateDistance(route.Start, entity.Position) <= thresholdOptions.HorizontalTerrainClearance;

                    if (penetratesRouteFinish || penetratesRouteStart)
                    { // if point penetrates end semi-circle or begin semi-circle
                        // A finish hit is placed at the end of the leg, rounded to 3 decimals. A
                        // start hit is placed at the beginning of the leg.
                        double distanceAlongTrack = baseDistanceAlongSector + (penetratesRouteFinish ? Math.Round(route.Distance, 3) : 0);

                        double crossTrackError = GreatCircle.CalculateDistance(penetratesRouteFinish ? route.Finish : route.Start, entity.Position);

                        PassingSide passingSide;

                        // Start hits are always reported on the left.
                        if (penetratesRouteStart)
                            passingSide = PassingSide.Left;
                        else if (i == parameters.Routes.Length - 2)
                        { // calculate cross track for second to last semicircle
                            // A negative cross-track value means left here, consistent with the
                            // in-route test.
                            crossTrackError = GreatCircle.CalculateCrossTrackError(parameters.Routes[i].Start, parameters.Routes[i].Finish, entity.Position, out distanceAlongTrack); // it's approximate
                            passingSide = (crossTrackError < 0) ? PassingSide.Left : PassingSide.Right;
                            distanceAlongTrack += baseDistanceAlongSector;
                        }
                        else
                            passingSide = (BearingUtilities.IsToTheLeftOf(parameters.Routes[i].Track, parameters.Routes[i + 1].Track)) ? PassingSide.Right : PassingSide.Left;

                        var spotElevation = entity as SpotElevation;
                        if (spotElevation != null && Math.Abs(crossTrackError) < thresholdOptions.HorizontalTerrainClearance && parameters.ExpandTerrainElevations && enrouteElevations != null)
                            // It's sufficient to check the distance to determine if the obstacle is in the corridor
                            msa[i] = Math.Max(msa[i], spotElevation.ElevationFeet + (float)thresholdOptions.VerticalTerrainClearance);

                        var obstruction = entity as Obstruction;
                        bool infringesVerticalObstacleClearance = false;
                        if (obstruction != null)
                        {
                            float aircraftAltitudeFeet = parameters.GetAltitude(distanceAlongTrack);

                            bool infringesHorizontalObstableClearance = Math.Abs(crossTrackError) < thresholdOptions.HorizontalObstacleClearance;
                            if (infringesHorizontalObstableClearance)
                            {
                                msa[i] = Math.Max(msa[i], obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
                                // When i + 1 is not the final leg, the obstruction clearance is
                                // also carried into the next leg's MSA.
                                if (i < parameters.Routes.Length - 2)
                                    // The next route is not always terrain-exposed, so artificially apply the MSA here to guarantee a margin from the obstruction.
                                    msa[i + 1] = Math.Max(msa[i + 1], obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
                            }
                            // A vertical infringement also requires the horizontal one. For
                            // example, an obstruction at 1500 with a 1000 clearance is infringed
                            // by an aircraft at 2300.
                            infringesVerticalObstacleClearance = infringesHorizontalObstableClearance && aircraftAltitudeFeet < obstruction.Altitude + thresholdOptions.VerticalObstacleClearance;
                        }
                        passingSpotEntities.Add(new PassedPositionedEntity(entity, distanceAlongTrack, Math.Abs(crossTrackError), passingSide, route.Finish, infringesVerticalObstacleClearance));
                    }
                    baseDistanceAlongSector += route.Distance;

                } // for each sector
                if (parameters.CancellationToken != null && parameters.CancellationToken.Cancelled)
                    return null;

            } // for each spot entity

            // List.Sort is not stable, so entities at equal journey distance may come out in any
            // order.
            passingSpotEntities.Sort((PassedPositionedEntity s1, PassedPositionedEntity s2) =>
            {
                return s1.DistanceAlongRoute.CompareTo(s2.DistanceAlongRoute);
            });

            return passingSpotEntities;
        }

        /// <summary>
        /// Detect whether a spot entity passes in route, and record the fact if it does.
        /// </summary>
        /// <param name="courseMsa">The maximum safe altitude used to safeguard the flightpath from obstructions</param>
        /// <param name="entity">A waypoint or marker that was recorded in analysis.</param>
        /// <returns>Whether the entity passes along the route and was recorded</returns>
        private bool TestPassingSpotEntityOnLeg(List<PassedPositionedEntity> results, double baseDistanceAlongSector, CourseBase route, PolygonGeometry routeGeometry, SpotEntity entity, ref float courseMsa, EnrouteElevationEntry[] enrouteElevations)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (route == null)
                throw new ArgumentNullException("route");

            // Add a tolerance to counter float rounding errors in collections.
            bool passingNearStart = GreatCircle.CalculateDistance(entity.Position, route.Start) < 0.5;

            // Detect whether position is near finish; cross track distance can't detect positions
            // that are on the extended track after the finish position. It will instead give a
            // -0.000442186309589755 result. (ie. a very small negative distance value)
            bool passingNearFinish = GreatCircle.CalculateDistance(entity.Position, route.Finish) < 0.5;

            if (!routeGeometry.ContainsPosition(entity.Position) && !passingNearStart && !passingNearFinish)
                // Why were these points even considered in the pre-calculation? They should have been excluded.
                return false;

            double crossTrackError, distanceAlongTrackError;
            crossTrackError = route.CalculateCrossTrackError(entity.Position, out distanceAlongTrackError);

            // Check for rounding errors that arise from calculations within the range of 1mm
            if (Double.IsNaN(crossTrackError))
            {
                // The route ends at distance (a hard limit)
                if (passingNearStart)
                {
                    distanceAlongTrackError = 0;
                    crossTrackError = 0; // This is wrong, not strictly true
                }
                else if (passingNearFinish)
                {
                    distanceAlongTrackError = route.Distance;
                    crossTrackError = 0;
                }
                else
                    // There is no good explanation fo Double.NaN results at this time
                    return false;
            }

            // Translate the distance error (relative to the single route being examned) to distance along the entire journey
            double distanceAlongTrack = baseDistanceAlongSector + distanceAlongTrackError;
            // Converts the leg-relative distance into a fraction of the leg to find the passing
            // position.
            EarthPosition passingPosition = route.GetPositionAtFraction(distanceAlongTrackError / route.Distance);

            var spotElevation = entity as SpotElevation;
            if (spotElevation != null && Math.Abs(crossTrackError) < thresholdOptions.HorizontalTerrainClearance && parameters.ExpandTerrainElevations && enrouteElevations != null)
            {
                courseMsa = Math.Max(courseMsa, spotElevation.ElevationFeet + (float)thresholdOptions.VerticalTerrainClearance);

                // We need to inject this spot elevation into the spline data so that the max elevation of that region in the spline
                // is at least the elevation of the item.
                InjectSpotElevationIntoMaximumElevationFigures(enrouteElevations, distanceAlongTrackError, spotElevation.ElevationFeet);
            }

            var obstruction = entity as Obstruction;
            bool infringesVerticalObstacleClearance = false;
            if (obstruction != null)
            {
                float aircraftAltitudeFeet = parameters.GetAltitude(distanceAlongTrack);

                bool infringesHorizontalObstableClearance = Math.Abs(crossTrackError) < thresholdOptions.HorizontalObstacleClearance;
                if (infringesHorizontalObstableClearance)
                    courseMsa = Math.Max(courseMsa, obstruction.Altitude + (float)thresholdOptions.VerticalObstacleClearance);
                infringesVerticalObstacleClearance = infringesHorizontalObstableClearance && aircraftAltitudeFeet < obstruction.Altitude + thresholdOptions.VerticalObstacleClearance;
            }

            // A positive cross-track value means right, anything else left.
            results.Add(new PassedPositionedEntity(entity, distanceAlongTrack, Math.Abs(crossTrackError), (crossTrackError > 0) ? PassingSide.Right : PassingSide.Left, passingPosition, infringesVerticalObstacleClearance));
            return true;
        }

        private struct PolygonIntercept
        {
            public double Distance;
            public EarthPosition Position;
            public double TrackBeforeIntercept;
            public double TrackAfterIntercept;
            public int RouteIndex;
            public bool IsPolygonVertex;
            public bool IsPolygonEdge;
        }

        /// <summary>
        /// Raises MaximumElevation at the sample nearest the given leg-relative distance. With
        /// samples every 2.0, that sample is at most about 1.0 away. On a tie, the earlier sample
        /// wins.
        /// </summary>
        private void InjectSpotElevationIntoMaximumElevationFigures(EnrouteElevationEntry[] enrouteElevationEntry, double distanceAlongTrack, int elevation)
        {
            int closestIndex = -1;
            double closestDistance = double.MaxValue;
            for (int i = 0; i < enrouteElevationEntry.Length; i++)
            {
                double distance = Math.Abs(enrouteElevationEntry[i].Distance - distanceAlongTrack);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestIndex = i;
                }
            }

            enrouteElevationEntry[closestIndex].MaximumElevation = Math.Max(enrouteElevationEntry[closestIndex].MaximumElevation, elevation);
        }
    }
}
