/*
 * Converts airspace entity lists to and from two formats: a compact binary package and a
 * line-based KEY=VALUE text format. The binary writer emits a key, a negated version and the
 * count, then one float bounding box per record, then a length-prefixed block of geometry floats,
 * then every record's metadata. The binary reader checks the counts against the bytes left and
 * rebuilds each record in order, moving a shared cursor through the point block. On the text side,
 * SaveAirspace writes header lines only when a grouping field changes and delegates shapes to
 * WriteGeometry. LoadData collects fields and geometry steps in locals and commits an entity
 * through CommitPendingAirspace and CreateEntity whenever a new airspace begins or input ends.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{

	/// <summary>
	/// Holds no state besides the constant, so each call depends only on its arguments.
	/// </summary>
	public static class AirspaceLoader
	{
		/// <summary>
		/// Written as the first int32 of every binary package; a stream whose first int32 differs
		/// is rejected with NotSupportedException.
		/// </summary>
		const int BINARYKEY = -1564911227;

		public static EntityPackage<AirspaceEntity> LoadBinaryData(Stream stream)
		{
			// The reader is not disposed, so the caller's stream stays open after loading.
			BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8);
			return LoadBinaryData7(binaryReader);
		}

		static EntityPackage<AirspaceEntity> LoadBinaryData7(BinaryReader reader)
		{
			int key = reader.ReadInt32();
			if(key != BINARYKEY)
				throw new NotSupportedException();

			// Version detection: a version 2 package stores -2 where an older layout stores the
			// record count, so a negative value means the real count follows. Example: int32
			// values -2, 5 give storedVersion 2 and recordCount 5; a first value of 5 would mean
			// version 1.
			int storedVersion = 1;
			int recordCount = reader.ReadInt32();
			if(recordCount < 0)
			{
				storedVersion = -recordCount;
				recordCount = reader.ReadInt32();
			}

			// Each record needs at least 16 bytes for its four-float bounding box. The cap of
			// int.MaxValue / 16 keeps recordCount * 4 * 4 inside int, and on seekable streams the
			// count is also checked against the bytes left. Example: 1000 records need 16000
			// bytes, so a stream with 9000 left fails here before any array is allocated.
			if(recordCount < 0 || recordCount > int.MaxValue / 16 || (long)recordCount * 16 > GetRemainingBytes(reader))
				throw new InvalidDataException();

			AirspaceEntity[] airspaces = new AirspaceEntity[recordCount];

			if(storedVersion == 2)
			{
				// All bounding boxes come first as one block of four floats per record, in west,
				// north, east, south order, matching the writer.
				float[] regionsFloat = new float[recordCount * 4];
				byte[] bytes = reader.ReadBytes(regionsFloat.Length * 4);
				Buffer.BlockCopy(bytes, 0, regionsFloat, 0, bytes.Length);
				// Byte length of the shared point block, which is read as 4-byte floats.
				int pointBytesLength = reader.ReadInt32();
				if(pointBytesLength < 0 || pointBytesLength > GetRemainingBytes(reader))
					throw new InvalidDataException();
				float[] allPointsFloat = new float[pointBytesLength / 4];
				bytes = reader.ReadBytes(allPointsFloat.Length * 4);
				Buffer.BlockCopy(bytes, 0, allPointsFloat, 0, bytes.Length);

				// Cursor into allPointsFloat, passed by ref to ReadGeometry7, which moves it past
				// each record's points; records must be read in the order they were written.
				int current = 0;

				for(int i = 0; i < recordCount; i++)
				{
					int regionIndex = i * 4;
					SphereRegion clippingRegion = SphereRegion.FromWNES(
						regionsFloat[regionIndex],
						regionsFloat[regionIndex + 1],
						regionsFloat[regionIndex + 2],
						regionsFloat[regionIndex + 3]);

					// Metadata fields are read in exactly the order WriteBinaryAirspace7 writes
					// them into its metadata buffer; any change on one side must be mirrored on
					// the other.
					string title = reader.ReadString();
					AirspaceType type = (AirspaceType)reader.ReadInt32();
					// The value was written as an int holding a byte; the cast through byte keeps
					// only the low 8 bits.
					AirspaceClassification classification = (AirspaceClassification)(byte)reader.ReadInt32();
					AirspaceActive active = (AirspaceActive)reader.ReadByte();
					AirspaceApplicability applicability = (AirspaceApplicability)reader.ReadUInt16();
					reader.ReadByte(); // Reserved
					string id = reader.ReadString();
					string subtype = reader.ReadString();
					string radioContact = reader.ReadString();
					string phoneContact = reader.ReadString();
					string notes = reader.ReadString();

					VerticalGeometry verticalGeometry = SkgLoader.ReadVerticalGeometry(reader);

					// Geometry is rebuilt from the record's bounding box and the shared point
					// array; the cast means a non-area result throws InvalidCastException.
					AreaGeometry geometry = (AreaGeometry)FloatGeometryLoader.ReadGeometry7(reader, clippingRegion, allPointsFloat, ref current, float.NaN, null);

					airspaces[i] = new AirspaceEntity(type, classification, active, applicability, title, id, subtype, radioContact, phoneContact, notes, geometry, verticalGeometry);
				}
			}
			else
			{
				// Only version 2 can be read; a package with a positive first count (version 1) or
				// any other version fails here.
				throw new NotSupportedException();
			}

			return new EntityPackage<AirspaceEntity>(airspaces);
		}

		private static long GetRemainingBytes(BinaryReader reader)
		{
			Stream baseStream = reader.BaseStream;
			// Non-seekable streams report an unbounded remainder, so the length checks pass and
			// only the reads themselves limit the data.
			return baseStream.CanSeek ? baseStream.Length - baseStream.Position : long.MaxValue;
		}

		/// <summary>
		/// Takes an IList because the writer walks the sequence three times (count, bounding boxes,
		/// metadata) and needs each pass to yield the same entities in the same order.
		/// </summary>
		public static void WriteBinaryAirspace(IList<AirspaceEntity> airspaceEntities, Stream stream)
		{
			BinaryWriter binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
			WriteBinaryAirspace7(binaryWriter, airspaceEntities);
		}

		static void WriteBinaryAirspace7(BinaryWriter writer, IEnumerable<AirspaceEntity> airspaces)
		{
			writer.Write(BINARYKEY);

			int storedVersion = 2;

			// The reader sizes every array from this count, so it must match the number of items
			// the later loops visit.
			int recordCount = SerializationUtilities.GetEnumCount(airspaces);
			if(storedVersion >= 2)
			{
				// The negated version lets the reader tell this layout from one that starts
				// directly with the count.
				writer.Write(-storedVersion);
				writer.Write(recordCount);
			}
			else
			{
				writer.Write(recordCount);
			}

			byte[] geomBytes;
			byte[] metaBytes;

			if(storedVersion == 2)
			{
				float[] regionsFloat = new float[recordCount * 4];
				int index = 0;
				foreach(AirspaceEntity airspace in airspaces)
				{
					// Every entity's geometry must be a MultiplePointsGeometry; any other type
					// throws InvalidCastException.
					SphereRegion clippingRegion = ((MultiplePointsGeometry)airspace.Geometry).ClippingRegion;

					// A region crossing the dateline is widened to the full -180 to 180 range;
					// otherwise east is start plus span. Example: start 10, span 20 gives west 10,
					// east 30.
					regionsFloat[index * 4] = clippingRegion.CrossesDateline ? -180 : (float)clippingRegion.LongitudeStart;
					regionsFloat[index * 4 + 1] = (float)clippingRegion.FurthestNorth;
					regionsFloat[index * 4 + 2] = clippingRegion.CrossesDateline ? 180 : (float)(clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan);
					// index is incremented only in this last slot, so all four writes for one
					// record share the same base.
					regionsFloat[index++ * 4 + 3] = (float)clippingRegion.FurthestSouth;
				}
				byte[] bytes = new byte[regionsFloat.Length * 4];
				Buffer.BlockCopy(regionsFloat, 0, bytes, 0, bytes.Length);
				writer.Write(bytes);
			}
			else
			{
				double[] regions = new double[recordCount * 4];
				int index = 0;
				foreach(AirspaceEntity airspace in airspaces)
				{
					SphereRegion clippingRegion = ((MultiplePointsGeometry)airspace.Geometry).ClippingRegion;

					regions[index * 4] = clippingRegion.CrossesDateline ? -180 : clippingRegion.LongitudeStart;
					regions[index * 4 + 1] = clippingRegion.FurthestNorth;
					regions[index * 4 + 2] = clippingRegion.CrossesDateline ? 180 : clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan;
					regions[index++ * 4 + 3] = clippingRegion.FurthestSouth;
				}
				{
					byte[] bytes = new byte[regions.Length * 8];
					Buffer.BlockCopy(regions, 0, bytes, 0, bytes.Length);
					writer.Write(bytes);
				}
			}

			// Metadata and geometry are buffered separately because the output puts the whole
			// geometry block before any metadata, matching the reader, which loads the entire
			// point block before reading any record's fields.
			using(MemoryStream metaStream = new MemoryStream())
			using(MemoryStream geomStream = new MemoryStream())
			{
				BinaryWriter metaWriter = new BinaryWriter(metaStream);
				BinaryWriter geomWriter = new BinaryWriter(geomStream);

				foreach(AirspaceEntity airspaceEntity in airspaces)
				{
					metaWriter.Write(airspaceEntity.Name);
					metaWriter.Write((int)airspaceEntity.Type);
					metaWriter.Write((int)(byte)airspaceEntity.Classification);
					metaWriter.Write((byte)airspaceEntity.Active);
					metaWriter.Write((ushort)airspaceEntity.Applicability);
					metaWriter.Write((byte)0); // Reserved
					// Spaces are removed from the identifier in the binary output only; the text
					// writer keeps it as is.
					metaWriter.Write(airspaceEntity.Identifier.Replace(" ", string.Empty));
					metaWriter.Write(airspaceEntity.SubType);
					metaWriter.Write(airspaceEntity.RadioContact);
					metaWriter.Write(airspaceEntity.PhoneContact);
					metaWriter.Write(airspaceEntity.Notes);

					((MultiplePointsGeometry)airspaceEntity.Geometry).EnsureClockwise();

					// EnsureClockwise has just been called on this same geometry object, so any
					// change it makes stays in the caller's entity after the write.
					Geometry geometry = airspaceEntity.Geometry;

					if(storedVersion == 2)
						FloatGeometryLoader.WriteGeometryFloats(metaWriter, geomWriter, geometry, airspaceEntity.VerticalGeometry);
					else
						SkgLoader.WriteGeometryDoubles(metaWriter, geomWriter, geometry, airspaceEntity.VerticalGeometry);
				}

				metaBytes = metaStream.ToArray();
				geomBytes = geomStream.ToArray();
			}

			// After the regions come an int32 byte length, the geometry block, then all metadata
			// with no length prefix, which the reader consumes record by record.
			writer.Write(geomBytes.Length);
			writer.Write(geomBytes);
			writer.Write(metaBytes);
		}

		public static void SaveAirspace(Stream stream, IEnumerable<AirspaceEntity> airspaces)
		{
			// Disposing the StreamWriter flushes the text and also closes the supplied stream.
			using(StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
			{
				SaveAirspace(writer, airspaces);
			}
		}

		public static void SaveAirspace(TextWriter writer, IEnumerable<AirspaceEntity> airspaces)
		{
			// Values of the previous entity; header lines are written only when an entity differs,
			// so entities grouped by type and class give shorter output. Applicability starts at
			// Unspecified, so entities with that value never get an APPLICABILITY line, which
			// matches the reader's default.
			AirspaceType type = (AirspaceType)(-1);
			string subType = string.Empty;
			AirspaceClassification classification = (AirspaceClassification)255;
			AirspaceActive active = (AirspaceActive)255;
			AirspaceApplicability applicability = AirspaceApplicability.Unspecified;

			foreach(AirspaceEntity airspaceEntity in airspaces)
			{
				// TYPE and SUBTYPE are written together because the reader clears the subtype on
				// every TYPE line; the SUBTYPE line that follows restores it, even when empty.
				if(airspaceEntity.Type != type || airspaceEntity.SubType != subType)
				{
					writer.WriteLine("#");
					writer.WriteLine("TYPE=" + FormatType(airspaceEntity.Type));
					writer.WriteLine("SUBTYPE=" + airspaceEntity.SubType);
					writer.WriteLine("#");

					type = airspaceEntity.Type;
					subType = airspaceEntity.SubType;
				}
				if(airspaceEntity.Classification != classification)
				{
					writer.WriteLine("CLASS=" + FormatClassification(airspaceEntity.Classification));
					classification = airspaceEntity.Classification;
				}
				if(airspaceEntity.Active != active)
				{
					writer.WriteLine("ACTIVE=" + FormatActive(airspaceEntity.Active));
					active = airspaceEntity.Active;
				}
				if(airspaceEntity.Applicability != applicability)
				{
					writer.WriteLine("APPLICABILITY=" + ((ushort)airspaceEntity.Applicability).ToString(CultureInfo.InvariantCulture));
					applicability = airspaceEntity.Applicability;
				}

				// A lone # is a comment line to the reader and only separates entries visually.
				writer.WriteLine("#");
				writer.WriteLine("TITLE=" + airspaceEntity.Name);
				// Empty optional fields are omitted; the reader resets them to empty for each
				// airspace, so leaving them out reads back the same.
				if(airspaceEntity.Identifier.Length > 0)
					writer.WriteLine("REF=" + airspaceEntity.Identifier);
				if(airspaceEntity.Notes.Length > 0)
					writer.WriteLine("NOTES=" + airspaceEntity.Notes);
				if(airspaceEntity.CreatorNote.Length > 0)
					writer.WriteLine("CREATORNOTE=" + airspaceEntity.CreatorNote);
				if(airspaceEntity.RadioContact.Length > 0)
					writer.WriteLine("RADIO=" + airspaceEntity.RadioContact);
				if(airspaceEntity.PhoneContact.Length > 0)
					writer.WriteLine("PHONE=" + airspaceEntity.PhoneContact);

				// BASE and TOPS are always written; the MAX variants only when not
				// VerticalPosition.Invalid, the reader's default.
				writer.WriteLine("BASE=" + airspaceEntity.VerticalGeometry.Bottom.ToPlainString());
				writer.WriteLine("TOPS=" + airspaceEntity.VerticalGeometry.Top.ToPlainString());
				if(airspaceEntity.VerticalGeometry.BottomMax != VerticalPosition.Invalid)
					writer.WriteLine("BASEMAX=" + airspaceEntity.VerticalGeometry.BottomMax.ToPlainString());
				if(airspaceEntity.VerticalGeometry.TopMax != VerticalPosition.Invalid)
					writer.WriteLine("TOPSMAX=" + airspaceEntity.VerticalGeometry.TopMax.ToPlainString());

				WriteGeometry(writer, airspaceEntity.Geometry);
			}
		}

		/// <summary>
		/// Each shape is tested with its own as-cast rather than else-if. The lines written are the
		/// forms LoadData parses: CIRCLE RADIUS=r CENTRE=p, POINT=, HOLESTART= and arc lines with
		/// RADIUS, CENTRE and TO.
		/// </summary>
		public static void WriteGeometry(TextWriter writer, Geometry geometry)
		{
			CircleGeometry circleGeometry = geometry as CircleGeometry;
			if(circleGeometry != null)
				writer.WriteLine("CIRCLE RADIUS=" + circleGeometry.Radius.ToString(CultureInfo.InvariantCulture) + " CENTRE=" + circleGeometry.Centre.ToPlainString());

			HolyPolygonGeometry holyPolygonGeometry = geometry as HolyPolygonGeometry;
			if(holyPolygonGeometry != null)
			{
				// StartIndices[0] is the outer ring's start, so matching begins at entry 1, and a
				// point whose index equals the next start index is written as HOLESTART. Example:
				// 8 points with StartIndices {0, 5} write points 0 to 4 as POINT, 5 as HOLESTART,
				// then 6 and 7 as POINT.
				int startIndex = 1;
				for(int i = 0; i < holyPolygonGeometry.Points.Length; ++i)
				{
					if(startIndex < holyPolygonGeometry.StartIndices.Length && i == holyPolygonGeometry.StartIndices[startIndex])
					{
						writer.WriteLine("HOLESTART=" + holyPolygonGeometry.Points[i].ToPlainString());
						++startIndex;
					}
					else
						writer.WriteLine("POINT=" + holyPolygonGeometry.Points[i].ToPlainString());
				}
			}

			PolygonGeometry standardGeometry = geometry as PolygonGeometry;
			if(standardGeometry != null)
			{
				foreach(EarthPosition point in standardGeometry.Points)
					writer.WriteLine("POINT=" + point.ToPlainString());
			}

			ComplexGeometry complexGeometry = geometry as ComplexGeometry;
			if(complexGeometry != null)
			{
				foreach(ComplexGeometryStep step in complexGeometry.Steps)
				{
					ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;
					if(arcStep != null)
					{
						// The arc line is built from several writes into the shape LoadData
						// splits: a key ending in RADIUS, then CENTRE=, then TO=. The reader finds
						// the centre by locating TO and dropping the character before it, so the
						// space before TO must stay.
						writer.Write(arcStep.Clockwise ? "CLOCKWISE " : "ANTI-CLOCKWISE ");
						writer.Write("RADIUS=" + arcStep.Radius.ToString(CultureInfo.InvariantCulture) + " ");
						writer.Write("CENTRE=" + arcStep.Point.ToPlainString() + " ");
						writer.WriteLine("TO=" + arcStep.ToPoint.ToPlainString());
					}
					else
					{
						// Steps that are not arcs are written as plain POINT lines.
						writer.WriteLine("POINT=" + step.Point.ToPlainString());
					}
				}
			}
		}

		/// <summary>
		/// Fields of the airspace being built are held in locals. Title, reference, notes,
		/// contacts, altitudes and steps are reset on each commit, while type, classification,
		/// active and applicability persist as headers for the airspaces that follow.
		/// </summary>
		public static EntityPackage<AirspaceEntity> LoadData(Stream stream)
		{
			List<AirspaceEntity> items = new List<AirspaceEntity>();

			string title = string.Empty;
			string identifier = string.Empty;
			string subtype = string.Empty;
			string radioContact = string.Empty;
			string phoneContact = string.Empty;
			string notes = string.Empty;
			string creatorNote = string.Empty;

			// Geometry lines of the current airspace in file order; CommitPendingAirspace commits
			// only when this list is non-empty.
			List<ComplexGeometryStep> steps = new List<ComplexGeometryStep>(500);

			VerticalPosition bottom = VerticalPosition.Invalid,
			bottomMax = VerticalPosition.Invalid,
			top = VerticalPosition.Invalid,
			topMax = VerticalPosition.Invalid;

			// The last geometry directive wins: POINT leaves Polygon, HOLESTART sets HolyPolygon,
			// an arc sets Complex and CIRCLE sets Circle.
			GeometryType geometryType = GeometryType.Polygon;

			AirspaceType airspaceType = AirspaceType.Unknown;
			AirspaceActive airspaceActive = AirspaceActive.Unspecified;
			AirspaceApplicability airspaceApplicability = AirspaceApplicability.Unspecified;

			EarthPosition centre = new EarthPosition();
			double radius = 0;

			AirspaceClassification airspaceClassification = AirspaceClassification.Unknown;
			// Set when a TYPE value is not recognised; every airspace until the next recognised
			// TYPE is parsed but not added.
			bool ignore = false;

			// Disposing the reader also closes the supplied stream.
			using(StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				while(reader.Peek() != -1)
				{
					string line = reader.ReadLine();

					// Blank lines and lines starting with # are skipped; a later # cuts off an
					// inline comment.
					if(line.Length == 0 || line[0] == '#')
						continue;

					int pos = line.IndexOf('#');
					if(pos != -1)
						line = line.Substring(0, pos).Trim();

					// Only the first = splits key from value, so CIRCLE RADIUS=5 CENTRE=... yields
					// the key CIRCLE RADIUS with the rest as value. Lines without = are ignored.
					pos = line.IndexOf('=');
					if(pos != -1)
					{
						string key = line.Substring(0, pos).Trim();
						string value = line.Substring(pos + 1).Trim();

						// Keys are case-sensitive. TYPE, CLASS, TITLE, ACTIVE, APPLICABILITY and
						// SUBTYPE first commit the airspace collected so far, so a header change
						// applies only to airspaces after it.
						switch(key)
						{
							// INCLUDE lines are accepted and ignored.
							case "INCLUDE":
								break;

							case "TYPE":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);

								AirspaceClassification subClassification;
								// Example: TYPE=CLASS C gives CtrCta and replaces the current
								// classification with C; TYPE=CTR keeps the current
								// classification.
								AirspaceType newType = ParseType(value, out subClassification);
								ignore = newType == AirspaceType.Unknown;

								// For an unrecognised type the previous type and classification
								// stay in place, but the airspaces that follow are dropped.
								if(!ignore)
								{
									airspaceType = newType;

									if(subClassification != AirspaceClassification.Unknown)
										airspaceClassification = subClassification;
								}

								subtype = String.Empty;
								break;

							case "CLASS":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
								airspaceClassification = ParseClassification(value);
								break;

							case "TITLE":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
								title = value;
								break;

							case "ACTIVE":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
								airspaceActive = ParseActive(value);
								break;

							case "APPLICABILITY":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
								// Parsed as unsigned 32-bit and truncated to 16 bits, so 65537
								// becomes 1; negative or non-numeric text throws OverflowException
								// or FormatException.
								airspaceApplicability = (AirspaceApplicability)(ushort)uint.Parse(value, CultureInfo.InvariantCulture);
								break;

							// Parse failures are rethrown with the current title in the message,
							// and the inner exception is not kept.
							case "BASE":
								try
								{
									bottom = VerticalPosition.Parse(value);
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid BASE.");
								}
								break;

							case "BASEMAX":
								try
								{
									bottomMax = VerticalPosition.Parse(value);
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid BASEMAX.");
								}
								break;

							case "TOPS":
								try
								{
									top = VerticalPosition.Parse(value);
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid TOPS.");
								}
								break;

							case "TOPSMAX":
								try
								{
									topMax = VerticalPosition.Parse(value);
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid TOPSMAX.");
								}
								break;

							// Each point's position in steps becomes its index in the final
							// polygon.
							case "POINT":
								try
								{
									EarthPosition position = EarthPosition.Parse(value);
									steps.Add(new ComplexGeometryStep(position));
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid POINT.");
								}
								break;

							case "HOLESTART":
								try
								{
									EarthPosition holeStartPosition = EarthPosition.Parse(value);
									// The hole-start step marks where a new ring begins;
									// CreateEntity turns its index into a start index.
									steps.Add(new ComplexGeometryHoleStartStep(holeStartPosition));
									geometryType = GeometryType.HolyPolygon;
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid HOLESTART.");
								}
								break;

							case "CIRCLE RADIUS":
								// The value looks like 5 CENTRE=position: the radius is the text
								// before the first space, the centre the text after the first =.
								// The centre is also added as a step so the commit sees a
								// non-empty airspace.
								radius = Double.Parse(value.Substring(0, value.IndexOf(' ')), CultureInfo.InvariantCulture);
								centre = EarthPosition.Parse(value.Substring(value.IndexOf('=') + 1));
								steps.Add(new ComplexGeometryStep(centre));
								geometryType = GeometryType.Circle;
								break;

							case "CLOCKWISE RADIUS":
							case "ANTI-CLOCKWISE RADIUS":
								try
								{
									// Example: value 2.5 CENTRE=X TO=Y gives radius 2.5, then
									// value becomes X TO=Y, the centre is X (the text before the
									// space ahead of TO), and value becomes Y for the end point.
									double arcRadius = Double.Parse(value.Substring(0, value.IndexOf(' ')), CultureInfo.InvariantCulture);
									value = value.Substring(value.IndexOf('=') + 1);

									EarthPosition arcCentre = EarthPosition.Parse(value.Substring(0, value.IndexOf("TO") - 1));
									value = value.Substring(value.IndexOf('=') + 1);

									EarthPosition arcPoint = EarthPosition.Parse(value);

									// The direction comes from which of the two keys matched.
									steps.Add(new ComplexGeometryArcStep(arcCentre, arcRadius, arcPoint, key == "CLOCKWISE RADIUS"));
									geometryType = GeometryType.Complex;
								}
								catch
								{
									throw new ArgumentNullException("Airspace \"" + title + "\" contains invalid ARC.");
								}
								break;

							// REF, NOTES, RADIO, PHONE and CREATORNOTE only set fields and do not
							// commit, so they must come after their airspace's TITLE or they land
							// on the previous one.
							case "REF":
								identifier = value;
								break;

							case "SUBTYPE":
								CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
								subtype = value;
								break;

							case "NOTES":
								notes = value;
								break;

							case "RADIO":
								radioContact = value;
								break;

							case "PHONE":
								phoneContact = value;
								break;

							case "CREATORNOTE":
								creatorNote = value;
								break;

							default:
								// Any other key aborts the whole load, and entities parsed so far
								// are not returned.
								throw new ArgumentNullException("Unexpected airspace directive encountered: " + key);
						}
					}
				}

				// Make sure the final airspace is committed
				CommitPendingAirspace(items, airspaceType, airspaceClassification, airspaceActive, airspaceApplicability, ref title, ref identifier, ref subtype, ref radioContact, ref phoneContact, ref notes, ref creatorNote, ref bottom, ref bottomMax, ref top, ref topMax, steps, ref geometryType, centre, radius, ref ignore);
			}

			return new EntityPackage<AirspaceEntity>(items);
		}

		/// <summary>
		/// Values outside the five listed throw NotSupportedException, which aborts SaveAirspace;
		/// UNKNOWN reads back as Unspecified.
		/// </summary>
		static string FormatActive(AirspaceActive active)
		{
			switch(active)
			{
				case AirspaceActive.EveryDay:
					return "EVERYDAY";

				case AirspaceActive.WeekDay:
					return "WEEKDAY";

				case AirspaceActive.ByNotam:
					return "NOTAM";

				case AirspaceActive.ByAup:
					return "AUP";

				case AirspaceActive.Unspecified:
					return "UNKNOWN";
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Case-insensitive; any unrecognised text, UNKNOWN included, maps to Unspecified.
		/// </summary>
		static AirspaceActive ParseActive(string value)
		{
			if(StringComparer.InvariantCultureIgnoreCase.Compare(value, "EVERYDAY") == 0)
				return AirspaceActive.EveryDay;
			else if(StringComparer.InvariantCultureIgnoreCase.Compare(value, "WEEKDAY") == 0)
				return AirspaceActive.WeekDay;
			else if(StringComparer.InvariantCultureIgnoreCase.Compare(value, "NOTAM") == 0)
				return AirspaceActive.ByNotam;
			else if(StringComparer.InvariantCultureIgnoreCase.Compare(value, "AUP") == 0)
				return AirspaceActive.ByAup;
			else
				return AirspaceActive.Unspecified;
		}
		/// <summary>
		/// Only A to G and Unknown can be written; anything else throws.
		/// </summary>
		static string FormatClassification(AirspaceClassification classification)
		{
			switch(classification)
			{
				case AirspaceClassification.A:
					return "A";

				case AirspaceClassification.B:
					return "B";

				case AirspaceClassification.C:
					return "C";

				case AirspaceClassification.D:
					return "D";

				case AirspaceClassification.E:
					return "E";

				case AirspaceClassification.F:
					return "F";

				case AirspaceClassification.G:
					return "G";

				case AirspaceClassification.Unknown:
					return "UNKNOWN";
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Exact, case-sensitive match; lowercase letters or UNKNOWN map to Unknown.
		/// </summary>
		static AirspaceClassification ParseClassification(string value)
		{
			switch(value)
			{
				case "A":
					return AirspaceClassification.A;
				case "B":
					return AirspaceClassification.B;
				case "C":
					return AirspaceClassification.C;
				case "D":
					return AirspaceClassification.D;
				case "E":
					return AirspaceClassification.E;
				case "F":
					return AirspaceClassification.F;
				case "G":
					return AirspaceClassification.G;
				default:
					return AirspaceClassification.Unknown;
			}
		}

		/// <summary>
		/// Every string returned here is accepted by ParseType, so written types read back
		/// unchanged; Unknown and unlisted values throw, so SaveAirspace cannot write an entity of
		/// type Unknown.
		/// </summary>
		static string FormatType(AirspaceType type)
		{
			switch(type)
			{
				case AirspaceType.Fir:
					return "FIR";

				case AirspaceType.DangerArea:
					return "DANGER";

				case AirspaceType.ProhibitedArea:
					return "PROHIBITED";

				case AirspaceType.RestrictedArea:
					return "RESTRICTED";

				case AirspaceType.Sporting:
					return "SPORTING";

				case AirspaceType.Airway:
					return "AIRWAY";

				case AirspaceType.CtrCta:
					return "CONTROLLED";

				case AirspaceType.Atz:
					return "ATZ";

				case AirspaceType.Matz:
					return "MATZ";

				case AirspaceType.Parachuting:
					return "PARACHUTE";

				case AirspaceType.Other:
					return "OTHER";

				case AirspaceType.Radio:
					return "RADIO";

				case AirspaceType.Notam:
					return "NOTAM";

				case AirspaceType.TransponderMandatoryZone:
					return "TMZ";

				case AirspaceType.RadioMandatoryZone:
					return "RMZ";

				case AirspaceType.NatureZone:
					return "NATURE";

				case AirspaceType.Unknown:
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Accepts several aliases per type; CLASS A to CLASS F also set overrideClassification,
		/// while anything unlisted, CLASS G included, returns Unknown, which LoadData treats as a
		/// type to skip.
		/// </summary>
		static AirspaceType ParseType(string value, out AirspaceClassification overrideClassification)
		{
			overrideClassification = AirspaceClassification.Unknown;

			switch(value)
			{
				case "FIR":
					return AirspaceType.Fir;

				case "DANGER":
				case "D":
					return AirspaceType.DangerArea;

				case "PROHIBITED":
				case "P":
					return AirspaceType.ProhibitedArea;

				case "RESTRICTED":
				case "R":
					return AirspaceType.RestrictedArea;

				case "GSEC":
				case "GLIDING":
				case "SPORTING":
					return AirspaceType.Sporting;

				case "AIRWAY":
				case "AIRWAYS":
					return AirspaceType.Airway;

				case "CTR":
				case "CTA":
				case "TMA":
				case "CTA/CTR":
					return AirspaceType.CtrCta;

				case "CONTROLLED":
					return AirspaceType.CtrCta;

				case "ATZ":
					return AirspaceType.Atz;

				case "MATZ":
					return AirspaceType.Matz;

				case "PARACHUTE":
					return AirspaceType.Parachuting;

				case "CLASS A":
					overrideClassification = AirspaceClassification.A;
					return AirspaceType.CtrCta;

				case "CLASS B":
					overrideClassification = AirspaceClassification.B;
					return AirspaceType.CtrCta;

				case "CLASS C":
					overrideClassification = AirspaceClassification.C;
					return AirspaceType.CtrCta;

				case "CLASS D":
					overrideClassification = AirspaceClassification.D;
					return AirspaceType.CtrCta;

				case "CLASS E":
					overrideClassification = AirspaceClassification.E;
					return AirspaceType.CtrCta;

				case "CLASS F":
					overrideClassification = AirspaceClassification.F;
					return AirspaceType.CtrCta;

				case "OTHER":
					return AirspaceType.Other;

				case "RADIO":
					return AirspaceType.Radio;

				case "NOTAM":
					return AirspaceType.Notam;

				case "TMZ":
					return AirspaceType.TransponderMandatoryZone;

				case "RMZ":
					return AirspaceType.RadioMandatoryZone;

				case "NATURE":
					return AirspaceType.NatureZone;

				default:
					return AirspaceType.Unknown;
			}
		}

		/// <summary>
		/// Adds the collected airspace only if at least one step exists; otherwise nothing is added
		/// or reset, so fields set so far carry over. Type, classification, active, applicability,
		/// centre and radius are passed by value and never reset, and ignore is left as it is.
		/// </summary>
		static void CommitPendingAirspace(List<AirspaceEntity> entities, AirspaceType entityType, AirspaceClassification classification, AirspaceActive active, AirspaceApplicability applicability, ref string title, ref string identifier, ref string subtype, ref string radioContact, ref string phoneContact, ref string notes, ref string creatorNote, ref VerticalPosition bottom, ref VerticalPosition bottomMax, ref VerticalPosition top, ref VerticalPosition topMax, List<ComplexGeometryStep> steps, ref GeometryType geometryType, EarthPosition centre, double radius, ref bool ignore)
		{
			if(steps.Count > 0)
			{
				if(!ignore)
				{
					AirspaceEntity airspaceEntity = CreateEntity(entityType, classification, active, applicability, title, identifier, subtype, radioContact, phoneContact, notes, bottom, bottomMax, top, topMax, steps, geometryType, centre, radius);
					airspaceEntity.CreatorNote = creatorNote;

					entities.Add(airspaceEntity);
				}

				// Steps are cleared even for ignored airspaces so the next one starts empty.
				steps.Clear();

				geometryType = GeometryType.Polygon;
				title = String.Empty;
				identifier = String.Empty;
				radioContact = String.Empty;
				phoneContact = String.Empty;
				notes = String.Empty;
				creatorNote = String.Empty;

				bottom = VerticalPosition.Invalid;
				bottomMax = VerticalPosition.Invalid;
				top = VerticalPosition.Invalid;
				topMax = VerticalPosition.Invalid;
			}
		}

		/// <summary>
		/// The vertical limits are bundled unchanged, Invalid included, and the area is built
		/// according to geometryType.
		/// </summary>
		static AirspaceEntity CreateEntity(AirspaceType type, AirspaceClassification classification, AirspaceActive active, AirspaceApplicability applicability, string title, string identifier, string subtype, string radioContact, string phoneContact, string notes, VerticalPosition bottom, VerticalPosition bottomMax, VerticalPosition top, VerticalPosition topMax, List<ComplexGeometryStep> allSteps, GeometryType geometryType, EarthPosition centre, double radius)
		{
			VerticalGeometry verticalGeometry = new VerticalGeometry(bottom, bottomMax, top, topMax);

			AreaGeometry geometry;

			if(geometryType == GeometryType.Circle)
			{
				// A circle uses only centre and radius; the step added for the centre only served
				// to make the airspace committable.
				geometry = new CircleGeometry(centre, radius);
			}
			else if(geometryType == GeometryType.Polygon)
			{
				// A plain polygon keeps only each step's point.
				EarthPosition[] plainPoints = new EarthPosition[allSteps.Count];
				for(int i = 0; i < plainPoints.Length; ++i)
					plainPoints[i] = allSteps[i].Point;

				geometry = new PolygonGeometry(plainPoints);
			}
			else if(geometryType == GeometryType.Complex)
			{
				geometry = new ComplexGeometry(allSteps.ToArray());
			}
			else if(geometryType == GeometryType.HolyPolygon)
			{
				EarthPosition[] plainPoints = new EarthPosition[allSteps.Count];
				// Start indices begin with 0 for the outer ring, and each later hole-start step
				// adds its index; a hole start at index 0 is not added twice. Example: steps P, P,
				// P, H, P, P give six points and start indices {0, 3}.
				List<int> holeStartIndices = new List<int>(new int[] { 0 });
				for(int i = 0; i < allSteps.Count; ++i)
				{
					// Arc steps cannot be stored in a holed polygon, so an airspace with an arc
					// followed by a HOLESTART ends here with NotSupportedException.
					if(allSteps[i] is ComplexGeometryArcStep)
						throw new NotSupportedException();

					plainPoints[i] = allSteps[i].Point;

					if(i != 0 && 
						allSteps[i] is ComplexGeometryHoleStartStep)
					{
						holeStartIndices.Add(i);
					}
				}
				geometry = new HolyPolygonGeometry(plainPoints, holeStartIndices.ToArray());
			}
			else
			{
				throw new NotSupportedException();
			}

			return new AirspaceEntity(type, classification, active, applicability, title, identifier, subtype, radioContact, phoneContact, notes, geometry, verticalGeometry);
		}
	}
}
