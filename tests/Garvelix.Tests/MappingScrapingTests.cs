using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Scraping;
using Xunit;

namespace Garvelix.Tests
{
    public class MappingScrapingTests
    {
        static EarthPosition Pos(double lon, double lat) => new EarthPosition(lon, lat);

        // M11: airspace text with a line and a clockwise arc, and its vertical limits.
        [Fact]
        public void AirspaceTextBecomesGeometryAndLimits()
        {
            // 5' of latitude is 5.009 NM: an arc of 5 NM would fall short of the ends and cut the straight side.
            const string text = "505000N 0020000W - 510000N 0020000W THEN CLOCKWISE ARC RADIUS 5.01NM CENTRED ON 505500N 0020000W " +
                "TO 505000N 0020000W. SFC-2000FT AMSL";
            ScrapingParameters p = new ScrapingParameters();

            // No boundary airspaces are given; none are needed without "ALONG STATE BOUNDARY".
            GeometryVerticalPair pair = Assert.Single(GeometryScraping.GetGeometriesFromText(text, null, p));

            Assert.False(p.HasWarnings, p.Warnings);
            ComplexGeometry d = Assert.IsType<ComplexGeometry>(pair.Geometry);
            // Steps are point, point, arc.
            Assert.IsType<ComplexGeometryArcStep>(d.Steps[2]);
            // 50.9167° is 50°55', the arc centre: 4 NM east is inside the arc; 1 NM west is beyond
            // the straight side at 2°W.
            Assert.True(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(-2, 50.9167), 90, 4)));
            Assert.False(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(-2, 50.9167), 270, 1)));
            Assert.Equal(VerticalPosition.Surface, pair.VerticalGeometry.Bottom);
            Assert.Equal(VerticalPosition.Altitude(2000), pair.VerticalGeometry.Top);

            // After an arc the state boundary is followed from the arc's end, here through the border's vertex at 504800N 0023000W.
            const string border = "505000N 0020000W - 504800N 0023000W - 505000N 0030000W - 500000N 0030000W - 500000N 0020000W";
            var fir = new AirspaceEntity(AirspaceType.Fir, AirspaceClassification.Unknown, AirspaceActive.Unspecified, AirspaceApplicability.Unspecified,
                "Border", "XXXX", string.Empty, string.Empty, string.Empty, string.Empty,
                new PolygonGeometry(ScrapingUtilities.ConvertCoordinateMatches(ScrapingUtilities.FindCleanCoordinateMatches(border))),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited));
            p = new ScrapingParameters();
            pair = Assert.Single(GeometryScraping.GetGeometriesFromText("510000N 0030000W - 510000N 0020000W THEN CLOCKWISE ARC RADIUS 5.01NM " +
                "CENTRED ON 505500N 0020000W TO 505000N 0020000W THEN ALONG STATE BOUNDARY TO 505000N 0030000W - 510000N 0030000W. SFC-2000FT AMSL", new[] { fir }, p));
            Assert.False(p.HasWarnings, p.Warnings);
            // 50.81° lies just north of the border's dip to 50.8° at 2.5°W, so it is inside only
            // if that vertex is followed.
            Assert.True(pair.Geometry.ContainsPosition(Pos(-2.5, 50.81)));

            // A comma may separate latitude and longitude, also south of the equator or with the hemisphere letters first.
            Assert.Equal(EarthPosition.Parse("505000S 0020000W"), Assert.Single(ScrapingUtilities.FindCleanCoordinateMatches("PSN 505000S, 0020000W")).Position);
            Assert.Equal(EarthPosition.Parse("505000N 0002000E"), Assert.Single(ScrapingUtilities.FindCleanCoordinateMatches("PSN N505000, E002000")).Position);
        }

        [Fact]
        public void MismatchedOrOpenTextGivesWarningsNotGeometry()
        {
            ScrapingParameters p = new ScrapingParameters();
            // A closed polygon with no vertical limits gives no geometry, only a warning.
            Assert.Empty(GeometryScraping.GetGeometriesFromText("505000N 0020000W - 510000N 0020000W - 510000N 0010000W - 505000N 0020000W", null, p));
            Assert.Equal("Vertical limit count differs from polygon count.", p.Warnings);

            // A NOTAM's area "WITHIN" points may be left open; otherwise it must be closed.
            string notam = "AIRSPACE WITHIN 505000N 0020000W - 510000N 0020000W - 510000N 0010000W";
            string warnings;
            Geometry[] geometries = GeometryScraping.GetNotamGeometriesFromText(notam, ScrapingUtilities.FindCleanCoordinateMatches(notam), null, false, out warnings);
            PolygonGeometry polygon = Assert.IsType<PolygonGeometry>(Assert.Single(geometries));
            // Three points are closed by repeating the first, giving 4.
            Assert.Equal(4, polygon.Points.Length);

            notam = notam.Replace("WITHIN", "INSIDE");
            Assert.Null(GeometryScraping.GetNotamGeometriesFromText(notam, ScrapingUtilities.FindCleanCoordinateMatches(notam), null, false, out warnings));
            Assert.Equal("Polygon was not closed.", warnings);
        }
    }
}
