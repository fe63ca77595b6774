/*
 * Reads and writes airfield lists in two formats: a compact binary layout embedded in chart files,
 * and an XML document. LoadAirfieldsFromBinary reads each record's core fields right away and
 * records two offsets per airfield: where the record starts and where its mapped-entity block
 * starts. DelayLoadAirfieldInformation later uses these offsets to reopen the chart file and fill
 * in the contact fields and map details. SaveAirfieldsToBinary writes the same layout, with all
 * airfield records first and the mapped-entity blocks after them. SaveAirfieldsToXml and
 * LoadAirfieldsFromXml store every section inline, and small helpers convert enums to and from
 * text codes. The only shared state is an optional magnetic-declination calculator, used when
 * converting runway identifiers to alignments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Contains methods for loading and saving airfields.
	/// </summary>
	public static class AerodromeLoader
	{
		/// <summary>
		/// First Int32 of every binary airfield list. SaveAirfieldsToBinary writes it, and
		/// LoadAirfieldsFromBinary throws NotSupportedException when a stream starts with any other
		/// value.
		/// </summary>
		const int BINARYKEY = 655848236;

		/// <summary>
		/// Shared by all calls and replaced through SetMagneticDeclinationCalculator. Only
		/// ConvertRunwayIdentifierToAlignment reads it, and it applies no declination correction
		/// while this is null.
		/// </summary>
		static Garvelix.Aviation.Managers.MagneticDeclination magneticDeclination;

		/// <summary>
		/// Loads the airfields from the binary data contained in the supplied stream.
		/// </summary>
		/// <param name="file">The embedded chart file the data comes from.</param>
		/// <param name="stream">The stream to read from.</param>
		/// <returns>Loaded airfields.</returns>
		public static EntityPackage<Aerodrome> LoadAirfieldsFromBinary(ChartFileEmbeddedFile file, Stream stream)
		{
			// Every offset stored on an airfield is measured from this start of the list, not from
			// the start of the stream, so the list can sit anywhere inside a larger chart file.
			uint airfieldListOffset = (uint)stream.Position;

			// The reader is never disposed, so the caller's stream stays open. Strings are
			// length-prefixed UTF-8, the same form BinaryWriter produces in SaveAirfieldsToBinary.
			var reader = new BinaryReader(stream, Encoding.UTF8);
			int key = reader.ReadInt32();
			if (key != BINARYKEY)
				throw new NotSupportedException();

			// The record count follows the key. A negative count makes the array allocation throw
			// before any record is read.
			var airfields = new Aerodrome[reader.ReadInt32()];
			for (int i = 0; i < airfields.Length; i++)
			{
				// Offset of this record's first byte relative to the list start.
				// DelayLoadAirfieldInformation seeks back here to re-read the record's header.
				uint airfieldOffset = (uint)stream.Position - airfieldListOffset;

				// Read only to advance the reader. The value is not kept.
				string uniqueIdentifier = reader.ReadString();   // unique identifier

				string name = reader.ReadString();
				var position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
				string icaoIdentifier = reader.ReadString();
				// An empty ICAO string stands for an airfield without an ICAO entity, matching the
				// empty string the writer emits for a null IcaoEntity.
				var icaoEntity = icaoIdentifier.Length == 0 ? null : IcaoEntity.GetIcaoEntity(icaoIdentifier);
				string localIdentifier = reader.ReadString();
				float elevation = reader.ReadSingle();
				var trafficType = (AirfieldPrimaryTrafficType)reader.ReadInt32();
				var facilityType = (AirfieldFacilityType)reader.ReadInt32();
				string circuits = reader.ReadString();
				// Every string up to caution must be consumed to keep the reader aligned, but of
				// these only circuits is used now. DelayLoadAirfieldInformation later assigns the
				// PPR contact, URL, email and opening hours, and the remaining strings are
				// dropped.
				string operatorString = reader.ReadString();     // operator
				string pprContact = reader.ReadString();
				var availability = (AirfieldAvailability)reader.ReadByte();
				string url = reader.ReadString();
				string email = reader.ReadString();
				string openingHours = reader.ReadString();
				string landingFee = reader.ReadString();
				string remarks = reader.ReadString();
				string caution = reader.ReadString();

				var airfield = new Aerodrome(name, position, icaoEntity, localIdentifier)
				{
					Elevation = elevation,
					TrafficType = trafficType,
					FacilityType = facilityType,
					Circuits = circuits,
					Availability = availability
				};

				// Together with DelayLoadBaseOffset, this lets DelayLoadAirfieldInformation find
				// the chart file and this exact record again.
				airfield.DelayLoadSourceFile = file;
				airfield.DelayLoadBaseOffset = airfieldOffset;

				// Runways is always assigned, even when the count is zero, and each runway gets a
				// back-reference to its airfield.
				int runwayCount = reader.ReadInt32();
				var runways = new Runway[runwayCount];
				for (int j = 0; j < runwayCount; j++)
				{
					var runway = DeserializeRunwayFromBinary(reader);
					runway.Airfield = airfield;
					runways[j] = runway;
				}
				airfield.Runways = runways;

				// When the count is zero, Frequencies is left as the Aerodrome constructor set it.
				// The fuel list below follows the same rule.
				int radioStationCount = reader.ReadInt32();
				if (radioStationCount != 0)
				{
					var frequencies = new RadioStation[radioStationCount];
					for (int j = 0; j < radioStationCount; j++)
					{
						frequencies[j] = DeserializeFrequencyFromBinary(reader);
					}
					airfield.Frequencies = frequencies;
				}

				int fuelCount = reader.ReadInt32();
				if (fuelCount != 0)
				{
					var fuels = new AirfieldFuel[fuelCount];
					for (int j = 0; j < fuelCount; j++)
					{
						fuels[j] = DeserializeFuelFromBinary(reader);
					}
					airfield.Fuel = fuels;
				}

				// 0xffffff is a sentinel for "no embedded mapped-entity block". The loop after all
				// records turns it into 0, and rebases every real offset.
				airfield.DelayLoadMappedEntityOffset = 0xffffff;

				// A count of exactly 1 introduces the versioned layout: version, layer code, then
				// either embedded layer info or 20 bytes of cache data. Any other count, zero
				// included, is a legacy list of that many fixed-shape entries, which are skipped.
				int mappedEntitiesCount = reader.ReadInt32();
				if (mappedEntitiesCount == 1)
				{
					// The version is read so the reader stays aligned, but no branch depends on
					// it.
					int mappedEntitiesVersion = reader.ReadInt32();
					string layerCode = reader.ReadString();
					// SaveAirfieldsToBinary always writes the layer code "X", so its own output
					// always takes this branch.
					if (layerCode.Length > 0 && layerCode[0] == 'X')
					{
						// Embedded layer info
						airfield.AreaClippingRegion = SphereRegion.FromWNES(
							reader.ReadSingle(),
							reader.ReadSingle(),
							reader.ReadSingle(),
							reader.ReadSingle());
						// Offset of this airfield's block inside the mapped-entities section that
						// follows all records. It is still relative to that section and is rebased
						// after the loop.
						airfield.DelayLoadMappedEntityOffset = (uint)reader.ReadInt32();
					}
					else
					{
						// Drop cache information
						reader.ReadBytes(5 * 4);
					}
				}
				else
				{
					for (int j = 0; j < mappedEntitiesCount; j++)
					{
						SkipLegacyMappedEntity(reader);
					}
					// Legacy entries give no clipping area, so the region is derived from the
					// airfield's own data instead.
					airfield.UpdateClippingRegion();
				}

				airfields[i] = airfield;
			}

			// The mapped-entities section starts right after the last record. For example, if
			// records end 4000 bytes after the list start and a block sits 120 bytes into the
			// section, the stored offset becomes 4120. The base is at least 8 (key plus count), so
			// a rebased offset can never be 0.
			uint mappedEntitiesOffsetBase = (uint)stream.Position - airfieldListOffset;
			foreach (var airfield in airfields)
			{
				if (airfield.DelayLoadMappedEntityOffset != 0xffffff)
				{
					airfield.DelayLoadMappedEntityOffset += mappedEntitiesOffsetBase;
				}
				else
				{
					// DelayLoadAirfieldInformation treats 0 as "no mapped entities to load".
					airfield.DelayLoadMappedEntityOffset = 0;
				}
			}

			return new EntityPackage<Aerodrome>(airfields);
		}

		/// <summary>
		/// Consumes one legacy entry (Int32, string, two doubles, Int32) without building anything
		/// from it.
		/// </summary>
		private static void SkipLegacyMappedEntity(BinaryReader reader)
		{
			reader.ReadInt32();
			reader.ReadString();
			reader.ReadDouble();
			reader.ReadDouble();
			reader.ReadInt32();
		}

		private static AirfieldFuel DeserializeFuelFromBinary(BinaryReader reader)
		{
			// The fuel type is stored as an Int32, but only its low byte survives the cast before
			// conversion to FuelType.
			var type = (FuelType)(byte) reader.ReadInt32();
			string comments = reader.ReadString();
			return new AirfieldFuel(type, comments);
		}

		private static RadioStation DeserializeFrequencyFromBinary(BinaryReader reader)
		{
			string designation = reader.ReadString();
			string callsign = reader.ReadString();
			// Frequencies are stored as whole thousandths. For example, 118525 reads back as
			// 118.525, and SerializeFrequencyToBinary multiplies by 1000 and rounds to produce it.
			decimal frequency = reader.ReadInt32() / 1000m;
            double radius = reader.ReadDouble();
            string qualifier = reader.ReadString();
            return new RadioStation(designation, callsign, frequency, radius, qualifier);
		}

		private static Runway DeserializeRunwayFromBinary(BinaryReader reader)
		{
			// Runway layout: length and width as singles, an active flag, notes, a surface byte
			// and three padding bytes. Then come the base end, a has-far-end flag, and the far end
			// when that flag is true.
			float length = reader.ReadSingle();
			float width = reader.ReadSingle();
			bool active = reader.ReadBoolean();
			string notes = reader.ReadString();
            var surfaceType = (RunwaySurfaceType)reader.ReadByte();
			// SerializeRunwayToBinary writes three zero bytes here, so these must be skipped to
			// reach the base end.
			reader.ReadBytes(3); // padding

			var runway = new Runway(length, width, surfaceType) { Disused = !active, Notes = notes };
			runway.BaseEnd = DeserializeRunwayEndFromBinary(reader, runway);
			// A false flag means no far end was stored. A placeholder end with an empty identifier
			// is created, so FarEnd is never null. SerializeRunwayToBinary always writes true.
			if (reader.ReadBoolean())
				runway.FarEnd = DeserializeRunwayEndFromBinary(reader, runway);
			else
				runway.FarEnd = new RunwayEnd(runway, String.Empty);
			return runway;
		}

		private static RunwayEnd DeserializeRunwayEndFromBinary(BinaryReader reader, Runway runway)
		{
			// Runway-end layout: identifier, longitude and latitude as doubles, elevation, one
			// further single, an accuracy byte, the displacement as UInt16, the lighting word,
			// then 9 padding bytes.
			string identifier = reader.ReadString();
			var position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
			float elevation = reader.ReadSingle();
			// The writer stores the end's true bearing in this slot. It is read here only to keep
			// the reader aligned.
			reader.ReadSingle();
			var accuracy = (RunwayAccuracy) reader.ReadByte();
			ushort displacement = reader.ReadUInt16();
            var runwayEnd = new RunwayEnd(runway, identifier) { ThresholdPosition = position, ThresholdElevation = elevation, ThresholdDisplacement = displacement };
            // Any displacement read above 5000 is replaced with 0.
            if (runwayEnd.ThresholdDisplacement > 5000)
                runwayEnd.ThresholdDisplacement = 0;

            // Accuracy belongs to the runway, not the end. When both ends are read, the far end's
            // value is the one that remains.
            runway.Accuracy = accuracy;
			runwayEnd.Lighting = new RunwayEndLighting(reader.ReadUInt32());
			// SerializeRunwayEndToBinary pads each end with 9 zero bytes, which are consumed here.
			reader.ReadBytes(9); // padding
			return runwayEnd;
		}

		/// <summary>
		/// Saves the supplied airfields and their runways to the supplied file.
		/// </summary>
		/// <param name="stream">The file to save to.</param>
		/// <param name="airfields">The airfields to write.</param>
		public static void SaveAirfieldsToBinary(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			// The airfield records and the mapped entities are written to memory first so the
			// mapped entities can follow all airfield records in the output.
			using (var data = new MemoryStream())
			using (var mappedEntitiesData = new MemoryStream())
			{
				// Field order and encoding must stay in step with LoadAirfieldsFromBinary and
				// DelayLoadAirfieldInformation. Adding, removing or reordering a write here shifts
				// every later field for both readers.
				var writer = new BinaryWriter(data, Encoding.UTF8);
				var entitiesWriter = new BinaryWriter(mappedEntitiesData, Encoding.UTF8);

				writer.Write(BINARYKEY);
				// The count is written before any record, so it must equal the number of items the
				// loop below yields.
				writer.Write(airfields.GetEnumCount());

				foreach (var airfield in airfields)
				{
					// The unique identifier, operator, landing fee, remarks and caution slots are
					// written as empty strings, keeping the record layout the loaders expect.
					writer.Write(String.Empty);     // unique identifier
					writer.Write(((Entity)airfield).Name);
					// Longitude comes before latitude. Both readers build EarthPosition from the
					// two doubles in this order.
					writer.Write((double)airfield.Position.LongitudeInDegrees);
					writer.Write((double)airfield.Position.LatitudeInDegrees);
					writer.Write(airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : String.Empty);
					writer.Write(airfield.LocalIdentifier);
					writer.Write(airfield.Elevation);
					writer.Write((int)airfield.TrafficType);
					writer.Write((int)airfield.FacilityType);
					writer.Write(airfield.Circuits);
					writer.Write(String.Empty);     // operator
					writer.Write(airfield.Telephone);
					// Availability takes a single byte, unlike the traffic and facility types,
					// which take four bytes each.
					writer.Write((byte)airfield.Availability);
					writer.Write(airfield.Url);
					writer.Write(airfield.Email);
					writer.Write(airfield.OpeningHours);
					writer.Write(String.Empty);     // landing fee
					writer.Write(String.Empty);     // remarks
					writer.Write(String.Empty);     // caution

					writer.Write(airfield.Runways.Length);
					foreach (var runway in airfield.Runways)
						SerializeRunwayToBinary(writer, runway);

					writer.Write(airfield.Frequencies.Length);
					foreach (var frequency in airfield.Frequencies)
						SerializeFrequencyToBinary(writer, frequency);

					writer.Write(airfield.Fuel.Length);
					foreach (var fuel in airfield.Fuel)
						SerializeFuelToBinary(writer, fuel);

					// An airfield with mapped entities gets the versioned form: count 1, version
					// 0, layer code "X", the clipping bounds, and the block offset. An airfield
					// without them gets count 0, which the loader reads as an empty legacy list.
					if (airfield.MappedEntities.Length != 0)
					{
						writer.Write(1);
						writer.Write(0);
						writer.Write("X");
						// The bounds are written west, north, east, south, the order
						// SphereRegion.FromWNES expects when reading.
						writer.Write((float) airfield.AreaClippingRegion.LongitudeStart);
						writer.Write((float) airfield.AreaClippingRegion.FurthestNorth);
						// East is derived as start plus span. For example, a start of -1.5 with a
						// span of 0.25 gives -1.25.
						writer.Write((float) (airfield.AreaClippingRegion.LongitudeStart + airfield.AreaClippingRegion.LongitudeSpan));
						writer.Write((float) airfield.AreaClippingRegion.FurthestSouth);
						// The position is taken before the block is appended, so it points at the
						// block's length prefix. The loader later adds the size of the airfield
						// section to it.
						writer.Write((int) entitiesWriter.BaseStream.Position);

						SerializeMappedEntitiesToBinary(entitiesWriter, airfield.MappedEntities);
					}
					else
					{
						writer.Write(0);
					}
				}

				// Records go out first and entity blocks second. The loader relies on this order
				// when it takes the end of the records as the base of the mapped-entities section.
				var filedata = data.ToArray();
				stream.Write(filedata, 0, filedata.Length);

				filedata = mappedEntitiesData.ToArray();
				stream.Write(filedata, 0, filedata.Length);
			}
		}

		private static Entity DeserializeMappedEntityFromBinary(BinaryReader reader, out bool cancelLoading)
		{
			// Reads one entity: a kind byte (0 spot, 1 polygon, 2 polyline, 3 holed polygon, 4
			// circle) and then its payload. Null means there was nothing to keep. cancelLoading
			// means the payload length is unknown, so the caller cannot continue.
			cancelLoading = false;

			byte kind = reader.ReadByte();
			if (kind == 0)
			{
				var type = (AirfieldSpotEntityType)reader.ReadByte();
				// Spot positions are stored as two singles, longitude first, and widened to build
				// the EarthPosition.
				var position = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());

				switch (type)
				{
					case AirfieldSpotEntityType.HelicopterLandingArea:
						return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, reader.ReadString());

					case AirfieldSpotEntityType.Business:
						return new AirfieldBusiness(position, (AirfieldBusinessType)reader.ReadByte(), reader.ReadString());

					case AirfieldSpotEntityType.Windsock:
						return new AirfieldWindsock(position);

					case AirfieldSpotEntityType.YellowC:
					case AirfieldSpotEntityType.Beacon:
					case AirfieldSpotEntityType.FuelPump:
						return new AirfieldSpotEntity(position, type);

					// Reserved types produce no entity. These cases consume exactly the bytes each
					// reserved shape carries, so the next entity starts aligned.
					case AirfieldSpotEntityType.Reserved1:
					case AirfieldSpotEntityType.Reserved2:
					case AirfieldSpotEntityType.Reserved3:
					case AirfieldSpotEntityType.Reserved4:
					case AirfieldSpotEntityType.Reserved5:
						return null;

					case AirfieldSpotEntityType.ReservedByte1:
					case AirfieldSpotEntityType.ReservedByte2:
					case AirfieldSpotEntityType.ReservedByte3:
						reader.ReadByte();
						return null;

					case AirfieldSpotEntityType.ReservedString1:
					case AirfieldSpotEntityType.ReservedString2:
					case AirfieldSpotEntityType.ReservedString3:
						reader.ReadString();
						return null;

					case AirfieldSpotEntityType.ReservedByteString1:
					case AirfieldSpotEntityType.ReservedByteString2:
					case AirfieldSpotEntityType.ReservedByteString3:
						reader.ReadByte();
						reader.ReadString();
						return null;

					case AirfieldSpotEntityType.ReservedObstacle:
						reader.ReadByte();
						reader.ReadSingle();
						return null;

					case AirfieldSpotEntityType.ReservedEmpty1:
					case AirfieldSpotEntityType.ReservedEmpty2:
					case AirfieldSpotEntityType.ReservedEmpty3:
						return null;

					default:
						// An undefined spot type has an unknown payload size. The caller therefore
						// stops, keeping whatever it has read so far.
						cancelLoading = true;
						return null;
				}
			}
			else if (kind >= 1 && kind <= 4)
			{
				MultiplePointsGeometry geometry = null;
				switch (kind)
				{
					case 1:
					case 2:
					{
						// Point count is an Int16 followed by longitude/latitude single pairs. The
						// same payload is used for polygons (kind 1) and polylines (kind 2).
						var points = new EarthPosition[reader.ReadInt16()];
						for (int j = 0; j < points.Length; j++)
							points[j] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						if (kind == 1)
							geometry = new PolygonGeometry(points);
						else
							geometry = new PolylineGeometry(points);
						break;
					}

					case 3:
					{
						// Holed-polygon layout: point count as Int16, start-index count as a byte,
						// all points, then each start index as an Int16.
						var points = new EarthPosition[reader.ReadInt16()];
						var startIndices = new int[reader.ReadByte()];

						for (int j = 0; j < points.Length; j++)
							points[j] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						for (int j = 0; j < startIndices.Length; j++)
							startIndices[j] = reader.ReadInt16();
						geometry = new HolyPolygonGeometry(points, startIndices);
						break;
					}

					case 4:
					{
						var centre = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						var radius = reader.ReadSingle();
                        geometry = new CircleGeometry(centre, radius);
						break;
					}
				}

				// The detail type byte comes after the geometry. Some types are followed by extra
				// bytes or strings, and these must be read in the exact order the serializer wrote
				// them.
				var type = (AirfieldDetail2DType)reader.ReadByte();
				switch (type)
				{
					case AirfieldDetail2DType.Surface:
						return new AirfieldSurfaceDetail(geometry, (AirfieldSurfaceType)reader.ReadByte());

					case AirfieldDetail2DType.MainPerimeter:
						return AirfieldDetail2D.CreateMainPerimeter(geometry);

					case AirfieldDetail2DType.Building:
						return new AirfieldBuilding(geometry);

					case AirfieldDetail2DType.SignalSquare:
						return AirfieldDetail2D.CreateSignalSquare(geometry);

					case AirfieldDetail2DType.BorderedSurface:
						return new AirfieldBorderedSurface(geometry, (AirfieldSurfaceType)reader.ReadByte(), (AirfieldSurfaceBorderType)reader.ReadByte());

					case AirfieldDetail2DType.BorderLine:
						// For line-based types the geometry must be a polyline. Any other kind
						// makes this cast throw InvalidCastException.
						return new AirfieldBorderLine((PolylineGeometry) geometry, (AirfieldSurfaceBorderType)reader.ReadByte());

					case AirfieldDetail2DType.LineLabel:
						return new AirfieldLineLabel((PolylineGeometry) geometry, (LineLabelType)reader.ReadByte(), reader.ReadString());

					case AirfieldDetail2DType.Hold:
						return new AirfieldHold((PolylineGeometry) geometry, reader.ReadByte(), reader.ReadString());

					case AirfieldDetail2DType.TaxiwayCentreline:
						return new AirfieldTaxiwayCentreline((PolylineGeometry) geometry, reader.ReadString());

					case AirfieldDetail2DType.NoiseSensitiveArea:
						return new AirfieldNoiseSensitiveArea(geometry);

					case AirfieldDetail2DType.ReservedString1:
					case AirfieldDetail2DType.ReservedString2:
					case AirfieldDetail2DType.ReservedString3:
						reader.ReadString();
						return null;

					case AirfieldDetail2DType.ReservedByte1:
					case AirfieldDetail2DType.ReservedByte2:
					case AirfieldDetail2DType.ReservedByte3:
						reader.ReadByte();
						return null;

					case AirfieldDetail2DType.ReservedByteString1:
					case AirfieldDetail2DType.ReservedByteString2:
					case AirfieldDetail2DType.ReservedByteString3:
						reader.ReadByte();
						reader.ReadString();
						return null;

					case AirfieldDetail2DType.ReservedEmpty1:
					case AirfieldDetail2DType.ReservedEmpty2:
					case AirfieldDetail2DType.ReservedEmpty3:
						return null;

					case AirfieldDetail2DType.TrafficGuidance:

						// Traffic-guidance layout: runways string, guidance type byte, level count
						// byte, the levels, then a trailing Int32.
						string runways = reader.ReadString();
						var guidanceType = (AirfieldTrafficGuidanceType)reader.ReadByte();
						var levels = new AirfieldTrafficGuidanceLevel[reader.ReadByte()];

						for (int j = 0; j < levels.Length; j++)
						{
							var traffic = (AirfieldTrafficGuidanceTrafficType)reader.ReadByte();
							var level = VerticalPosition.FromShort(reader.ReadUInt16());
							string qualifier = null;

							// Values of 128 and above signal that a qualifier string follows.
							// Subtracting 128 gives the traffic type, so 131 means traffic 3 with
							// a qualifier.
							if ((byte) traffic >= 128)
							{
								traffic = (AirfieldTrafficGuidanceTrafficType)((byte)traffic - 128);
								qualifier = reader.ReadString();
							}

							levels[j] = new AirfieldTrafficGuidanceLevel(traffic, level, qualifier);
						}

						// SerializeMappedEntitiesToBinary writes 0 here. The value is read to stay
						// aligned and is ignored.
						reader.ReadInt32();
						return new AirfieldTrafficGuidance((PolylineGeometry)geometry, runways, guidanceType, levels, false);
					
					default:
						cancelLoading = true;
						return null;
				}
			}
			else
			{
				// Kinds above 4 have no known layout, so the rest of the block cannot be parsed.
				cancelLoading = true;
				return null;
			}
		}

		private static void SerializeMappedEntitiesToBinary(BinaryWriter entitiesWriter, IList<Entity> originalEntities)
		{
			// Sort entities so they are saved in layer order.
			var entities = new List<Entity>(originalEntities);
			// A copy is sorted, leaving the caller's list untouched, so that the stored order
			// follows MapLayer.
			entities.Sort(((s1, s2) => s1.MapLayer.CompareTo(s2.MapLayer)));

			// Entities go to a separate buffer first so the whole block can be prefixed with its
			// byte length. DelayLoadAirfieldInformation uses that length as its read limit.
			using (var entitiesData = new MemoryStream())
			using (var entityWriter = new BinaryWriter(entitiesData, Encoding.UTF8))
			{
				foreach (var entity in entities)
				{
					// Spot record: kind 0, type byte, position, then a business-type byte for
					// businesses and a text for entities with text. This is the order
					// DeserializeMappedEntityFromBinary reads them in.
					if (entity is AirfieldSpotEntity spotEntity)
					{
						entityWriter.Write((byte)0);
						entityWriter.Write((byte)spotEntity.Type);
						entityWriter.Write(spotEntity.Position.LongitudeInDegrees);
						entityWriter.Write(spotEntity.Position.LatitudeInDegrees);

						if (spotEntity is AirfieldBusiness business)
							entityWriter.Write((byte)business.BusinessType);
						if (spotEntity is IAirfieldDetailText hle)
							entityWriter.Write(hle.Text);
					}

					if (entity is AirfieldDetail2D detail)
					{
						Debug.Assert(detail.Geometry != null);
						if (detail.Geometry is PolygonGeometry polygon)
						{
							// Kinds 1 to 4 written here match the geometry switch in
							// DeserializeMappedEntityFromBinary. The point count is narrowed to
							// Int16 and the start-index count to a byte.
							entityWriter.Write((byte)1);
							entityWriter.Write((short)polygon.Points.Length);
							for (int i = 0; i < polygon.Points.Length; i++)
							{
								entityWriter.Write(polygon.Points[i].LongitudeInDegrees);
								entityWriter.Write(polygon.Points[i].LatitudeInDegrees);
							}
						}
						else if (detail.Geometry is PolylineGeometry polyline)
						{
							entityWriter.Write((byte)2);
							entityWriter.Write((short)polyline.Points.Length);
							for (int i = 0; i < polyline.Points.Length; i++)
							{
								entityWriter.Write(polyline.Points[i].LongitudeInDegrees);
								entityWriter.Write(polyline.Points[i].LatitudeInDegrees);
							}
						}
						else if (detail.Geometry is HolyPolygonGeometry complexPolygon)
						{
							entityWriter.Write((byte)3);
							entityWriter.Write((short)complexPolygon.Points.Length);
							entityWriter.Write((byte)complexPolygon.StartIndices.Length);
							for (int i = 0; i < complexPolygon.Points.Length; i++)
							{
								entityWriter.Write(complexPolygon.Points[i].LongitudeInDegrees);
								entityWriter.Write(complexPolygon.Points[i].LatitudeInDegrees);
							}
							for (int i = 0; i < complexPolygon.StartIndices.Length; i++)
								entityWriter.Write((short)complexPolygon.StartIndices[i]);
						}
						else if (detail.Geometry is CircleGeometry circle)
						{
							entityWriter.Write((byte)4);
							entityWriter.Write(circle.Centre.LongitudeInDegrees);
							entityWriter.Write(circle.Centre.LatitudeInDegrees);
							entityWriter.Write((float)circle.Radius);
						}

						// The detail type follows the geometry. The optional writes below are then
						// ordered to match each type's case in the reader: hold byte before text,
						// label type before text, surface before border.
						entityWriter.Write((byte)detail.Type);
						if (detail is AirfieldHold hold)
						{
							// The hold type and label flip are packed into one value. The reader
							// passes that byte straight to the AirfieldHold constructor.
							entityWriter.Write(AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel));
						}
						if (detail is AirfieldLineLabel lineLabel)
						{
							entityWriter.Write((byte) lineLabel.LabelType);
						}
						if (detail is AirfieldTrafficGuidance guidance)
						{
							entityWriter.Write(guidance.GetStringsForSerialization());
							entityWriter.Write((byte)guidance.GuidanceType);
							entityWriter.Write((byte)guidance.TrafficLevels.Length);
							foreach (var level in guidance.TrafficLevels)
							{
								// Adds 128 when a qualifier follows, so traffic 3 with a qualifier
								// is written as 131.
								entityWriter.Write((byte)(level.Qualifier != null ? (byte)level.Traffic + 128 : (byte)level.Traffic));
								entityWriter.Write(level.Level.ToShort());
								if (level.Qualifier != null)
									entityWriter.Write(level.Qualifier);
							}
							// Trailing Int32 that the reader consumes and discards.
							entityWriter.Write(0);
						}
						if (detail is IAirfieldDetailSurface surface)
							entityWriter.Write((byte)surface.Surface);
						if (detail is IAirfieldDetailBorder border)
							entityWriter.Write((byte)border.Border);
						if (detail is IAirfieldDetailText text)
							entityWriter.Write(text.Text);
					}
				}

				// The block is written as an Int32 length followed by its bytes.
				var filedata = entitiesData.ToArray();
				entitiesWriter.Write(filedata.Length);
				entitiesWriter.Write(filedata);
			}
		}

		private static void SerializeFuelToBinary(BinaryWriter writer, AirfieldFuel fuel)
		{
			writer.Write((int)fuel.Type);
			writer.Write(fuel.Comments);
		}

		private static void SerializeFrequencyToBinary(BinaryWriter writer, RadioStation frequency)
		{
			writer.Write(frequency.Designation);
			writer.Write(frequency.Callsign);
			// Stored as whole thousandths: 118.525 becomes 118525. Math.Round handles decimals
			// with more than three places.
			writer.Write((int)Math.Round(frequency.Frequency * 1000m));
			writer.Write(frequency.Radius);
			writer.Write(frequency.Qualifier);
		}

		private static void SerializeRunwayToBinary(BinaryWriter writer, Runway runway)
		{
			writer.Write(runway.Length);
			writer.Write(runway.Width);
			// The stored flag is the inverse of Disused, so true means active.
			writer.Write(!runway.Disused);
			writer.Write(runway.Notes);
			writer.Write((byte)runway.SurfaceType);
			// Three zero bytes of padding, skipped by DeserializeRunwayFromBinary.
			writer.Write(new byte[3]);

			SerializeRunwayEndToBinary(writer, runway.BaseEnd);
			// The far-end flag is always true, so FarEnd must be non-null when saving.
			writer.Write(true);
			SerializeRunwayEndToBinary(writer, runway.FarEnd);
		}

		private static void SerializeRunwayEndToBinary(BinaryWriter writer, RunwayEnd re)
		{
			writer.Write(re.Identifier);
			writer.Write((double)re.ThresholdPosition.LongitudeInDegrees);
			writer.Write((double)re.ThresholdPosition.LatitudeInDegrees);
			writer.Write(re.ThresholdElevation);
			// Written into the single slot that DeserializeRunwayEndFromBinary reads and discards.
			writer.Write(re.TrueBearing);
            // Runway accuracy is repeated on each end. On load, the last end read decides the
            // runway's value.
            writer.Write((byte)re.Runway.Accuracy);
            writer.Write(re.ThresholdDisplacement);
            writer.Write(re.Lighting.Value);
			// Nine zero bytes of padding close each end record.
			writer.Write(new byte[9]);
		}

		/// <summary>
		/// Saves the supplied airfields and their runways to the supplied file.
		/// </summary>
		/// <param name="stream">The file to save to.</param>
		/// <param name="airfields">The airfields to save.</param>
		public static void SaveAirfieldsToXml(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
			{
				// Indented output only changes whitespace. LoadAirfieldsFromXml reads the same
				// data either way.
				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument();
				writer.WriteStartElement("AirfieldsList");

				foreach (var airfield in airfields)
					SerializeAirfield(writer, airfield);

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		private static void SerializeAirfield(XmlWriter writer, Aerodrome airfield)
		{
			// Attribute names must match those read by DeserializeAirfield. Missing required
			// attributes make loading fail.
			writer.WriteStartElement("Airfield");

			// Unique identifier, operator, landing fee, remarks and caution are always written
			// empty, as in the binary format.
			writer.WriteAttributeString("UniqueIdentifier", String.Empty);
			writer.WriteAttributeString("Name", ((Entity)airfield).Name);
			writer.WriteAttributeString("Position", airfield.Position.ToPlainString());
			writer.WriteAttributeString("IcaoIdentifier", airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : String.Empty);
			writer.WriteAttributeString("LocalIdentifier", airfield.LocalIdentifier);
			writer.WriteAttributeString("Elevation", airfield.Elevation.ConvertToString());
			writer.WriteAttributeString("TrafficType", FormatTrafficType(airfield.TrafficType));
			// Written as the enum's integer value. ParseOwnershipType also accepts legacy
			// single-letter codes.
			writer.WriteAttributeString("UsageType", FormatUsageType(airfield.FacilityType));
			writer.WriteAttributeString("Circuits", airfield.Circuits);
			writer.WriteAttributeString("Operator", String.Empty);
			writer.WriteAttributeString("PPRContact", airfield.Telephone);
			writer.WriteAttributeString("Availability", ((int)airfield.Availability).ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("URL", airfield.Url);
			writer.WriteAttributeString("Email", airfield.Email);
			writer.WriteAttributeString("OpeningHours", airfield.OpeningHours);
			writer.WriteAttributeString("LandingFee", String.Empty);
			writer.WriteAttributeString("Remarks", String.Empty);
			writer.WriteAttributeString("Caution", String.Empty);
			// Written as yyyyMMddHHmmss in the invariant culture. DeserializeAirfield parses the
			// same pattern and marks the result as UTC.
			writer.WriteAttributeString("LastUpdated", airfield.LastUpdated.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

			// The Runways, Frequencies, Fuel and MappedEntities elements are written even when
			// empty. The loader treats each as optional.
			writer.WriteStartElement("Runways");
			foreach (var runway in airfield.Runways)
				SerializeRunway(writer, airfield, runway);
			writer.WriteEndElement();

			writer.WriteStartElement("Frequencies");
			foreach (var frequency in airfield.Frequencies)
				SerializeFrequency(writer, airfield, frequency);
			writer.WriteEndElement();

			writer.WriteStartElement("Fuel");
			foreach (var fuel in airfield.Fuel)
				SerializeAirfieldFuel(writer, airfield, fuel);
			writer.WriteEndElement();

			writer.WriteStartElement("MappedEntities");
			foreach (var detail in airfield.MappedEntities)
				SerializeMappedEntity(writer, airfield, detail);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		private static void SerializeMappedEntity(XmlWriter writer, Aerodrome airfield, Entity entity)
		{
			// Eight decimal places for coordinates and circle radius.
			string highPrecisionFormat = "f8";

			if (entity is AirfieldSpotEntity spot)
			{
				writer.WriteStartElement("AirfieldSpotEntity");
				// Only Type is written. DeserializeMappedEntity reads Type2 instead whenever that
				// attribute exists.
				writer.WriteAttributeString("Type", ((int) spot.Type).ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Position", spot.Position.ToPlainString());

				if (spot is AirfieldBusiness business)
					writer.WriteAttributeString("BusinessType", ((byte) business.BusinessType).ToString(CultureInfo.InvariantCulture));

				if (spot is IAirfieldDetailText hle)
					writer.WriteAttributeString("Text", hle.Text);

				writer.WriteEndElement();
			}

			if (entity is AirfieldDetail2D detail)
			{
				writer.WriteStartElement("AirfieldDetail2D");

				if (detail is AirfieldTrafficGuidance guidance)
				{
					writer.WriteAttributeString("Runways", guidance.GetStringsForSerialization());
					writer.WriteAttributeString("GuidanceType", ((byte)guidance.GuidanceType).ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("TrafficLevels", FormatTrafficLevels(guidance.TrafficLevels));
				}

				if (detail is AirfieldHold hold)
					writer.WriteAttributeString("HoldType", AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel).ToString(CultureInfo.InvariantCulture));
				if (detail is AirfieldLineLabel lineLabel)
					writer.WriteAttributeString("LabelType", ((byte) lineLabel.LabelType).ToString(CultureInfo.InvariantCulture));

				var surface = detail as IAirfieldDetailSurface;
				var border = detail as IAirfieldDetailBorder;
				var text = detail as IAirfieldDetailText;

				// Type is the only attribute every detail element gets. Surface, border and text
				// are added only when the detail has them, which is why the loader reads them only
				// for the types that need them.
				writer.WriteAttributeString("Type", ((int)detail.Type).ToString(CultureInfo.InvariantCulture));
				if (surface != null)
					writer.WriteAttributeString("Surface", ((int)surface.Surface).ToString(CultureInfo.InvariantCulture));
				if (border != null)
					writer.WriteAttributeString("Border", ((int)border.Border).ToString(CultureInfo.InvariantCulture));
				if (text != null)
					writer.WriteAttributeString("Text", text.Text);

				var polygon = detail.Geometry as PolygonGeometry;
				var polyline = detail.Geometry as PolylineGeometry;
				var complexPolygon = detail.Geometry as HolyPolygonGeometry;
				var circle = detail.Geometry as CircleGeometry;

				if (polygon != null)
				{
					writer.WriteStartElement("Polygon");
					var strings = new string[polygon.Points.Length];
					for (int i = 0; i < strings.Length; i++)
						strings[i] = polygon.Points[i].LatitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture) + "," + polygon.Points[i].LongitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(String.Join(" ", strings));
					writer.WriteEndElement();
				}
				else if (polyline != null)
				{
					writer.WriteStartElement("Polyline");
					var strings = new string[polyline.Points.Length];
					for (int i = 0; i < strings.Length; i++)
						strings[i] = polyline.Points[i].LatitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture) + "," + polyline.Points[i].LongitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(String.Join(" ", strings));
					writer.WriteEndElement();
				}
				else if (complexPolygon != null)
				{
					writer.WriteStartElement("HolyPolygon");
					var startIndices = new string[complexPolygon.StartIndices.Length];
					for (int i = 0; i < startIndices.Length; i++)
						startIndices[i] = complexPolygon.StartIndices[i].ToString(CultureInfo.InvariantCulture);
					// Start indices are written comma-separated in an attribute, and the points go
					// in the element text.
					writer.WriteAttributeString("StartIndices", String.Join(",", startIndices));
					var strings = new string[complexPolygon.Points.Length];
					for (int i = 0; i < strings.Length; i++)
						strings[i] = complexPolygon.Points[i].LatitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture) + "," + complexPolygon.Points[i].LongitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture);
					writer.WriteValue(String.Join(" ", strings));
					writer.WriteEndElement();
				}
				else if (circle != null)
				{
					writer.WriteStartElement("Circle");
					writer.WriteAttributeString("Centre", circle.Centre.LatitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture) + "," + circle.Centre.LongitudeInDegrees.ToString(highPrecisionFormat, CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Radius", circle.Radius.ToString(highPrecisionFormat, CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				else
				{
					// A geometry outside the four handled kinds stops serialization with
					// NotSupportedException.
					Debug.Fail("We got a type of geometry that we did not expect.");
					throw new NotSupportedException();
				}

				writer.WriteEndElement();
			}
		}

		private static string FormatTrafficLevels(AirfieldTrafficGuidanceLevel[] trafficLevels)
		{
			// Each level becomes "traffic/level" or "traffic/level/qualifier", and levels are
			// joined with commas. ParseTrafficLevels reverses this format.
			var strings = new string[trafficLevels.Length];
			for (int i = 0; i < strings.Length; i++)
			{
				strings[i] = ((byte) trafficLevels[i].Traffic).ToString(CultureInfo.InvariantCulture) + "/" + trafficLevels[i].Level.ToPlainString();
				if (trafficLevels[i].Qualifier != null)
					strings[i] += "/" + trafficLevels[i].Qualifier;
			}
			return String.Join(",", strings);
		}

		private static AirfieldTrafficGuidanceLevel[] ParseTrafficLevels(string s)
		{
			var strings = s.Split(new[] {','});
			// Splitting an empty string gives one empty element, so that case yields an empty
			// array instead of failing on a token with no '/'.
			if (strings.Length == 1 && strings[0].Length == 0)
				return new AirfieldTrafficGuidanceLevel[0];

			var result = new AirfieldTrafficGuidanceLevel[strings.Length];
			for (int i = 0; i < result.Length; i++)
			{
				// The traffic code is the text before the first '/', and the rest holds the level.
				// If the rest has another '/', everything after it is the qualifier. A token
				// without any '/' makes Substring throw ArgumentOutOfRangeException.
				string trafficText = strings[i].Substring(0, strings[i].IndexOf('/'));
				string levelString = strings[i].Substring(strings[i].IndexOf('/') + 1);
				string qualifier = null;
				if (levelString.IndexOf('/') != -1)
				{
					qualifier = levelString.Substring(levelString.IndexOf('/') + 1);
					levelString = levelString.Substring(0, levelString.IndexOf('/'));
				}

				result[i] = new AirfieldTrafficGuidanceLevel(
					(AirfieldTrafficGuidanceTrafficType)(byte)Int32.Parse(trafficText, CultureInfo.InvariantCulture), VerticalPosition.Parse(levelString), qualifier);
			}

			return result;
		}

		private static void SerializeAirfieldFuel(XmlWriter writer, Aerodrome airfield, AirfieldFuel fuel)
		{
			writer.WriteStartElement("Fuel");
			writer.WriteAttributeString("Type", FormatFuelType(fuel.Type));
			writer.WriteAttributeString("Comments", fuel.Comments);
			writer.WriteEndElement();
		}

		private static void SerializeFrequency(XmlWriter writer, Aerodrome airfield, RadioStation frequency)
		{
			writer.WriteStartElement("Frequency");
			writer.WriteAttributeString("Designation", frequency.Designation);
			writer.WriteAttributeString("Callsign", frequency.Callsign);
			// Written in the invariant culture, so the decimal separator is always '.'.
			writer.WriteAttributeString("Frequency", frequency.Frequency.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Radius", frequency.Radius.ConvertToString());
			writer.WriteAttributeString("Qualifier", frequency.Qualifier);
			writer.WriteEndElement();
		}

		private static void SerializeRunway(XmlWriter writer, Aerodrome airfield, Runway runway)
		{
			writer.WriteStartElement("Runway");
			writer.WriteAttributeString("Length", runway.Length.ConvertToString());
			writer.WriteAttributeString("Width", runway.Width.ConvertToString());
			// Written as "1" or "0". DeserializeRunway treats only "1" as active.
			writer.WriteAttributeString("Active", !runway.Disused ? "1" : "0");
			writer.WriteAttributeString("Notes", runway.Notes);
			writer.WriteAttributeString("Surface", FormatSurfaceType(runway.SurfaceType));
            // Accuracy is written on the runway element. DeserializeRunwayEnd also accepts it per
            // end.
            writer.WriteAttributeString("Accuracy", ((int)runway.Accuracy).ToString(CultureInfo.InvariantCulture));
			SerializeRunwayEnd(writer, airfield, runway, runway.BaseEnd, "BaseEnd");
			SerializeRunwayEnd(writer, airfield, runway, runway.FarEnd, "FarEnd");
			writer.WriteEndElement();
		}

		private static void SerializeRunwayEnd(XmlWriter writer, Aerodrome airfield, Runway runway, RunwayEnd runwayEnd, string elementName)
		{
			writer.WriteStartElement(elementName);

			writer.WriteAttributeString("Identifier", runwayEnd.Identifier);
			writer.WriteAttributeString("ThresholdPosition", runwayEnd.ThresholdPosition.ToPlainString());
			writer.WriteAttributeString("ThresholdElevation", runwayEnd.ThresholdElevation.ConvertToString());

			writer.WriteAttributeString("TrueBearing", runwayEnd.TrueBearing.ConvertToString());
			writer.WriteAttributeString(
				"ThresholdDisplacement", runwayEnd.ThresholdDisplacementMetres.ToString("f1", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Lighting", runwayEnd.Lighting.Value.ToString(CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}

		/// <summary>
		/// Loads the airfields from the XML file contained in the supplied stream.
		/// </summary>
		/// <param name="stream">The file to load.</param>
		/// <returns>Loaded airfields.</returns>
		public static EntityPackage<Aerodrome> LoadAirfieldsFromXml(Stream stream)
		{
			var airfields = new List<Aerodrome>();

			var xml = new XmlDocument();
			// The whole document is loaded into memory at once. A root element with any name other
			// than AirfieldsList yields an empty package, and children not named Airfield are
			// skipped.
			xml.Load(stream);

			if (xml.DocumentElement.Name == "AirfieldsList")
			{
				foreach (var node in xml.DocumentElement)
				{
					var xmlNode = node as XmlNode;
					if (xmlNode.Name == "Airfield")
					{
						Aerodrome airfield = DeserializeAirfield(xmlNode);
						airfields.Add(airfield);
					}
				}
			}

			return new EntityPackage<Aerodrome>(airfields);
		}

		private static Aerodrome DeserializeAirfield(XmlNode node)
		{
			// The attribute indexer returns null for a missing attribute, so .Value throws. Every
			// attribute read directly here is therefore required. The Operator, LandingFee,
			// Remarks and Caution attributes are never read.
			string name = node.Attributes["Name"].Value;
			var position = EarthPosition.Parse(node.Attributes["Position"].Value);
			var icaoEntity = node.Attributes["IcaoIdentifier"].Value.Length == 0 ? null : IcaoEntity.GetIcaoEntity(node.Attributes["IcaoIdentifier"].Value);
			string localIdentifier = node.Attributes["LocalIdentifier"].Value;
			float elevation = node.Attributes["Elevation"].Value.ParseFloat();
			var trafficType = ParseTrafficType(node.Attributes["TrafficType"].Value);
			// Accepts either an integer or a legacy letter code. See ParseOwnershipType.
			var ownershipType = ParseOwnershipType(node.Attributes["UsageType"].Value);
			var circuits = node.Attributes["Circuits"].Value;
			var telephone = node.Attributes["PPRContact"].Value;
			var availability = (AirfieldAvailability)Int32.Parse(node.Attributes["Availability"].Value, CultureInfo.InvariantCulture);
			var url = node.Attributes["URL"].Value;
			var email = node.Attributes["Email"].Value;
			var openingHours = node.Attributes["OpeningHours"].Value;
			var lastUpdated = DateTime.ParseExact(node.Attributes["LastUpdated"].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

			// SpecifyKind marks the value as UTC without shifting its clock time.
			lastUpdated = DateTime.SpecifyKind(lastUpdated, DateTimeKind.Utc);

			var airfield = new Aerodrome(name, position, icaoEntity, localIdentifier)
			{
				Availability = availability,
				Circuits = circuits,
				Elevation = elevation,
				Email = email,
				OpeningHours = openingHours,
				Telephone = telephone,
				TrafficType = trafficType,
				Url = url,
				FacilityType = ownershipType,
				LastUpdated = lastUpdated
			};

			// Each child section is optional. When it is absent, the airfield keeps whatever the
			// constructor set.
			XmlNode runwaysNode = node["Runways"];
			if (runwaysNode != null)
			{
				var runways = new List<Runway>();
				foreach (var runwayNode in runwaysNode)
				{
					if (((XmlNode)runwayNode).Name == "Runway")
					{
						var runway = DeserializeRunway((XmlNode) runwayNode, airfield);
						runway.Airfield = airfield;
						runways.Add(runway);
					}
				}
				airfield.Runways = runways.ToArray();
			}

			XmlNode frequenciesNode = node["Frequencies"];
			if (frequenciesNode != null)
			{
				var frequencies = new List<RadioStation>();
				foreach (var frequencyNode in frequenciesNode)
				{
					if (((XmlNode) frequencyNode).Name == "Frequency")
					{
						var frequency = DeserializeFrequency((XmlNode) frequencyNode, airfield);
						frequencies.Add(frequency);
					}
				}
				airfield.Frequencies = frequencies.ToArray();
			}

			XmlNode fuelNode = node["Fuel"];
			if (fuelNode != null)
			{
				var airfieldFuels = new List<AirfieldFuel>();
				foreach (var fuelXmlNode in fuelNode)
				{
					if (((XmlNode)fuelXmlNode).Name == "Fuel")
					{
						var fuel = DeserializeAirfieldFuel((XmlNode)fuelXmlNode, airfield);
						airfieldFuels.Add(fuel);
					}
				}
				airfield.Fuel = airfieldFuels.ToArray();
			}

			XmlNode entitiesNode = node["MappedEntities"];
			if (entitiesNode != null)
			{
				var entities = new List<Entity>();
				foreach (var entityNode in entitiesNode)
				{
					// Nodes DeserializeMappedEntity does not handle come back as null and are
					// skipped.
					var entity = DeserializeMappedEntity((XmlNode)entityNode, airfield);
					if (entity != null)
						entities.Add(entity);
				}
				airfield.MappedEntities = entities.ToArray();
			}

			// The clipping region is always recomputed from the loaded data, because XML does not
			// store it.
			airfield.UpdateClippingRegion();
			return airfield;
		}

		private static Entity DeserializeMappedEntity(XmlNode node, Aerodrome airfield)
		{
			switch (node.Name)
			{
				case "AirfieldSpotEntity":
				{
					// Type2, when present, takes precedence over Type.
					AirfieldSpotEntityType type = node.Attributes["Type2"] != null ? (AirfieldSpotEntityType) Int32.Parse(node.Attributes["Type2"].Value, CultureInfo.InvariantCulture) : (AirfieldSpotEntityType) Int32.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);

					// Values outside the enum are rejected with NotSupportedException instead of
					// being loaded as unknown types.
					if (!Enum.IsDefined(typeof(AirfieldSpotEntityType), type))
					{
						throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
					}

					var position = EarthPosition.Parse(node.Attributes["Position"].Value);

					switch (type)
					{
						case AirfieldSpotEntityType.HelicopterLandingArea:
							{
								// The text is optional for helicopter landing areas and defaults
								// to empty.
								string text = node.Attributes["Text"] != null ? node.Attributes["Text"].Value : string.Empty;
								return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(position, text);
							}

						case AirfieldSpotEntityType.Business:
							// Businesses require both the BusinessType and Text attributes.
							return new AirfieldBusiness(position, (AirfieldBusinessType)(byte)Int32.Parse(node.Attributes["BusinessType"].Value), node.Attributes["Text"].Value);

						case AirfieldSpotEntityType.Windsock:
							return new AirfieldWindsock(position);

						// Every other defined type, reserved ones included, becomes a plain
						// AirfieldSpotEntity. The binary reader instead drops reserved types.
						default:
							return new AirfieldSpotEntity(position, type);
					}
				}
				case "AirfieldDetail2D":
					return DeserializeAirfieldDetail2D(node);

				default:
					Debug.Assert(false, "This kind of node is not supported.");
					return null;
			}
		}

		private static Entity DeserializeAirfieldDetail2D(XmlNode node)
		{
			var type = (AirfieldDetail2DType)Byte.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);
			MultiplePointsGeometry geometry = null;

			var polygonNode = node["Polygon"];
			var polylineNode = node["Polyline"];
			var complexPolygonNode = node["HolyPolygon"];
			var circleNode = node["Circle"];

			// If several geometry children exist, HolyPolygon text is used first, then Polygon,
			// then Polyline. With no geometry child at all, geometry stays null.
			if (polygonNode != null || polylineNode != null || complexPolygonNode != null)
			{
				// Splitting on both spaces and commas gives a flat list. For example, "51.5,-0.1
				// 51.6,-0.2" gives four strings and two points, each built as (longitude,
				// latitude) from the text's latitude-first pairs. An odd count drops the final
				// value.
				var strings = (complexPolygonNode != null ? complexPolygonNode.FirstChild.Value : polygonNode != null ? polygonNode.FirstChild.Value : polylineNode.FirstChild.Value).Split(new[] {' ', ','});
				var points = new EarthPosition[strings.Length / 2];
				for (int i = 0; i < points.Length; i++)
					points[i] = new EarthPosition(Double.Parse(strings[i * 2 + 1], CultureInfo.InvariantCulture), Double.Parse(strings[i * 2], CultureInfo.InvariantCulture));
				if (polygonNode != null)
				{
					geometry = new PolygonGeometry(points);
				}
				else if (polylineNode != null)
				{
					geometry = new PolylineGeometry(points);
				}
				else if (complexPolygonNode != null)
				{
					var stringsIndices = complexPolygonNode.Attributes["StartIndices"].Value.Split(new[] { ',' });
					var indices = new int[stringsIndices.Length];
					for (int i = 0; i < indices.Length; i++)
						indices[i] = Int32.Parse(stringsIndices[i], CultureInfo.InvariantCulture);
					geometry = new HolyPolygonGeometry(points, indices);
				}
			}
			else if (circleNode != null)
			{
				string centreText = circleNode.Attributes["Centre"].Value;
				// The centre is split at its first comma, latitude before and longitude after, and
				// parsed as singles.
				var centre = new EarthPosition(Single.Parse(centreText.Substring(centreText.IndexOf(',') + 1), CultureInfo.InvariantCulture), Single.Parse(centreText.Substring(0, centreText.IndexOf(',')), CultureInfo.InvariantCulture));
				var radius = Single.Parse(circleNode.Attributes["Radius"].Value, CultureInfo.InvariantCulture);

				geometry = new CircleGeometry(centre, radius);
			}

			switch (type)
			{
				case AirfieldDetail2DType.Surface:
				{
					var surface = (AirfieldSurfaceType)Byte.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					return new AirfieldSurfaceDetail(geometry, surface);
				}

				case AirfieldDetail2DType.MainPerimeter:
					return AirfieldDetail2D.CreateMainPerimeter(geometry);

				case AirfieldDetail2DType.Building:
					return new AirfieldBuilding(geometry);

				case AirfieldDetail2DType.SignalSquare:
					return AirfieldDetail2D.CreateSignalSquare(geometry);

				case AirfieldDetail2DType.BorderedSurface:
				{
					var surface = (AirfieldSurfaceType)Byte.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					var border = (AirfieldSurfaceBorderType)Byte.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderedSurface(geometry, surface, border);
				}

				case AirfieldDetail2DType.BorderLine:
				{
					var border = (AirfieldSurfaceBorderType)Byte.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderLine((PolylineGeometry) geometry, border);
				}

				case AirfieldDetail2DType.LineLabel:
				{
					var label = node.Attributes["Text"].Value;
					// Defaults to Flow when the LabelType attribute is absent.
					LineLabelType labelType = LineLabelType.Flow;
					if (node.Attributes["LabelType"] != null)
						labelType = (LineLabelType) Byte.Parse(node.Attributes["LabelType"].Value, CultureInfo.InvariantCulture);
					return new AirfieldLineLabel((PolylineGeometry)geometry, labelType, label);
				}

				case AirfieldDetail2DType.Hold:
				{
					var label = node.Attributes["Text"].Value;
					// HoldType holds the combined value produced by AirfieldHold.FormatTypeFlip.
					return new AirfieldHold((PolylineGeometry)geometry, Byte.Parse(node.Attributes["HoldType"].Value, CultureInfo.InvariantCulture), label);
				}


				case AirfieldDetail2DType.TaxiwayCentreline:
				{
					var label = node.Attributes["Text"].Value;
					return new AirfieldTaxiwayCentreline((PolylineGeometry) geometry, label);
				}

				case AirfieldDetail2DType.NoiseSensitiveArea:
					return new AirfieldNoiseSensitiveArea(geometry);

				case AirfieldDetail2DType.TrafficGuidance:
				{
					var runways = node.Attributes["Runways"].Value;
					var guidanceType = (AirfieldTrafficGuidanceType)Byte.Parse(node.Attributes["GuidanceType"].Value, CultureInfo.InvariantCulture);
					var levels = ParseTrafficLevels(node.Attributes["TrafficLevels"].Value);
					return new AirfieldTrafficGuidance((PolylineGeometry)geometry, runways, guidanceType, levels, true);
				}

				default:
					// Unrecognised detail types abort loading with NotSupportedException.
					throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
			}
		}

		private static AirfieldFuel DeserializeAirfieldFuel(XmlNode node, Aerodrome airfield)
		{
			var type = ParseFuelType(node.Attributes["Type"].Value);
			var comments = node.Attributes["Comments"].Value;
			return new AirfieldFuel(type, comments);
		}

		private static RadioStation DeserializeFrequency(XmlNode node, Aerodrome airfield)
		{
			var designation = node.Attributes["Designation"].Value;
			var callsign = node.Attributes["Callsign"].Value;
			var frequency = node.Attributes["Frequency"].Value.ParseDecimal();
			var radius = node.Attributes["Radius"].Value.ParseFloat();
			var qualifier = node.Attributes["Qualifier"].Value;
			return new RadioStation(designation, callsign, frequency, radius, qualifier);
		}

		private static Runway DeserializeRunway(XmlNode node, Aerodrome airfield)
		{
			float length = node.Attributes["Length"].Value.ParseFloat();
			float width = node.Attributes["Width"].Value.ParseFloat();
			// Only the exact text "1" counts as active. Any other value marks the runway as
			// disused.
			bool active = node.Attributes["Active"].Value == "1" ? true : false;
			string notes = node.Attributes["Notes"].Value;
			var surfaceType = ParseSurfaceType(node.Attributes["Surface"].Value);
            var accuracy = RunwayAccuracy.Unknown;
            // Accuracy is optional and defaults to Unknown. It is parsed as Int32 and narrowed to
            // a byte before the enum cast.
            if (node.Attributes["Accuracy"] != null)
                accuracy = (RunwayAccuracy)(byte)Int32.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);
			var runway = new Runway(length, width, surfaceType) {Disused = !active, Notes = notes, Accuracy = accuracy};
			
			runway.BaseEnd = DeserializeRunwayEnd(node["BaseEnd"], airfield, runway);

			// A runway without a FarEnd element gets a placeholder end with an empty identifier,
			// as the binary loader does.
			XmlNode farEndNode = node["FarEnd"];
			if (farEndNode != null)
				runway.FarEnd = DeserializeRunwayEnd(node["FarEnd"], airfield, runway);
			else
				runway.FarEnd = new RunwayEnd(runway, String.Empty);

			return runway;
		}

		private static RunwayEnd DeserializeRunwayEnd(XmlNode node, Aerodrome airfield, Runway runway)
		{
			string identifier = node.Attributes["Identifier"].Value;
			var position = EarthPosition.Parse(node.Attributes["ThresholdPosition"].Value);
			float elevation = node.Attributes["ThresholdElevation"].Value.ParseFloat();

			// A per-end Accuracy attribute overrides the runway's value further down, but only
			// when it is not Unknown.
			var accuracy = RunwayAccuracy.Unknown;
            if (node.Attributes["Accuracy"] != null)
			    accuracy = (RunwayAccuracy)(byte)Int32.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);

			// Read in metres and assigned through ThresholdDisplacementMetres. It is 0 when
			// absent.
			var displacement = 0.0f;
			if (node.Attributes["ThresholdDisplacement"] != null)
				displacement = Single.Parse(node.Attributes["ThresholdDisplacement"].Value, CultureInfo.InvariantCulture);

			RunwayEndLighting lighting = new RunwayEndLighting();
			if (node.Attributes["Lighting"] != null)
			{
				lighting = new RunwayEndLighting(UInt32.Parse(node.Attributes["Lighting"].Value, CultureInfo.InvariantCulture));
			}

			// Declared-distance attributes are not supported. If any of them is present, the file
			// is rejected with a message naming the airfield.
			float tora = node.Attributes["TORA"] != null ? node.Attributes["TORA"].Value.ParseFloat() : Single.NaN;
			float toda = node.Attributes["TODA"] != null ? node.Attributes["TODA"].Value.ParseFloat() : Single.NaN;
			float lda = node.Attributes["LDA"] != null ? node.Attributes["LDA"].Value.ParseFloat() : Single.NaN;
			float asda = node.Attributes["ASDA"] != null ? node.Attributes["ASDA"].Value.ParseFloat() : Single.NaN;
			if (!Single.IsNaN(tora) || !Single.IsNaN(toda) || !Single.IsNaN(lda) || !Single.IsNaN(asda))
				throw new NotSupportedException("Unexpected TORA/TODA/LDA/ASDA value for " + ((Entity)airfield).Name);

            if (accuracy != RunwayAccuracy.Unknown)
                runway.Accuracy = accuracy;
			return new RunwayEnd(runway, identifier) { Identifier = identifier, ThresholdPosition = position, ThresholdElevation = elevation, ThresholdDisplacementMetres = displacement, Lighting = lighting };
		}

		internal static void SetMagneticDeclinationCalculator(Garvelix.Aviation.Managers.MagneticDeclination magneticDeclination)
		{
			// Replaces the shared calculator for all later ConvertRunwayIdentifierToAlignment
			// calls. Passing null turns the correction off.
			AerodromeLoader.magneticDeclination = magneticDeclination;
		}

		private static string FormatSurfaceType(RunwaySurfaceType surface)
		{
			// The codes must stay in step with ParseSurfaceType. Any surface not listed throws,
			// which stops XML saving.
			switch (surface)
			{
				case RunwaySurfaceType.Water:
					return "WATER";
				case RunwaySurfaceType.Asphalt:
					return "ASPHALT";
				case RunwaySurfaceType.Concrete:
					return "CONCRETE";
				case RunwaySurfaceType.Grass:
					return "GRASS";
				case RunwaySurfaceType.Ice:
					return "ICE";
				case RunwaySurfaceType.Gravel:
					return "GRAVEL";
				case RunwaySurfaceType.Metal:
					return "METAL";
				case RunwaySurfaceType.Unknown:
					return "UNKNOWN";
				case RunwaySurfaceType.Sand:
					return "SAND";
				case RunwaySurfaceType.Snow:
					return "SNOW";
				case RunwaySurfaceType.Earth:
					return "EARTH";
				case RunwaySurfaceType.Mixed:
					return "MIXED";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Converts the textual representation of a runway identifier to an alignment.
		/// </summary>
		/// <param name="baseEndIdentifier">The base end identifier to convert.</param>
		/// <param name="nearbyPosition">The position of the airfield this runway is at.</param>
		/// <returns>A numeric value for the alignment of the base end of the runway.</returns>
		public static double ConvertRunwayIdentifierToAlignment(
			string baseEndIdentifier,
			EarthPosition nearbyPosition)
		{
			int result;

			// Two digits give tens of degrees, so "27" gives 270.
			if (baseEndIdentifier.Length == 2 && Char.IsNumber(baseEndIdentifier, 0) && Char.IsNumber(baseEndIdentifier, 1))
			{
				result = Int32.Parse(baseEndIdentifier, CultureInfo.InvariantCulture) * 10;
			}
			else if (baseEndIdentifier.Length >= 3 && Char.IsNumber(baseEndIdentifier, 0) && Char.IsNumber(baseEndIdentifier, 1) && Char.IsLetter(baseEndIdentifier, 2))
			{
				// Two digits plus a letter use only the digits, so "09L" gives 90.
				result = Int32.Parse(baseEndIdentifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
			}
			else
			{
				// Any other form, such as "9" or "H1", has no numeric alignment.
				return Double.NaN;
			}

            // When a calculator is set and the position is known, the declination for the current
            // UTC time at altitude 0 is added, so 270 with a declination of 1.5 gives 271.5. The
            // warning is ignored, and a NaN declination leaves the value uncorrected.
            if (magneticDeclination != null && nearbyPosition != EarthPosition.Unknown)
            {
                MagneticDeclinationWarning warning;
                float declination = magneticDeclination.CalculateDeclination(DateTime.UtcNow, nearbyPosition.LatitudeInDegrees, nearbyPosition.LongitudeInDegrees, 0.0f, out warning);
                if (!Single.IsNaN(declination))
                    return result + declination;
            }

		    return result;
		}

		private static RunwaySurfaceType ParseSurfaceType(string surface)
		{
			// The inverse of FormatSurfaceType. Unknown text throws NotSupportedException, naming
			// the value.
			switch (surface)
			{
				case "WATER":
					return RunwaySurfaceType.Water;

				case "ASPHALT":
					return RunwaySurfaceType.Asphalt;

				case "CONCRETE":
					return RunwaySurfaceType.Concrete;

				case "GRASS":
					return RunwaySurfaceType.Grass;

				case "ICE":
					return RunwaySurfaceType.Ice;

				case "GRAVEL":
					return RunwaySurfaceType.Gravel;

				case "METAL":
					return RunwaySurfaceType.Metal;

				case "UNKNOWN":
					return RunwaySurfaceType.Unknown;

				case "SAND":
					return RunwaySurfaceType.Sand;

				case "SNOW":
					return RunwaySurfaceType.Snow;

				case "EARTH":
					return RunwaySurfaceType.Earth;

				case "MIXED":
					return RunwaySurfaceType.Mixed;

				default:
					throw new NotSupportedException(String.Format("The value {0} is not a supported runway surface type.", surface));
			}
		}

		private static FuelType ParseFuelType(string fuelType)
		{
			// Unrecognised codes fall back to AvGas100LL instead of failing, unlike
			// FormatFuelType, which throws for unmapped types.
			switch (fuelType)
			{
				case "AVGAS":
					return FuelType.AvGas100LL;

				case "JETA":
					return FuelType.JetA;

				case "MOGAS":
					return FuelType.Mogas;

				case "UL91":
                    return FuelType.AvGasUL91;

				case "ELECTRIC":
					return FuelType.Electricity;

				default:
					return FuelType.AvGas100LL;
			}
		}

		private static string FormatFuelType(FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.AvGas100LL:
					return "AVGAS";
				case FuelType.JetA:
					return "JETA";
				case FuelType.Mogas:
					return "MOGAS";
				case FuelType.AvGasUL91:
					return "UL91";
				case FuelType.Electricity:
					return "ELECTRIC";
				default:
					throw new NotSupportedException();
			}
		}

		private static string FormatAvailability(AirfieldAvailability availability)
		{
			switch (availability)
			{
				case AirfieldAvailability.Private:
					return "PR";
				case AirfieldAvailability.Public:
					return "PU";
				case AirfieldAvailability.Unknown:
					return string.Empty;
				default:
					throw new NotSupportedException();
			}
		}

		private static string FormatUsageType(AirfieldFacilityType usageType)
		{
			// Written as the plain integer value, which ParseOwnershipType accepts alongside its
			// legacy letter codes.
			return ((int) usageType).ToString(CultureInfo.InvariantCulture);
		}

		private static string FormatTrafficType(AirfieldPrimaryTrafficType trafficType)
		{
			// The single-letter codes must stay in step with ParseTrafficType. Unlisted values
			// throw.
			switch (trafficType)
			{
				case AirfieldPrimaryTrafficType.Airfield:
					return "A";
				case AirfieldPrimaryTrafficType.Heliport:
					return "H";
				case AirfieldPrimaryTrafficType.SeaplaneBase:
					return "S";
				case AirfieldPrimaryTrafficType.MicrolightSite:
					return "M";
				case AirfieldPrimaryTrafficType.Disused:
					return "D";
				case AirfieldPrimaryTrafficType.GlidingSite:
					return "G";
				case AirfieldPrimaryTrafficType.BallooningSite:
					return "B";
				default:
					throw new NotSupportedException();
			}
		}

		private static AirfieldFacilityType ParseOwnershipType(string usageType)
		{
			// A single letter uses the legacy codes C, M and F. Any other single letter throws
			// InvalidOperationException. Everything else is parsed as an integer, so "2" becomes
			// (AirfieldFacilityType)2.
			if (usageType.Length == 1 && Char.IsLetter(usageType[0]))
			{
				switch (usageType)
				{
					case "C":
						return AirfieldFacilityType.Civilian;
					case "M":
						return AirfieldFacilityType.Military;
					case "F":
						return AirfieldFacilityType.PrivateAerodrome;
					default:
						throw new InvalidOperationException("Unexpected airfield usage type encountered.");
				}
			}
			else
			{
				return (AirfieldFacilityType) Int32.Parse(usageType, CultureInfo.InvariantCulture);
			}
		}

		private static AirfieldPrimaryTrafficType ParseTrafficType(string trafficType)
		{
			// Inverse of FormatTrafficType. Unknown codes throw InvalidOperationException.
			switch (trafficType)
			{
				case "A":
					return AirfieldPrimaryTrafficType.Airfield;
				case "H":
					return AirfieldPrimaryTrafficType.Heliport;
				case "S":
					return AirfieldPrimaryTrafficType.SeaplaneBase;
				case "M":
					return AirfieldPrimaryTrafficType.MicrolightSite;
				case "D":
					return AirfieldPrimaryTrafficType.Disused;
				case "G":
					return AirfieldPrimaryTrafficType.GlidingSite;
				case "B":
					return AirfieldPrimaryTrafficType.BallooningSite;
				default:
					throw new InvalidOperationException("Unexpected airfield traffic type encountered.");
			}
		}

		internal static void DelayLoadAirfieldInformation(Aerodrome airfield, ChartFileEmbeddedFile embeddedFile)
		{
			// Any exception, such as a missing file or truncated data, is caught and ignored.
			// Properties assigned before the failure keep their new values.
			try
			{
				// Airfields not loaded from a chart file have no source, and the method then does
				// nothing.
				var chartFilename = airfield.DelayLoadSourceFile?.Chart.Filename;
				if (chartFilename == null)
					return;

				using (Stream stream = File.OpenRead(chartFilename))
				using (var reader = new BinaryReader(stream, Encoding.UTF8))
				{
					// The record offset is relative to the embedded file's content offset, so the
					// stream seeks there first and then moves forward by the stored record offset.
					stream.Seek(embeddedFile.ContentOffset, SeekOrigin.Begin);
					stream.Seek(airfield.DelayLoadBaseOffset, SeekOrigin.Current);

					// The header is re-read in exactly the order LoadAirfieldsFromBinary uses.
					// Only the telephone, URL, email and opening hours are kept.
					string uniqueId = reader.ReadString();
					string name = reader.ReadString();
					var position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
					string icaoIdentifier = reader.ReadString();
					string localIdentifier = reader.ReadString();
					float elevation = reader.ReadSingle();
					var trafficType = (AirfieldPrimaryTrafficType) reader.ReadInt32();
					var usageType = (AirfieldFacilityType) reader.ReadInt32();
					string circuits = reader.ReadString();
					string operators = reader.ReadString();
					airfield.Telephone = reader.ReadString();

					var availability = (AirfieldAvailability) reader.ReadByte();
					airfield.Url = reader.ReadString();
					airfield.Email = reader.ReadString();
					airfield.OpeningHours = reader.ReadString();

					// An offset of 0 means the record had no embedded mapped-entity block.
					if (airfield.DelayLoadMappedEntityOffset != 0)
					{
						var entities = new List<Entity>();
						stream.Seek(embeddedFile.ContentOffset, SeekOrigin.Begin);
						stream.Seek(airfield.DelayLoadMappedEntityOffset, SeekOrigin.Current);

						// The length prefix written by SerializeMappedEntitiesToBinary bounds the
						// loop, so reading stops at the end of this airfield's block.
						int cacheLength = reader.ReadInt32();
						long limit = stream.Position + cacheLength;
						while (stream.Position < limit)
						{
							bool cancelLoading;
							var entity = DeserializeMappedEntityFromBinary(reader, out cancelLoading);

							// An unknown kind or type leaves the rest of the block unreadable. The
							// entities read so far are still kept.
							if (cancelLoading)
								break;
							if (entity != null)
								entities.Add(entity);
						}

						// Assigned only after the block has been read, so a failure while reading
						// leaves MappedEntities unchanged.
						airfield.MappedEntities = entities.ToArray();
					}
				}
			}
			catch
			{
			}
		}
	}
}
