/*
 * Drives the DataManager against real chart and custom folders under a temporary root made for
 * each test. The chart files are built in memory from the aviation loaders' own serialisers.
 * Finished loading work reaches the test through IDataManagerHost. TestHost queues that work and
 * runs it on the test thread inside RunUntil. So each test triggers a load, pumps the host until a
 * completion event or counter is reached, and then checks the waypoint, obstruction, airspace and
 * map managers. Dispose releases every manager made by Create before removing the temporary tree.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
    /// <summary>
    /// D1, D2, D8: chart files and custom data loaded by the DataManager.
    /// </summary>
    public class DataManagerTests : IDisposable
    {
        /// <summary>
        /// A single radio-aid row with identifier MID. Written under a name ending radioaids.csv in
        /// the custom folder, it is expected to load as a RadioAid.
        /// </summary>
        private const string RadioAidCsv = "Midhurst,MID,114.000,,N510314.00 W0004500.00,VOR/DME,2.00W,\n";
        private static readonly EarthPosition Field = new EarthPosition(-0.5, 51.0);
        /// <summary>
        /// A fresh GUID-named root for each test instance keeps runs from seeing each other's
        /// charts or custom files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "gx-datamanager-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> managers = new List<IDisposable>();

        public DataManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "charts"));
            Directory.CreateDirectory(Path.Combine(root, "custom"));
        }

        public void Dispose()
        {
            managers.ForEach(m => m.Dispose());
            Directory.Delete(root, true);
        }

        private string Charts => Path.Combine(root, "charts");
        private string Custom => Path.Combine(root, "custom");

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InitialLoadPutsChartAndCustomEntitiesInTheManagers(bool withChart)
        {
            // Each chart entry is named with the chart's prefix and the kind of data it holds. Its
            // bytes come from the matching serialiser helper below.
            if (withChart)
                WriteChart(Path.Combine(Charts, "south.gxchart"),
                    ("south.airfields.bin", Airfields(new Aerodrome("Testfield", Field, null, "XTST"))),
                    ("south.obstructions.csv", Obstructions(new Obstruction("MAST", Field, (ObstructionType)1, 1, ObstructionLit.Yes, 1200, 900))),
                    ("south.airspace", Airspace()));
            // Only the first 30 bytes are kept: 4 for the magic, 4 for the count, 20 for the
            // length-prefixed name south.airfields.bin, and 2 of its 8-byte length. The directory
            // therefore breaks off mid-entry, yet the load must still finish and bring in the
            // intact chart.
            if (withChart)
                File.WriteAllBytes(Path.Combine(Charts, "truncated.gxchart"), File.ReadAllBytes(Path.Combine(Charts, "south.gxchart")).Take(30).ToArray());
            File.WriteAllText(Path.Combine(Custom, "mine.radioaids.csv"), RadioAidCsv);

            var (dataManager, host) = Create();
            int chartsChanged = 0;
            dataManager.ChartsChanged += delegate { chartsChanged++; };
            LoadInitially(dataManager, host);

            // ChartsChanged fires once for the initial load, whether or not any chart file exists.
            Assert.Equal(1, chartsChanged);
            Assert.IsType<RadioAid>(Assert.Single(dataManager.WaypointManager.SearchByIdentifier("MID")));
            if (withChart)
            {
                Assert.Equal("Testfield", Assert.Single(dataManager.WaypointManager.SearchByIdentifier("XTST")).Name);
                // 1200 is the obstruction's altitude argument; the 900 after it is its height, as
                // the loader tests check field by field.
                Assert.Equal(1200, Assert.Single(dataManager.ObstructionManager).Altitude);
                Assert.Single(dataManager.AirspaceManager.FindAirspacesByIdentifier("EGD999"));
            }
        }

        [Fact]
        public void AerodromeDetailsAreReadFromTheChartFileOnFirstAccess()
        {
            var aerodrome = new Aerodrome("Testfield", Field, null, "XTST")
            {
                Url = "https://testfield.example", Telephone = "+44 1234 567890", OpeningHours = "0800-1800",
                MappedEntities = new Entity[] { new AirfieldWindsock(Field) }
            };
            // the aerodromes come second, so their content does not start right after the directory
            WriteChart(Path.Combine(Charts, "field.gxchart"),
                ("field.obstructions.csv", Obstructions(new Obstruction("MAST", Field, (ObstructionType)1, 1, ObstructionLit.No, 500, 200))),
                ("field.airfields.bin", Airfields(aerodrome)));

            var (dataManager, host) = Create();
            LoadInitially(dataManager, host);

            // These details are read from field.gxchart when first accessed, so the chart file
            // must still be in place at this point.
            var loaded = Assert.Single(dataManager.WaypointManager.AerodromeManager);
            Assert.Equal("https://testfield.example", loaded.Url);
            Assert.Equal("+44 1234 567890", loaded.Telephone);
            Assert.Equal("0800-1800", loaded.OpeningHours);
            Assert.IsType<AirfieldWindsock>(Assert.Single(loaded.MappedEntities));
        }

        [Fact]
        public void RemovedChartAndCustomFilesAreUnloaded()
        {
            string first = Path.Combine(Charts, "first.gxchart");
            WriteChart(first, ("first.obstructions.csv", Obstructions(new Obstruction("MAST", Field, (ObstructionType)1, 1, ObstructionLit.Yes, 1200, 900))));
            WriteChart(Path.Combine(Charts, "second.gxchart"), ("second.airspace", Airspace()));
            string custom = Path.Combine(Custom, "mine.radioaids.csv");
            File.WriteAllText(custom, RadioAidCsv);
            File.WriteAllText(Path.Combine(Custom, "mine.airspace"), "TYPE=CTR\nCLASS=D\nTITLE=GATWICK CTR\nRADIO=Gatwick Director 126.825\nBASE=SFC\nTOPS=2500\nCIRCLE RADIUS=5 CENTRE=N510900.00 W0001125.00\n");

            var (dataManager, host) = Create();
            int chartsChanged = 0, mapChanged = 0;
            dataManager.ChartsChanged += delegate { chartsChanged++; };
            dataManager.MapData.MappedEntitiesChanged += delegate { mapChanged++; };
            LoadInitially(dataManager, host);
            Assert.Single(dataManager.ObstructionManager);
            // MappedEntitiesChanged is raised once for the whole initial load, not once per chart
            // or custom file.
            Assert.Equal(1, mapChanged);

            File.Delete(first);
            // A deleted chart only drops out after NotifyChartFilesChanged. Its reload comes back
            // through the host queue, so the test pumps until ChartsChanged has fired a second
            // time.
            dataManager.NotifyChartFilesChanged();
            host.RunUntil(() => chartsChanged == 2);
            Assert.Empty(dataManager.ObstructionManager);
            // The airspace from the second chart survives the reload that removed the first chart.
            Assert.Single(dataManager.AirspaceManager.FindAirspacesByIdentifier("EGD999"));

            File.Delete(custom);
            // The custom reload is complete when NotifyCustomDataChanged returns, since the
            // assertions follow without pumping the host. It raises ChartsChanged and
            // MappedEntitiesChanged once more each.
            dataManager.NotifyCustomDataChanged();
            Assert.Empty(dataManager.WaypointManager.RadioAidManager);
            Assert.Equal(3, chartsChanged);
            Assert.Equal(3, mapChanged);
            // The custom Gatwick CTR remains. Its RADIO line yields a station whose callsign is
            // the text before the frequency 126.825.
            var station = Assert.Single(dataManager.AirspaceManager.First(a => a.Name == "GATWICK CTR").RadioStations);
            Assert.Equal("Gatwick Director", station.Callsign);
        }

        private (DataManager, TestHost) Create()
        {
            var host = new TestHost();
            var dataManager = new DataManager(host, root, Charts, Custom);
            // Every manager is kept so that Dispose can release it at the end of the test.
            managers.Add(dataManager);
            return (dataManager, host);
        }

        private static void LoadInitially(DataManager dataManager, TestHost host)
        {
            var loaded = new ManualResetEventSlim();
            // The handler is attached before the load starts, so the completion signal cannot be
            // missed. RunUntil also drains the queue, so work queued alongside the signal runs
            // before the checks.
            dataManager.PostBackgroundLoad += delegate { loaded.Set(); };
            dataManager.PerformInitialChartLoad();
            host.RunUntil(() => loaded.IsSet);
        }

        /// <summary>
        /// Writes a chart file: "GXCH", the file count, each file's name and length, then the contents.
        /// </summary>
        private static void WriteChart(string path, params (string Name, byte[] Content)[] files)
        {
            // With UTF-8, BinaryWriter writes each name as a 7-bit encoded length followed by its
            // bytes.
            using (var writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                writer.Write(Encoding.ASCII.GetBytes("GXCH"));
                writer.Write(files.Length);
                foreach (var file in files)
                {
                    writer.Write(file.Name);
                    // Each length is an 8-byte long, so an entry's content starts after the whole
                    // directory plus the lengths of the entries before it.
                    writer.Write((long)file.Content.Length);
                }
                // Contents follow in the directory's order with nothing between them.
                foreach (var file in files)
                    writer.Write(file.Content);
            }
        }

        private static byte[] Airfields(Aerodrome aerodrome)
        {
            var stream = new MemoryStream();
            AerodromeLoader.SaveAirfieldsToBinary(stream, new[] { aerodrome });
            return stream.ToArray();
        }

        private static byte[] Obstructions(Obstruction obstruction)
        {
            var stream = new MemoryStream();
            // Disposing the StreamWriter flushes the text into the MemoryStream, and ToArray still
            // works after the stream is closed.
            using (var writer = new StreamWriter(stream))
                ObstructionLoader.SaveObstructions(writer, new[] { obstruction });
            return stream.ToArray();
        }

        private static byte[] Airspace()
        {
            // A circular danger area of radius 2 around Field, from sea level to 5000 ft, carrying
            // the EGD999 identifier the tests look up.
            var airspace = new AirspaceEntity(AirspaceType.DangerArea, AirspaceClassification.G, AirspaceActive.EveryDay,
                AirspaceApplicability.Unspecified, "TEST DANGER AREA", "EGD999", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(Field, 2), new VerticalGeometry(VerticalPosition.SeaLevel, VerticalPosition.Altitude(5000)));
            var stream = new MemoryStream();
            AirspaceLoader.SaveAirspace(stream, new[] { airspace });
            return stream.ToArray();
        }

        /// <summary>
        /// A host whose queued operations run on the test thread while it waits.
        /// </summary>
        internal sealed class TestHost : IDataManagerHost
        {
            /// <summary>
            /// Operations the data manager queues from any thread wait here until RunUntil takes
            /// them on the test thread.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public void EnqueueOperation(Action operation) => queue.Add(operation);

            public void RunUntil(Func<bool> done)
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                // The loop keeps going while the condition is unmet or work is still queued, so
                // operations queued alongside the completion signal also run.
                while (!done() || queue.Count != 0)
                {
                    // The 30-second deadline turns a stalled load into a failed assertion instead
                    // of a hung test.
                    Assert.True(DateTime.UtcNow < deadline, "the data manager did not finish loading");
                    // The 50 ms wait lets the condition be rechecked even when nothing arrives.
                    if (queue.TryTake(out var operation, 50))
                        operation();
                }
            }
        }
    }
}
