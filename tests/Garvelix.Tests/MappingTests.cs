/*
 * Checks the mapping core piece by piece: EarthPosition parsing, formatting and packing; bearing
 * arithmetic; great-circle and rhumb-line courses, cross-track error and intersections;
 * SphereRegion boxes, including across the dateline; polygon, circle and arc geometries; clipping
 * and polygon utilities; vertical limits; the wind triangle; the entity store with its clipping
 * layer; and scraping from free text. Pos and Near are shared by every test, and each test builds
 * its own data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Scraping;
using Xunit;

namespace Garvelix.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// Longitude comes first, matching the EarthPosition constructor.
        /// </summary>
        static EarthPosition Pos(double lon, double lat) => new EarthPosition(lon, lat);

        static void Near(EarthPosition expected, EarthPosition actual, double nm = 0.01) =>
            Assert.True(GreatCircle.CalculateDistance(expected, actual) < nm, $"{actual} is not {expected}");

        // M1: a position parsed, formatted and packed into a long.
        [Fact]
        public void CoordinatesAreParsedFormattedAndPacked()
        {
            // 50°57'57" is 50 + 57/60 + 57/3600 = 50.965833, and 2°27'58"W is -(2 + 27/60 +
            // 58/3600) = -2.466111.
            EarthPosition p = EarthPosition.Parse("505757N 0022758W");
            Assert.Equal(50.965833, p.LatitudeInDegrees, 5);
            Assert.Equal(-2.466111, p.LongitudeInDegrees, 5);
            Assert.Equal("N505757 W0022758", p.ToStringDms(CultureInfo.InvariantCulture, 0));
            // 57'57" is 57 + 57/60 = 57.95 minutes; 27'58" is 27.9667 minutes, which rounds to
            // 27.97.
            Assert.Equal("N5057.95 W00227.97", p.ToStringDm(CultureInfo.InvariantCulture, 2));
            Assert.Equal(p, EarthPosition.ConvertFromLong(EarthPosition.ConvertToLong(p)));
            // The poles are the extreme latitudes, and they must survive packing into a long.
            Assert.Equal(EarthPosition.NorthPole, EarthPosition.ConvertFromLong(EarthPosition.ConvertToLong(EarthPosition.NorthPole)));
            Assert.Equal(EarthPosition.SouthPole, EarthPosition.ConvertFromLong(EarthPosition.ConvertToLong(EarthPosition.SouthPole)));
            Assert.Equal(p, EarthPosition.ParseForgiving("N505757 W0022758"));
            // Decimal text is read latitude first, then longitude, while Pos takes longitude
            // first.
            Assert.Equal(Pos(-2.25, 50.5), EarthPosition.ParseForgiving("50.5, -2.25"));
        }

        [Fact]
        public void BadCoordinatesAreRejected()
        {
            Assert.Throws<ArgumentException>(() => EarthPosition.Parse("5057N 00227W0"));
            // Parse throws on bad text, but ParseForgiving returns EarthPosition.Unknown instead.
            Assert.Equal(EarthPosition.Unknown, EarthPosition.ParseForgiving("505757X 0022758W"));
            Assert.Equal(EarthPosition.Unknown, EarthPosition.ConvertFromLong(EarthPosition.ConvertToLong(EarthPosition.Unknown)));
            // Unknown formats as an empty string, not as numbers.
            Assert.Equal(string.Empty, EarthPosition.Unknown.ToStringDm(CultureInfo.InvariantCulture, 2));
        }

        // M2: bearing arithmetic across north.
        [Fact]
        public void BearingsAreNormalizedComparedAndNamed()
        {
            // Normalize maps into 0–360, so -90 becomes 270; Normalize180 maps into ±180, so 190
            // becomes -170.
            Assert.Equal(270, BearingUtilities.Normalize(-90));
            Assert.Equal(-170, BearingUtilities.Normalize180(190));
            // The difference is measured the short way across north: 20, not 340.
            Assert.Equal(20, BearingUtilities.GetDifference(350, 10));
            // 350 lies 20° anticlockwise of 10 across north, and the call with (10, 350) is true.
            Assert.True(BearingUtilities.IsToTheLeftOf(10, 350));
            Assert.Equal("E", BearingUtilities.GetCompassPoint(100));
            // -30 is taken as 330, and the true argument gives the name in words.
            Assert.Equal("North West", BearingUtilities.GetCompassPoint(-30, true));
            Assert.Equal(DirectionCategory.Left, BearingUtilities.CategoriseDirection(300));
            Assert.Equal(DirectionCategory.Behind, BearingUtilities.CategoriseDirection(180));
            // The second argument is the arc's width: 170 plus 20 runs to 190, and -175 is 185,
            // which lies inside.
            Assert.True(BearingUtilities.ArcContainsAngle(170, 20, -175));
            Assert.True(BearingUtilities.ArcContainsAngle(0, 270, -120));
            Assert.True(BearingUtilities.ArcIntersectsArc(170, 20, -179, 5));
            // The arc from 185 with width 10 ends at 195, past 190, so it intersects the first arc
            // but is not contained in it.
            Assert.False(BearingUtilities.ArcContainsArc(170, 20, -175, 10));
        }

        // M3: great-circle and rhumb-line courses between the same ends.
        [Fact]
        public void CoursesGiveDistanceTrackAndPositions()
        {
            Assert.Equal(60.108, GreatCircle.CalculateDistance(Pos(0, 0), Pos(1, 0)), 3);
            Assert.Equal(90, GreatCircle.CalculateHeading(Pos(0, 0), Pos(1, 0)), 6);
            // A bearing of 450 acts as 90.
            Near(Pos(1, 0), GreatCircle.CalculatePosition(Pos(0, 0), 450, 60.108));

            CourseBase great = new GreatCircle(Pos(0, 50), Pos(20, 50));
            CourseBase rhumb = new RhumbLine(Pos(0, 50), Pos(20, 50));
            Assert.Equal(90, rhumb.Track, 6);
            // A rhumb line along a parallel is 20° × 60.108 × cos 50° ≈ 772.8 NM.
            Assert.Equal(20 * 60.108 * Math.Cos(50 * Math.PI / 180), rhumb.Distance, 2);
            // The great circle between the same ends sets off north of east and is shorter.
            Assert.True(great.Track < 90 && great.Distance < rhumb.Distance);

            // The great circle bulges north of both ends; the rhumb line keeps its latitude.
            Assert.True(great.GetPositionAtFraction(0.5).LatitudeInDegrees > 50.4);
            Assert.Equal(50, rhumb.GetPositionAtFraction(0.5).LatitudeInDegrees, 4);
            Assert.True(great.ClippingRegion.FurthestNorth > 50.4);
            Assert.Equal(50, rhumb.ClippingRegion.FurthestNorth, 4);
            // A quarter fraction of the course equals a quarter of its distance along the course.
            Near(GreatCircle.InterpolateCourse(great.Start, great.Finish, 0.25), great.GetPositionAtDistance(great.Distance / 4));
            Near(RhumbLine.InterpolateCourse(rhumb.Start, rhumb.Finish, 0.25), RhumbLine.CalculatePosition(rhumb.Start, 90, rhumb.Distance / 4));

            double[] arcs;
            // Points are at most 100 NM apart, so there are at least Distance/100 + 1 of them. The
            // arcs array holds the cumulative distance at each point.
            EarthPosition[] points = great.GetPositions(100, out arcs);
            Assert.True(points.Length >= great.Distance / 100 + 1);
            Assert.Equal(great.Start, points[0]);
            Assert.Equal(great.Finish, points[points.Length - 1]);
            Assert.Equal(great.Distance, arcs[arcs.Length - 1], 6);
            // arcs[1] equals the first leg's length, so the arc values are cumulative distances
            // from the start.
            Assert.Equal(arcs[1], GreatCircle.CalculateDistance(points[0], points[1]), 1);
        }

        // Cross-track error is negative left of the course and NaN for a course that the position is not abeam.
        [Fact]
        public void CrossTrackErrorIsNegativeToTheLeft()
        {
            // Starts 3 NM north of the course's midpoint, which lies to the left of an eastbound
            // course.
            EarthPosition left = GreatCircle.CalculatePosition(Pos(0.5, 0), 0, 3);
            double along;
            Assert.Equal(-3, GreatCircle.CalculateCrossTrackError(Pos(0, 0), Pos(1, 0), left, out along), 3);
            // The along-track distance is half of 60.108.
            Assert.Equal(30.054, along, 2);
            // Reversing the course puts the same point on the right, giving +3.
            Assert.Equal(3, GreatCircle.CalculateCrossTrackError(Pos(1, 0), Pos(0, 0), left), 3);

            CourseBase rhumb = new RhumbLine(Pos(0, 50), Pos(2, 50));
            // A point 0.1° south of an eastbound rhumb line on 50°N is 0.1 × 60 = 6 NM to the
            // right.
            Assert.Equal(6, rhumb.CalculateCrossTrackError(Pos(1, 49.9), out along), 1);
            Assert.Equal(rhumb.Distance / 2, along, 1);

            CourseBase great = new GreatCircle(Pos(0, 0), Pos(1, 0));
            // The point lies past the course's finish, so the result is NaN while the along-track
            // value still exceeds Distance.
            Assert.True(double.IsNaN(great.CalculateCrossTrackError(Pos(1.5, 0.1), out along)));
            Assert.True(along > great.Distance);
            // The static overload still returns the 6 NM offset for a point beyond Finish.
            Assert.Equal(6, GreatCircle.CalculateCrossTrackError(great.Start, great.Finish, Pos(1.5, -0.1)), 1);
        }

        [Fact]
        public void TwoCoursesIntersect()
        {
            // The eastbound course from the origin and the northbound course from (1,-1) meet at
            // (1,0).
            Near(Pos(1, 0), GreatCircle.CalculateIntersection(Pos(0, 0), 90, Pos(1, -1), 0));
            // The crossing nearer the two positions, even when it lies behind one of them.
            Near(Pos(1, 0), GreatCircle.CalculateIntersection(Pos(0, 0), 90, Pos(1, -1), 180));
            // Two courses along the equator in opposite directions give no single crossing, so the
            // result is Unknown.
            Assert.Equal(EarthPosition.Unknown, GreatCircle.CalculateIntersection(Pos(0, 0), 90, Pos(1, 0), 270));
        }

        // M4: lat/lon regions.
        [Fact]
        public void RegionsContainIntersectAndSerialize()
        {
            // 60 NM is about one degree of latitude, so the region reaches 51°N.
            SphereRegion around = new SphereRegion(Pos(0, 50), 60);
            Assert.Equal(51, around.FurthestNorth, 2);
            // At 50°N a degree of longitude is about 38.6 NM, so 60 NM reaches about 1.55°E: 1.4
            // is inside and 1.7 is outside.
            Assert.True(around.Contains(Pos(1.4, 50)) && !around.Contains(Pos(1.7, 50)));

            // The points straddle 180°, so the region starts at 178 and spans 3° to -179 (that is,
            // 181).
            SphereRegion points = new SphereRegion(new[] { Pos(179, 10), Pos(-179, 12), Pos(178, 11) });
            Assert.True(points.CrossesDateline);
            Assert.Equal(178, points.LongitudeStart);
            Assert.Equal(3, points.LongitudeSpan, 4);
            Assert.True(points.Contains(Pos(-179.5, 11)));
            Assert.False(points.IntersectsWith(around));

            // FromWNES takes west, north, east, south. The union runs from 178 eastward across the
            // dateline to -170, a 12° span.
            SphereRegion union = SphereRegion.Union(points, SphereRegion.FromWNES(-178, 20, -170, 15));
            Assert.Equal(12, union.LongitudeSpan, 4);
            Assert.Equal(20, union.FurthestNorth);
            Assert.True(union.Contains(points));
            // Inflating by 60 NM raises the northern edge from 12 to about 13, which takes in
            // 12.5.
            Assert.True(points.InflateNauticalMiles(60).Contains(Pos(-178.5, 12.5)));

            SphereRegion copy = SphereRegion.DeserializeFromString(points.SerializeToString());
            Assert.Equal(points.ToString(), copy.ToString());
            // A string with too few parts is rejected with a FormatException.
            Assert.Throws<FormatException>(() => SphereRegion.DeserializeFromString("1,2,3"));
        }

        // M5: shapes and their points.
        [Fact]
        public void ShapesContainPositionsAndTurnClockwise()
        {
            EarthPosition[] anticlockwise = { Pos(0, 0), Pos(1, 0), Pos(1, 1), Pos(0, 1) };
            // The clone keeps the original order for the comparison below, which needs it after
            // EnsureClockwise has reordered the points.
            PolygonGeometry polygon = new PolygonGeometry((EarthPosition[])anticlockwise.Clone());
            Assert.True(polygon.ContainsPosition(Pos(0.5, 0.5)));
            Assert.False(polygon.ContainsPosition(Pos(1.5, 0.5)));
            polygon.EnsureClockwise();
            // Turning the polygon clockwise reverses the array exactly, including which point
            // comes first.
            Assert.Equal(anticlockwise.Reverse(), polygon.Points);

            // One flat point array, with rings starting at indices 0 and 4: an outer 3×3 square
            // and an inner 1×1 hole.
            HolyPolygonGeometry holy = new HolyPolygonGeometry(
                new[] { Pos(0, 0), Pos(0, 3), Pos(3, 3), Pos(3, 0), Pos(1, 1), Pos(1, 2), Pos(2, 2), Pos(2, 1) }, new[] { 0, 4 });
            Assert.True(holy.ContainsPosition(Pos(0.5, 0.5)));
            // (1.5,1.5) falls in the hole, so it is not contained.
            Assert.False(holy.ContainsPosition(Pos(1.5, 1.5)));

            CircleGeometry circle = new CircleGeometry(Pos(0, 50), 10);
            Assert.True(circle.ContainsPosition(GreatCircle.CalculatePosition(circle.Centre, 45, 9.9)));
            Assert.False(circle.ContainsPosition(GreatCircle.CalculatePosition(circle.Centre, 45, 10.2)));
            // Every generated point lies 10 NM from the centre, to three decimals.
            Assert.All(circle.GetPointsUnfiltered(), p => Assert.Equal(10, GreatCircle.CalculateDistance(circle.Centre, p), 3));

            // A D-shape: a line along the west, then a clockwise arc round the east.
            ComplexGeometry d = new ComplexGeometry(new[]
            {
                new ComplexGeometryStep(GreatCircle.CalculatePosition(Pos(0, 50), 180, 5)),
                new ComplexGeometryStep(GreatCircle.CalculatePosition(Pos(0, 50), 0, 5)),
                new ComplexGeometryArcStep(Pos(0, 50), 5, GreatCircle.CalculatePosition(Pos(0, 50), 180, 5), true)
            });
            // The west side is the meridian through the centre, so a point 4.5 NM east is inside
            // and a point 1 NM west is outside.
            Assert.True(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(0, 50), 90, 4.5)));
            Assert.False(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(0, 50), 270, 1)));

            // A whole circle drawn by one arc back to its own start, either way round.
            EarthPosition north = GreatCircle.CalculatePosition(Pos(0, 50), 0, 5);
            // An arc that ends at its own start is drawn as a whole circle in either direction,
            // not as an empty arc.
            foreach (bool clockwise in new[] { true, false })
            {
                ComplexGeometry ring = new ComplexGeometry(new[] { new ComplexGeometryStep(north), new ComplexGeometryArcStep(Pos(0, 50), 5, north, clockwise) });
                Assert.True(ring.ContainsPosition(Pos(0, 50)));
                // A point at bearing 250, well away from the start, checks the full ring is
                // covered.
                Assert.True(ring.ContainsPosition(GreatCircle.CalculatePosition(Pos(0, 50), 250, 4.5)));
            }

            // The polygon's edges cross 180°, and containment is tested on the dateline side
            // rather than around 0°.
            PolygonGeometry overDateline = new PolygonGeometry(new[] { Pos(170, 0), Pos(-170, 0), Pos(-170, 10), Pos(170, 10) });
            Assert.True(overDateline.CrossesDateline);
            Assert.True(overDateline.ContainsPosition(Pos(-175, 5)));
            Assert.False(overDateline.ContainsPosition(Pos(0, 5)));

            // A polyline encloses nothing, even along a closed square's outline.
            Assert.False(new PolylineGeometry(anticlockwise).ContainsPosition(Pos(0.5, 0.5)));
            Assert.True(new PositionGeometry(Pos(1, 1)).IsInside(SphereRegion.FromWNES(0, 2, 2, 0)));
            // Two points cannot form a polygon, so the constructor throws.
            Assert.Throws<ArgumentException>(() => new PolygonGeometry(new[] { Pos(0, 0), Pos(1, 1) }));
        }

        // M6: polygon work.
        [Fact]
        public void PolygonsAreClippedTestedAndMeasured()
        {
            EarthPosition[] square = { Pos(0, 0), Pos(0, 2), Pos(2, 2), Pos(2, 0) };
            SphereRegion box = SphereRegion.FromWNES(1, 3, 3, 1);

            // Clipping the 0–2 square to the 1–3 box leaves the unit square from 1 to 2, with area
            // 1 in the coordinate units.
            EarthPosition[] clipped = GeometryUtilities.SutherlandHodgman(box, square);
            Assert.Equal(1, GeometryUtilities.AreaOfPolygon(clipped), 6);
            // The vertices are compared as sets because neither the start vertex nor the order is
            // asserted.
            Assert.Equal(new[] { Pos(1, 1), Pos(1, 2), Pos(2, 2), Pos(2, 1) }.ToHashSet(), clipped.ToHashSet());
            // The segment is cut where it enters the box's west edge at longitude 1.
            Assert.Equal(new[] { Pos(1, 1), Pos(2, 1) }, GeometryUtilities.ClipPolyline(box, new[] { Pos(0, 1), Pos(2, 1) }));

            Assert.True(GeometryUtilities.PointInPolygon(square, Pos(1, 1)));
            Assert.True(GeometryUtilities.PolygonInPolygon(square, new[] { Pos(0.5, 0.5), Pos(0.5, 1), Pos(1, 1) }));
            EarthPosition crossing;
            Assert.True(GeometryUtilities.DoLinesIntersect(Pos(0, 0), Pos(2, 2), Pos(0, 2), Pos(2, 0), out crossing));
            Assert.Equal(Pos(1, 1), crossing);

            // Results are 1 for fully inside, 0 for overlapping and -1 for outside.
            Assert.Equal(1, GeometryUtilities.RectangleIsCompletelyInsidePolygon(SphereRegion.FromWNES(0.5, 1.5, 1.5, 0.5), square));
            Assert.Equal(0, GeometryUtilities.RectangleIsCompletelyInsidePolygon(SphereRegion.FromWNES(1.5, 3, 3, 1.5), square));
            Assert.Equal(-1, GeometryUtilities.RectangleIsCompletelyInsidePolygon(SphereRegion.FromWNES(5, 6, 6, 5), square));

            Assert.Equal(Pos(1, 1), GeometryUtilities.ComputeCentroid(square));
            // Three one-degree legs come to about 3 × 60.108 NM.
            Assert.Equal(3 * 60.108, GeometryUtilities.MeasureLineLength(new[] { Pos(0, 0), Pos(1, 0), Pos(1, 1), Pos(1, 2) }), 1);
            // (0.5,0.25) lies exactly on the line from (0,0) to (1,0.5), and (1.5,0.251) is off
            // its line by only 0.001, so both are dropped with a tolerance of 1.
            Assert.Equal(new[] { Pos(0, 0), Pos(1, 0.5), Pos(2, 0) },
                GeometryUtilities.ReduceLineComplexity(new[] { Pos(0, 0), Pos(0.5, 0.25), Pos(1, 0.5), Pos(1.5, 0.251), Pos(2, 0) }, 1, false));
            // The westbound rhumb line from (3,1) first meets the square at its east edge, (2,1).
            Near(Pos(2, 1), GeometryUtilities.FindPolygonLineIntersection(square, new RhumbLine(Pos(3, 1), Pos(1, 1))), 0.2);

            // Two tangent-joined circles cover both centres and the ground between them.
            AreaGeometry joined = GeometryUtilities.CreateJoinedCircles(Pos(0, 50), 5, Pos(1, 50), 3);
            Assert.True(joined.ContainsPosition(Pos(0, 50)) && joined.ContainsPosition(Pos(0.5, 50)) && joined.ContainsPosition(Pos(1, 50)));
            // 0.09° north is about 5.4 NM, beyond the band between the 5 NM and 3 NM circles at
            // the midpoint.
            Assert.False(joined.ContainsPosition(Pos(0.5, 50.09)));
        }

        [Fact]
        public void LinesAreClippedToARegion()
        {
            // FromWNES(0, 1, 1, 0) is the unit box.
            CohenSutherlandDouble clipper = new CohenSutherlandDouble(SphereRegion.FromWNES(0, 1, 1, 0));
            EarthPosition a = Pos(-1, 0.5), b = Pos(2, 0.5);
            // A horizontal line crossing the whole box is cut back to its west and east edges.
            Assert.True(clipper.Clip(ref a, ref b));
            Assert.Equal(Pos(0, 0.5), a);
            Assert.Equal(Pos(1, 0.5), b);

            a = Pos(-1, 0.5);
            b = Pos(0.5, 2);
            // The line passes x = 0 at y = 1.5, above the box, so it misses. Clip returns false
            // and leaves a unchanged.
            Assert.False(clipper.Clip(ref a, ref b));
            Assert.Equal(Pos(-1, 0.5), a);
        }

        [Fact]
        public void PositionsAreCloseTheSameWayNorthAndEast()
        {
            // 4 NM east must count as close just as 4 NM north does, so distance is measured in NM
            // rather than raw degrees.
            Assert.True(GeometryUtilities.ArePositionsClose(Pos(0, 0), GreatCircle.CalculatePosition(Pos(0, 0), 0, 4), 5));
            Assert.True(GeometryUtilities.ArePositionsClose(Pos(0, 0), GreatCircle.CalculatePosition(Pos(0, 0), 90, 4), 5));
            Assert.False(GeometryUtilities.ArePositionsClose(Pos(0, 0), GreatCircle.CalculatePosition(Pos(0, 0), 90, 4), 3));
        }

        // M7: vertical limits.
        [Fact]
        public void VerticalLimitsAreParsedAndTurnedIntoAltitudes()
        {
            VerticalPosition bottom = VerticalPosition.Parse("1500 AGL");
            VerticalPosition top = VerticalPosition.Parse("FL65");
            Assert.Equal(VerticalPosition.Height(1500), bottom);
            Assert.Equal(VerticalPosition.FlightLevel(65), top);
            // 300 m is 300/0.3048 = 984.25 ft, kept as 984.
            Assert.Equal(VerticalPosition.Altitude(984), VerticalPosition.Parse("300 M"));
            Assert.Equal("1500 ft agl", bottom.ToString());
            Assert.Equal("FL65", top.ToPlainString());
            // A 1500 ft height over terrain at 200 ft gives an altitude of 1700.
            Assert.Equal(1700, bottom.GetAltitude(200));
            Assert.Equal(top, VerticalPosition.FromShort(top.ToShort()));
            Assert.Equal(VerticalPosition.Altitude(2500), VerticalPosition.FromShort(VerticalPosition.Altitude(2500).ToShort()));

            // The bottom is 1500 ft above ground or 2000 ft altitude, and the top is FL65 with no
            // second limit.
            VerticalGeometry limits = new VerticalGeometry(bottom, VerticalPosition.Altitude(2000), top, VerticalPosition.Invalid);
            // The AGL bottom needs terrain elevation to become an altitude; an all-altitude/FL
            // pair does not.
            Assert.True(limits.RequiresTerrainElevation);
            Assert.False(new VerticalGeometry(VerticalPosition.Altitude(1500), top).RequiresTerrainElevation);
            // The bottom is the higher of the two: 1500 + 300 = 1800 is below 2000, so the result
            // is 2000.
            Assert.Equal(2000, limits.GetBottomAltitude(300));
            // 1500 + 599.5 = 2099.5, which rounds to 2100, above 2000.
            Assert.Equal(2100, limits.GetBottomAltitude(599.5f));
            // FL65 gives 6500 ft.
            Assert.Equal(6500, limits.GetTopAltitude(599.5f));
            Assert.Equal("1500 ft agl or 2000 ft - FL65", limits.ToString());
        }

        [Fact]
        public void InvalidVerticalPositionsAreOneThing()
        {
            Assert.Equal(VerticalPositionType.Invalid, VerticalPosition.Invalid.Type);
            // Unparseable text gives Invalid rather than throwing.
            Assert.Equal(VerticalPosition.Invalid, VerticalPosition.Parse("12 parsecs"));
            Assert.Equal(VerticalPosition.Invalid, VerticalPosition.FromShort(VerticalPosition.Invalid.ToShort()));
            Assert.Equal(VerticalPosition.Unlimited, VerticalPosition.Parse("UNL"));
            // FL1000 cannot be packed into a short, so ToShort throws.
            Assert.Throws<InvalidOperationException>(() => VerticalPosition.FlightLevel(1000).ToShort());
        }

        // M8: wind triangle.
        [Fact]
        public void WindTriangleIsSolved()
        {
            // A 20 kt wind from 270 on a 360 track at 100 kt: asin(20/100) = 11.54°, so the
            // heading is 348.46 and the groundspeed is √(100² − 20²) = 97.98.
            Velocity wind = Velocity.Parse("270/20");
            Velocity heading = Velocity.FindHeadingAndGroundspeed(wind, 360, 100);
            Assert.Equal(348.46, heading.Direction, 2);
            Assert.Equal(97.98, heading.Speed, 2);

            Velocity track = Velocity.FindTrackAndGroundspeed(wind, heading.Direction, 100);
            Assert.Equal(0, BearingUtilities.Normalize180(track.Direction), 6);
            Assert.Equal(heading.Speed, track.Speed, 6);
            Assert.Equal(100, Velocity.FindAirspeed(wind, 0, heading.Speed), 6);

            // A 120 kt wind straight across track is stronger than the 100 kt airspeed, so there
            // is no solution.
            Assert.Equal(Velocity.Invalid, Velocity.FindHeadingAndGroundspeed(new Velocity(90, 120), 0, 100));

            // Heading and airspeed plus the wind's drift give track and groundspeed.
            Velocity sum = Velocity.Add(new Velocity(heading.Direction, 100), new Velocity(90, 20));
            // Add takes the wind as motion toward 90, the opposite of the 270 it blows from, and
            // reproduces the zero track.
            Assert.Equal(0, BearingUtilities.Normalize180(sum.Direction), 6);
            Assert.Equal(heading.Speed, sum.Speed, 6);
            // Text without the slash is rejected.
            Assert.Throws<ArgumentException>(() => Velocity.Parse("27020"));
        }

        // M9: entity store with spatial queries and the map layers.
        [Fact]
        public void EntitiesAreStoredMappedAndFound()
        {
            MapDataManager map = new MapDataManager();
            EarthClippingManager clipping = new EarthClippingManager(map);
            int changes = 0;
            // MappedEntitiesChanged is raised once per package, not once per entity.
            clipping.MappedEntitiesChanged += (s, e) => changes++;

            PositionEntityManager<Waypoint> waypoints = new PositionEntityManager<Waypoint>(map);
            RadioAid a = new RadioAid("MIDHURST", "MID", Pos(0, 50), RadioAidType.VorDme, 0, 0, 114m, 0);
            Town b = new Town("B", Pos(0.1, 50), TownImportance.ShowBelow2Mil);
            Waypoint c = new Waypoint("C", Pos(2, 50));
            EntityPackage<Waypoint> package = new EntityPackage<Waypoint>(new Waypoint[] { a, b, c });
            waypoints.AddPackage(package, false);

            Assert.Equal(1, changes);
            Assert.Equal(3, waypoints.Count);
            // The mapped order is b, c, a, not the order in which the entities were added.
            Assert.Equal(new Entity[] { b, c, a }, map.MappedEntities);
            // b lies 0.1° east at 50°N, about 3.9 NM away, so it is within 5 NM; c is far off.
            Assert.Equal(new Waypoint[] { a, b }, waypoints.FindWithin(Pos(0, 50), 5));
            Assert.Same(b, waypoints.FindNearest(Pos(0.2, 50)));
            // From (1,50), b is about 34.7 NM away and c about 38.6 NM, both beyond 10 NM, so the
            // result is null.
            Assert.Null(waypoints.FindNearest(Pos(1, 50), 10));
            Assert.Same(c, waypoints.FindAt(Pos(2, 50)));
            // Only b and a lie within the ±0.2° box.
            Assert.Equal(new Entity[] { b, a }, clipping.GetEntities(SphereRegion.FromWNES(-0.2, 50.1, 0.2, 49.9), 1e5, 1, 0.1f));

            // A 10 NM built-up area is shown while 1 NM details are, and culled once only 20 NM details are.
            MapDataManager shapes = new MapDataManager();
            EarthClippingManager shapeClipping = new EarthClippingManager(shapes);
            // A 5 NM radius gives the 10 NM built-up area described above.
            BuiltUpGeography town = new BuiltUpGeography(new CircleGeometry(Pos(0, 50), 5));
            shapes.AddEntitiesWithEvent(new Entity[] { town });
            Assert.Equal(new Entity[] { town }, shapeClipping.GetEntities(SphereRegion.FromWNES(-0.2, 50.1, 0.2, 49.9), 1e5, 1, 1f));
            Assert.Empty(shapeClipping.GetEntities(SphereRegion.FromWNES(-0.2, 50.1, 0.2, 49.9), 1e5, 1, 20f));

            Assert.Equal("MID (MIDHURST) VOR/DME (Ident: MID, Morse: -- ·· -··, Location: MIDHURST, Frequency: 114.000)", a.ToString(EntityInformationFormattingType.SingleLine));
            // The default ToString uses CRLF line breaks and drops the single-line parentheses.
            Assert.Equal("MID (MIDHURST) VOR/DME\r\nIdent: MID\r\nMorse: -- ·· -··\r\nLocation: MIDHURST\r\nFrequency: 114.000", a.ToString());
            Assert.Equal("MID (MIDHURST) VOR/DME", a.ToString(EntityInformationFormattingType.NameOnly));

            waypoints.RemovePackage(package, false);
            // Removing the package raises a second change event and empties the map.
            Assert.Equal(2, changes);
            Assert.Empty(map.MappedEntities);
            // Removing entities that are no longer present throws.
            Assert.Throws<InvalidOperationException>(() => map.RemoveEntitiesWithEvent(package.Entities));
        }

        // M10: coordinates, distances, frequencies and altitudes scraped from free text.
        [Fact]
        public void FreeTextIsScraped()
        {
            // The polygon repeats its first coordinate, so it is closed.
            const string text = "AREA 505757N 0022758W - 510000N 0020000W - 503000N 0020000W - 505757N 0022758W. " +
                "RADIUS 2.5NM, TWR 118.505 APP 124.2, 1500 FT TO 300 M";

            CoordinateScrapingMatch[] matches = ScrapingUtilities.FindCleanCoordinateMatches(text);
            Assert.Equal(4, matches.Length);
            Assert.Equal(EarthPosition.Parse("505757N 0022758W"), matches[0].Position);
            // Index 5 is the offset just past "AREA ".
            Assert.Equal(5, matches[0].Index);

            CoordinateGroup group = Assert.Single(ScrapingUtilities.GetCoordinateGroupsFromText(text, new ScrapingParameters()));
            // All four positions are produced, including the repeated closing one.
            Assert.Equal(4, group.ProducePositions().Length);

            Assert.Equal(2.5, ScrapingUtilities.ScrapeDistance(text));
            // 1852 m is one nautical mile.
            Assert.Equal(1, ScrapingUtilities.ScrapeDistance("1852 M"), 6);
            Assert.Equal(new[] { 118.505m, 124.2m }, ScrapingUtilities.FindFrequencyMatches(text));
            // Altitudes come back in feet, with metres converted as 300/0.3048.
            Assert.Equal(new[] { 1500f, 300 / 0.3048f }, ScrapingUtilities.FindAltitudeMatches(text));
            Assert.Equal(new[] { "1500 FT", "300 M" }, ScrapingUtilities.FindVerticalPositionMatches(text).Select(m => m.Value));
        }

        [Fact]
        public void OpenPolygonsAreWarnedAbout()
        {
            ScrapingParameters p = new ScrapingParameters();
            // Without a closing coordinate no group is returned, and a warning is recorded
            // instead.
            Assert.Empty(ScrapingUtilities.GetCoordinateGroupsFromText("505757N 0022758W - 510000N 0020000W - 503000N 0020000W", p));
            // The warning text is trimmed before comparing.
            Assert.Equal("Polygon was not closed.", p.Warnings.Trim());
        }
    }
}
