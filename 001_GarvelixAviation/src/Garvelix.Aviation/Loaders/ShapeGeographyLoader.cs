/*
 * Serializes line and area geography (scenery labels, ground cover, rivers, roads, railways,
 * built-up areas, sand, land, power lines, borders) to a binary format whose sections each wrap
 * SkgLoader output, and reads it back with optional clipping. WriteBinaryGeography writes a magic
 * key and a west/north/east/south box built from every entity's clipping region, then one
 * length-prefixed section per type. GetGeographyOfType picks the entities for each section by
 * exact runtime type. ReadBinaryGeography checks the key and box, hands each section to
 * SkgLoader.LoadGeography, then seeks to the section's recorded end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	public static class ShapeGeographyLoader
	{
		/// <summary>
		/// Same value as PointGeographyLoader uses, so this key check alone does not tell the two
		/// formats apart.
		/// </summary>
		private const int BINARYKEY = 486739201;

		public static void WriteBinaryGeography(Stream stream, IEnumerable<GeographyEntity> geography)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(BINARYKEY);
			// Union of every entity's clipping region, used as the file-level box that readers
			// compare against.
			SphereRegion clippingRegion = SphereRegion.Empty;
			foreach (GeographyEntity g in geography)
			{
				if (clippingRegion.IsEmpty)
					clippingRegion = g.Geometry.ClippingRegion;
				else
					clippingRegion = SphereRegion.Union(clippingRegion, g.Geometry.ClippingRegion);
			}
			// A dateline-crossing box is widened to the full longitude range; values go west,
			// north, east, south, the order FromWNES reads them back.
			writer.Write(clippingRegion.CrossesDateline ? -180.0 : clippingRegion.LongitudeStart);
			writer.Write(clippingRegion.FurthestNorth);
			writer.Write(clippingRegion.CrossesDateline ? +180.0 : clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan);
			writer.Write(clippingRegion.FurthestSouth);
			// Sections are written in this fixed order, and types without entities are left out.
			WriteGeographyCore(writer, geography, ShapeGeographyType.SceneryLabel);
			WriteGeographyCore(writer, geography, ShapeGeographyType.GroundCover);
			WriteGeographyCore(writer, geography, ShapeGeographyType.River);
			WriteGeographyCore(writer, geography, ShapeGeographyType.Road);
			WriteGeographyCore(writer, geography, ShapeGeographyType.Railway);
			WriteGeographyCore(writer, geography, ShapeGeographyType.BuiltUp);
			WriteGeographyCore(writer, geography, ShapeGeographyType.Sand);
			WriteGeographyCore(writer, geography, ShapeGeographyType.Land);
			WriteGeographyCore(writer, geography, ShapeGeographyType.PowerLineScenery);
			WriteGeographyCore(writer, geography, ShapeGeographyType.GeographicalBorder);
		}

		public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment, bool tileOptimized)
		{
			// A stream too short for the key, or holding another key, gives null; a file outside
			// the clipping region gives an empty package.
			if (stream.Length < 4)
				return null;
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadInt32() != BINARYKEY)
				return null;
			List<GeographyEntity> result = new List<GeographyEntity>();
			SphereRegion sr = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
			if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(sr))
				return new EntityPackage<GeographyEntity>(result);
			while (stream.Position < stream.Length)
			{
				ShapeGeographyType type = (ShapeGeographyType)reader.ReadInt32();
				int length = reader.ReadInt32();
				// length is the section's byte count and must fit in the rest of the stream.
				if (length < 0 || length > stream.Length - stream.Position)
					throw new InvalidDataException();
				// The section's end is recorded before SkgLoader starts reading from the stream.
				long position = stream.Position + length;
				EntityPackage<GeographyEntity> list;
				// There is no default case, so an unrecognized section type is skipped by the seek
				// below rather than rejected.
				switch (type)
				{
					case ShapeGeographyType.SceneryLabel:
					list = SkgLoader.LoadGeography(SkgEntityType.SceneryLabel, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.GroundCover:
					list = SkgLoader.LoadGeography(SkgEntityType.GroundCover, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.River:
					list = SkgLoader.LoadGeography(SkgEntityType.River2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.PowerLineScenery:
					list = SkgLoader.LoadGeography(SkgEntityType.PowerLineScenery, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.Road:
					list = SkgLoader.LoadGeography(SkgEntityType.Road2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.Railway:
					list = SkgLoader.LoadGeography(SkgEntityType.Railway2, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.BuiltUp:
					list = SkgLoader.LoadGeography(SkgEntityType.BuiltUp, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.Sand:
					list = SkgLoader.LoadGeography(SkgEntityType.Sand, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;

					case ShapeGeographyType.Land:
					list = SkgLoader.LoadGeography(SkgEntityType.Land, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
					{
						// A file whose name contains ".islands." in any letter case, e.g.
						// "europe.ISLANDS.bin", marks all of its land polygons as islands.
						bool island = filename.IndexOf(".islands.", StringComparison.InvariantCultureIgnoreCase) != -1;
						foreach (TerrainGeography tg in list.Entities)
						{
							// Restrict to the local view, mark as island polygons where appropriate
							tg.Clipping = TerrainClipping.LocalViewOnly;
							tg.Island = island;
						}
						result.AddRange(list.Entities);
					}
					break;

					case ShapeGeographyType.GeographicalBorder:
					list = SkgLoader.LoadGeography(SkgEntityType.GeographicalBorder, stream, clippingRegion, enforceLineComplexity, tileOptimized, loadingEnvironment);
					if (list != null)
						result.AddRange(list.Entities);
					break;
				}
				// Seeking to the recorded end keeps the next header aligned however many bytes
				// SkgLoader consumed, and also skips unknown sections.
				stream.Seek(position, SeekOrigin.Begin);
			}
			return new EntityPackage<GeographyEntity>(result);
		}

		/// <summary>
		/// Matches on exact runtime type, so subclasses of these classes are not written under
		/// their parent's section; an unknown section type throws NotSupportedException.
		/// </summary>
		private static List<GeographyEntity> GetGeographyOfType(IEnumerable<GeographyEntity> geography, ShapeGeographyType type)
		{
			// Grab the matching set of geography
			Type matchType;
			switch (type)
			{
				case ShapeGeographyType.SceneryLabel: matchType = typeof(NameLine); break;
				case ShapeGeographyType.GroundCover: matchType = typeof(GroundCover); break;
				case ShapeGeographyType.River: matchType = typeof(River); break;
				case ShapeGeographyType.Road: matchType = typeof(Road); break;
				case ShapeGeographyType.Railway: matchType = typeof(Railway); break;
				case ShapeGeographyType.BuiltUp: matchType = typeof(BuiltUpGeography); break;
				case ShapeGeographyType.Sand: matchType = typeof(Sand); break;
				case ShapeGeographyType.Land: matchType = typeof(TerrainGeography); break;
				case ShapeGeographyType.PowerLineScenery: matchType = typeof(PowerLineScenery); break;
				case ShapeGeographyType.GeographicalBorder: matchType = typeof(GeographicalBorder); break;
				default: throw new NotSupportedException();
			}
			List<GeographyEntity> matches = new List<GeographyEntity>();
			foreach (GeographyEntity ge in geography)
			{
				if (ge.GetType() == matchType)
					matches.Add(ge);
			}
			return matches;
		}

		/// <summary>
		/// SkgLoader writes into a memory stream first because the section's byte length must come
		/// before its data.
		/// </summary>
		private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<GeographyEntity> input, ShapeGeographyType type)
		{
			List<GeographyEntity> data = GetGeographyOfType(input, type);
			if (data.Count == 0)
				return;
			coreWriter.Write((int)type);
			byte[] bytes;
			using (MemoryStream ms = new MemoryStream())
			{
				SkgLoader.WriteGeography(ms, data);
				bytes = ms.ToArray();
			}
			coreWriter.Write(bytes.Length);
			coreWriter.Write(bytes);
		}
	}
}
