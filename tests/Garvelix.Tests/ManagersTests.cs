/*
 * Tests the aviation managers, filled either from loader output or from hand-built entity
 * packages. A WaypointManager built on one MapDataManager holds reporting points, radio aids,
 * towns and aerodromes, and is queried by name, identifier and position. An AirspaceManager is
 * searched by reference and fills each airspace's radio stations from an AerodromeManager.
 * NotamMappingOptions has its change event counted. Loaders read their input from the in-memory
 * streams that Text builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Tests
{
    /// <summary>
    /// D4, D5: waypoints and airspace found through the managers the loaders fill; buffered options.
    /// </summary>
    public class ManagersTests
    {
        private static readonly EarthPosition Shoreham = new EarthPosition(-0.2972, 50.8356);

        [Fact]
        public void WaypointsFromLoadedFilesAreSearchedAndResolved()
        {
            var waypoints = new WaypointManager(new MapDataManager());
            waypoints.VisualReportingPointManager.AddPackage(VisualReportingPointLoader.LoadReportingPointsFromCsv(Text(
                "N505000.00 W0001000.00,Brighton Marina,BMAR,VisualReportingPoint,\"EGKA,EGKK\"\n" +
                "N505300.00 W0003000.00,Lancing College,LANC,Mandatory\n")), false);
            waypoints.RadioAidManager.AddPackage(RadioAidLoader.LoadRadioAids(Text("Seaford,SFD,117.000,,N504538.00 E0000718.00,VOR/DME,2.00W,\n"), null), false);
            var village = new Town("Upper Beeding", new EarthPosition(-0.30, 50.88), TownImportance.VillageHamlet);
            waypoints.TownManager.AddPackage(new EntityPackage<Town>(new[] { village, new Town("Brighton", new EarthPosition(-0.14, 50.82), TownImportance.ShowBelow500k) }), false);
            waypoints.AerodromeManager.AddPackage(new EntityPackage<Aerodrome>(new[] { new Aerodrome("Shoreham", Shoreham, IcaoEntity.GetIcaoEntity("EGKA"), string.Empty) }), false);

            // The expected order puts "Brighton Marina" before "Brighton", so results are not
            // sorted by name. EarthPosition.Unknown is passed where a reference position would go.
            Assert.Equal(new[] { "Brighton Marina", "Brighton" }, waypoints.Search("Brighton", EarthPosition.Unknown, new CancellationToken()).Select(w => w.Name));
            var lancing = (VisualReportingPoint)Assert.Single(waypoints.SearchByIdentifier("LANC"));
            Assert.Equal((ReportingPointType.VisualReportingPoint, WaypointFlags.Mandatory), (lancing.Type, lancing.Flags));
            // The quoted "EGKA,EGKK" field becomes two associated entities, in file order.
            Assert.Equal(new[] { "EGKA", "EGKK" }, ((VisualReportingPoint)waypoints.SearchByIdentifier("BMAR").Single()).GetAssociatedEntities());
            Assert.Equal("SFD", Assert.Single(waypoints.SearchByIdentifier("SFD")).Identifier);
            Assert.Equal("Shoreham", waypoints.GetPositionName(Shoreham));
            // 14/3600 of a degree of latitude is 14 arc seconds, about 0.23 NM north of the
            // aerodrome, and the close-waypoint search still resolves to Shoreham.
            Assert.Equal("Shoreham", waypoints.ResolveOrFindCloseWaypoint(new EarthPosition(Shoreham.LongitudeInDegrees, Shoreham.LatitudeInDegrees + 14 / 3600.0)).Name);
            Assert.Equal("Shoreham", waypoints.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity("EGKA")).Name);
            // EGKK appears only as a reporting point's association and was never added as an
            // aerodrome, so FindByIcao returns null.
            Assert.Null(waypoints.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity("EGKK")));
            Assert.Equal("Brighton", Assert.Single(waypoints.TownManager.GetTownsForVirtualRadar()).Name);
        }

        [Fact]
        public void AirspaceIsFoundByIdentifierIgnoringSpacesAndCase()
        {
            var airspace = new AirspaceManager(new MapDataManager());
            // The second airspace starts at its TITLE line and has no TYPE or CLASS lines of its
            // own. Its REF EGD045 also begins with "EGD04".
            airspace.AddPackage(AirspaceLoader.LoadData(Text(
                "TYPE=DANGER\nCLASS=G\nTITLE=Lydd Ranges\nREF=EG D044\nBASE=SFC\nTOPS=3200\n" +
                "POINT=N505500.00 E0005000.00\nPOINT=N505500.00 E0010000.00\nPOINT=N505000.00 E0010000.00\n" +
                "TITLE=Other\nREF=EGD045\nBASE=SFC\nTOPS=2000\nCIRCLE RADIUS=2 CENTRE=N505000.00 E0005000.00\n")), false);

            // "egd044" matches "EG D044", so the lookup ignores both spaces and case.
            var found = Assert.Single(airspace.FindAirspacesByIdentifier("egd044"));
            Assert.Equal(("Lydd Ranges", AirspaceClassification.G), (found.Name, found.Classification));
            // "EGD04" is a prefix of both references yet finds nothing, so matching is on the
            // whole identifier.
            Assert.Empty(airspace.FindAirspacesByIdentifier("EGD04"));
        }

        [Fact]
        public void RadioContactsNamingAnAerodromeServiceAreLookedUp()
        {
            var mapData = new MapDataManager();
            var aerodromes = new AerodromeManager(mapData);
            var lydd = new Aerodrome("Lydd", new EarthPosition(0.939, 50.956), IcaoEntity.GetIcaoEntity("EGMD"), string.Empty)
            {
                Frequencies = new[] { new RadioStation("APP", "Lydd Approach", 120.705m, double.NaN, string.Empty), new RadioStation("TWR", "Lydd Tower", 128.455m, double.NaN, string.Empty) }
            };
            aerodromes.AddPackage(new EntityPackage<Aerodrome>(new[] { lydd }), false);
            var area = new CircleGeometry(new EarthPosition(0.9, 50.9), 5);
            var vertical = new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Altitude(3000));
            // Builds an ATZ that differs from the others only in its radio text.
            AirspaceEntity Zone(string radio) => new AirspaceEntity(AirspaceType.Atz, AirspaceClassification.G, AirspaceActive.EveryDay,
                AirspaceApplicability.Unspecified, "Zone", string.Empty, string.Empty, radio, string.Empty, string.Empty, area, vertical);
            // "EGMD:APP" names an aerodrome by ICAO code and a service by its frequency type.
            var lookup = Zone("EGMD:APP");
            var plain = Zone("London Information 124.600");
            var unknown = Zone("EGXX:APP");
            var airspace = new AirspaceManager(mapData);
            airspace.AddPackage(new EntityPackage<AirspaceEntity>(new[] { lookup, plain, unknown }), false);

            // Both managers must already hold their packages when this runs, since it reads the
            // airspace radio text and looks up aerodromes.
            airspace.PopulateRadioServices(aerodromes);

            Assert.Equal("Lydd Approach", Assert.Single(lookup.RadioStations).Callsign);
            // Text that is not a lookup is split into callsign and frequency.
            Assert.Equal(("London Information", 124.600m), (plain.RadioStations[0].Callsign, plain.RadioStations[0].Frequency));
            // EGXX matches no aerodrome, so the airspace gets no station rather than an error.
            Assert.Empty(unknown.RadioStations);
            // Text with a colon followed by a callsign and frequency is not treated as a lookup.
            Assert.False(AirspaceManager.IsRadioStationLookup("EGMD: Lydd Approach 120.705", out _, out _));
        }

        [Fact]
        public void OptionsChangedIsRaisedOncePerBatchAndAtOnceOutsideOne()
        {
            var options = new NotamMappingOptions();
            int raised = 0;
            options.OptionsChanged += delegate { raised++; };

            // SetSpecificDates changes several values but raises OptionsChanged only once.
            options.SetSpecificDates(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2), true);
            Assert.Equal(1, raised);
            // Setting a single property outside a batch raises the event straight away.
            options.MaximumRadius = 25;
            Assert.Equal(2, raised);
            // Repeating the values already held raises nothing.
            options.SetSpecificDates(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2), true);
            Assert.Equal(2, raised);
        }

        /// <summary>
        /// Wraps text as UTF-8 bytes in a MemoryStream for the loaders, which read streams.
        /// </summary>
        private static Stream Text(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }
    }
}
