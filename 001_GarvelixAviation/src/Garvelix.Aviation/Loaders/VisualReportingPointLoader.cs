using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Does the work of loading visual reporting points from CSV and binary files.
    /// </summary>
    public static class VisualReportingPointLoader
    {
        private const int BINARYKEY = -381474513;

        /// <summary>
        /// Does the work of loading visual reporting points from a CSV source.
        /// Each row is [position, name, identifier, type, associated entities], the type being the name or number
        /// of a <see cref="ReportingPointType"/> and the associated entities optional and separated by commas.
        /// </summary>
        public static EntityPackage<VisualReportingPoint> LoadReportingPointsFromCsv(Stream stream)
        {
            List<VisualReportingPoint> points = new List<VisualReportingPoint>();

            string text;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            Csv.ParseCsvEx(text, ConvertLineToReportingPoint, new object[] { points });
            return new EntityPackage<VisualReportingPoint>(points);
        }

        private static void ConvertLineToReportingPoint(List<string> columns, object[] state)
        {
            var points = (List<VisualReportingPoint>)state[0];

            try
            {
                EarthPosition position = EarthPosition.Parse(columns[0]);
                string name = columns[1];
                string identifier = columns[2];
                ReportingPointType type = (ReportingPointType)Enum.Parse(typeof(ReportingPointType), columns[3], true);
                string associatedEntity = columns.Count > 4 ? columns[4] : string.Empty;

                points.Add(new VisualReportingPoint(position, name, identifier, type, WaypointFlags.None, associatedEntity));
            }
            catch (Exception ex)
            {
                throw new Exception($"Error reading reporting point \"{string.Join(",", columns)}\": {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Does the work of loading VRP's from a binary file: the key, the number of points, the longitude and latitude
        /// of every point as doubles, then for each point its name, identifier, packed type and flags, and associated entities.
        /// </summary>
        public static EntityPackage<VisualReportingPoint> LoadVrpsFromBinary(Stream stream, ChartLoadingEnvironment loadingEnvironment)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            EarthPosition[] positions = ReadBinaryPositions(reader, BINARYKEY, loadingEnvironment);

            VisualReportingPoint[] vrps = new VisualReportingPoint[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                string name = reader.ReadString();
                string identifier = reader.ReadString();
                int details = reader.ReadInt32();
                string associatedEntity = reader.ReadString();

                vrps[i] = new VisualReportingPoint(positions[i], name, identifier, details, associatedEntity);
            }

            return new EntityPackage<VisualReportingPoint>(vrps);
        }

        /// <summary>
        /// Reads the start of a binary point file: the key, the number of points, then the longitude and latitude of
        /// every point as doubles.
        /// </summary>
        internal static EarthPosition[] ReadBinaryPositions(BinaryReader reader, int binaryKey, ChartLoadingEnvironment loadingEnvironment)
        {
            int key = reader.ReadInt32();
            if (key != binaryKey)
            {
                throw new NotSupportedException();
            }

            int length = reader.ReadInt32();

            byte[] pointsArray = loadingEnvironment.ByteArrayCache.Rent(length * 2 * sizeof(double));
            reader.BaseStream.ReadExactly(pointsArray, 0, pointsArray.Length);
            ReadOnlySpan<double> points = MemoryMarshal.Cast<byte, double>(pointsArray);

            EarthPosition[] positions = new EarthPosition[length];
            for (int i = 0; i < length; i++)
            {
                positions[i] = new EarthPosition(points[i * 2], points[i * 2 + 1]);
            }

            loadingEnvironment.ByteArrayCache.Return(pointsArray);
            return positions;
        }
    }
}
