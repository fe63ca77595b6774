/*
 * Loads instrument reporting points from either a text layout or a binary layout. The text loader
 * sniffs the first line: if it looks like a coordinate, the stream is rewound and handed to the
 * visual reporting point CSV loader. Otherwise the stream is rewound and each line is read as an
 * identifier and a position. Because of this rewinding, the text loader needs a seekable stream.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Does the work of loading a CSV of instrument reporting points.
    /// </summary>
    public static class InstrumentReportingPointLoader
    {
        /// <summary>
        /// Does the work of loading visual reporting points from a stream. 
        /// Handles both CSV and non-CSV files.
        /// </summary>
        public static EntityPackage<VisualReportingPoint> LoadInstrumentReportingPoints(Stream stream)
        {
            List<VisualReportingPoint> points = new List<VisualReportingPoint>();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);

            if (reader.Peek() != -1)
            {
                // Handle csv variant of the reporting points.
                string firstLine = reader.ReadLine();
                // A first line such as "N52..." (N or S followed by two digits) selects the CSV
                // format. Shorter lines or any other start fall through to the line format.
                if (firstLine.Length > 2 && (firstLine[0] == 'N' || firstLine[0] == 'S'))
                {
                    if (char.IsDigit(firstLine, 1) && char.IsDigit(firstLine, 2))
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        return VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
                    }
                }
            }

            // Not csv variant. Simple identifier and position on each line.
            stream.Seek(0, SeekOrigin.Begin);
            // A fresh reader is needed after seeking because the first StreamReader may have
            // buffered data beyond the first line.
            reader = new StreamReader(stream, Encoding.UTF8);
            while (reader.Peek() != -1)
            {
                string line = reader.ReadLine();
                if (line.Length != 0)
                {
                    try
                    {
                        // The first five characters are the identifier, character 5 is skipped,
                        // and the rest is parsed as a position. A line shorter than six characters
                        // makes Substring throw, and the error is rethrown with the line text.
                        string identifier = line.Substring(0, 5);
                        string position = line.Substring(6);

                        points.Add(new VisualReportingPoint(EarthPosition.Parse(position), string.Empty, identifier, ReportingPointType.AirwaysReportingPoint, 0, string.Empty));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"Error reading reporting point \"{line}\": {ex.Message}", ex);
                    }
                }
            }

            return new EntityPackage<VisualReportingPoint>(points);
        }

        private const int BINARYKEY = -381474514;

        /// <summary>
        /// Does the work of loading IRP's from a binary file.
        /// </summary>
        public static EntityPackage<VisualReportingPoint> LoadIrpsFromBinary(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            // The first int must equal BINARYKEY; otherwise the stream is rejected.
            int key = reader.ReadInt32();
            if (key != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int length = reader.ReadInt32();

            // All coordinates come as one block of length * 2 doubles, so 3 points take 48 bytes.
            // The identifiers follow as strings in the same order as the points.
            double[] points = new double[length * 2];
            byte[] pointsArray = reader.ReadBytes(points.Length * sizeof(double));
            Buffer.BlockCopy(pointsArray, 0, points, 0, pointsArray.Length);

            VisualReportingPoint[] irps = new VisualReportingPoint[length];
            for (int i = 0; i < length; i++)
            {
                irps[i] = new VisualReportingPoint(
                    new EarthPosition(points[i * 2], points[i * 2 + 1]),
                    string.Empty, reader.ReadString(), ReportingPointType.AirwaysReportingPoint, 0, string.Empty);
            }

            return new EntityPackage<VisualReportingPoint>(irps);
        }
    }
}
