using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{	
	/// <summary>
	/// Represents a NOTAM.
	/// </summary>
	public class Notam
	{
		/// <summary>
		/// Kept as byte so writer.Write picks the one-byte overload. Deserialize reads this tag
		/// with ReadByte, so widening the type would shift every later field.
		/// </summary>
		private const byte OverrideNone = 0;
		private const byte OverrideAirspace = 1;
		private const byte OverrideAirspaceReference = 2;
		private const byte OverrideRunwayHint = 3;
		private const byte OverrideHints = 4;

		internal NotamManager manager;
		private NotamIdentifier identifier;
		private FirBriefing parentBriefing;
		private int lowerFlightLevel;
		private int upperFlightLevel;
		private IcaoEntity fir;
		private NotamTraffic2 traffic2;
		private NotamScope2 scope2;
		private NotamPurpose purpose;
		private EarthPosition position;
		private double radius;
		private object itemA;	// String or List<String>
		private string itemE = string.Empty;
		private string itemD = string.Empty;
		private DateTime effectiveDate;
		private DateTime untilDate = DateTime.MinValue;
		private bool untilEstimated;
		private string itemF = string.Empty;
		private string itemG = string.Empty;
		private string code23;
		private string code45;

		private NotamRepresentation overrideRepresentation;
		private SphereRegion clippingRegion;

		public Notam(NotamIdentifier identifier, IcaoEntity fir, string code23, string code45, NotamTraffic2 traffic, NotamPurpose purpose, NotamScope2 scope, int lowerFlightLevel, int upperFlightLevel, EarthPosition position, double radius, List<IcaoEntity> itemA, DateTime effectiveDate, DateTime untilDate, bool untilEstimated, string itemD, string itemE, string itemF, string itemG)
		{
			this.identifier = identifier;
			this.fir = fir;
			this.code23 = code23;
			this.code45 = code45;
			traffic2 = traffic;
			this.purpose = purpose;
			scope2 = scope;
			this.lowerFlightLevel = lowerFlightLevel;
			this.upperFlightLevel = upperFlightLevel;
			this.position = position;
			this.radius = radius;
			// A single entry is stored unwrapped, while none or several are stored as the list.
			// GetItemACount, ItemA and SingleItemA all depend on this split.
			this.itemA = itemA.Count == 1 ? (object) itemA[0] : (object) itemA;
			this.effectiveDate = effectiveDate;
			this.untilDate = untilDate;
			this.untilEstimated = untilEstimated;
			this.itemD = itemD;
			this.itemE = itemE;
			this.itemF = itemF;
			this.itemG = itemG;
		}

		/// <summary>
		/// Gets the notams clipping region.
		/// </summary>
		public SphereRegion ClippingRegion
		{
			get
			{
				// Built on first use from Position and Radius, then cached. Both are set only in
				// the constructor, so the cached region stays in step.
				if (clippingRegion.IsEmpty)
				{
					clippingRegion = new SphereRegion(Position, Radius);
				}

				return clippingRegion;
			}
		}
		
		/// <summary>
		/// Built only from fields that Equals also compares, so equal notams always hash the same.
		/// The identifier is in neither.
		/// </summary>
		public override int GetHashCode()
		{
			// This serves as a poor-man's primary key
			return position.GetHashCode() ^ radius.GetHashCode() ^ effectiveDate.GetHashCode();
		}

		/// <remarks>True if the Notam object appear to represent the same NOTAM, but are different objects. The notams may have different identifiers.</remarks>
		public static bool AreSameNotam(Notam n1, Notam n2)
		{
			// Unlike Equals, this also compares UntilEstimated. Identifiers are not compared.
			var same = n1.effectiveDate == n2.effectiveDate &&
							n1.itemD == n2.itemD &&
							n1.itemF == n2.itemF &&
							n1.itemG == n2.itemG &&
							n1.lowerFlightLevel == n2.lowerFlightLevel &&
							n1.upperFlightLevel == n2.upperFlightLevel &&
							n1.fir == n2.fir &&
							n1.traffic2 == n2.traffic2 &&
							n1.scope2 == n2.scope2 &&
							n1.purpose == n2.purpose &&
							n1.position == n2.position && 
							n1.radius == n2.radius &&
							n1.itemE == n2.itemE &&
							n1.untilDate == n2.untilDate &&
							n1.code23 == n2.code23 && 
							n1.code45 == n2.code45 &&
							GetItemACount(n1) == GetItemACount(n2) &&
							n1.untilEstimated == n2.untilEstimated;
			if (same)
			{
				var l1 = new List<IcaoEntity>(n1.ItemA);
				var l2 = new List<IcaoEntity>(n2.ItemA);

				// Item A is compared in order, so the same entities in another order count as
				// different. Counts have already matched, so indexing l2 stays in range.
				for (int i = 0; i < l1.Count; i++)
				{
					if (l1[i] != l2[i])
					{
						same = false;
					}
				}
			}

			return same;
		}

		private static int GetItemACount(Notam n)
		{
			if (n.itemA is List<IcaoEntity>)
			{
				return ((List<IcaoEntity>) n.itemA).Count;
			}
			else
			{
				return 1;
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as Notam;
			if (other == null)
			{
				return false;
			}

			var same = itemE == other.itemE &&
							itemD == other.itemD &&
							itemF == other.itemF &&
							itemG == other.itemG &&
							lowerFlightLevel == other.lowerFlightLevel &&
							upperFlightLevel == other.upperFlightLevel &&
							fir == other.fir &&
							traffic2 == other.traffic2 &&
							scope2 == other.scope2 &&
							purpose == other.purpose &&
							position == other.position &&
							radius == other.radius &&
							effectiveDate == other.effectiveDate &&
							untilDate == other.untilDate &&
							code23 == other.code23 &&
							code45 == other.code45 &&
							GetItemACount(this) == GetItemACount(other);
			if (same)
			{
				var l1 = new List<IcaoEntity>(ItemA);
				var l2 = new List<IcaoEntity>(other.ItemA);

				for (int i = 0; i < l1.Count; i++)
				{
					if (l1[i] != l2[i])
					{
						same = false;
					}
				}
			}

			return same;
		}

		/// <summary>
		/// Gets or sets the parent briefing to which this notam belongs. Should never be null.
		/// </summary>
		public FirBriefing ParentBriefing
		{
			get { return parentBriefing; }
			internal set { parentBriefing = value; }
		}

		/// <summary>
		/// Gets or sets optional override representation of notam. For example, an special airspace or similar.
		/// </summary>
		public NotamRepresentation OverrideRepresentation
		{
			get { return overrideRepresentation; }
			set { overrideRepresentation = value; }
		}

		/// <summary>
		/// Specifies whether or not the NOTAM applies to the entity specified.
		/// </summary>
		/// <param name="entity">The entity to check.</param>
		public bool AppliesTo(IcaoEntity entity)
		{
			foreach (IcaoEntity e in ItemA)
			{
				if (entity == e)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Parses a NOTAM identifier string and returns each field.
		/// </summary>
		public static void ParseIdentifier(string identifier, out string nof, out string series, out int number,
			out int year)
		{
			// Fixed layout as built by CreateIdentifier: "ABCD-A0012/05" gives nof "ABCD", series
			// "A", number 12 and year 5. Positions 4 and 10 are the separators and are not
			// checked.
			nof = identifier.Substring(0, 4);
			series = identifier.Substring(5, 1);
			number = int.Parse(identifier.Substring(6, 4), CultureInfo.InvariantCulture);
			year = int.Parse(identifier.Substring(11, 2), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Creates an identifier from the composite parts.
		/// </summary>
		public static string CreateIdentifier(string nof, string series, int number, int year)
		{
			if (nof == null || nof.Length != 4 || series == null || series.Length != 1)
			{
				throw new ArgumentException();
			}

			// The number is padded to 4 digits and the year to 2. A number above 9999 or a year
			// above 99 widens the string past the positions ParseIdentifier reads.
			return nof + "-" + series + number.ToString("0000", CultureInfo.InvariantCulture) + "/" +
					 year.ToString("00", CultureInfo.InvariantCulture);
		}

		public static Notam Deserialize(BinaryReader reader, int version)
		{
			// The read order must mirror Serialize field for field. Version 3 adds the leading
			// identifier and version 2 adds the trailing override block.
			NotamIdentifier identifier = NotamIdentifier.Empty;
			if (version >= 3)
			{
				identifier = NotamIdentifier.Deserialize(reader);
			}

			var fir = IcaoEntity.GetIcaoEntity(reader.ReadString());
			var code1 = reader.ReadString();
			var code2 = reader.ReadString();
			var traffic = (NotamTraffic2) reader.ReadByte();
			var purpose = (NotamPurpose) reader.ReadByte();
			var scope = (NotamScope2) reader.ReadByte();
			var lower = reader.ReadInt32();
			var upper = reader.ReadInt32();
			// Latitude is stored before longitude, while EarthPosition takes longitude first. Both
			// travel as float, so a round trip can lose precision.
			var latInDegrees = reader.ReadSingle();
			var longInDegrees = reader.ReadSingle();
			var position = new EarthPosition(longInDegrees, latInDegrees);
			var radius = reader.ReadDouble();
			var itemA = reader.ReadString();

			var aList = new List<IcaoEntity>();
			// Item A travels as one string of identifiers joined with no separator, cut back into
			// 4-character pieces. An empty string gives an empty list.
			for (int i = 0; i < itemA.Length; i += 4)
			{
				aList.Add(IcaoEntity.GetIcaoEntity(itemA.Substring(i, 4)));
			}

			var effectiveDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
			var untilDate = DateTime.SpecifyKind(DateTime.FromFileTimeUtc(reader.ReadInt64()), DateTimeKind.Utc);
			var untilEstimated = false;
			// UntilEstimated is derived from UntilDate+1ms.
			if (untilDate.Millisecond == 1)
			{
				untilEstimated = true;
				untilDate = untilDate.AddMilliseconds(-1.0);
			}
			// This runs after the 1 ms is removed, so an estimated notam with no until date also
			// maps back to DateTime.MinValue. Serialize writes that case as file time 0.
			if (untilDate == DateTime.FromFileTimeUtc(0))
			{
				untilDate = DateTime.MinValue;
			}

			var dRow = reader.ReadString();
			var eRow = reader.ReadString();
			var fRow = reader.ReadString();
			var gRow = reader.ReadString();

			// The notam is built before the override block is read because each override
			// representation and wrapped airspace holds a reference to it.
			var notam = new Notam(identifier, fir, code1, code2, traffic, purpose, scope, lower, upper, position,
				radius, aList, effectiveDate, untilDate, untilEstimated, dRow, eRow, fRow, gRow);
			if (version >= 2)
			{
				var overrideType = reader.ReadByte();
				if (overrideType != OverrideNone)
				{
					// Every override payload carries its byte length in front. Only the default
					// branch uses it, to skip the payload of a tag it does not know.
					var dataLength = reader.ReadInt32();

					switch (overrideType)
					{
						case OverrideAirspace:
							{
								// Loaded airspaces are rewrapped so each one refers back to this
								// notam. Notam-type airspaces keep only their geometry and notes.
								List<AirspaceEntity> airspaces = new List<AirspaceEntity>(AirspaceLoader.LoadBinaryData(reader.BaseStream).Entities);
								for (int i = 0; i < airspaces.Count; i++)
								{
									if (airspaces[i].Type == AirspaceType.Notam)
									{
										// Use the Notam airspace implementation.
										airspaces[i] = NotamDefaultAirspace.CreateWithExplicitGeometry(notam, airspaces[i].Geometry, airspaces[i].VerticalGeometry, airspaces[i].Notes);
									}
									else
									{
										// Use the regular airspace implementation.
										airspaces[i] = new NotamExplicitAirspace(notam, airspaces[i].Type, airspaces[i].Classification, airspaces[i].Active, airspaces[i].Applicability, airspaces[i].Name, airspaces[i].Identifier, airspaces[i].SubType, airspaces[i].RadioContact, airspaces[i].PhoneContact, airspaces[i].Notes, airspaces[i].Geometry, airspaces[i].VerticalGeometry);
									}
								}

								notam.OverrideRepresentation = new NotamAirspaceRepresentation(notam, airspaces);
								break;
							}

						case OverrideAirspaceReference:
							{
								var count = reader.ReadByte();
								var identifiers = new string[count];
								for (int i = 0; i < count; i++)
								{
									identifiers[i] = reader.ReadString();
								}

								// With zero identifiers no override representation is set, even
								// though the tag was present.
								if (identifiers.Length >= 1)
								{
									// Convert legacy notam - no airspace type in serialized older NOTAM, but airspace code is always same as airspace type.
									String subType;
									// This tag stores identifiers only, so the airspace type and
									// subtype are derived from the notam itself. A null subtype
									// becomes an empty string.
									AirspaceType type = NotamReferenceToExistingAirspace.GetAirspaceTypeFromNotam(notam, out subType);
									if (subType == null)
									{
										subType = string.Empty;
									}

									NotamAirspaceSearchHint hint = new NotamAirspaceSearchHint(new NotamAirspaceTypeSearchHint(type, subType), identifiers, null);
									notam.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(notam, new NotamAirspaceSearchHint[] { hint });
								}

								break;
							}
						case OverrideRunwayHint:
							{
								var count = reader.ReadByte();
								var runwayIdentifiers = new string[count];
								for (int i = 0; i < count; i++)
								{
									runwayIdentifiers[i] = reader.ReadString();
								}

								if (runwayIdentifiers.Length >= 1)
								{
									notam.OverrideRepresentation = new NotamRunwayReferenceRepresentation(notam, runwayIdentifiers);
								}

								break;
							}

						case OverrideHints:
							{
								var count = reader.ReadByte();
								var hints = new NotamAirspaceSearchHint[count];
								for (int i = 0; i < hints.Length; i++)
								{
									hints[i] = NotamAirspaceSearchHint.Deserialize(reader);
								}

								if (hints.Length >= 1)
								{
									notam.OverrideRepresentation = new NotamHintedReferenceToExistingAirspace(notam, hints);
								}

								break;
							}

						default:
							// Skip data in case of unknown override representation. Shouldn't happen unless newer software version has been used to serialize data.
							reader.BaseStream.Seek(dataLength, SeekOrigin.Current);
							break;
					}
				}
			}

			return notam;
		}

		public void Serialize(BinaryWriter writer, int version)
		{
			if (version >= 3)
			{
				// From version 3 the identifier is the first field, so an empty identifier is
				// rejected rather than written.
				if (Identifier.IsEmpty)
				{
					throw new InvalidOperationException();
				}

				Identifier.Serialize(writer);
			}
			writer.Write(Fir.Identifier);
			writer.Write(Code1);
			writer.Write(Code2);
			writer.Write((byte) Traffic2);
			writer.Write((byte) Purpose);
			writer.Write((byte) Scope2);
			writer.Write(LowerFlightLevel);
			writer.Write(UpperFlightLevel);
			writer.Write((float) Position.LatitudeInDegrees);
			writer.Write((float) Position.LongitudeInDegrees);
			writer.Write(Radius);
			StringBuilder sb = new StringBuilder();
			// Identifiers are joined with no separator. Deserialize splits every 4 characters, so
			// each must be exactly 4 characters long.
			foreach (var entity in ItemA)
			{
				sb.Append(entity.Identifier);
			}

			writer.Write(sb.ToString());
			writer.Write(EffectiveDate.ToFileTimeUtc());

			// UntilEstimated results in 1 ms after the until time.
			var writtenUntilDate = UntilDate;
			// An until time of 12:00:00.000 with UntilEstimated is written as 12:00:00.001.
			// Deserialize treats millisecond 1 as the estimated flag, so an until date whose
			// millisecond is already 1 reads back as estimated.
			if (UntilEstimated)
			{
				writtenUntilDate = writtenUntilDate.AddMilliseconds(1.0);
			}

			// No until date (DateTime.MinValue) comes before file times begin: it is written as file time 0, plus the 1 ms if estimated.
			writer.Write(UntilDate == DateTime.MinValue ? writtenUntilDate.Ticks : writtenUntilDate.ToFileTimeUtc());
			writer.Write(ItemD);
			writer.Write(ItemE);
			writer.Write(ItemF);
			writer.Write(ItemG);

			// Serialize override data, if any.
			if (version >= 2)
			{
				if (OverrideRepresentation != null)
				{
					NotamAirspaceRepresentation airspaceRepresentation = OverrideRepresentation as NotamAirspaceRepresentation;
					NotamHintedReferenceToExistingAirspace hintedReference = OverrideRepresentation as NotamHintedReferenceToExistingAirspace;
					NotamRunwayReferenceRepresentation runwayReference = OverrideRepresentation as NotamRunwayReferenceRepresentation;

					if (airspaceRepresentation != null)
					{
						writer.Write(OverrideAirspace);
						// The payload is buffered in memory first so its length can be written
						// ahead of it.
						using (MemoryStream ms = new MemoryStream())
						{
							AirspaceLoader.WriteBinaryAirspace(airspaceRepresentation.Airspace, ms);
							writer.Write((int) ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (hintedReference != null && hintedReference.IsLegacy) // Most recent version uses type based serialization
					{
						// Legacy references keep only the identifiers of the first search hint.
						// Deserialize rebuilds the type from the notam code.
						writer.Write(OverrideAirspaceReference);
						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
							// The count is one byte, matching ReadByte in Deserialize, so it holds
							// at most 255 entries.
							bw.Write((byte) hintedReference.SearchHints[0].AcceptableIdentifiers.Length);
							foreach (var id in hintedReference.SearchHints[0].AcceptableIdentifiers)
							{
								bw.Write(id);
							}

							// Flush before taking ms.Length so the prefix counts every byte the
							// BinaryWriter has produced.
							bw.Flush();
							writer.Write((int) ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (hintedReference != null)
					{
						writer.Write(OverrideHints);
						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
							bw.Write((byte) hintedReference.SearchHints.Length);
							foreach (var hint in hintedReference.SearchHints)
							{
								hint.Serialize(bw);
							}

							bw.Flush();
							writer.Write((int) ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else if (runwayReference != null)
					{
						writer.Write(OverrideRunwayHint);
						using (MemoryStream ms = new MemoryStream())
						{
							BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
							bw.Write((byte) runwayReference.RunwayIdentifiers.Length);
							foreach (var rwyId in runwayReference.RunwayIdentifiers)
							{
								bw.Write(rwyId);
							}

							bw.Flush();
							writer.Write((int) ms.Length);
							writer.Write(ms.ToArray());
						}
					}
					else
					{
						// An override of any other type is written as no override and is not there
						// after reading back.
						writer.Write(OverrideNone);
					}
				}
				else
				{
					writer.Write(OverrideNone);
				}
			}
		}

		public static AreaGeometry CreateNotamLateralGeometry(EarthPosition center, double radius)
		{
			return new CircleGeometry(center, radius);
		}

		/// <summary>
		/// Creates a new VerticalGeometry based on NOTAM data.
		/// </summary>
		/// <param name="lowerLevel">Lower level element.</param>
		/// <param name="upperLevel">Upper level element.</param>
		/// <param name="itemF">Itemf. If NOTAM doesn't have itemF supply a zero-length string.</param>
		/// <param name="itemG">ItemG. If NOTAM doesn't have itemG supply a zero-length string.</param>
		/// <returns>Returns a VerticalGeometry instance.</returns>
		public static VerticalGeometry CreateNotamVerticalGeometry(int lowerLevel, int upperLevel, string itemF, string itemG)
		{
			VerticalPosition lowerVertical = VerticalPosition.FlightLevel(lowerLevel);
			if (itemF.Length != 0)
			{
				lowerVertical = ParseNotamUpperLowerLimit(lowerVertical, itemF);
			}

			VerticalPosition upperVertical = VerticalPosition.FlightLevel(upperLevel);
			if (itemG.Length != 0)
			{
				upperVertical = ParseNotamUpperLowerLimit(upperVertical, itemG);
			}

			// If VerticalGeometry rejects the parsed limits, both limits fall back to the plain
			// flight levels, dropping items F and G together.
			try
			{
				return new VerticalGeometry(lowerVertical, upperVertical);
			}
			catch
			{
				return new VerticalGeometry(VerticalPosition.FlightLevel(lowerLevel), VerticalPosition.FlightLevel(upperLevel));
			}
		}

		/// <summary>
		/// Parses and evaluates ItemF and ItemG of NOTAM.
		/// </summary>
		/// <param name="default">Default if limit string is invalid.</param>
		/// <param name="limit">String to parse.</param>
		/// <returns>Returns evaluated VerticalLimit.</returns>
		private static VerticalPosition ParseNotamUpperLowerLimit(VerticalPosition @default, string limit)
		{
			// SFC, GND
			if (StringComparer.InvariantCultureIgnoreCase.Compare(limit, "SFC") == 0 ||
				 StringComparer.InvariantCultureIgnoreCase.Compare(limit, "GND") == 0)
			{
				return VerticalPosition.Surface;
			}

			// UNL
			if (StringComparer.InvariantCultureIgnoreCase.Compare(limit, "UNL") == 0)
			{
				return VerticalPosition.Unlimited;
			}

			// FLxxx
			int flightLevel;
			// Text after "FL" is trimmed before parsing, so "FL 100" and "fl100" both give flight
			// level 100.
			if (limit.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase) &&
				 TryParseInt(limit.Substring(2).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out flightLevel))
			{
				return VerticalPosition.FlightLevel(flightLevel);
			}

			// xxxFT AMSL
			int alt;
			if (limit.EndsWith("FT AMSL", StringComparison.InvariantCultureIgnoreCase) &&
				 TryParseInt(limit.Substring(0, limit.Length - 7).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
					 out alt))
			{
				return VerticalPosition.Altitude(alt);
			}

			// xxxFT AGL
			int height;
			if (limit.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase) &&
				 TryParseInt(limit.Substring(0, limit.Length - 6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
					 out height))
			{
				return VerticalPosition.Height(height);
			}

			// xxxxM AMSL
			int meterAmsl;
			if (limit.EndsWith("M AMSL", StringComparison.InvariantCultureIgnoreCase) && TryParseInt(
				limit.Substring(0, limit.Length - 6).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
				out meterAmsl))
			{
				// Metres are converted to feet and rounded: 300 M AMSL gives 984.25, stored as
				// 984. Math.Round rounds halves to even.
				return VerticalPosition.Altitude((int) Math.Round(meterAmsl * 3.2808399));
			}

			// xxxxM AGL
			int meterAgl;
			if (limit.EndsWith("M AGL", StringComparison.InvariantCultureIgnoreCase) && TryParseInt(
				limit.Substring(0, limit.Length - 5).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture,
				out meterAgl))
			{
				return VerticalPosition.Height((int) Math.Round(meterAgl * 3.2808399));
			}

			// Text that matches none of the forms keeps the level passed in from the Q line.
			return @default;
		}

		/// <summary>
		/// Parses integer.
		/// </summary>
		/// <param name="text">Text to parse. White space is not allowed unless NumberStyles specifically allow for it.</param>
		/// <param name="numberStyles">Permitted number styles.</param>
		/// <param name="cultureinfo">Culture format information.</param>
		/// <param name="result">Resulting parsed integer.</param>
		/// <returns>Returns boolean for success.</returns>
		private static bool TryParseInt(string text, NumberStyles numberStyles, IFormatProvider cultureinfo, out int result)
		{
			return int.TryParse(text, numberStyles, cultureinfo, out result);
		}

		public static string DecodeItemD(string itemD)
		{
			return itemD;
		}

		public string GetFriendlyEffective()
		{
			return GetFriendlyEffective(" ");
		}

		public string GetFriendlyEffective(string delimiter)
		{
			var fromTime = FormattingOptions.Default.FormatDateTime(EffectiveDate);
			string toTime;
			// MaxValue is shown as permanent. An until time on the effective day shows the time
			// only.
			if (UntilDate == DateTime.MaxValue)
			{
				toTime = "Permanent";
			}
			else if (UntilDate.Date == EffectiveDate.Date)
			{
				toTime = FormattingOptions.Default.FormatTime(UntilDate);
			}
			else
			{
				toTime = FormattingOptions.Default.FormatDateTime(UntilDate);
			}

			if (UntilEstimated)
			{
				toTime += " (EST)";
			}

			fromTime = fromTime + " - " + toTime;

			if (ItemD.Length != 0)
			{
				fromTime = fromTime + delimiter + "(" + DecodeItemD(ItemD) + ")";
			}

			return fromTime;
		}

		/// <summary>
		/// Gets the first character pair of the notam code.
		/// </summary>
		public string Code1
		{ get { return code23; } }

		/// <summary>
		/// Gets the second character pair of the notam code.
		/// </summary>
		public string Code2
		{ get { return code45; } }

		public int LowerFlightLevel
		{ get { return lowerFlightLevel; } }

		public int UpperFlightLevel
		{ get { return upperFlightLevel; } }

		public DateTime EffectiveDate
		{ get { return effectiveDate; } }

		public DateTime UntilDate
		{ get { return untilDate; } }

		public bool HasUntilDate
		{
			// MinValue means no until date and MaxValue means permanent; neither counts as an
			// until date.
			get { return UntilDate != DateTime.MinValue && UntilDate != DateTime.MaxValue; }
		}

		public bool UntilEstimated
		{ get { return untilEstimated; } }

		public bool HasExpired
		{
			get
			{
				// Estimated and open-ended until dates never expire. Others count as expired 5
				// minutes after the until time.
				if (HasUntilDate && UntilDate != DateTime.MaxValue && !UntilEstimated)
				{
					return UntilDate.AddMinutes(5.0) < DateTime.UtcNow;
				}

				return false;
			}
		}
		/// <summary>
		/// Obsolete. Use the ItemE property instead.
		/// </summary>
		[Obsolete("Use the ItemE property instead.")]
		public string Description
		{ get { return itemE; } }


		/// <summary>
		/// Gets the single item A, or null.
		/// </summary>
		public IcaoEntity SingleItemA
		{
			// Null when item A holds zero or several entities.
			get { return itemA as IcaoEntity; }
		}

		/// <summary>
		/// Gets an enumerator of each item A of the notam.
		/// </summary>
		public IEnumerable<IcaoEntity> ItemA
		{
			get
			{
				List<IcaoEntity> list = itemA as List<IcaoEntity>;
				if (list != null)
				{
					return list;
				}
				// A single entity is wrapped in a new one-element array on each call.
				return new IcaoEntity[] { (IcaoEntity) itemA };
			}
		}

		/// <summary>
		/// ItemD, where timings and dates are
		/// </summary>
		public string ItemD
		{ get { return itemD; } }

		/// <summary>
		/// ItemE, where text is
		/// </summary>
		public string ItemE
		{
			get { return itemE; }
			set { itemE = value; }
		}

		/// <summary>
		/// ItemF, lower limit
		/// </summary>
		public string ItemF
		{ get { return itemF; } }

		/// <summary>
		/// ItemG, upper limit
		/// </summary>
		public string ItemG
		{ get { return itemG; } }

		/// <summary>
		/// Obsolete. Use the ItemD property instead.
		/// </summary>
		[Obsolete("Use the ItemD property instead.", true)]
		public string DLine
		{ get { return itemD; } }

		public bool IsAerodrome
		{
			get { return scope2 == NotamScope2.Aerodrome || scope2 == NotamScope2.AerodromeEnroute || scope2 == NotamScope2.AerodromeWarning; }
		}

		/// <summary>
		/// Gets the NOTAM's location.
		/// </summary>
		public EarthPosition Position
		{ get { return position; } }

		/// <summary>
		/// Gets the NOTAM's radius.
		/// </summary>
		public double Radius
		{ get { return radius; } }

		/// <summary>
		/// Gets the NOTAM's FIR.
		/// </summary>
		public IcaoEntity Fir
		{
			get { return fir; }
		}

		/// <summary>
		/// Gets or sets the NOTAM's identifier.
		/// </summary>
		public NotamIdentifier Identifier
		{
			get { return identifier; }
			set { identifier = value; }
		}

		/// <summary>
		/// Gets the Traffic
		/// </summary>
		public NotamTraffic2 Traffic2
		{ get { return traffic2; } }

		/// <summary>
		/// Gets the Scope
		/// </summary>
		public NotamScope2 Scope2
		{ get { return scope2; } }

		/// <summary>
		/// Gets the Notam's purpose.
		/// </summary>
		public NotamPurpose Purpose
		{ get { return purpose; } }

		#region Parse helper functions

		/// <summary>
		/// Parses a string representing a date/time in UTC, using one of several different formats.
		/// </summary>
		/// <exception cref="ArgumentException">The date/time expression was in unknown format.</exception>
		static DateTime ParseDateTime(string s)
		{
			// Cut off UTC part if any
			if (s.EndsWith("UTC"))
			{
				// Only an upper-case "UTC" suffix is cut.
				s = s.Substring(0, s.Length - 3).Trim();
			}

			DateTime dt;

			// Formats are tried in order and must match exactly. A 10-digit value fails the
			// 12-digit format and falls through to yyMMddHHmm.
			if (TryParseDateTime(s, "yy/MM/dd HH:mm", out dt))
			{
				return dt;
			}
			if (TryParseDateTime(s, "yyyyMMddHHmm", out dt))
			{
				return dt;
			}
			if (TryParseDateTime(s, "yyMMddHHmm", out dt))
			{
				return dt;
			}

			// Give up..
			throw new ArgumentException("s");
		}

		private static bool TryParseDateTime(string data, string format, out DateTime date)
		{
			bool success = DateTime.TryParseExact(data, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
			if (success)
			{
				// The parsed value is marked UTC without any conversion.
				date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
			}
			return success;
		}

		/// <summary>
		/// Tries to parse the contents of the A line of the NOTAM.
		/// </summary>
		private static IcaoEntity GetIcaoEntityFromALine(string aLine)
		{
			// Try to parse the whole string.
			if (IcaoEntity.IsValidIdentifier(aLine))
			{
				return IcaoEntity.GetIcaoEntity(aLine);
			}

			// See if we can find an ICAO identifier in the string. It will be the first
			// substring before a space.
			var index = aLine.IndexOf(' ');
			// Falls back to the first space-separated token. Returns null when neither that token
			// nor the whole line is a valid identifier.
			if (index != -1)
			{
				var part = aLine.Substring(0, index);
				if (IcaoEntity.IsValidIdentifier(part))
				{
					return IcaoEntity.GetIcaoEntity(part);
				}
			}

			return null;
		}

		public static NotamTraffic2 ParseTraffic(string traffic)
		{
			switch (traffic)
			{
				case "I":
					return NotamTraffic2.Ifr;
				case "V":
					return NotamTraffic2.Vfr;
				case "IV":
					return NotamTraffic2.IfrVfr;
				case "K": // http://www.ead.eurocontrol.be/FAQ/AFTNAD2.0_logic.asp#01d
					return NotamTraffic2.Checklist;
				default:
					// Unknown codes throw only while a debugger is attached. Otherwise they map to
					// Unknown, which FormatTraffic rejects.
					if (Debugger.IsAttached)
					{
						throw new NotSupportedException();
					}
					return NotamTraffic2.Unknown;
			}
		}

		public static string FormatTraffic(NotamTraffic2 traffic)
		{
			switch (traffic)
			{
				case NotamTraffic2.Ifr:
					return "I";
				case NotamTraffic2.Vfr:
					return "V";
				case NotamTraffic2.IfrVfr:
					return "IV";
				case NotamTraffic2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		public static NotamPurpose ParsePurpose(string purpose)
		{
			switch (purpose)
			{
				case "N":
					return NotamPurpose.N;
				case "B":
					return NotamPurpose.B;
				case "O":
					return NotamPurpose.O;
				case "M":
					return NotamPurpose.M;
				case "K":
					return NotamPurpose.Checklist;
				case "BO":
					return NotamPurpose.BO;
				case "NB":
					return NotamPurpose.NB;
				case "NBO":
					return NotamPurpose.NBO;
				default:
					if (Debugger.IsAttached)
					{
						throw new NotSupportedException();
					}

					return NotamPurpose.Unknown;
			}
		}

		public static string FormatPurpose(NotamPurpose purpose)
		{
			switch (purpose)
			{
				case NotamPurpose.N:
					return "N";
				case NotamPurpose.B:
					return "B";
				case NotamPurpose.O:
					return "O";
				case NotamPurpose.M:
					return "M";
				case NotamPurpose.Checklist:
					return "K";
				case NotamPurpose.BO:
					return "BO";
				case NotamPurpose.NB:
					return "NB";
				case NotamPurpose.NBO:
					return "NBO";
				default:
					throw new NotSupportedException();
			}
		}

		public static NotamScope2 ParseScope(string scope)
		{
			switch (scope)
			{
				case "A":
					return NotamScope2.Aerodrome;
				case "E":
					return NotamScope2.Enroute;
				case "W":
					return NotamScope2.Warning;
				case "AE":
					return NotamScope2.AerodromeEnroute;
				case "AW":
					return NotamScope2.AerodromeWarning;
				case "K":
					return NotamScope2.Checklist;
				default:
					if (Debugger.IsAttached)
					{
						throw new NotSupportedException();
					}

					return NotamScope2.Unknown;
			}
		}

		public static string FormatScope(NotamScope2 scope)
		{
			switch (scope)
			{
				case NotamScope2.Aerodrome:
					return "A";
				case NotamScope2.Enroute:
					return "E";
				case NotamScope2.Warning:
					return "W";
				case NotamScope2.AerodromeEnroute:
					return "AE";
				case NotamScope2.AerodromeWarning:
					return "AW";
				case NotamScope2.Checklist:
					return "K";
				default:
					throw new NotSupportedException();
			}
		}

		public string GenerateQLine()
		{
			var coords = Position.ToStringDm(CultureInfo.InvariantCulture, 0);
			// Relies on the exact fixed-width layout of ToStringDm with 0 decimals: characters 1–4
			// then 0, followed by characters 7–11 then 6.
			coords = coords.Substring(1, 4) + coords.Substring(0, 1) + coords.Substring(7, 5) + coords.Substring(6, 1);
			// Throws NotSupportedException when traffic, purpose or scope is Unknown. Levels and
			// radius are padded to 3 digits, and the radius is rounded by the format.
			return Fir.Identifier + "/Q" + Code1 + Code2 + "/" + FormatTraffic(Traffic2) + "/" + FormatPurpose(Purpose) +
					 "/" + FormatScope(Scope2) + "/" + LowerFlightLevel.ToString("000") + "/" +
					 UpperFlightLevel.ToString("000") + "/" + coords + Radius.ToString("000");
		}


		public static bool CanBeDismissed(Notam notam)
		{
			// If overriden by airspace, we don't want to hide it.
			if (notam.OverrideRepresentation is NotamAirspaceRepresentation)
			{
				return false;
			}

			if (notam.Code1.StartsWith("R"))
			{
				if (notam.Code1 == "RO" && notam.Code2 == "XX" && notam.Radius == 999)
				{
					return true;
				}
				return false;
			}
			if (notam.Code1.StartsWith("W"))
			{
				return false;
			}
			if (notam.Code1.StartsWith("A"))
			{
				// These typically represent procedural stuff, like
				//	"join circuit at 1300 ft" or "expect delays", it seems.
				if (notam.Code2 == "XX") return true;
				switch (notam.Code1)
				{
					case "AF":
					case "AU":
					case "AR":
						return true;
					default:
						return false;
				}
			}
			return true;
		}


		public bool BelongsToFir(IcaoEntity fir)
		{
			// A FIR identifier whose characters from index 2 are "XX" stands for several FIRs, so
			// membership comes from item A instead.
			if (Fir.Identifier.Substring(2) == "XX")
			{
				foreach (var entity in ItemA)
				{
					if (entity == fir) return true;
				}
				return false;
			}
			else
			{
				return Fir == fir;
			}
		}

		/// <summary>
		/// Corrects the new lines: they are unexpectedly placed for many NOTAMs.
		/// </summary>
		/// <param name="itemE">The item E.</param>
		public static string FixNewlines(string itemE)
		{
			itemE = itemE.Replace("\r\n", "\n");

			string[] lines = itemE.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = lines[i].TrimEnd();
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				sb.Append(lines[i]);
				// Lines under 55 characters after trimming keep their line break, and longer ones
				// are joined to the next with a space. The first line is always followed by a
				// space, and a separator is also added after the last line. "AAA", "BBB" gives
				// "AAA BBB\n".
				if (lines[i].Length < 55 && i > 0)
				{
					sb.Append('\n');
				}
				else
				{
					sb.Append(' ');
				}
			}
			return sb.ToString();
		}

		private static int LastIndexOf(StringBuilder s, char c, int start)
		{
			for (int i = start; i >= 0; --i)
			{
				if (s[i] == c)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion
	}
}
