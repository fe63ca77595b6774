/*
 * Serializes point features (tunnel entrances, road and scenery labels, instrument approach fans,
 * points of interest, mountain passes) to a binary format and reads them back with optional
 * clipping. WriteBinaryGeography writes a magic key and a west/north/east/south bounding box, then
 * calls WriteGeographyCore once per feature type to write a section. GetGeographyOfType picks the
 * entities for each section by exact runtime type. ReadBinaryGeography checks the key and the box,
 * then walks the sections in turn. For each section it copies the vertex block into a buffer
 * rented from the loading environment's cache, then reads each point's extra data from the stream
 * in the order it was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	public static class PointGeographyLoader
	{
		/// <summary>
		/// Magic value written first and compared on read; ShapeGeographyLoader uses the same
		/// value, so the key alone does not tell the two formats apart.
		/// </summary>
		private const int BINARYKEY = 486739201;

		public static void WriteBinaryGeography(Stream stream, IEnumerable<PointGeography> geography)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(BINARYKEY);
			// Starts from the first point and grows to cover every position, giving the file-level
			// box that readers test against their clipping region.
			SphereRegion clippingRegion = SphereRegion.Empty;
			foreach (PointGeography pg in geography)
			{
				if (clippingRegion.IsEmpty)
					clippingRegion = new SphereRegion(pg.Position);
				else
					clippingRegion.AddRangePoint(pg.Position);
			}
			// A box that crosses the dateline is widened to the full -180..+180 longitude range;
			// otherwise east is start plus span, e.g. start 10 and span 5 give 10..15. Values go
			// west, north, east, south, the order FromWNES reads them back.
			writer.Write(clippingRegion.CrossesDateline ? -180.0 : clippingRegion.LongitudeStart);
			writer.Write(clippingRegion.FurthestNorth);
			writer.Write(clippingRegion.CrossesDateline ? +180.0 : clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan);
			writer.Write(clippingRegion.FurthestSouth);
			// Sections are written in this fixed order, and a type with no entities writes nothing
			// at all.
			WriteGeographyCore(writer, geography, PointGeographyType.RailwayTunnelEntrance);
			WriteGeographyCore(writer, geography, PointGeographyType.MountainPass);
			WriteGeographyCore(writer, geography, PointGeographyType.RoadLabel2);
			WriteGeographyCore(writer, geography, PointGeographyType.SceneryLabel);
			WriteGeographyCore(writer, geography, PointGeographyType.InstrumentFan);
			WriteGeographyCore(writer, geography, PointGeographyType.RoadTunnelEntrance);
			WriteGeographyCore(writer, geography, PointGeographyType.PointOfInterest);
		}

		public static EntityPackage<PointGeography> ReadBinaryGeography(string filename, Stream stream, SphereRegion clippingRegion, ChartLoadingEnvironment loadingEnvironment)
		{
			// A stream too short for the key, or holding another key, gives null, whereas a file
			// outside the clipping region gives an empty package.
			if (stream.Length < 4)
				return null;
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadInt32() != BINARYKEY)
				return null;
			List<PointGeography> result = new List<PointGeography>();
			SphereRegion sr = SphereRegion.FromWNES(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
			// An empty clipping region means no clipping; otherwise the whole file is skipped when
			// its box misses the region.
			if (!clippingRegion.IsEmpty && !clippingRegion.IntersectsWith(sr))
				return new EntityPackage<PointGeography>(result);

			// One rented buffer is reused across sections: each section returns the previous
			// buffer before renting a new one, and the last buffer is returned after the loop.
			byte[] data = null;
			Span<double> doubles = null;
			while (stream.Position < stream.Length)
			{
				PointGeographyType type = (PointGeographyType)reader.ReadInt32();
				// vertices is the byte length of the vertex block, not a point count;
				// extraDataLength is the byte length of the block that follows it.
				int elements = reader.ReadInt32();
				int vertices = reader.ReadInt32();
				int extraDataLength = reader.ReadInt32();
				long remaining = stream.Length - stream.Position;
				// Each point takes two doubles, 16 bytes, so elements may not exceed vertices /
				// 16; e.g. vertices 48 allows up to 3 points, and 4 would throw. Both blocks must
				// also fit in what is left of the stream.
				if (elements < 0 || vertices < 0 || extraDataLength < 0 || (long)vertices + extraDataLength > remaining || elements > vertices / 16)
					throw new InvalidDataException();
				int index;
				switch (type)
				{
					case PointGeographyType.RailwayTunnelEntrance:
					case PointGeographyType.RoadLabel2:
					case PointGeographyType.SceneryLabel:
					case PointGeographyType.InstrumentFan:
					case PointGeographyType.MountainPass:
					case PointGeographyType.RoadTunnelEntrance:
					case PointGeographyType.PointOfInterest:

					// Load vertices
					if (data != null)
						loadingEnvironment.ByteArrayCache.Return(data);
					// The rented array may be longer than requested, which is why only its first
					// vertices bytes are viewed as doubles below.
					data = loadingEnvironment.ByteArrayCache.Rent(vertices);
					int read = 0;
					while (read < vertices)
					{
						// Stream.Read can return fewer bytes than asked for, so the loop keeps
						// reading until the block is full and treats a zero return as a truncated
						// file.
						int n = reader.BaseStream.Read(data, read, vertices - read);
						if (n <= 0)
							throw new EndOfStreamException();
						read += n;
					}
					doubles = MemoryMarshal.Cast<byte, double>(data.AsSpan(0, vertices));

					// Parse the data
					index = 0;
					break;

					default:
					throw new NotSupportedException();
				}

				// From here each element's extra data is read from the stream in the writer's
				// order. doubles[index] is latitude and doubles[index + 1] is longitude, as
				// WriteGeographyCore stores them. A MountainPass section gets its vertices loaded
				// but builds no entities; the final else skips its extra bytes so the next header
				// lines up.
				if (type == PointGeographyType.RailwayTunnelEntrance || type == PointGeographyType.RoadTunnelEntrance)
				{
					TunnelEntranceType tunnelType = (type == PointGeographyType.RailwayTunnelEntrance) ? TunnelEntranceType.Railway : TunnelEntranceType.Road;
					// One angle byte per entrance, stored halved by WriteGeographyCore.
					byte[] angles = reader.ReadBytes(elements);
					for (int i = 0; i < elements; i++)
					{
						EarthPosition p = new EarthPosition(doubles[index + 1], doubles[index + 0]);
						index += 2;
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
							TunnelEntrance te = new TunnelEntrance(p, tunnelType, angles[i]);
							result.Add(te);
						}
					}
				}
				else if (type == PointGeographyType.PointOfInterest)
				{
					for (int i = 0; i < elements; i++)
					{
						EarthPosition p = new EarthPosition(doubles[index + 1], doubles[index + 0]);
						index += 2;
						// Extra data is read even for points the clipping rejects, which keeps the
						// stream aligned with the next element.
						byte poiType = reader.ReadByte();
						string label = reader.ReadString();
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
							PointOfInterest pt = new PointOfInterest(p, (PoiType)poiType, label);
							result.Add(pt);
						}
					}
				}
				else if (type == PointGeographyType.InstrumentFan)
				{
					// Four bytes per fan: one halved angle byte, then three bytes decoded by
					// IcaoEntity.FromBytes, so a advances by 1 and then by 3.
					byte[] angles = reader.ReadBytes(elements * 4);
					int a = 0;
					for (int i = 0; i < elements; i++)
					{
						EarthPosition p = new EarthPosition(doubles[index + 1], doubles[index + 0]);
						index += 2;
						byte angle = angles[a++];
						IcaoEntity icao = IcaoEntity.FromBytes(angles, a);
						a += 3;
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
							InstrumentApproachFan iaf = new InstrumentApproachFan(p, icao, angle);
							result.Add(iaf);
						}
					}
				}
				else if (type == PointGeographyType.RoadLabel2)
				{
					for (int i = 0; i < elements; i++)
					{
						EarthPosition p = new EarthPosition(doubles[index + 1], doubles[index + 0]);
						index += 2;
						RoadType roadType = (RoadType)reader.ReadByte();
						byte angle = reader.ReadByte();
						string label = reader.ReadString();
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
							RoadLabel rt = new RoadLabel(p, roadType, label, angle);
							result.Add(rt);
						}
					}
				}
				else if (type == PointGeographyType.SceneryLabel)
				{
					for (int i = 0; i < elements; i++)
					{
						EarthPosition p = new EarthPosition(doubles[index + 1], doubles[index + 0]);
						index += 2;
						SceneryLabelType slType = (SceneryLabelType)reader.ReadByte();
						string name = reader.ReadString();
						if (clippingRegion.IsEmpty || clippingRegion.Contains(p))
						{
							NamePoint sl = new NamePoint(p, slType, name);
							result.Add(sl);
						}
					}
				}
				else
					stream.Seek(extraDataLength, SeekOrigin.Current);
			}

			if (data != null)
				loadingEnvironment.ByteArrayCache.Return(data);

			return new EntityPackage<PointGeography>(result);
		}

		/// <summary>
		/// Matches on exact runtime type, so subclasses are not picked up. Both tunnel section
		/// types map to TunnelEntrance and are then split by te.Type. Unknown section types throw
		/// NotSupportedException.
		/// </summary>
		private static List<PointGeography> GetGeographyOfType(IEnumerable<PointGeography> geography, PointGeographyType type)
		{
			// Grab the matching set of geography
			Type matchType;
			switch (type)
			{
				case PointGeographyType.RailwayTunnelEntrance:
				case PointGeographyType.RoadTunnelEntrance:
				matchType = typeof(TunnelEntrance);
				break;

				case PointGeographyType.RoadLabel2:
				matchType = typeof(RoadLabel);
				break;

				case PointGeographyType.SceneryLabel:
				matchType = typeof(NamePoint);
				break;

				case PointGeographyType.InstrumentFan:
				matchType = typeof(InstrumentApproachFan);
				break;

				case PointGeographyType.MountainPass:
				matchType = typeof(MountainPass);
				break;

				case PointGeographyType.PointOfInterest:
				matchType = typeof(PointOfInterest);
				break;

				default:
				throw new NotSupportedException();
			}
			List<PointGeography> matches = new List<PointGeography>();
			foreach (PointGeography pg in geography)
			{
				if (pg.GetType() == matchType)
				{
					if (matchType == typeof(TunnelEntrance))
					{
						TunnelEntrance te = (TunnelEntrance)pg;
						if ((type == PointGeographyType.RailwayTunnelEntrance && te.Type == TunnelEntranceType.Railway) || (type == PointGeographyType.RoadTunnelEntrance && te.Type == TunnelEntranceType.Road))
							matches.Add(pg);
					}
					else
						matches.Add(pg);
				}
			}
			return matches;
		}

		/// <summary>
		/// Writes one section as type, element count, vertex byte length and extra byte length,
		/// followed by the two blocks. Both blocks are built in memory first because their lengths
		/// must come before them.
		/// </summary>
		private static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<PointGeography> input, PointGeographyType type)
		{
			List<PointGeography> data = GetGeographyOfType(input, type);
			if (data.Count == 0)
				return;
			coreWriter.Write((int)type);
			coreWriter.Write(data.Count);
			byte[] extraData;
			byte[] vertexData;
			using (MemoryStream extraDataStream = new MemoryStream())
			{
				using (MemoryStream vertexDataStream = new MemoryStream())
				{
					BinaryWriter extraDataWriter = new BinaryWriter(extraDataStream);
					BinaryWriter vertexDataWriter = new BinaryWriter(vertexDataStream);
					foreach (PointGeography pg in data)
					{
						// Latitude then longitude, 16 bytes per point, which is the layout the
						// reader's elements <= vertices / 16 check relies on.
						vertexDataWriter.Write((double)pg.Position.LatitudeInDegrees);
						vertexDataWriter.Write((double)pg.Position.LongitudeInDegrees);
						// MountainPass matches none of these branches, so its section carries an
						// empty extra block.
						if (type == PointGeographyType.RailwayTunnelEntrance || type == PointGeographyType.RoadTunnelEntrance)
						{
							TunnelEntrance te = (TunnelEntrance)pg;
							// Angles are halved to fit one byte, e.g. 270 degrees is stored as
							// 135.
							extraDataWriter.Write((byte)(te.AngleInDegrees / 2));
						}
						else if (type == PointGeographyType.PointOfInterest)
						{
							PointOfInterest pt = (PointOfInterest)pg;
							extraDataWriter.Write((byte)pt.Type);
							// BinaryWriter.Write(string) writes a length prefix, which ReadString
							// consumes on load.
							extraDataWriter.Write(pt.Name);
						}
						else if (type == PointGeographyType.InstrumentFan)
						{
							InstrumentApproachFan iaf = (InstrumentApproachFan)pg;
							extraDataWriter.Write((byte)(iaf.AngleInDegrees / 2));
							byte[] bytes = new byte[3];
							iaf.Icao.ToBytes(bytes, 0);
							extraDataWriter.Write(bytes);
						}
						else if (type == PointGeographyType.RoadLabel2)
						{
							RoadLabel rl = (RoadLabel)pg;
							extraDataWriter.Write((byte)rl.Type);
							extraDataWriter.Write((byte)(rl.AngleInDegrees / 2));
							extraDataWriter.Write(rl.Label);
						}
						else if (type == PointGeographyType.SceneryLabel)
						{
							NamePoint sl = (NamePoint)pg;
							extraDataWriter.Write((byte)sl.Type);
							extraDataWriter.Write(sl.Name);
						}
					}
					extraData = extraDataStream.ToArray();
					vertexData = vertexDataStream.ToArray();
				}
			}
			coreWriter.Write(vertexData.Length);
			coreWriter.Write(extraData.Length);
			coreWriter.Write(vertexData);
			coreWriter.Write(extraData);
		}
	}
}
