using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Does the work of loading airways from CSV and binary files.
    /// </summary>
    public static class AirwayLoader
    {
        private const int BINARYKEY = -381474511;

        /// <summary>
        /// Does the work of loading airways from a CSV source. Each row is one point of an airway:
        /// [identifier, position, type, direction, minimum level, maximum level], the type and direction being names
        /// of <see cref="AirwayType"/> and <see cref="AirwayDirection"/>, and describing the segment to the next point.
        /// Consecutive rows with the same identifier form one airway; its last row only needs the identifier and position.
        /// </summary>
        public static ExtraDataPackage<Airway> LoadAirways(Stream stream)
        {
            string text;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            List<Airway> airways = new List<Airway>();
            List<AirwayRawSegment> segments = new List<AirwayRawSegment>();
            string identifier = null;
            foreach (string[] columns in Csv.ParseCsv(text))
            {
                try
                {
                    if (columns[0] != identifier)
                    {
                        if (segments.Count != 0)
                        {
                            airways.Add(Airway.FromRawSegments(identifier, string.Empty, segments));
                            segments = new List<AirwayRawSegment>();
                        }
                        identifier = columns[0];
                    }

                    EarthPosition position = EarthPosition.Parse(columns[1]);
                    if (columns.Length < 3 || columns[2].Length == 0)
                    {
                        segments.Add(new AirwayRawSegment(position));
                    }
                    else
                    {
                        AirwayType type = (AirwayType)Enum.Parse(typeof(AirwayType), columns[2], true);
                        AirwayDirection direction = (AirwayDirection)Enum.Parse(typeof(AirwayDirection), columns[3], true);
                        segments.Add(new AirwayRawSegment(identifier, position, VerticalPosition.Parse(columns[4]), VerticalPosition.Parse(columns[5]), float.NaN, float.NaN, type, direction));
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error reading airway \"{string.Join(",", columns)}\": {ex.Message}", ex);
                }
            }

            if (segments.Count != 0)
            {
                airways.Add(Airway.FromRawSegments(identifier, string.Empty, segments));
            }

            return new ExtraDataPackage<Airway>(airways.ToArray());
        }

        /// <summary>
        /// Does the work of loading airways from a binary file: the key and the number of airways, then for each airway
        /// its identifier, creator note and number of points, and for each point its longitude and latitude (doubles),
        /// minimum and maximum level (<see cref="VerticalPosition.ToShort"/>) and the packed data of the segment to
        /// the next point (<see cref="AirwayRawSegment.PackData"/>; ignored for the last point).
        /// </summary>
        public static ExtraDataPackage<Airway> LoadBinaryAirwaysNew(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                if (reader.ReadInt32() != BINARYKEY)
                {
                    throw new NotSupportedException();
                }

                Airway[] airways = new Airway[reader.ReadInt32()];
                for (int i = 0; i < airways.Length; i++)
                {
                    string identifier = reader.ReadString();
                    string creatorNote = reader.ReadString();

                    int pointCount = reader.ReadInt32();
                    List<AirwayRawSegment> segments = new List<AirwayRawSegment>(pointCount);
                    for (int j = 0; j < pointCount; j++)
                    {
                        EarthPosition position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
                        VerticalPosition minimum = VerticalPosition.FromShort(reader.ReadUInt16());
                        VerticalPosition maximum = VerticalPosition.FromShort(reader.ReadUInt16());
                        segments.Add(new AirwayRawSegment(position, minimum, maximum, reader.ReadInt32()));
                    }

                    airways[i] = Airway.FromRawSegments(identifier, creatorNote, segments);
                }

                return new ExtraDataPackage<Airway>(airways);
            }
        }
    }
}
