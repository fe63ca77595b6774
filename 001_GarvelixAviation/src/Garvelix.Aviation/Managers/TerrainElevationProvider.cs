using Garvelix.Mapping;
using System;
using System.IO;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Provides terrain elevations from the ESRI ASCII grid files (*.asc, elevations in metres) in the charts and
    /// terrain folder, and tells when files there are added, changed or removed. Elevations are returned in feet,
    /// NaN where there is no terrain data.
    /// </summary>
    public class TerrainElevationProvider : IDisposable
    {
        private const string SEARCHPATTERN = "*.asc";

        /// <summary>
        /// The distance, in nautical miles, around a position searched by <see cref="GetMaximumElevationFeet"/>:
        /// half the 2 NM spacing at which routes are sampled, so that samples along a route cover all of it.
        /// </summary>
        private const double MAXIMUMELEVATIONRADIUSNM = 1.0;

        private readonly TerrainElevationDataSet srtm30;
        private FileSystemWatcher watcher;

        /// <summary>
        /// Occurs when terrain files are added to, changed in or removed from the folder.
        /// </summary>
        public event EventHandler TerrainDataAvailabilityChanged;

        /// <summary>
        /// Creates a provider reading the terrain grids in the given folder.
        /// </summary>
        public TerrainElevationProvider(string chartsTerrainPath)
        {
            srtm30 = new TerrainElevationDataSet(chartsTerrainPath, SEARCHPATTERN);
            // The folder is watched only if it exists now. Data is still read lazily from a folder
            // created later, but its changes raise no event.
            if (FileSystem.DirectoryExists(chartsTerrainPath))
            {
                watcher = new FileSystemWatcher(chartsTerrainPath, SEARCHPATTERN);
                watcher.Created += OnTerrainFilesChanged;
                watcher.Changed += OnTerrainFilesChanged;
                watcher.Deleted += OnTerrainFilesChanged;
                // A rename can add or remove a file matching *.asc, so it is handled like the
                // other changes.
                watcher.Renamed += OnTerrainFilesChanged;
                watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Gets the terrain data set read from the folder (SRTM30 and similar grids).
        /// </summary>
        public TerrainElevationDataSet Srtm30
        {
            get { return srtm30; }
        }

        /// <summary>
        /// Gets the terrain elevation at a position in feet, interpolated between grid cells, or NaN if there is no data.
        /// </summary>
        public float GetPreciseElevationFeet(EarthPosition position)
        {
            return srtm30.GetElevationFeet(position);
        }

        /// <summary>
        /// Gets the highest terrain elevation in feet within 1 NM of a position, or NaN if there is no data.
        /// </summary>
        public float GetMaximumElevationFeet(EarthPosition position)
        {
            return srtm30.GetMaximumElevationFeet(new SphereRegion(position, MAXIMUMELEVATIONRADIUSNM));
        }

        /// <summary>
        /// Rounds an elevation taken from terrain data to the nearest 10 feet, a precision the data does not exceed.
        /// </summary>
        public static float SimplifyElevation(float elevationFeet)
        {
            // Math.Round rounds halves to even: 1234.5 gives 1230, 1235 gives 1240 and 1225 gives
            // 1220. NaN stays NaN.
            return (float)Math.Round(elevationFeet / 10) * 10;
        }

        private void OnTerrainFilesChanged(object sender, FileSystemEventArgs e)
        {
            // The reset happens before the event, so handlers that read elevations see the changed
            // files.
            srtm30.Reset();
            // The handler is copied to a local so that unsubscribing between the null check and
            // the call cannot cause a null call. FileSystemWatcher raises this on a thread pool
            // thread.
            EventHandler handler = TerrainDataAvailabilityChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops watching the terrain folder.
        /// </summary>
        public void Dispose()
        {
            // Disposing a second time does nothing.
            if (watcher != null)
            {
                watcher.Dispose();
                watcher = null;
            }
        }
    }
}
