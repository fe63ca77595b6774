/*
 * Computes and caches, per grid cell 1° of longitude by 0.5° of latitude, the highest elevation
 * figure in feet. It takes the SRTM30 terrain maximum, raises it to the highest spot elevation,
 * adds a 300 ft margin, then raises it to the highest obstruction altitude. Results are stored in
 * a dictionary keyed by an integer cell address, and every access to it is serialized on one lock.
 * Any change event from the obstruction manager, the spot elevation manager or the terrain
 * provider empties the whole cache, so the next lookup recomputes from current data.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
    public class GridMefService
    {
        private ObstructionManager obstructionManager;
        private SpotElevation2Manager spotElevationManager;
        private TerrainElevationProvider terrainElevation;
        /// <summary>
        /// Cache from cell address to the computed figure; it may hold NaN when no source had data
        /// for the cell.
        /// </summary>
        private Dictionary<int, float> maximumObstructions;
        private object sync = new object();

        public GridMefService(ObstructionManager obstructionManager, SpotElevation2Manager spotElevationManager, TerrainElevationProvider terrainElevation)
        {
            this.obstructionManager = obstructionManager;
            this.terrainElevation = terrainElevation;
            this.spotElevationManager = spotElevationManager;
            maximumObstructions = new Dictionary<int, float>();

            // Each of these three sources feeds the result, so a change in any one of them makes
            // every cached cell stale.
            obstructionManager.EntitiesChanged += OnDependentItemChanged;
            spotElevationManager.EntitiesChanged += OnDependentItemChanged;
            terrainElevation.TerrainDataAvailabilityChanged += OnDependentItemChanged; 
        }

        /// <summary>
        /// For a cell 1° wide, 0.5° high.
        /// </summary>
        public float GetMaximumObstruction(float longitudeSWCornerDegrees, float latitudeSWCornerDegrees)
        {
            float result;

            // The address is computed from the rounded south-west corner, so callers must pass
            // cell corners on the 1° by 0.5° grid for the region below to match the cached key.
            int address = GetGridAddress(longitudeSWCornerDegrees, latitudeSWCornerDegrees);

            lock (sync)
            {
                // The whole computation stays inside the lock, so concurrent callers for an
                // uncached cell wait rather than compute it twice.
                if (maximumObstructions.TryGetValue(address, out result) == false)
                {
                    int time = Environment.TickCount;

                    SphereRegion region = SphereRegion.FromSpan(
                        longitudeSWCornerDegrees, 1,
                        latitudeSWCornerDegrees, latitudeSWCornerDegrees + 0.5f);

                    result = terrainElevation.Srtm30.GetMaximumElevationFeet(region);

                    SpotElevation highestSpotElevation = spotElevationManager.GetHighestSpotElevation(region);
                    if (highestSpotElevation != null)
                        result = float.IsNaN(result) ? highestSpotElevation.ElevationFeet : Math.Max(result, highestSpotElevation.ElevationFeet);

                    // Add safety margin
                    if (!float.IsNaN(result)) result = result + 300;

                    // Obstruction altitudes are compared after the margin is added, so they get no
                    // margin of their own; with terrain at 1000 ft and a 1200 ft obstruction, the
                    // result is max(1300, 1200) = 1300.
                    Obstruction highestObstruction = obstructionManager.GetHighestObstruction(region);
                    if (highestObstruction != null)
                    {
                        result = float.IsNaN(result) ? highestObstruction.Altitude : Math.Max(result, highestObstruction.Altitude);
                    }

                    // NaN is cached as well, so a cell without data is not recomputed until the
                    // cache is cleared.
                    maximumObstructions[address] = result;

                    time = Environment.TickCount - time;
                }
            }

            return result;
        }

        private int GetGridAddress(float longitudeDegrees, float latitudeDegrees)
        {
            // Longitude is rounded to whole degrees and latitude to half degrees; for example,
            // longitude 10 and latitude 55.5 give 10 and 111, so the address is (190 * 360) + 291
            // = 68691.
            int coordLongitude = (int)(Math.Round(longitudeDegrees));
            int coordLatitude = (int)(Math.Round(latitudeDegrees * 2));

            return ((coordLongitude + 180) * 360) + (coordLatitude + 180);
        }


        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // Clearing takes the same lock as GetMaximumObstruction, because change events can
            // arrive on another thread.
            lock (sync) ClearCache();
        }

        private void ClearCache()
        {
            maximumObstructions.Clear();
        }
    }
}
