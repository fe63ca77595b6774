/*
 * Reads aviation data back through the loaders. This covers binary obstructions with their
 * connections and point geography written by their own writers, and hand-built binary towns,
 * reporting points and airways that each begin with an int key the loader checks. It also covers
 * text airspace, airway and reporting-point files, including malformed ones. Further tests read a
 * geoid height grid, check ChartLoadingEnvironment's float reading against its byte-array cache,
 * and record and forget deleted files through DeletedFileManager. Text and Binary wrap test data
 * in MemoryStreams positioned at their start. Tests needing real files use a GUID-named temporary
 * folder that Dispose removes.
 */
using System;
using System.Collections.Generic;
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
    /// D3, D9, D10, D11: data files read and written through their loaders, geoid heights, deleted files, airways.
    /// </summary>
    public class LoadersTests : IDisposable
    {
        /// <summary>
        /// Given longitude first: 1.25 W, 51.5 N.
        /// </summary>
        private static readonly EarthPosition Mast = new EarthPosition(-1.25, 51.5);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "gx-loaders-" + Guid.NewGuid().ToString("N"));

        public LoadersTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BinaryObstructionsAndPointGeographyReadBackWhereTheyWereWritten()
        {
            // After the type come the count, lit state, altitude and height, matched field by
            // field in the assertion below.
            var cable = new Obstruction("CABLE", new EarthPosition(-1.3, 51.5), (ObstructionType)2, 1, ObstructionLit.Unknown, 400, ushort.MaxValue);
            // The mast is linked to the cable, so writing both must keep the link.
            var mast = new Obstruction("MAST", Mast, (ObstructionType)1, 2, ObstructionLit.Yes, 1200, 900) { ConnectedTo = cable };
            string path = Path.Combine(folder, "test.binaryobstructions");
            using (var stream = File.Create(path))
                ObstructionLoader.WriteBinaryObstructions(new List<Obstruction> { mast, cable }, stream);

            var obstructions = new ObstructionManager(new MapDataManager());
            using (var stream = File.OpenRead(path))
                obstructions.AddPackage(ObstructionLoader.LoadBinaryObstructions(stream), false);

            // The cable lies 0.05° of longitude west, about 1.9 nm at this latitude. That is
            // outside the search radius of 1, so only the mast is found.
            var found = Assert.Single(obstructions.FindWithin(Mast, 1));
            Assert.Equal(("MAST", 2, ObstructionLit.Yes, 1200, (ushort)900), (found.Name, found.Count, found.Lit, found.Altitude, found.Height));
            // After reading, ConnectedTo resolves back to an obstruction at the cable's position.
            Assert.Equal(new EarthPosition(-1.3, 51.5), found.ConnectedTo.Position);

            var points = new MemoryStream();
            PointGeographyLoader.WriteBinaryGeography(points, new PointGeography[] { new PointOfInterest(Mast, PoiType.Castle, "Keep") });
            // Writing leaves the stream at its end, so it is rewound before reading.
            points.Position = 0;
            var poi = (PointOfInterest)Assert.Single(PointGeographyLoader.ReadBinaryGeography("test.points.skg", points, SphereRegion.Empty, new ChartLoadingEnvironment()).Entities);
            Assert.Equal((Mast, PoiType.Castle, "Keep"), (poi.Position, poi.Type, poi.Name));
        }

        [Fact]
        public void TownReportingPointAndAirwayBinaryFilesAreRead()
        {
            var environment = new ChartLoadingEnvironment();
            // After the key, the town body is a count, then for each town its longitude and
            // latitude as doubles, its name, and its importance as a byte.
            var town = Assert.Single(TownLoader.LoadTowns(Binary(-381474512, w =>
            {
                w.Write(1);
                w.Write(-0.14); w.Write(50.82);
                w.Write("Brighton"); w.Write((byte)TownImportance.ShowBelow500k);
            }), environment).Entities);
            Assert.Equal(("Brighton", new EarthPosition(-0.14, 50.82), TownImportance.ShowBelow500k), (town.Name, town.Position, town.Importance));

            var vrp = Assert.Single(VisualReportingPointLoader.LoadVrpsFromBinary(Binary(-381474513, w =>
            {
                w.Write(1);
                w.Write(-0.29); w.Write(50.83);
                w.Write("Shoreham Cement Works"); w.Write("CEM");
                // The low byte holds the reporting point type and the flags are shifted up eight
                // bits. The raw identifier of the associated entity follows.
                w.Write((int)ReportingPointType.VisualReportingPoint + ((int)WaypointFlags.Mandatory << 8)); w.Write("EGKA");
            }), environment).Entities);
            Assert.Equal(("CEM", ReportingPointType.VisualReportingPoint, WaypointFlags.Mandatory, "EGKA"), (vrp.Identifier, vrp.Type, vrp.Flags, vrp.AssociatedEntityRaw));
            Assert.Equal(new EarthPosition(-0.29, 50.83), vrp.Position);

            var airway = Assert.Single(AirwayLoader.LoadBinaryAirwaysNew(Binary(-381474511, w =>
            {
                w.Write(1);
                // Identifier, creator note and point count come first. Each point then has its
                // position, minimum and maximum level as shorts, and packed section data.
                w.Write("UL9"); w.Write("from the AIP"); w.Write(2);
                w.Write(-1.0); w.Write(51.0); w.Write(VerticalPosition.FlightLevel(100).ToShort()); w.Write(VerticalPosition.FlightLevel(245).ToShort());
                w.Write(AirwayRawSegment.PackData(float.NaN, float.NaN, AirwayType.AtsRoute, AirwayDirection.Backwards));
                // The final point only ends the section. Its levels are 65535 and its data 0, and
                // only its position is checked, as the finish of the single section.
                w.Write(-1.0); w.Write(52.0); w.Write((ushort)65535); w.Write((ushort)65535); w.Write(0);
            })).Entities);
            var section = Assert.Single(airway.Sections);
            Assert.Equal(("UL9", "from the AIP", AirwayType.AtsRoute, AirwayDirection.Backwards), (airway.Identifier, airway.CreatorNote, section.Type, section.Direction));
            Assert.Equal((VerticalPosition.FlightLevel(100), VerticalPosition.FlightLevel(245)), (section.MinimumLevel, section.MaximumLevel));
            Assert.Equal(new EarthPosition(-1, 52), section.FinishPosition);
        }

        [Fact]
        public void TextAirspaceOfAnUnknownTypeIsSkippedUpToTheNextType()
        {
            // BALLOON is not a known type, so Ashford and the untyped Tenterden and Rye blocks
            // after it are all skipped until TYPE=ATZ.
            var airspaces = AirspaceLoader.LoadData(Text(
                "TYPE=DANGER\nTITLE=Lydd Ranges\nBASE=SFC\nTOPS=3200\nCIRCLE RADIUS=2 CENTRE=N505000.00 E0005000.00\n" +
                "TYPE=BALLOON\nTITLE=Ashford\nBASE=SFC\nTOPS=2000\nCIRCLE RADIUS=2 CENTRE=N510800.00 E0005200.00\n" +
                "TITLE=Tenterden\nBASE=SFC\nTOPS=2000\nCIRCLE RADIUS=2 CENTRE=N510400.00 E0004100.00\n" +
                "TITLE=Rye\nBASE=SFC\nTOPS=2000\nCIRCLE RADIUS=2 CENTRE=N505700.00 E0004400.00\n" +
                "TYPE=ATZ\nTITLE=Shoreham\nBASE=SFC\nTOPS=2000\nCIRCLE RADIUS=2 CENTRE=N505000.00 W0001800.00\n")).Entities;

            Assert.Equal(new[] { ("Lydd Ranges", AirspaceType.DangerArea), ("Shoreham", AirspaceType.Atz) }, airspaces.Select(a => (a.Name, a.Type)));
        }

        [Fact]
        public void SkgGeographyAndFloatsAreReadBackAsWritten()
        {
            var environment = new ChartLoadingEnvironment();
            var skg = new MemoryStream();
            // An empty geography written and read back gives no entities.
            SkgLoader.WriteGeography(skg, new GeographyEntity[0]);
            skg.Position = 0;
            Assert.Empty(SkgLoader.LoadGeography("WORLD.SKG", skg, environment).Entities);

            var bytes = new byte[8];
            BitConverter.GetBytes(1.5f).CopyTo(bytes, 0);
            BitConverter.GetBytes(2.5f).CopyTo(bytes, 4);
            // Two floats of four bytes each are read from the eight bytes written.
            ReadOnlySpan<float> floats = environment.ReadFloatsFromStream(new MemoryStream(bytes), 2);
            // A buffer rented from the environment's cache is overwritten with 0xFF afterwards.
            // The floats already returned must not change, so they are checked after the fill.
            Array.Fill(environment.ByteArrayCache.Rent(8), (byte)0xFF);
            Assert.Equal(1.5f, floats[0]);
            Assert.Equal(2.5f, floats[1]);
            // Four bytes cannot supply two floats, so the read ends with EndOfStreamException.
            Assert.Throws<EndOfStreamException>(() => { environment.ReadFloatsFromStream(new MemoryStream(bytes, 0, 4), 2); });
        }

        [Theory]
        [InlineData("vrps.csv")]
        [InlineData("airways")]
        [InlineData("towns")]
        [InlineData("binaryroutes")]
        public void MalformedFilesAreRejected(string kind)
        {
            var environment = new ChartLoadingEnvironment();
            // A key of 12345 followed by a zero count. The town and binary-route loaders must
            // reject it by its key with NotSupportedException.
            var wrongKey = Binary(12345, w => w.Write(0));
            switch (kind)
            {
                case "vrps.csv":
                    var csv = Text("N505000.00 W0001000.00,Pier,PIER,VisualReportingPoint\nN505100.00 W0001000.00,Mill,MILL,Windmill\n");
                    // Windmill is not a reporting point type. The error message is expected to
                    // name the offending Mill row.
                    Assert.Contains("Mill", Assert.ThrowsAny<Exception>(() => VisualReportingPointLoader.LoadReportingPointsFromCsv(csv)).Message);
                    break;
                case "airways":
                    var airways = Text("L9,N510000.00 W0010000.00,Motorway,Unidirectional,FL50,FL195\nL9,N513000.00 W0010000.00\n");
                    // Motorway is not an airway type, and the message is expected to quote it.
                    Assert.Contains("Motorway", Assert.ThrowsAny<Exception>(() => AirwayLoader.LoadAirways(airways)).Message);
                    break;
                case "towns":
                    Assert.Throws<NotSupportedException>(() => TownLoader.LoadTowns(wrongKey, environment));
                    break;
                case "binaryroutes":
                    Assert.Throws<NotSupportedException>(() => AirwayLoader.LoadBinaryAirwaysNew(wrongKey));
                    break;
            }
        }

        [Fact]
        public void AirwaysAreSplitIntoSectionsWhereTheirLimitsChangeAndMapped()
        {
            var mapData = new MapDataManager();
            var airways = new AirwayManager(mapData, new AirspaceManager(mapData));
            // Each row gives an airway name and a point. A row with type, direction and limits
            // opens a segment to the next row of that airway, and L9's last row has only a
            // position. Q41's end row carries empty fields instead.
            airways.AddPackage(AirwayLoader.LoadAirways(Text(
                "L9,N510000.00 W0010000.00,AtsRoute,Unidirectional,FL50,FL195\n" +
                "L9,N513000.00 W0010000.00,AtsRoute,Forwards,FL70,FL195\n" +
                "L9,N520000.00 W0010000.00\n" +
                "Q41,N510000.00 W0020000.00,VfrRoute,Unidirectional,SFC,2000\n" +
                "Q41,N520000.00 W0020000.00,,,,\n")), false);

            var airway = Assert.Single(airways.FindAirways("L9"));
            // L9's two segments differ in lower limit and direction, so they stay separate
            // sections.
            Assert.Equal(2, airway.Sections.Count);
            var first = airway.Sections[0];
            Assert.Equal(("L9", VerticalPosition.FlightLevel(50), AirwayDirection.Unidirectional), (first.Name, first.MinimumLevel, first.Direction));
            Assert.Same(airway.Sections[1], first.GetNextSection());
            // The second section begins at N513000, 51.5° N, where the first one ends.
            Assert.Equal((new EarthPosition(-1, 51.5), new EarthPosition(-1, 52)), (airway.Sections[1].StartPosition, airway.Sections[1].FinishPosition));
            Assert.Equal(AirwayDirection.Forwards, airway.Sections[1].Direction);
            // Two L9 sections and one Q41 section give three mapped sections.
            Assert.Equal(3, mapData.MappedEntities.OfType<AirwaySection>().Count());
        }

        [Fact]
        public void GeoidHeightIsReadFromTheGridAndCorrectsEllipsoidAltitudes()
        {
            // 721 rows of 1440 big-endian heights in centimetres, from 90N and 0E in quarter degrees
            string path = Path.Combine(folder, "geoid.bin");
            var grid = new byte[721 * 1440 * 2];
            // The equator is row 360, which is 90° / 0.25 rows below the top row at 90N.
            int equator = 360 * 1440 * 2;
            grid[equator] = 0x03; grid[equator + 1] = 0xE8;              // 0N 0E: +10 m
            // Column 1439 is 359.75E, the same meridian as 0.25W.
            grid[equator + 1439 * 2] = 0xFC; grid[equator + 1439 * 2 + 1] = 0x18; // 0N 0.25W: -10 m
            File.WriteAllBytes(path, grid);

            using (var geoid = new GeoidLookupTable(path))
            {
                // Heights come back in feet: 10 m = 32.8084 ft. Longitude comes first, and (0.1,
                // 0.1) still gives the full value of the 0N 0E cell.
                Assert.Equal(32.8084f, geoid.GetGeoidHeight(0.1, 0.1), 3);
                Assert.Equal(-32.8084f, geoid.GetGeoidHeight(-0.25, 0), 3);
                // The correction subtracts the geoid height: 100 - 32.8084.
                Assert.Equal(100 - 32.8084f, geoid.CorrectEllipsoidAltitude(0, 0, 100), 3);
                // A NaN altitude stays NaN.
                Assert.True(float.IsNaN(geoid.CorrectEllipsoidAltitude(0, 0, float.NaN)));
            }
        }

        [Fact]
        public void DeletedFilesAreRecordedFilteredAndForgotten()
        {
            var deleted = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            DeletedFileManager.SetDeletedInformation(Path.Combine(folder, "trip.afnx"), deleted);
            DeletedFileManager.SetDeletedInformation(Path.Combine(folder, "plane.acft"), deleted);
            // Names are compared without case. The TRIP.afnx record replaces trip.afnx and keeps
            // the later name and time.
            DeletedFileManager.SetDeletedInformation(Path.Combine(folder, "TRIP.afnx"), deleted.AddHours(1));

            // The extension argument keeps only afnx entries, leaving out plane.acft.
            var entry = Assert.Single(DeletedFileManager.GetDeletedFiles(folder, "afnx"));
            Assert.Equal(("TRIP.afnx", deleted.AddHours(1)), (entry.Filename, entry.Deleted));

            // Removal also ignores case, so it clears the TRIP.afnx entry.
            DeletedFileManager.RemoveDeletedInformation(Path.Combine(folder, "trip.afnx"));
            // Without an extension, every recorded file in the folder is returned.
            Assert.Equal("plane.acft", Assert.Single(DeletedFileManager.GetDeletedFiles(folder)).Filename);
        }

        private static Stream Text(string text)
        {
            // UTF-8 bytes in a MemoryStream positioned at the start.
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        private static Stream Binary(int key, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would close the
            // MemoryStream handed to the loaders.
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            // The int key goes first, where the binary loaders check it.
            writer.Write(key);
            write(writer);
            writer.Flush();
            // Rewound so the loader reads from the key.
            stream.Position = 0;
            return stream;
        }
    }
}
