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

            GeometryVerticalPair pair = Assert.Single(GeometryScraping.GetGeometriesFromText(text, null, p));

            Assert.False(p.HasWarnings, p.Warnings);
            ComplexGeometry d = Assert.IsType<ComplexGeometry>(pair.Geometry);
            Assert.IsType<ComplexGeometryArcStep>(d.Steps[2]);
            Assert.True(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(-2, 50.9167), 90, 4)));
            Assert.False(d.ContainsPosition(GreatCircle.CalculatePosition(Pos(-2, 50.9167), 270, 1)));
            Assert.Equal(VerticalPosition.Surface, pair.VerticalGeometry.Bottom);
            Assert.Equal(VerticalPosition.Altitude(2000), pair.VerticalGeometry.Top);
        }

        [Fact]
        public void MismatchedOrOpenTextGivesWarningsNotGeometry()
        {
            ScrapingParameters p = new ScrapingParameters();
            Assert.Empty(GeometryScraping.GetGeometriesFromText("505000N 0020000W - 510000N 0020000W - 510000N 0010000W - 505000N 0020000W", null, p));
            Assert.Equal("Vertical limit count differs from polygon count.", p.Warnings);

            // A NOTAM's area "WITHIN" points may be left open; otherwise it must be closed.
            string notam = "AIRSPACE WITHIN 505000N 0020000W - 510000N 0020000W - 510000N 0010000W";
            string warnings;
            Geometry[] geometries = GeometryScraping.GetNotamGeometriesFromText(notam, ScrapingUtilities.FindCleanCoordinateMatches(notam), null, false, out warnings);
            PolygonGeometry polygon = Assert.IsType<PolygonGeometry>(Assert.Single(geometries));
            Assert.Equal(4, polygon.Points.Length);

            notam = notam.Replace("WITHIN", "INSIDE");
            Assert.Null(GeometryScraping.GetNotamGeometriesFromText(notam, ScrapingUtilities.FindCleanCoordinateMatches(notam), null, false, out warnings));
            Assert.Equal("Polygon was not closed.", warnings);
        }
    }
}
