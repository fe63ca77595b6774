using Garvelix.Mapping;
using System.IO;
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
            EarthPosition[] positions = VisualReportingPointLoader.ReadBinaryPositions(reader, BINARYKEY, loadingEnvironment);

            Town[] towns = new Town[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                string name = reader.ReadString();
                TownImportance importance = (TownImportance)reader.ReadByte();

                towns[i] = new Town(name, positions[i], importance);
            }

            return new EntityPackage<Town>(towns);
        }
    }
}
