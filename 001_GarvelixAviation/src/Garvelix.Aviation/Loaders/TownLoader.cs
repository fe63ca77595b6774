using Garvelix.Mapping;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Does the work of loading towns from a binary file.
    /// </summary>
    public static class TownLoader
    {
        private const int BINARYKEY = -381474512;

        /// <summary>
        /// Does the work of loading towns from a binary file: the key, the number of towns, the longitude and latitude
        /// of every town as doubles, then for each town its name and importance (a byte).
        /// </summary>
        public static EntityPackage<Town> LoadTowns(Stream stream, ChartLoadingEnvironment loadingEnvironment)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            int key = reader.ReadInt32();
            if (key != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            int length = reader.ReadInt32();

            byte[] pointsArray = loadingEnvironment.ByteArrayCache.Rent(length * 2 * sizeof(double));
            stream.ReadExactly(pointsArray, 0, pointsArray.Length);
            ReadOnlySpan<double> points = MemoryMarshal.Cast<byte, double>(pointsArray);

            Town[] towns = new Town[length];
            for (int i = 0; i < length; i++)
            {
                string name = reader.ReadString();
                TownImportance importance = (TownImportance)reader.ReadByte();

                towns[i] = new Town(name, new EarthPosition(points[i * 2], points[i * 2 + 1]), importance);
            }

            loadingEnvironment.ByteArrayCache.Return(pointsArray);
            return new EntityPackage<Town>(towns);
        }
    }
}
