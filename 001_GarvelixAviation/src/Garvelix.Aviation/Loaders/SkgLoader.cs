/*
 * Serialises geography entities into a binary chart file and reads them back, with helpers for
 * vertical positions and point arrays. WriteGeography writes a header (key, negated format,
 * count), one west/north/east/south float box per entity, two int offset tables, a length-prefixed
 * geometry block and a block of per-entity attributes; geometry itself goes through
 * FloatGeometryLoader. LoadGeography picks the entity kind from the file name and checks the key.
 * It then either reads every entity in one pass or seeks entity by entity and keeps only those
 * whose box meets the clipping region. Writers and readers must agree on this byte layout exactly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Garvelix.Mapping;




namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Contains methods to read and write SKG files, all chart format
	/// versions.
	/// </summary>
	public static class SkgLoader
	{
		/// <summary>
		/// Magic number written first by WriteGeography and checked by LoadGeography; a stream that
		/// does not start with it is rejected with NotSupportedException.
		/// </summary>
		private const int BINARYKEY = 180179662;





		/// <summary>
		/// Splits one geometry across two streams: the integer shape tag, counts, flags and index
		/// lists go to mainWriter, and coordinates go to pointsWriter as latitude/longitude double
		/// pairs. Tags are 0 polygon, 1 polyline, 2 position, 3 HolyPolygonGeometry, 4 complex and
		/// 5 circle; any other geometry type throws NotSupportedException.
		/// </summary>
		public static void WriteGeometryDoubles(
			BinaryWriter mainWriter,
			BinaryWriter pointsWriter,
			Geometry geometry,
			VerticalGeometry verticalGeometry)
		{
			// The four vertical positions precede the tag, in the order ReadVerticalGeometry reads
			// them back; passing null writes nothing here, as WriteGeography does.
			if(verticalGeometry != null)
			{
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Bottom);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.BottomMax);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.Top);
				WriteVerticalPositionLegacy(mainWriter, verticalGeometry.TopMax);
			}

			CircleGeometry circle = geometry as CircleGeometry;
			if(circle != null)
			{
				mainWriter.Write(5);
				// A circle has no count: the points stream gets centre latitude, centre longitude
				// and radius.
				pointsWriter.Write((double)circle.Centre.LatitudeInDegrees);
				pointsWriter.Write((double)circle.Centre.LongitudeInDegrees);
				pointsWriter.Write(circle.Radius);
			}
			else
			{
				HolyPolygonGeometry holyPolygon = geometry as HolyPolygonGeometry;
				PolygonGeometry polygon;
				PolylineGeometry polyline;
				PositionGeometry position;
				ComplexGeometry complex;
				if(holyPolygon != null) // Must do this one before PolygonGeometry
				{
					mainWriter.Write(0x03);
					// Two zero doubles precede the ring points, as for plain polygons; polylines
					// have no such pair.
					pointsWriter.Write((double)0);
					pointsWriter.Write((double)0);

					mainWriter.Write(holyPolygon.Points.Length);
					foreach(EarthPosition point in holyPolygon.Points)
					{
						pointsWriter.Write((double)point.LatitudeInDegrees);
						pointsWriter.Write((double)point.LongitudeInDegrees);
					}

					// Example: three points with StartIndices {0} put tag 3, then 3, 1, 0 on the
					// main stream, and two zero doubles plus six coordinate doubles on the points
					// stream.
					mainWriter.Write(holyPolygon.StartIndices.Length);
					foreach(int index in holyPolygon.StartIndices)
					{
						mainWriter.Write(index);
					}
				}
				else if((polygon = geometry as PolygonGeometry) != null)
				{
					mainWriter.Write(0);
					pointsWriter.Write((double)0);
					pointsWriter.Write((double)0);

					mainWriter.Write(polygon.Points.Length);
					foreach(EarthPosition point in polygon.Points)
					{
						pointsWriter.Write((double)point.LatitudeInDegrees);
						pointsWriter.Write((double)point.LongitudeInDegrees);
					}
				}
				else if((polyline = geometry as PolylineGeometry) != null)
				{
					mainWriter.Write(1);

					mainWriter.Write(polyline.Points.Length);
					foreach(EarthPosition point in polyline.Points)
					{
						pointsWriter.Write((double)point.LatitudeInDegrees);
						pointsWriter.Write((double)point.LongitudeInDegrees);
					}
				}
				else if((position = geometry as PositionGeometry) != null)
				{
					mainWriter.Write(2);
					pointsWriter.Write((double)position.Position.LatitudeInDegrees);
					pointsWriter.Write((double)position.Position.LongitudeInDegrees);
				}
				else if((complex = geometry as ComplexGeometry) != null)
				{
					mainWriter.Write(4);

					mainWriter.Write(complex.Steps.Length);
					foreach(ComplexGeometryStep step in complex.Steps)
					{
						// Each step writes a 1/0 arc flag to main and its point to the points
						// stream; an arc adds Clockwise to main and radius plus end point to
						// points, so a reader must read the flag before it knows how many doubles
						// follow.
						ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;
						mainWriter.Write(arcStep != null ? 1 : 0);

						pointsWriter.Write((double)step.Point.LatitudeInDegrees);
						pointsWriter.Write((double)step.Point.LongitudeInDegrees);

						if(arcStep != null)
						{
							mainWriter.Write(arcStep.Clockwise);
							pointsWriter.Write(arcStep.Radius);
							pointsWriter.Write((double)arcStep.ToPoint.LatitudeInDegrees);
							pointsWriter.Write((double)arcStep.ToPoint.LongitudeInDegrees);
						}
					}
				}
				else
				{
					throw new NotSupportedException();
				}
			}
		}




		/// <summary>
		/// Writes a single VerticalPosition in the legacy file format.
		/// </summary>
		public static void WriteVerticalPositionLegacy(
			BinaryWriter mainWriter,
			VerticalPosition vp)
		{
			// Unlimited and Invalid have no type of their own on disk: both are stored as Altitude
			// with int.MaxValue or int.MinValue, and ReadVerticalPositionLegacy maps those two
			// values back, so a real altitude equal to either value reads back as the special one.
			if(vp == VerticalPosition.Unlimited)
			{
				mainWriter.Write((byte)VerticalPositionType.Altitude);
				mainWriter.Write(int.MaxValue);
			}
			else if(vp == VerticalPosition.Invalid)
			{
				mainWriter.Write((byte)VerticalPositionType.Altitude);
				mainWriter.Write(int.MinValue);
			}
			else
			{
				mainWriter.Write((byte)vp.Type);
				mainWriter.Write(vp.Value);
			}
		}




		public static void WriteGeography(
			Stream stream,
			IEnumerable<GeographyEntity> entities)
		{
			// The writer is not disposed, so the stream is left open for the caller.
			BinaryWriter output = new BinaryWriter(stream, UTF8Encoding.UTF8);


			GeographyEntity firstEntity = null;
			// Only the first entity decides the kind; entities is enumerated again for the count,
			// the boxes and the data, so it must yield the same items in the same order every
			// time.
			foreach(GeographyEntity e in entities){ firstEntity = e; break; }

			if(firstEntity == null)
			{
				// Empty input still gives a readable file: key, -2 (format 2), count 0 and a zero
				// geometry length, from which LoadGeography7Fast reads no boxes, skips 0 index
				// bytes, reads length 0 and returns an empty package.
				output.Write(BINARYKEY);
				output.Write(-2);
				output.Write(0);
				output.Write(0);
				Console.WriteLine("No entities found!");
				return;
			}

			// Each later entity is cast to the class matching this kind in the switch below, so
			// all entities are expected to be of the first one's class.
			SkgEntityType entityType;
			if(firstEntity is TerrainGeography)
				entityType = SkgEntityType.Land;
			else if(firstEntity is BuiltUpGeography)
				entityType = SkgEntityType.BuiltUp;
			else if(firstEntity is Railway)
				entityType = SkgEntityType.Railway;
			else if(firstEntity is Road)
				entityType = SkgEntityType.Road2;
			else if(firstEntity is River)
				entityType = SkgEntityType.River2;
			else if(firstEntity is TreesGeography)
				entityType = SkgEntityType.Trees;
			else if(firstEntity is Sand)
				entityType = SkgEntityType.Sand;
			else if(firstEntity is NameLine)
				entityType = SkgEntityType.SceneryLabel;
			else if(firstEntity is GroundCover)
				entityType = SkgEntityType.GroundCover;
			else if(firstEntity is PowerLineScenery)
				entityType = SkgEntityType.PowerLineScenery;
			else if(firstEntity is GeographicalBorder)
				entityType = SkgEntityType.GeographicalBorder;
			else throw new NotSupportedException();

			// Header: key, then for format 2 the negated format followed by the count; a format 1
			// file would carry only the count.
			output.Write(BINARYKEY);


			// 	int entityCount // Reading binary reader can turn the negated count into an actual count easily.
			int format = 2;
			// This count sizes the box array and both offset tables, which are filled by position
			// while enumerating.
			int entityCount = SerializationUtilities.GetEnumCount<GeographyEntity>(entities);
			if(format >= 2)
			{
				output.Write(-format);
				output.Write(entityCount);
			}
			else
			{
				output.Write(entityCount);
			}

			// 	BoundingBox[entityCount]
			if(format == 2)
			{
				// Four floats per entity in west, north, east, south order, matching the FromWNES
				// calls in the loaders; a region crossing the date line is stored as the full
				// -180..180 band. Example: start 10, span 5, north 50, south 40 gives 10, 50, 15,
				// 40.
				float[] sphereLimits = new float[entityCount * 4];
				int counter = 0;
				foreach(GeographyEntity entity in entities)
				{
					SphereRegion region = entity.Geometry.ClippingRegion;
					sphereLimits[counter * 4 + 0] = (float)(region.CrossesDateline ? -180 : region.LongitudeStart);
					sphereLimits[counter * 4 + 1] = (float)region.FurthestNorth;
					sphereLimits[counter * 4 + 2] = (float)(region.CrossesDateline ? 180 : region.LongitudeStart + region.LongitudeSpan);
					sphereLimits[counter++ * 4 + 3] = (float)region.FurthestSouth;
				}
				byte[] sphereLimitsBytes = new byte[sphereLimits.Length * 4];
				// BlockCopy copies the floats' in-memory bytes, the same layout MemoryMarshal.Cast
				// assumes when the loaders read them back.
				Buffer.BlockCopy(sphereLimits, 0, sphereLimitsBytes, 0, sphereLimitsBytes.Length);
				output.Write(sphereLimitsBytes);
			}
			else
			{
				// Double boxes take 8 bytes per value; LoadGeography7Slow and LoadGeography7Fast
				// accept only format 2 and throw for any other.
				double[] sphereLimits = new double[entityCount * 4];
				int counter = 0;
				foreach(GeographyEntity entity in entities)
				{
					SphereRegion region = entity.Geometry.ClippingRegion;
					sphereLimits[counter * 4 + 0] = region.CrossesDateline ? -180 : region.LongitudeStart;
					sphereLimits[counter * 4 + 1] = region.FurthestNorth;
					sphereLimits[counter * 4 + 2] = region.CrossesDateline ? 180 : region.LongitudeStart + region.LongitudeSpan;
					sphereLimits[counter++ * 4 + 3] = region.FurthestSouth;
				}
				byte[] sphereLimitsBytes = new byte[sphereLimits.Length * 8];
				Buffer.BlockCopy(sphereLimits, 0, sphereLimitsBytes, 0, sphereLimitsBytes.Length);
				output.Write(sphereLimitsBytes);
			}

			// 	int[entityCount]	// main entity data indices
			// 	int[entityCount] 	// points indices
			// 	int geometryDataLength
			// 	byte[] geometryData + byte[] mainData
			{
				// Each entity's start offset into the main block and into the geometry block is
				// recorded before its bytes are written; LoadGeography7Slow seeks straight to one
				// entity with them and derives geometry lengths from consecutive point offsets.
				int[] entityDataIndices = new int[entityCount];
				int[] pointsIndices = new int[entityCount];

				using(MemoryStream mainStream = new MemoryStream())
				using(MemoryStream geometryStream = new MemoryStream())
				{
					BinaryWriter mainWriter = new BinaryWriter(mainStream);
                    BinaryWriter geometryWriter = new BinaryWriter(geometryStream);

					int counter = 0;
					foreach(GeographyEntity entity in entities)
					{
						entityDataIndices[counter] = (int)mainStream.Position;
						pointsIndices[counter] = (int)geometryStream.Position;
						if(format == 2)
						{
							// Geometry floats go to the geometry block and its tag and counts to
							// main, then the kind-specific attributes below follow in main, so
							// CreateEntityCore must read them in that same order.
							FloatGeometryLoader.WriteGeometryFloats(mainWriter, geometryWriter, entity.Geometry, null);
						}
						else
						{
							SkgLoader.WriteGeometryDoubles(mainWriter, geometryWriter, entity.Geometry, null);
						}

						switch(entityType)
						{
							case SkgEntityType.Lake: break; // Nothing else to write
							case SkgEntityType.BuiltUp: break; // Nothing else to write
							case SkgEntityType.River: break; // Inherited from obsolete Rivers, no longer used.
							case SkgEntityType.Trees: break; // Nothing else to write
							case SkgEntityType.Sand: break; // Nothing else to write
							case SkgEntityType.Land:
								// Country code and name are joined into one length-prefixed
								// string.
								mainWriter.Write(((TerrainGeography)entity).CountryCode + ((TerrainGeography)entity).Name);
								break;
							case SkgEntityType.River2:
								River riverEntity = (River)entity;
								mainWriter.Write((byte)riverEntity.Type);
								break;
							case SkgEntityType.PowerLineScenery:
								mainWriter.Write(0);
								break;
							case SkgEntityType.Railway:
								// Only the Tunnel bit is kept, as a bool; the Railway2 case would
								// store all flags as a byte.
								bool tunnel = (((Railway)entity).Flags & RailwayFlags.Tunnel) == RailwayFlags.Tunnel;
								mainWriter.Write(tunnel);
								break;
							case SkgEntityType.Railway2:
								Railway railwayEntity = (Railway)entity;
								mainWriter.Write((byte)railwayEntity.Flags);
								break;
							case SkgEntityType.Road:
								mainWriter.Write(((Road)entity).Median);
								break;
							case SkgEntityType.Road2:
								Road road2Entity = (Road)entity;
								mainWriter.Write((byte)road2Entity.Type);
								mainWriter.Write(road2Entity.Median);
								break;
							case SkgEntityType.SceneryLabel:
								NameLine nameline = (NameLine)entity;
								mainWriter.Write((byte)nameline.Type);
								mainWriter.Write(nameline.Name);
								break;
							case SkgEntityType.GroundCover:
								GroundCover gd = (GroundCover)entity;

								mainWriter.Write((byte)gd.Type);
								break;
							case SkgEntityType.GeographicalBorder:
								mainWriter.Write(((GeographicalBorder)entity).Name);
								break;
							default: throw new NotSupportedException();
						}

						counter++;
					}

					byte[] bytes;

					// Write data tables
					bytes = new byte[entityDataIndices.Length * 4];
					Buffer.BlockCopy(entityDataIndices, 0, bytes, 0, bytes.Length);
					output.Write(bytes);

					bytes = new byte[pointsIndices.Length * 4];
					Buffer.BlockCopy(pointsIndices, 0, bytes, 0, bytes.Length);
					output.Write(bytes);

					// Write point data
					byte[] geometryBytes = geometryStream.ToArray();
					// Only the geometry block carries a length; the loaders use it to find where
					// main data begins.
					output.Write(geometryBytes.Length);
					output.Write(geometryBytes);

					// Write data
					byte[] mainBytes = mainStream.ToArray();
					output.Write(mainBytes);
				}
			}
		}




		/// <summary>
		/// Retrieves the geography entities stored in an SKG stream.
		/// </summary>
		/// <param name="filename">The filename of the stream, for parsing which type of entities this is.</param>
		/// <param name="stream">The source stream containing the data.</param>
		public static EntityPackage<GeographyEntity> LoadGeography(
			string filename,
			Stream stream,
			ChartLoadingEnvironment loadingEnvironment)
		{
			// An empty clipping region makes the internal overload load all entities, and NaN
			// leaves line complexity unchanged.
			return LoadGeography(filename, stream, SphereRegion.Empty, float.NaN, loadingEnvironment);
		}




		/// <summary>
		/// Retrieves the geography entities stored in an SKG stream.
		/// </summary>
		/// <param name="filename">The filename of the stream, for parsing which type of entities this is.</param>
		/// <param name="stream">The source stream containing the data.</param>
		public static EntityPackage<GeographyEntity> LoadGeography(
			string filename,
			Stream stream, 
			SphereRegion clippingRegion,
			float enforceLineComplexity,
			ChartLoadingEnvironment loadingEnvironment)
		{
			SkgEntityType type;
			// The kind comes from the name: a base name of WORLD, or a second extension of .LAND
			// (X.LAND.SKG becomes X.LAND, then .LAND), gives Land entities.
			string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename); // Whether it's a full path or not doesn't matter.
			if(filenameWithoutExtension == "WORLD")
			{
				type = SkgEntityType.Land;
			}
			else
			{
				switch(Path.GetExtension(filenameWithoutExtension).ToUpper(CultureInfo.InvariantCulture))
				{
				case ".LAND": type = SkgEntityType.Land; break;
				// Any other second extension, .ROADS2 and .RIVERS2 included, returns an empty
				// package without reading the stream.
				case ".ROADS2": case ".RIVERS2": default:
					return new EntityPackage<GeographyEntity>(new GeographyEntity[]{});
				}
			}

			return LoadGeography(type, stream, clippingRegion, enforceLineComplexity, false, loadingEnvironment);
		}




		/// <summary>
		/// Retrieves the geography entities stored in an SKG stream.
		/// </summary>
		/// <param name="type">The type of geography entities stored in the SKG file.</param>
		/// <param name="stream">The source stream containing the data.</param>
		/// <param name="tileOptimized">Defines whether the file is really geared to be loaded one chart at a time for this very tile.</param>
		internal static EntityPackage<GeographyEntity> LoadGeography(
			SkgEntityType type,
			Stream stream,
			SphereRegion clippingRegion,
			float enforceLineComplexity, // NaN == no action
			bool tileOptimized,
			ChartLoadingEnvironment loadingEnvironment)
		{
			BinaryReader input = new BinaryReader(stream);


			// Length and the later seeks need a seekable stream. An empty stream returns null,
			// whereas unknown file names in the caller return an empty package.
			if(input.BaseStream.Length == 0) return null;


            if(input.ReadInt32() != BINARYKEY) throw new NotSupportedException();


			// Three paths: no region loads everything in one pass; a tile-optimized file is loaded
			// whole and filtered by box; otherwise entities are read one at a time by seeking, so
			// those outside the region cost no geometry reads. Only the last path passes
			// enforceLineComplexity on.
			if(clippingRegion.IsEmpty)
			{
				return LoadGeography7Fast(type, input, loadingEnvironment);
			}
			else
			{
				if(tileOptimized)
				{
					EntityPackage<GeographyEntity> package = LoadGeography7Fast(type, input, loadingEnvironment);
					List<GeographyEntity> list = new List<GeographyEntity>(package.Entities);
					// Filtering uses the stored box only, so an entity is kept when its box meets
					// the region even if its shape does not.
					list.RemoveAll(p => !p.Geometry.ClippingRegion.IntersectsWith(clippingRegion));
					return new EntityPackage<GeographyEntity>(list) {
                        Filename = package.Filename,
                        User = package.User,
					};
				}
				else
				{
    				return LoadGeography7Slow(type, input, clippingRegion, enforceLineComplexity, loadingEnvironment);
				}
			}
		}
        
        
        
        
        
		/// <summary>
		/// Expects the reader just after the key. A non-negative first int is a format 1 count; a
		/// negative one is the negated format, followed by the count.
		/// </summary>
		private static EntityPackage<GeographyEntity> LoadGeography7Slow(
			SkgEntityType type,
			BinaryReader reader,
			SphereRegion scope,
			float enforceLineComplexity,
			ChartLoadingEnvironment loadingEnvironment)
		{
			int format = 1;
			int entityCount = reader.ReadInt32();
			if(entityCount < 0)
			{
				format = -entityCount;
				entityCount = reader.ReadInt32();
			}

			List<GeographyEntity> entities = new List<GeographyEntity>(entityCount);

			if(format == 2)
			{
				// Absolute section offsets derived from the count. Example with 3 entities after a
				// 12-byte header: boxes at 12, main offsets at 60, point offsets at 72, geometry
				// length at 84, geometry at 88, main data at 88 plus that length.
				int spherelimitsOffset      = (int)reader.BaseStream.Position;
				int entityDataIndicesOffset = spherelimitsOffset      + entityCount * (4 * 4);
				int pointsIndicesOffset     = entityDataIndicesOffset + entityCount * 4;
				int mainPointsDataOffset    = pointsIndicesOffset     + entityCount * 4 + 4;

				reader.BaseStream.Seek(mainPointsDataOffset - 4, SeekOrigin.Begin);
				int geometryLength          = reader.ReadInt32();
				int mainEntityDataOffset    = mainPointsDataOffset    + geometryLength;

				reader.BaseStream.Seek(mainEntityDataOffset, SeekOrigin.Begin);
				// Boxes and main offsets are read in windows of up to 512 entities (8192 bytes of
				// floats, 2048 bytes of ints); both counters start at int.MaxValue so the first
				// iteration loads a window.
				byte[] sharedChunk = loadingEnvironment.ByteArrayCache.Rent(8192);
				ReadOnlySpan<float> sphereLimits = null;
				int sphereLimitsCounter = int.MaxValue;
				
				byte[] indicesInSmallChunk = loadingEnvironment.ByteArrayCache.Rent(2048);
				ReadOnlySpan<int> entityDataIndices = null;
				int entityDataIndicesCounter = int.MaxValue;

				for(int i = 0; i < entityCount; i++)
				{
					if(sphereLimitsCounter >= 2048)
					{
						// The seek is needed because reading an entity below moves the stream;
						// spherelimitsOffset has advanced 16 bytes per entity, so the window
						// starts at entity i.
						reader.BaseStream.Seek(spherelimitsOffset, SeekOrigin.Begin);
						int count0 = Math.Min(entityCount - i, 512);
						reader.BaseStream.ReadExactly(sharedChunk, 0, count0 * 4 * 4);
						sphereLimits = MemoryMarshal.Cast<byte, float>(sharedChunk);
						sphereLimitsCounter = 0;
					}
					SphereRegion region = SphereRegion.FromWNES(sphereLimits[sphereLimitsCounter +0], sphereLimits[sphereLimitsCounter + 1], sphereLimits[sphereLimitsCounter + 2], sphereLimits[sphereLimitsCounter + 3]);
					sphereLimitsCounter += 4;

					if(entityDataIndicesCounter >= 512)
					{
						reader.BaseStream.Seek(entityDataIndicesOffset, SeekOrigin.Begin);
						int count1 = Math.Min(entityCount - i, 512);
						reader.BaseStream.ReadExactly(indicesInSmallChunk, 0, count1 * 4);
						entityDataIndices = MemoryMarshal.Cast<byte, int>(indicesInSmallChunk);
						entityDataIndicesCounter = 0;
					}
					int realOffsetOfMainData = entityDataIndices[entityDataIndicesCounter++];
					
					if(region.IntersectsWith(scope))
					{
						// pointsIndicesOffset is at this entity's slot, so this reads its own
						// offset and, for all but the last entity, the next one's.
						reader.BaseStream.Seek(pointsIndicesOffset, SeekOrigin.Begin);

						// Read wkb data offset...
						int pointsOffset = reader.ReadInt32();

						// ...and the number of bytes is calculated from the next offset...
						int length;
						if(i < entityCount - 1) length = reader.ReadInt32() - pointsOffset;
						else                    length = mainEntityDataOffset - pointsOffset - mainPointsDataOffset;

						reader.BaseStream.Seek(mainPointsDataOffset + pointsOffset, SeekOrigin.Begin);
						int counter = 0;

						// length / 4 because the geometry block holds 4-byte floats.
						ReadOnlySpan<float> lumpOfFloats = loadingEnvironment.ReadFloatsFromStream(reader.BaseStream, length / 4);

						// Read file contents
						reader.BaseStream.Seek(mainEntityDataOffset + realOffsetOfMainData, SeekOrigin.Begin);

						// counter starts at 0 because lumpOfFloats holds only this entity's
						// floats; attributes come from reader, now positioned at the entity's main
						// data.
						GeographyEntity entity = FloatGeometryLoader.CreateEntityCore(reader, region, lumpOfFloats, ref counter, type, enforceLineComplexity, loadingEnvironment);

						entities.Add(entity);
					}
					// Advanced for every entity, skipped ones included, so window refills and the
					// points slot stay aligned with i.
					spherelimitsOffset      += 16;
					entityDataIndicesOffset +=  4;
					pointsIndicesOffset     +=  4;
				}

				loadingEnvironment.ByteArrayCache.Return(sharedChunk);
				loadingEnvironment.ByteArrayCache.Return(indicesInSmallChunk);

				return new EntityPackage<GeographyEntity>(entities);
			}
			else
			{
				throw new NotSupportedException();
			}
		}
        
        
        
        
        
		/// <summary>
		/// Reads every entity in file order without the offset tables: after the boxes it skips
		/// both tables (8 bytes per entity), loads the whole geometry block and leaves the stream
		/// at the main data. CreateEntityCore then takes attributes from reader and floats through
		/// the shared bufferPointCounter, which works only because WriteGeography emits both blocks
		/// in entity order.
		/// </summary>
		private static EntityPackage<GeographyEntity> LoadGeography7Fast(
			SkgEntityType type,
			BinaryReader reader,
			ChartLoadingEnvironment loadingEnvironment)
		{
			int format = 1;
			int entityCount = reader.ReadInt32();
			if(entityCount < 0)
			{
				format = -entityCount;
				entityCount = reader.ReadInt32();
			}
			if(format == 2)
			{
				byte[] sphereLimitsBytes = loadingEnvironment.ByteArrayCache.Rent(entityCount * 4 * 4);
				reader.BaseStream.ReadExactly(sphereLimitsBytes, 0, entityCount * 4 * 4);
				var sphereLimits = MemoryMarshal.Cast<byte, float>(sphereLimitsBytes);

				reader.BaseStream.Seek(entityCount * 8, SeekOrigin.Current);
				int bufferLength = reader.ReadInt32();
				byte[] buffer = loadingEnvironment.ByteArrayCache.Rent(bufferLength);
				reader.BaseStream.ReadExactly(buffer, 0, bufferLength);
				ReadOnlySpan<float> bufferOfFloats = MemoryMarshal.Cast<byte, float>(buffer);

				GeographyEntity[] result = new GeographyEntity[entityCount];

				int bufferPointCounter = 0;
				for(int entityCounterLoopVar = 0; entityCounterLoopVar < entityCount; entityCounterLoopVar++)
				{
					int e4 = entityCounterLoopVar * 4;
					SphereRegion region = SphereRegion.FromWNES(sphereLimits[e4 + 0], sphereLimits[e4 + 1], sphereLimits[e4 + 2], sphereLimits[e4 + 3]);

                    result[entityCounterLoopVar] = FloatGeometryLoader.CreateEntityCore(reader, region, bufferOfFloats, ref bufferPointCounter, type, float.NaN, loadingEnvironment);
				}

				// Buffers go back only after the loop, since the spans from MemoryMarshal.Cast
				// view the rented arrays directly.
				loadingEnvironment.ByteArrayCache.Return(buffer);
				loadingEnvironment.ByteArrayCache.Return(sphereLimitsBytes);
				return new EntityPackage<GeographyEntity>(result);
			}
			else
			{
				throw new NotSupportedException();
			}
		}




		/// <summary>
		/// Reads the four positions in the order WriteGeometryDoubles writes them: bottom,
		/// bottomMax, top, topMax.
		/// </summary>
		public static VerticalGeometry ReadVerticalGeometry(BinaryReader reader)
		{
			VerticalPosition bottom    = ReadVerticalPositionLegacy(reader);
			VerticalPosition bottomMax = ReadVerticalPositionLegacy(reader);
			VerticalPosition top       = ReadVerticalPositionLegacy(reader);
			VerticalPosition topMax    = ReadVerticalPositionLegacy(reader);
			return new VerticalGeometry(bottom, bottomMax, top, topMax);
		}




		public static VerticalPosition ReadVerticalPositionLegacy(BinaryReader reader)
		{
			VerticalPositionType referenceType  = (VerticalPositionType)reader.ReadByte();
			int                  referenceValue = reader.ReadInt32();

			// Reverses WriteVerticalPositionLegacy's encoding: Altitude with int.MinValue becomes
			// Invalid, with int.MaxValue Unlimited; other types keep those values as plain
			// numbers.
			if(referenceType == VerticalPositionType.Altitude && referenceValue == int.MinValue)
			{
				return VerticalPosition.Invalid;
			}
			if(referenceType == VerticalPositionType.Altitude && referenceValue == int.MaxValue)
			{
				return VerticalPosition.Unlimited;
			}
			return new VerticalPosition(referenceType, referenceValue);
		}




		/// <summary>
		/// Reads pointCount pairs of doubles, 16 bytes per point, so 10 points consume 160 bytes;
		/// the second double of each pair is passed first to EarthPosition, and in
		/// WriteGeometryDoubles' layout the first double of a pair is latitude.
		/// </summary>
		public static EarthPosition[] ReadPoints(Stream stream, int pointCount, ChartLoadingEnvironment loadingEnvironment)
		{
			byte[] terrainBytes = loadingEnvironment.ByteArrayCache.Rent(pointCount * 8 * 2);
			stream.ReadExactly(terrainBytes, 0, pointCount * 8 * 2);
			var coordinates = MemoryMarshal.Cast<byte, double>(terrainBytes);

			EarthPosition[] points = new EarthPosition[pointCount];

			for(int i = 0; i < points.Length; i++)
			{
				points[i] = new EarthPosition(coordinates[i * 2 + 1], coordinates[i * 2 + 0]);
			}

			loadingEnvironment.ByteArrayCache.Return(terrainBytes);

			return points;
		}
	}
}
