/*
 * Converts obstructions to and from a binary layout and a CSV layout. Both formats record an
 * obstruction's link to the one it is connected to as a reference to another record: by list index
 * in binary and by the id column in CSV. Loading creates all obstructions first and resolves links
 * in a second pass, so a link may point to a later record. A height of -1 in either input is
 * mapped to ushort.MaxValue.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Does the work of loading a csv of obstructions.
    /// </summary>
    public static class ObstructionLoader
    {
        /// <summary>
        /// Does the work of loading Obstructions from a binary source.
        /// </summary>
        public static EntityPackage<Obstruction> LoadBinaryObstructions(Stream stream)
        {
            // Disposing the reader also closes the stream.
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
            {
                Obstruction[] obstructions = new Obstruction[reader.ReadInt32()];
                // connectedIndex holds each record's link, -1 for none, until every obstruction
                // exists.
                int[] connectedIndex = new int[obstructions.Length];

                for (int i = 0; i < obstructions.Length; i++)
                {
                    string name = reader.ReadString();
                    double longitude = reader.ReadDouble();
                    double latitude = reader.ReadDouble();
                    // Type and lit are stored as ints and truncated to a byte before the enum
                    // cast.
                    ObstructionType type = (ObstructionType)(byte)reader.ReadInt32();
                    int count = reader.ReadInt32();
                    ObstructionLit lit = (ObstructionLit)(byte)reader.ReadInt32();
                    int altitude = reader.ReadInt32();
                    int height = reader.ReadInt32();

                    connectedIndex[i] = reader.ReadInt32();

                    // Mapping -1 keeps the value in range for the ushort cast below.
                    if (height == -1)
                    {
                        height = ushort.MaxValue;
                    }

                    obstructions[i] = new Obstruction(name, new EarthPosition(latitude, longitude), type, count, lit, altitude, (ushort)height);
                }

                for (int i = 0; i < obstructions.Length; i++)
                {
                    if (connectedIndex[i] != -1)
                    {
                        obstructions[i].ConnectedTo = obstructions[connectedIndex[i]];
                    }
                }

                return new EntityPackage<Obstruction>(obstructions);
            }
        }

        /// <summary>
        /// Does the work of writing Obstructions to a binary source.
        /// </summary>
        public static void WriteBinaryObstructions(List<Obstruction> obstructions, FileStream stream)
        {
            // Disposing the writer closes the stream as well.
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(obstructions.Count);
                foreach (Obstruction obst in obstructions)
                {
                    writer.Write(obst.Name);
                    writer.Write((double)obst.Position.LatitudeInDegrees);
                    writer.Write((double)obst.Position.LongitudeInDegrees);
                    writer.Write((int)(byte)obst.Type);
                    writer.Write(obst.Count);
                    writer.Write((int)(byte)obst.Lit);
                    writer.Write(obst.Altitude);
                    writer.Write((int)obst.Height);

                    // IndexOf searches the whole list for every linked obstruction, so writing
                    // time grows with the square of the count. A target not found in the list is
                    // written as -1, which the loader treats as no link.
                    int connectedIndex = obst.ConnectedTo != null ? obstructions.IndexOf(obst.ConnectedTo) : -1;
                    writer.Write(connectedIndex);
                }
            }
        }

        /// <summary>
        /// Writes obstructions to a CSV stream.
        /// </summary>
        public static void SaveObstructions(StreamWriter writer, IEnumerable<Obstruction> obstructionsEnum)
        {
            // Copying into a list fixes each obstruction's index, which becomes its id and is what
            // IndexOf returns for links.
            List<Obstruction> obstructions = new List<Obstruction>(obstructionsEnum);
            var lines = new List<string[]>(obstructions.Count);
            for (int i = 0; i < obstructions.Count; i++)
            {
                Obstruction o = obstructions[i];

                // Any altitude below -200 aborts the whole save.
                if (o.Altitude < -200)
                {
                    throw new NotSupportedException();
                }

                // The column order is the one ConvertLineToObstruction reads: name, id, type,
                // count, position, altitude, height, lit letter, linked id. A null linked id is
                // written as an empty field by CreateCsv, which the loader reads as no link.
                lines.Add(new string[] {
                    o.Name,
                    i.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ((byte)o.Type).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    o.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    o.Position.ToPlainString(),
                    o.Altitude.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    o.Height.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    FormatLit(o.Lit),
                    o.ConnectedTo != null ? obstructions.IndexOf(o.ConnectedTo).ToString(System.Globalization.CultureInfo.InvariantCulture) : null
                });
            }

            string text = Csv.CreateCsv(lines);
            writer.Write(text);
        }

        /// <summary>
        /// Does the work of loading Obstructions from a csv source.
        /// </summary>
        /// <returns>Obstructions loaded from the stream.</returns>
        public static EntityPackage<Obstruction> LoadObstructions(Stream stream)
        {
            List<Obstruction> result = new List<Obstruction>();
            Dictionary<string, Obstruction> idsToObstructions = new Dictionary<string, Obstruction>();
            Dictionary<Obstruction, string> overheadIds = new Dictionary<Obstruction, string>();

            string text;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            // Parses with a comma delimiter and quote handling. The order of the state array must
            // match the casts in ConvertLineToObstruction.
            Csv.ParseCsvEx(text, ConvertLineToObstruction, new object[] { result, idsToObstructions, overheadIds });

            // Parse overhead ids.
            foreach (var pair in overheadIds)
            {
                // Links to ids that never appeared are skipped, and ConnectedTo is not assigned
                // for them.
                if (idsToObstructions.TryGetValue(pair.Value, out Obstruction obst))
                {
                    pair.Key.ConnectedTo = obst;
                }
            }

            return new EntityPackage<Obstruction>(result);
        }

        private static void ConvertLineToObstruction(List<string> columns, object[] state)
        {
            var result = (List<Obstruction>)state[0];
            var idsToObstructions = (Dictionary<string, Obstruction>)state[1];
            var overheadIds = (Dictionary<Obstruction, string>)state[2];

            try
            {
                // Columns are read by fixed position, so a row needs at least nine. Any parse or
                // index failure is rethrown with the obstruction's name.
                string name = columns[0];
                string id = columns[1];
                ObstructionType type = (ObstructionType)(byte)int.Parse(columns[2]);
                int count = int.Parse(columns[3]);
                string position = columns[4];
                int altitude = int.Parse(columns[5]);
                int height = int.Parse(columns[6]);
                if (height == -1)
                {
                    height = ushort.MaxValue;
                }

                ObstructionLit lit = ConvertLit(columns[7]);
                string overhead = columns[8];

                Obstruction obstruction = new Obstruction(name, EarthPosition.Parse(position), type, count, lit, altitude, (ushort)height);
                result.Add(obstruction);
                // A repeated id overwrites the earlier entry, so links resolve to the last row
                // carrying that id.
                idsToObstructions[id] = obstruction;
                if (overhead.Length != 0)
                {
                    // The linked id is kept per obstruction and only resolved after every row is
                    // read.
                    overheadIds[obstruction] = overhead;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error reading obstruction \"{columns[0]}\": {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Maps lit values to single letters that ConvertLit turns back into the enum; any other
        /// value throws.
        /// </summary>
        private static string FormatLit(ObstructionLit lit)
        {
            switch (lit)
            {
                case ObstructionLit.Yes:
                    return "Y";
                case ObstructionLit.No:
                    return "N";
                case ObstructionLit.Unknown:
                    return "?";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only "Y", "N" and "?" are accepted, with exact case. Anything else throws, and the row
        /// error then names the obstruction.
        /// </summary>
        private static ObstructionLit ConvertLit(string lit)
        {
            switch (lit)
            {
                case "Y":
                    return ObstructionLit.Yes;
                case "N":
                    return ObstructionLit.No;
                case "?":
                    return ObstructionLit.Unknown;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
