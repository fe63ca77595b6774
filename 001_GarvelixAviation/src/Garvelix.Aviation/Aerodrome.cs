using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Identifies an aerodrome (normally an airfield, but also a heliport or seaplane base) in the database.
    /// An aerodrome might be known by fewer than all the available identifiers, and in special cases 
    /// it might not be identified by either - for example, foreign military airbases might be unnamed
    /// by the civil authorities in our database, or a disused military airfield might only have a location,
    /// but those cases are rare.
    ///
    /// The identifier passed to the base class is the ICAO ident where there is one, otherwise the local identifier.
    /// </summary>
    public class Aerodrome : WaypointWithIdentifier
    {
        public const int SHORTRUNWAYSCALETHRESHOLD = 500000; // Above this scale, disused aerodromes and those with short runways are culled.
        public const int MEDIUMRUNWAYSCALETHRESHOLD = 1000000; // Above this scale, aerodromes with medium runways are culled.
        public const int LONGRUNWAYSCALETHRESHOLD = 2000000; // Above this scale, aerodromes with long runways are culled.
        public const int VLONGRUNWAYSCALETHRESHOLD = 3000000; // Above this scale, aerodromes with very long runways are culled.

        /// <summary>
        /// Elevation occupies bits 10 to 27 of flags, above availability (bits 0-1), facility type
        /// (bits 2-5) and traffic type (bits 6-9). An all-ones field means no elevation. The
        /// largest accepted elevation packs to 242000, below the 262143 that all ones represents,
        /// so a real elevation never looks like the marker.
        /// </summary>
        private const uint ELEVATION_MASK = 0x0FFFFC00;
        private const uint ELEVATION_NAN = 0x0FFFFC00;
				
        private string telephone = string.Empty;
        private string email = string.Empty;
        private string circuits = string.Empty;
        private string openingHours = string.Empty;
        private string localIdentifier = string.Empty;
        private IcaoEntity icaoEntity;
        private uint flags;
        private string url = string.Empty;
        private SphereRegion areaClippingRegion;
        private System.DateTime lastUpdated;
        private Runway[] runways;
        private RadioStation[] frequencies;
        private AirfieldFuel[] fuel;
        private Entity[] mappedEntities;
        private ChartFileEmbeddedFile delayLoadSourceFile;
        /// <summary>
        /// Packs two 24-bit offsets: the base offset in bits 0-23 and the mapped-entity offset in
        /// bits 24-47. Values must fit in 24 bits, because only those bits are read back.
        /// </summary>
        private ulong delayLoadOffsets;

        internal ChartFileEmbeddedFile DelayLoadSourceFile
        {
            get { return this.delayLoadSourceFile; }
            set { this.delayLoadSourceFile = value; }
        }

        internal uint DelayLoadBaseOffset
        {
            get { return (uint)(this.delayLoadOffsets & 0xffffff); }
            set { this.delayLoadOffsets = (this.delayLoadOffsets & 0xffffffffff000000) | value; }
        }

        internal uint DelayLoadMappedEntityOffset
        {
            get { return (uint)((this.delayLoadOffsets & 0xffffff000000) >> 24); }
            set { this.delayLoadOffsets = (this.delayLoadOffsets & 0xffff000000ffffff) | ((ulong)value << 24); }
        }

        public override int MapLayer
        {
            // Traffic types not listed here take the base class layer.
            get
            {
                // Disused airfields sort before active ones.
                switch (this.TrafficType)
                {
                    case AirfieldPrimaryTrafficType.Disused: return 110;
                    case AirfieldPrimaryTrafficType.SeaplaneBase:
                    case AirfieldPrimaryTrafficType.MicrolightSite:
                    case AirfieldPrimaryTrafficType.BallooningSite:
                        return 140;
                    case AirfieldPrimaryTrafficType.GlidingSite: return 141;
                    case AirfieldPrimaryTrafficType.Heliport: return 142;
                    case AirfieldPrimaryTrafficType.Airfield: return 143;
                }
                
                return base.MapLayer;
            }
        }

        /// <summary>
        /// The base identifier is the ICAO ident when an ICAO entity is given, otherwise the local
        /// identifier. The area clipping region holds only the position until UpdateClippingRegion
        /// widens it.
        /// </summary>
        public Aerodrome(string name, EarthPosition position, IcaoEntity icaoEntity, string localIdentifier) :
            base(name, icaoEntity != null ? icaoEntity.Identifier : localIdentifier, position)
        {
            LocalIdentifier = localIdentifier;
            IcaoEntity = icaoEntity;
            this.areaClippingRegion = new SphereRegion(position);
            this.Availability = AirfieldAvailability.Unknown;
        }

        /// <summary>
        /// Only reporting points and helicopter reporting points whose associated entities include
        /// this ICAO identifier are returned, using an exact, case-sensitive match. An aerodrome
        /// without an ICAO entity yields none.
        /// </summary>
        public IEnumerable<VisualReportingPoint> GetVisualReportingPoints(VisualReportingPointManager manager)
        {
            if (IcaoEntity == null)
            {
                yield break;
            }

            foreach (VisualReportingPoint vrp in manager)
            {
                if (vrp.Type != ReportingPointType.ReportingPoint && vrp.Type != ReportingPointType.HelicopterReportingPoint)
                {
                    continue;
                }

                foreach (string entity in vrp.GetAssociatedEntities())
                {
                    if (entity == IcaoEntity.Identifier)
                    {
                        yield return vrp;
                    }
                }
            }
        }

        override public string FriendlyNameAndIdentifier
        {
            // The ICAO ident takes precedence over the local one. With neither, only the name is
            // returned.
            get
            {
                string nameAndIdent = this.Name;
                if (IcaoEntity != null)
                {
                    nameAndIdent = IcaoEntity.Identifier + " " + nameAndIdent;
                }
                else if (LocalIdentifier.Length > 0)
                {
                    nameAndIdent = LocalIdentifier + " " + nameAndIdent;
                }
                return nameAndIdent;
            }
        }

        public System.DateTime LastUpdated
        {
            get { return lastUpdated; }
            set { lastUpdated = value; }
        }

        public string Url
        {
            get
            {
                // Url, OpeningHours, Email, Telephone and MappedEntities trigger the one-off
                // delayed load when read. Setters never do, and Circuits and LastUpdated never
                // load.
                this.EnsureDelayLoadedData();
                return this.url;
            }
            set { this.url = value; }
        }

        public string LocalIdentifier
        {
            get { return this.localIdentifier; }
            set { this.localIdentifier = value; }
        }

        public IcaoEntity IcaoEntity
        {
            get { return this.icaoEntity; }
            set { this.icaoEntity = value; }
        }

        public AirfieldAvailability Availability
        {
            // Availability is bits 0-1 of flags, so only values 0 to 3 can be stored.
            get { return (AirfieldAvailability)(this.flags & 3); }
            set { this.flags = (this.flags & ~3u) | (byte)value; }
        }

        public AirfieldFacilityType FacilityType
        {
            // Bits 2-5 of flags, room for 16 values.
            get { return (AirfieldFacilityType)((this.flags >> 2) & 15); }
            set { this.flags = (this.flags & ~(15u << 2)) | (uint)((byte)value << 2); }
        }

        public AirfieldPrimaryTrafficType TrafficType
        {
            // Bits 6-9 of flags, directly below the packed elevation.
            get { return (AirfieldPrimaryTrafficType)((this.flags >> 6) & 15); }
            set { this.flags = (this.flags & ~(15u << 6)) | (uint)((byte)value << 6); }
        }

        public string OpeningHours
        {
            get
            {
                this.EnsureDelayLoadedData();
                return this.openingHours;
            }
            set { this.openingHours = value; }
        }

        public string Circuits
        {
            get { return this.circuits; }
            set { this.circuits = value; }
        }

        public string Email
        {
            get
            {
                this.EnsureDelayLoadedData();
                return this.email;
            }
            set { this.email = value; }
        }

        public string Telephone
        {
            get
            {
                this.EnsureDelayLoadedData();
                return this.telephone;
            }
            set { this.telephone = value; }
        }

        public string GetFriendlyElevation()
        {
            string friendlyElevation = "Unknown";
            if (this.HasElevation)
            {
                // Difference between standard pressure, 1013.25 hPa, and the pressure Altimetry
                // gives for the aerodrome elevation, rounded to whole hPa.
                int pressureDifference = (int)System.Math.Round(1013.25 - Altimetry.ConvertAltitudeToPressure(this.Elevation));
                friendlyElevation = FormattingOptions.Default.FormatVerticalDistance(this.Elevation) + " (" + pressureDifference.ToString(CultureInfo.CurrentCulture) + " hPa)";
            }
            return friendlyElevation;
        }

        /// <summary>
        /// This needs to be provided later since it will not always be known, or might be ambiguous, at the time of construction.
        /// </summary>
        public float Elevation
        {
            get
            {
                if ((this.flags & ELEVATION_MASK) == ELEVATION_NAN)
                {
                    return float.NaN;
                }
                // Stored as tenths above -200: a packed 12000 reads back as 12000 / 10 - 200 =
                // 1000.
                return ((float)((this.flags & ELEVATION_MASK) >> 10)) / 10f - 200f;
            }
            set
            {
                if (float.IsNaN(value))
                {
                    this.flags = (this.flags & ~ELEVATION_MASK) | ELEVATION_NAN;
                }
                else
                {
                    // Out-of-range values throw rather than being clamped. The 18-bit field holds
                    // at most 262143 tenths, and 24000 packs to 242000.
                    if (value < -200f || value > 24000f)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }
                    // Offset by 200 so that -200 packs to 0. With rounding to tenths, 1000 becomes
                    // 1200 * 10 = 12000, and 1000.04 packs to the same value.
                    value += 200f;
                    int packedElevation = (int)System.Math.Round(value * 10f);
                    // Shifted above the ten low bits used by availability, facility and traffic
                    // type. Clearing the mask first keeps those bits intact.
                    packedElevation = packedElevation << 10;
                    this.flags = (this.flags & ~ELEVATION_MASK) | (uint)packedElevation;
                }
            }
        }

        public bool HasElevation
        {
            get { return (this.flags & ELEVATION_MASK) != ELEVATION_NAN; }
        }

        protected override string GetNameForDisplay()
        {
            return Name + " " + FriendlyType;
        }

        /// <summary>
        /// This handles the fact that we might have a non-computed elevation for the airfield, and in that case wants to use
        /// imprecise terrain data as a fallback - importantly, we won't want to replace a specific elevation with a crude one
        /// from the airfield itself.
        /// </summary>
        public double GetElevation(TerrainElevationProvider terrainElevation)
        {
            // A stored elevation is always preferred. Terrain is consulted only when none is set,
            // and its result passes through SimplifyElevation.
            return this.HasElevation
                       ? this.Elevation
                       : TerrainElevationProvider.SimplifyElevation(terrainElevation.GetPreciseElevationFeet(Position));
        }

        /// <summary>
        /// Use in preference to manipulating Runways within this class. Note that runway ends will not necessarily be in pairs.
        /// </summary>
        public IEnumerable<RunwayEnd> RunwayEnds
        {
            get
            {
                // Reading Runways replaces an unset array with an empty one. Runways without an
                // owner are attached to this aerodrome as a side effect of enumerating.
                foreach (Runway runway in Runways)
                {
                    if (runway.Airfield == null)
                    {
                        runway.Airfield = this;
                    }

                    yield return runway.BaseEnd;
                    // The base end is always yielded. The far end is yielded only when it exists
                    // with a non-empty identifier, which is why ends are not always in pairs.
                    if (runway.FarEnd != null && runway.FarEnd.Identifier.Length > 0)
                    {
                        yield return runway.FarEnd;
                    }
                }
            }
        }

        /// <summary>
        /// This is an array of the fuel available at the aerodrome.
        /// If not set, an empty array is created. Cannot be set to null.
        /// </summary>
        public AirfieldFuel[] Fuel
        {
            get
            {
                if (this.fuel == null)
                {
                    this.fuel = new AirfieldFuel[0];
                }
                return this.fuel;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException();
                }
                this.fuel = value;
            }
        }

        /// <summary>
        /// This is an array of the runways at the aerodrome. Since we support parallel runways they might not be in pairs.
        /// If not set, an empty array is created. Cannot be set to null.
        /// </summary>
        public Runway[] Runways
        {
            get
            {
                if (this.runways == null)
                {
              this.runways = new Runway[0];
                }
                return this.runways;
            }
            set
            {
                if (value == null)
                {
               throw new System.ArgumentNullException();
                }
                // The given array itself is stored and sorted in place, so the caller's array is
                // reordered too. LongestRunway depends on this order; replacing elements of the
                // array afterwards bypasses the sort.
                this.runways = value;

                // Sort runways by length, descending. The first runway is always the longest.
                if (runways.Length > 1)
                {
                    System.Array.Sort(this.runways, (r1, r2) => r2.Length.CompareTo(r1.Length));
                }
            }
        }

        /// <summary>
        /// This is an array of the frequencies at the airfield.
        /// If not set, an empty array is created. Cannot be set to null.
        /// </summary>
        public RadioStation[] Frequencies
        {
            get
            {
                if (this.frequencies == null)
                {
                    this.frequencies = new RadioStation[0];
                }
                return this.frequencies;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException();
                }
                this.frequencies = value;
            }
        }

        private void EnsureDelayLoadedData()
        {
            // The lock is static, so delayed loads of all aerodromes are serialised, and two
            // threads reading the same aerodrome load it only once. The source is cleared only
            // after the load returns; if loading throws, the next read tries again.
            lock (sync)
            {
                if (this.DelayLoadSourceFile != null)
                {
                    AerodromeLoader.DelayLoadAirfieldInformation(this, this.DelayLoadSourceFile);
                    this.DelayLoadSourceFile = null;
                }
            }
        }

        /// <summary>
        /// This is an array of the entities mapped to the airport. This may well include taxiways, parking positions, navaids,
        /// the perimeter.
        /// </summary>
        public Entity[] MappedEntities
        {
            get
            {
                this.EnsureDelayLoadedData();
                if (this.mappedEntities == null)
                {
                    this.mappedEntities = new Entity[0];
                }
                return this.mappedEntities;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException();
                }
                this.mappedEntities = value;
            }
        }

        public override string FriendlyType
        {
            get
            {
                switch (this.TrafficType)
                {
                    case AirfieldPrimaryTrafficType.Airfield: return "Airfield";
                    case AirfieldPrimaryTrafficType.Heliport: return "Heliport";
                    case AirfieldPrimaryTrafficType.SeaplaneBase: return "Seaplane Base";
                    case AirfieldPrimaryTrafficType.MicrolightSite: return "Microlight Site";
                    case AirfieldPrimaryTrafficType.GlidingSite: return "Gliding Site";
                    case AirfieldPrimaryTrafficType.Disused: return "Disused Airfield";
                    case AirfieldPrimaryTrafficType.BallooningSite: return "Ballooning Site";
                    // Traffic types without a name here fall back to the enum member name.
                    default: return this.TrafficType.ToString();
                }
            }
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);

            // Disused aerodromes show no elevation line at all.
            if (this.TrafficType != AirfieldPrimaryTrafficType.Disused)
            {
                if (this.HasElevation)
                {
                    // Do we have a known aerodrome elevation? If so that would be the thing to show here.
                    information.Add(new KeyValuePair<string, string>("Elevation", FormattingOptions.Default.FormatVerticalDistance(this.Elevation)));
                }
                else
                {
                    // Otherwise show the imprecise terrain elevation.
                    DataManager dataMan = serviceProvider as DataManager;
                    // The terrain fallback needs the service provider to be a DataManager.
                    // Otherwise, or when terrain returns NaN, no elevation line is added.
                    if (dataMan != null)
                    {
                        float elevationFeet = dataMan.TerrainElevation.GetPreciseElevationFeet(Position);
                        if (!float.IsNaN(elevationFeet))
                        {
                            information.Add(new KeyValuePair<string, string>("Terrain Elevation", FormattingOptions.Default.FormatVerticalDistance(elevationFeet)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks an aerodrome for duplicate frequencies - and if it finds any will return true and place the duplicate into the frequency parameter.
        /// The duplicate object will be one of the two that are identical.
        /// </summary>
        public static bool HasDuplicateFrequencies(IList<RadioStation> frequencies, out RadioStation duplicate)
        {
            // Pairwise check in which each pair is compared once. Callsigns match
            // case-insensitively; the other fields must be equal. The earlier entry of the first
            // matching pair is returned. Lists of zero or one entry return false, and a null list
            // throws on Count.
            for (int f1 = 0; f1 < frequencies.Count; f1++)
            {
                RadioStation freq1 = frequencies[f1];
                for (int f2 = f1 + 1; f2 < frequencies.Count; f2++)
                {
                    RadioStation freq2 = frequencies[f2];

                    if (System.StringComparer.InvariantCultureIgnoreCase.Compare(freq1.Callsign, freq2.Callsign) == 0 &&
                        freq1.Frequency == freq2.Frequency &&
                        freq1.Designation == freq2.Designation &&
                        freq1.Qualifier == freq2.Qualifier)
                    {
                        duplicate = freq1;
                        return true;
                    }
                }
            }

            duplicate = null;
            return false;
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            // Uses the area region, which includes traffic guidance and noise-sensitive areas once
            // UpdateClippingRegion has run. Before that it holds only the position.
            return clippingRegion.IntersectsWith(this.areaClippingRegion);
        }

        /// <summary>
        /// This performs visibility-culling of the object based on its 'importance' metric at this map scale.
        /// The culling is designed to ensure that the very important, long-distance references are visible for situational awareness
        /// at a zoomed-out level but will crowd the display, so don't appear at higher map scales, while the reverse is true of 
        /// important objects up close.
        /// </summary>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Base culling comes first; the checks below can only cull more.
            if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
            {
                return true;
            }

            // Strategy: display precedence is dependent on the surface and length of the longest runway.
            // Aerodromes which only have a location, no runways, use a fixed threshold.

            if (this.TrafficType == AirfieldPrimaryTrafficType.Disused)
            {
                // Disused aerodromes use the short-runway threshold whatever their runways.
                return scale > SHORTRUNWAYSCALETHRESHOLD;
            }
            else if (this.LongestRunway == null)
            {
                // With no runways, a fixed 750000 is used, between the short and medium
                // thresholds.
                return scale > 750000d;
            }
            else if (this.LongestRunway.SurfaceType != RunwaySurfaceType.Unknown
                && this.LongestRunway.SurfaceType != RunwaySurfaceType.Asphalt
                && scale > MEDIUMRUNWAYSCALETHRESHOLD)
            {
                // Eliminate runways like grass strips beyond this scale, so these busy areas of the display are not cluttered.
                return true;
            }
            else
            {
                // Runway length is divided by 1852 in CreateClippingRegion, so it is treated as
                // metres. An unknown surface ranks like asphalt. Aerodromes with an ICAO entity
                // get lower length bands and so show further out. For example, a 1000 m asphalt
                // runway counts as long (visible up to 2000000) with an ICAO entity, but as medium
                // (culled above 1000000) without one.
                float longest = this.LongestRunway.Length;
                float moreImportantThreshold;
                float moreImportant2Threshold;
                float moreImportant3Threshold;
                if (this.IcaoEntity != null)
                {
                    moreImportantThreshold = 500f;
                    moreImportant2Threshold = 800f;
                    moreImportant3Threshold = 1200f;
                }
                else
                {
                    moreImportantThreshold = 600f;
                    moreImportant2Threshold = 1000f;
                    moreImportant3Threshold = 1600f;
                }

                if (longest < moreImportantThreshold)
                {
                    // Short runway, doesn't appear until about 500k.
                    return scale > SHORTRUNWAYSCALETHRESHOLD;
                }
                else if (longest < moreImportant2Threshold)
                {
                    // Medium runway, doesn't appear until about 1M.
                    return scale > MEDIUMRUNWAYSCALETHRESHOLD;
                }
                else if (longest < moreImportant3Threshold)
                { 
                    // Long runway, doesn't appear until about 2M.
                    return scale > LONGRUNWAYSCALETHRESHOLD;
                }
                else
                {
                    // Very long runway, doesn't appear until about 3M.
                    return scale > VLONGRUNWAYSCALETHRESHOLD;
                }
            }
        }
		
        public Runway LongestRunway
        {
            get
            {
                // Reads the field directly, so an unset array gives null without allocating.
                // Relies on the Runways setter keeping the longest runway first.
                if (this.runways == null || this.runways.Length == 0)
                {
                    return null;
                }
                else
                {
                    // Runways are kept sorted by length, longest first.
                    return this.runways[0];
                }
            }
        }

        /// <summary>
        /// Shared by every aerodrome; see EnsureDelayLoadedData.
        /// </summary>
        private static readonly object sync = new object();

        public SphereRegion AreaClippingRegion
        {
            get { return this.areaClippingRegion; }
            internal set { this.areaClippingRegion = value; }
        }

        public SphereRegion GroundClippingRegion
        {
            // Built afresh on every read and not cached. It leaves out traffic guidance and
            // noise-sensitive areas.
            get { return CreateClippingRegion(false); }
        }

        private SphereRegion CreateClippingRegion(bool includeArea)
        {
            SphereRegion returnValue = new SphereRegion(this.Position);

            // Enumerating RunwayEnds also attaches ownerless runways to this aerodrome.
            foreach (Garvelix.Aviation.RunwayEnd end in this.RunwayEnds)
            {
                // Ensure that we have threshold positions for all runways.
                if (end.EndPosition != EarthPosition.Unknown)
                {
                    returnValue.AddRangePoint(end.EndPosition);
                }
                else
                {
                    // If we don't, approximate using the runway length around the aerodrome position.
                    foreach (double hdg in new double[] { 0, 90, 180, 270 })
                    {
                        // Length / 1852 converts metres to nautical miles. Points go north, east,
                        // south and west of the aerodrome position; for example, a 1852 m runway
                        // adds four points 1 nm away.
                        returnValue.AddRangePoint(GreatCircle.CalculatePosition(this.Position, hdg, end.Runway.Length / 1852d));
                    }
                }
            }

            // Reads the field, not the property, so no delayed load is triggered and entities not
            // yet loaded are left out.
            if (this.mappedEntities != null)
            {
                foreach (Entity ent in this.mappedEntities)
                {
                    GeometryEntity geometry = ent as GeometryEntity;
                    SpotEntity spot = ent as SpotEntity;
                    if (geometry != null)
                    {
                        // Every GeometryEntity here must also be an AirfieldDetail2D, or this cast
                        // throws.
                        AirfieldDetail2D detail = (AirfieldDetail2D)ent;
                        
                        // Only include the traffic guidance and noise-sensitivity stuff if we've explicitly been asked to.
                        if (includeArea || (detail.Type != AirfieldDetail2DType.TrafficGuidance && detail.Type != AirfieldDetail2DType.NoiseSensitiveArea))
                        {
                            returnValue = SphereRegion.Union(returnValue,  geometry.Geometry.ClippingRegion);
                        }
                    }
                    else if (spot != null)
                    {
                        returnValue.AddRangePoint(spot.Position);
                    }
                }
            }

            return returnValue;
        }

        public void UpdateClippingRegion()
        {
            // IsInside uses the stored region, which is not rebuilt by itself when runways or
            // mapped entities change.
            this.areaClippingRegion = CreateClippingRegion(true);
        }

        /// <summary>
        /// True only when there is at least one runway, every runway end has a threshold position,
        /// and at least one mapped AirfieldDetail2D other than traffic guidance or the main
        /// perimeter exists. Reading MappedEntities triggers the delayed load.
        /// </summary>
        public bool HasMappedGroundFeatures()
        {
            if (this.Runways.Length == 0)
            {
                return false;
            }

            foreach (RunwayEnd end in this.RunwayEnds)
            {
               if (end.ThresholdPosition == EarthPosition.Unknown)
                {
                    return false;
                }
            }

            foreach (Entity entity in this.MappedEntities)
            {
                if (entity is AirfieldDetail2D)
                {
                    // Traffic guidance and the main perimeter alone do not count as mapped ground
                    // features.
                    if ((entity is AirfieldTrafficGuidance) || (entity is AirfieldMainPerimeter))
                    {
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
