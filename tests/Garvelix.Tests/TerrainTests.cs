using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
    /// <summary>
    /// D6 terrain elevations and grid minimum elevation figures, D7 magnetic declination.
    /// </summary>
    public class TerrainTests : IDisposable
    {
        private const float FeetPerMetre = 1 / 0.3048f;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "gx-terrain-" + Guid.NewGuid().ToString("N"));
        private DataManager dataManager;

        public TerrainTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            ((IDisposable)dataManager)?.Dispose();
            Directory.Delete(folder, true);
        }

        private DataManager Create(string packagedResourcesPath)
        {
            dataManager = new DataManager(new NoHost(), packagedResourcesPath, folder, folder);
            return dataManager;
        }

        [Fact]
        public void DeclinationFromTheShippedModelMatchesTheWmmCheckFigures()
        {
            MagneticDeclination model = Create(FindResources()).MagneticDeclination;
            var date = new DateTime(2020, 1, 1);

            Assert.Equal(-1.28, model.CalculateDeclination(date, 80, 0, 0, out MagneticDeclinationWarning warning), 2);
            Assert.Equal(MagneticDeclinationWarning.None, warning);
            Assert.Equal(0.16, model.CalculateDeclination(date, 0, 120, 0, out warning), 2);
            Assert.Equal(69.36, model.CalculateDeclination(date, -80, -120, 0, out warning), 2);
            model.CalculateDeclination(date, 86, 140, 0, out warning);
            Assert.Equal(MagneticDeclinationWarning.VeryWeakForce, warning);
        }

        [Fact]
        public void WithoutTheModelFileDeclinationIsNaN()
        {
            MagneticDeclination model = Create(folder).MagneticDeclination;

            Assert.True(float.IsNaN(model.CalculateDeclination(DateTime.UtcNow, 51, 0, 0, out MagneticDeclinationWarning warning)));
            Assert.Equal(MagneticDeclinationWarning.None, warning);
        }

        [Fact]
        public void TerrainGridGivesElevationsAndTheGridMef()
        {
            // 4 x 2 cells of 0.25 degrees from 0E 50N; the last cell of the northern row has no data
            WriteGrid("a.asc", "xllcorner 0\nyllcorner 50\ncellsize 0.25\nNODATA_value -9999", "100 200 300 -9999", "50 1000 60 70");
            DataManager data = Create(folder);
            TerrainElevationProvider terrain = data.TerrainElevation;

            Assert.Equal(1000 * FeetPerMetre, terrain.GetPreciseElevationFeet(new EarthPosition(0.375, 50.125)), 2);
            Assert.Equal(530 * FeetPerMetre, terrain.GetPreciseElevationFeet(new EarthPosition(0.5, 50.125)), 2);
            Assert.True(float.IsNaN(terrain.GetPreciseElevationFeet(new EarthPosition(0.875, 50.375))));
            Assert.True(float.IsNaN(terrain.GetPreciseElevationFeet(new EarthPosition(5, 50))));
            Assert.Equal(300 * FeetPerMetre, terrain.Srtm30.GetMaximumElevationFeet(SphereRegion.FromSpan(0, 1, 50.3, 50.5)), 2);
            Assert.Equal(1000 * FeetPerMetre, terrain.GetMaximumElevationFeet(new EarthPosition(0.51, 50.125)), 2);

            var aerodrome = new Aerodrome("Testfield", new EarthPosition(0.375, 50.125), null, "XTST") { Elevation = float.NaN };
            Assert.Equal(3280, aerodrome.GetElevation(terrain));

            data.SpotElevationManager.AddPackage(new EntityPackage<SpotElevation>(new[] { new SpotElevation(new EarthPosition(10.5, 50.2), "Peak", 5000, SpotElevationType.Surveyed) }), false);
            Assert.Equal(1000 * FeetPerMetre + 300, data.MefService.GetMaximumObstruction(0, 50), 2);
            Assert.Equal(5300, data.MefService.GetMaximumObstruction(10, 50));
            Assert.True(float.IsNaN(data.MefService.GetMaximumObstruction(20, 50)));

            data.ObstructionManager.AddPackage(new EntityPackage<Obstruction>(new[] { new Obstruction("MAST", new EarthPosition(10.5, 50.3), (ObstructionType)1, 1, ObstructionLit.Yes, 5600, 900) }), false);
            Assert.Equal(5600, data.MefService.GetMaximumObstruction(10, 50));
        }

        [Fact]
        public void NewTerrainFileRaisesAvailabilityChangedAndUpdatesTheGridMef()
        {
            DataManager data = Create(folder);
            Assert.True(float.IsNaN(data.MefService.GetMaximumObstruction(0, 50)));
            var changed = new ManualResetEventSlim();
            data.TerrainElevation.TerrainDataAvailabilityChanged += delegate { changed.Set(); };

            WriteGrid("b.asc", "xllcenter 0.5\nyllcenter 50.25\ncellsize 1", "2000");

            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(2000 * FeetPerMetre + 300, data.MefService.GetMaximumObstruction(0, 50), 2);
        }

        private void WriteGrid(string name, string header, params string[] rows)
        {
            File.WriteAllText(Path.Combine(folder, name),
                "ncols " + rows[0].Split(' ').Length + "\nnrows " + rows.Length + "\n" + header + "\n" + string.Join("\n", rows) + "\n");
        }

        private static string FindResources([CallerFilePath] string sourceFile = null)
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
                for (var directory = new DirectoryInfo(start); directory != null; directory = directory.Parent)
                    if (File.Exists(Path.Combine(directory.FullName, "resources", "WMM2020.COF")))
                        return Path.Combine(directory.FullName, "resources");
            throw new DirectoryNotFoundException("resources/WMM2020.COF");
        }

        private sealed class NoHost : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) => operation();
        }
    }
}
