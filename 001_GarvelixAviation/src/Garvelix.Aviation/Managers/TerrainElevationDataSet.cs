using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// A set of terrain elevation grids read from ESRI ASCII grid files (.asc): a header of ncols, nrows,
    /// xllcorner (or xllcenter), yllcorner (or yllcenter), cellsize in degrees and an optional NODATA_value,
    /// then nrows rows of ncols elevations in metres, the northernmost row first. Each value covers its cell.
    /// A grid's values are read on first use.
    /// </summary>
    public class TerrainElevationDataSet
    {
        /// <summary>
        /// About 3.2808 feet per metre, so 1000 m gives about 3280.8 ft.
        /// </summary>
        private const float FEETPERMETRE = 1 / 0.3048f;

        private readonly string path;
        private readonly string searchPattern;
        private Grid[] grids;
        private readonly object sync = new object();

        internal TerrainElevationDataSet(string path, string searchPattern)
        {
            this.path = path;
            this.searchPattern = searchPattern;
        }

        /// <summary>
        /// Forgets the grids read so far, so that the folder is read again on next use.
        /// </summary>
        internal void Reset()
        {
            // Grid arrays already handed out stay usable. The next GetGrids call scans the folder
            // again.
            lock (sync) grids = null;
        }

        /// <summary>
        /// Gets the highest elevation, in feet, of all the cells the region touches, or NaN if there is no data there.
        /// </summary>
        public float GetMaximumElevationFeet(SphereRegion region)
        {
            float result = float.NaN;
            foreach (Grid grid in GetGrids())
            {
                // The region is also tried one full turn west and east, so grids beyond 180
                // degrees are found. With LongitudeStart 179 and span 2, the -360 shift gives -181
                // to -179, which overlaps a grid running from -180.
                for (int shift = -360; shift <= 360; shift += 360)
                {
                    double west = region.LongitudeStart + shift, east = west + region.LongitudeSpan;
                    // A region that only touches a grid's edge skips that grid.
                    if (east <= grid.West || west >= grid.East || region.FurthestNorth <= grid.South || region.FurthestSouth >= grid.North)
                        continue;

                    // With West 0, CellSize 0.5, west 1.2 and east 2.1, columns 2 to 4 are used,
                    // covering 1.0 to 2.5. The range is clamped to the grid.
                    int firstColumn = Math.Max(0, (int)Math.Floor((west - grid.West) / grid.CellSize));
                    int lastColumn = Math.Min(grid.Columns - 1, (int)Math.Ceiling((east - grid.West) / grid.CellSize) - 1);
                    // Rows count from the north edge and use the same rounding as columns.
                    int firstRow = Math.Max(0, (int)Math.Floor((grid.North - region.FurthestNorth) / grid.CellSize));
                    int lastRow = Math.Min(grid.Rows - 1, (int)Math.Ceiling((grid.North - region.FurthestSouth) / grid.CellSize) - 1);
                    for (int row = firstRow; row <= lastRow; row++)
                        for (int column = firstColumn; column <= lastColumn; column++)
                        {
                            float metres = grid.GetValue(row, column);
                            // NaN means no cell with data has been seen yet. No-data cells never
                            // count.
                            if (!float.IsNaN(metres) && (float.IsNaN(result) || metres * FEETPERMETRE > result))
                                result = metres * FEETPERMETRE;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the elevation at a position in feet, interpolated bilinearly between the centres of the
        /// surrounding cells that have data, or NaN if there is no data there.
        /// </summary>
        internal float GetElevationFeet(EarthPosition position)
        {
            double latitude = position.LatitudeInDegrees;
            foreach (Grid grid in GetGrids())
            {
                double longitude = grid.West + BearingUtilities.Normalize(position.LongitudeInDegrees - grid.West);
                // South and North are both inclusive, but East is exclusive.
                if (longitude >= grid.East || latitude < grid.South || latitude > grid.North)
                    continue;

                // The 0.5 offset measures from cell centres. With CellSize 1 and a longitude West
                // + 2.75, x is 2.25, so columns 2 and 3 get weights 0.75 and 0.25.
                double x = (longitude - grid.West) / grid.CellSize - 0.5, y = (grid.North - latitude) / grid.CellSize - 0.5;
                int column = (int)Math.Floor(x), row = (int)Math.Floor(y);
                double sum = 0, weights = 0;
                for (int i = 0; i < 4; i++)
                {
                    // Neighbours are clamped to the grid, so within half a cell of the border the
                    // edge cell is used in place of the missing one.
                    int r = Math.Min(Math.Max(row + i / 2, 0), grid.Rows - 1), c = Math.Min(Math.Max(column + i % 2, 0), grid.Columns - 1);
                    // i / 2 chooses the row offset and i % 2 the column offset. The four weights
                    // add up to 1.
                    double weight = (i / 2 == 0 ? 1 - (y - row) : y - row) * (i % 2 == 0 ? 1 - (x - column) : x - column);
                    float metres = grid.GetValue(r, c);
                    // Neighbours without data or with zero weight are left out, and the division
                    // below rescales the rest.
                    if (!float.IsNaN(metres) && weight > 0)
                    {
                        sum += weight * metres;
                        weights += weight;
                    }
                }
                // The first grid covering the position decides, even if it yields NaN.
                return weights > 0 ? (float)(sum / weights) * FEETPERMETRE : float.NaN;
            }
            return float.NaN;
        }

        private Grid[] GetGrids()
        {
            lock (sync)
            {
                // Only the headers are read here. Cell values are read when a grid is first
                // queried.
                if (grids == null)
                {
                    List<Grid> list = new List<Grid>();
                    foreach (string file in FileSystem.GetFiles(path, searchPattern))
                        list.Add(new Grid(file));
                    grids = list.ToArray();
                }
                return grids;
            }
        }

        /// <summary>
        /// One ESRI ASCII grid file.
        /// </summary>
        private sealed class Grid
        {
            public readonly int Columns, Rows;
            public readonly double West, South, CellSize;
            private readonly string file;
            /// <summary>
            /// Applies when the header has no NODATA_value.
            /// </summary>
            private readonly float noData = -9999;
            private readonly int headerLines;
            private readonly object sync = new object();
            private float[] values;

            public Grid(string file)
            {
                this.file = file;
                double x = 0, y = 0;
                bool xCentre = false, yCentre = false;
                using (StreamReader reader = File.OpenText(file))
                {
                    string line;
                    // The header ends at the first empty line or the first line not starting with
                    // a letter. headerLines tells ReadValues how many lines to skip.
                    while ((line = reader.ReadLine()) != null && line.Length > 0 && char.IsLetter(line[0]))
                    {
                        string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        // Every header line must have a number as its second field. Unknown keys
                        // are counted but ignored.
                        double value = double.Parse(fields[1], CultureInfo.InvariantCulture);
                        switch (fields[0].ToLowerInvariant())
                        {
                            case "ncols": Columns = (int)value; break;
                            case "nrows": Rows = (int)value; break;
                            case "xllcenter": xCentre = true; x = value; break;
                            case "xllcorner": x = value; break;
                            case "yllcenter": yCentre = true; y = value; break;
                            case "yllcorner": y = value; break;
                            case "cellsize": CellSize = value; break;
                            case "nodata_value": noData = (float)value; break;
                        }
                        headerLines++;
                    }
                }
                // This runs after the loop so CellSize is known. A centre value of 10.25 with
                // CellSize 0.5 gives a West of 10.0.
                West = xCentre ? x - CellSize / 2 : x;
                South = yCentre ? y - CellSize / 2 : y;
            }

            public double North { get { return South + Rows * CellSize; } }

            public double East { get { return West + Columns * CellSize; } }

            /// <summary>
            /// Gets the elevation in metres of a cell (row 0 is the northernmost), or NaN where there is no data.
            /// </summary>
            public float GetValue(int row, int column)
            {
                // The check is repeated inside the lock so only one thread reads the file. values
                // is assigned only once the whole array is filled.
                if (values == null)
                    lock (sync)
                        if (values == null)
                            values = ReadValues();
                float value = values[row * Columns + column];
                // Only values exactly equal to noData become NaN.
                return value == noData ? float.NaN : value;
            }

            private float[] ReadValues()
            {
                float[] result = new float[Columns * Rows];
                int index = 0;
                using (StreamReader reader = File.OpenText(file))
                {
                    for (int i = 0; i < headerLines; i++)
                        reader.ReadLine();
                    string line;
                    // Values fill the array in row-major order whatever the line breaks. A short
                    // file leaves the remaining cells at 0.
                    while (index < result.Length && (line = reader.ReadLine()) != null)
                        foreach (string field in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                            result[index++] = float.Parse(field, CultureInfo.InvariantCulture);
                }
                return result;
            }
        }
    }
}
