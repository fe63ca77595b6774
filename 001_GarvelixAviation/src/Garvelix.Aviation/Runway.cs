using System.Globalization;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// This is a struct because we need efficiency in storing these - it's a _lot_ of memory to store when you consider
    /// the number of airfields in the world, the number of ends they have, and that they ALL have not one but TWO lights
    /// entries...
    /// </summary>
    public struct RunwayEndLighting
    {
        /// <summary>
        /// This is the default value 0, which IsEmpty reports as empty.
        /// </summary>
        public static readonly RunwayEndLighting NotSpecified;

        /// <summary>
        /// Packed bits: 0-9 approach length, 10-11 intensity, 12 centreline, 13 touchdown zone. Bit
        /// 14 marks a value as specified even when every other field is zero.
        /// </summary>
        private uint value;

        internal RunwayEndLighting(uint value)
        {
            this.value = value;
        }

        /// <summary>
        /// Gives "Not Specified" when nothing is set, and "None" when marked specified but every
        /// field is zero. Parts are joined with the current culture's list separator, e.g. "720m,
        /// centreline" with a comma.
        /// </summary>
        public override string ToString()
        {
            if (this.IsEmpty)
            {
                return "Not Specified";
            }
            string s = string.Empty;

            if (this.ApproachLightingLength != 0)
            {
                s += this.ApproachLightingLength.ToString() + "m";
            }

            s = AddSummary(s, this.ApproachLightingIntensity == 0 ? string.Empty : this.ApproachLightingIntensity.ToString() + " intensity");

            if (HasCentrelineLights)
            {
                s = AddSummary(s, "centreline");
            }

            if (HasTouchdownZoneLights)
            {
                s = AddSummary(s, "touchdown zone");
            }

            if (s.Length == 0)
            {
                s = "None";
            }

            return s;
        }

        private string AddSummary(string s, string value)
        {
            if (value == null || value.Length == 0)
            {
                return s;
            }

            if (s.Length != 0)
            {
                s += CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            }
            s += value;
            return s;
        }

        public bool IsEmpty
        {
            get
            {
                return this.value == 0;
            }
            set
            {
                // true clears every field. false only sets bit 14 and keeps the fields.
                if (value)
                {
                    this.value = 0;
                }
                else
                {
                    this.value |= 1 << 14;
                }
            }
        }

        internal uint Value
        {
            get
            {
                return this.value;
            }
        }

        public ushort ApproachLightingLength
        {
            get { return (ushort)(this.value & 0x3FF); }
            set
            {
                this.value &= ~0x3FFU; // Clear field
                // Only 10 bits are kept, so 1500 is stored as 476.
                this.value |= value & 0x3FFU; // Write value
            }
        }

        public LightingIntensity ApproachLightingIntensity
        {
            get { return (LightingIntensity)(byte)((this.value >> 10) & 3); }
            set
            {
                this.value &= ~(3U << 10); // Clear field to 0
                // Only values 0 to 3 fit the two-bit field.
                this.value |= (uint)((byte)value) << 10; // Write value
            }
        }

        public bool HasCentrelineLights
        {
            get { return ((this.value >> 12) & 1) == 1; }
            set
            {
                if (value)
                {
                    this.value |= 1U << 12;
                }
                else
                {
                    this.value &= ~(1U << 12);
                }
            }
        }

        public bool HasTouchdownZoneLights
        {
            get { return ((this.value >> 13) & 1) == 1; }
            set
            {
                if (value)
                {
                    this.value |= 1U << 13;
                }
                else
                {
                    this.value &= ~(1U << 13);
                }
            }
        }
    }

    /// <summary>
    /// One end of a runway, identified by its designator.
    /// </summary>
    public class RunwayEnd
    {
        private Runway runway;
        private string identifier;
        private RunwayEndLighting lighting;
        private ushort thresholdDisplacement;
        private EarthPosition thresholdPosition = EarthPosition.Unknown;
        private float thresholdElevation = float.NaN;

        public RunwayEnd(Runway runway, string identifier)
        {
            this.runway = runway;
            this.identifier = identifier;
        }

        /// <summary>
        /// This takes an identifier from a runway, like 35 or 08L, and returns the magnetic direction it implies,
        /// or -1 if the identifier can't be parsed. Returned value is always a multiple of ten degrees.
        /// </summary>
        public static int ParseRunwayIdentifierToMagneticDirection(string identifier)
        {
            if (identifier.Length == 2 && char.IsNumber(identifier, 0) && char.IsNumber(identifier, 1))
            {
                return int.Parse(identifier, CultureInfo.InvariantCulture) * 10;
            }
            else if (identifier.Length == 3 && char.IsNumber(identifier, 0) && char.IsNumber(identifier, 1) && char.IsLetter(identifier, 2))
            {
                return int.Parse(identifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Runways that do not have a threshold position cannot give a precise true bearing, and are therefore imprecise.
        /// </summary>
        public bool IsPrecise()
        {
            bool precise;
            GetTrueBearing(out precise);
            if (!precise)
            {
                return false;
            }
            if (this.ThresholdPosition != EarthPosition.Unknown)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the true bearing of this runway, using either high-precision, known data about the runway, or cruder, unreliable
        /// computation from an identification for imprecise runways.
        /// </summary>
        public double GetTrueBearing()
        {
            bool precision;
            return GetTrueBearing(out precision);
        }

        /// <summary>
        /// Returns the true bearing of this runway, using either high-precision, known data about the runway, or cruder, unreliable
        /// computation from an identification for imprecise runways.
        /// </summary>
        public double GetTrueBearing(out bool precise)
        {
            precise = true;
            // The bearing is precise only when both thresholds are known. The base end heads
            // towards the far end, and the far end towards the base end.
            if (this.ThresholdPosition != EarthPosition.Unknown && this == runway.BaseEnd && 
                runway.FarEnd != null && runway.FarEnd.ThresholdPosition != EarthPosition.Unknown)
            {
                return GreatCircle.CalculateHeading(this.ThresholdPosition, runway.FarEnd.ThresholdPosition);
            }
            else if (this.ThresholdPosition != EarthPosition.Unknown && this == runway.FarEnd && 
                     runway.BaseEnd.ThresholdPosition != EarthPosition.Unknown)
            {
                return GreatCircle.CalculateHeading(this.ThresholdPosition, runway.BaseEnd.ThresholdPosition);
            }

            precise = false;
            // Otherwise the bearing comes from the identifier, using Unknown as the position when
            // the end has no runway or airfield.
            EarthPosition airfieldPosition = runway != null && runway.Airfield != null ? runway.Airfield.Position : EarthPosition.Unknown;
            return AerodromeLoader.ConvertRunwayIdentifierToAlignment(this.Identifier, airfieldPosition);
        }

        #region Properties

        public RunwayEnd OppositeEnd
        {
            get
            {
                // An end that is neither BaseEnd nor FarEnd gets BaseEnd.
                if (runway == null)
                {
                    throw new System.InvalidOperationException();
                }

                if (this == runway.BaseEnd)
                {
                    return runway.FarEnd;
                }
                else
                {
                    return runway.BaseEnd;
                }
            }
        }

        public ushort ThresholdDisplacement
        {
            get { return this.thresholdDisplacement; }
            // Stored in tenths of a metre: 1234 is 123.4 m, so at most 6553.5 m fits.
            set { this.thresholdDisplacement = value; }
        }

        public float ThresholdDisplacementMetres
        {
            get { return this.ThresholdDisplacement / 10f; }
            // Rounded to the nearest tenth, so 12.34 m is stored as 123.
            set { this.ThresholdDisplacement = (ushort)System.Math.Round(value * 10d); }
        }

        public EarthPosition DisplacedThresholdPosition
        {
            get
            {
                if (this.ThresholdPosition == EarthPosition.Unknown || this.ThresholdDisplacement == 0)
                {
                    return EarthPosition.Unknown;
                }

                double dir = GetTrueBearing();
                // Moves back along the reciprocal bearing, dividing metres by 1852 to give
                // nautical miles, so 300 m is about 0.162. The bearing is used even when it is
                // imprecise.
                return GreatCircle.CalculatePosition(this.ThresholdPosition, dir - 180, this.ThresholdDisplacementMetres / 1852f);
            }
        }

        /// <summary>
        /// This is a struct, so change a copy and assign it back here. Setting a member through the
        /// property result does not compile.
        /// </summary>
        public RunwayEndLighting Lighting
        {
            get { return this.lighting; }
            set { this.lighting = value; }
        }

        /// <summary>
        /// This is the expected declared identifier, like "09L". 
        /// </summary>
        public string Identifier
        {
            get { return this.identifier; }
            set { this.identifier = value; }
        }

        /// <summary>
        /// This is the position of the end of the runway, assuming it is not displaced (in which case they are different).
        /// It will be in the dead centre of the runway.
        /// </summary>
        public EarthPosition EndPosition
        {
            get
            {
                EarthPosition returnValue = ThresholdPosition;
                if (returnValue != EarthPosition.Unknown && ThresholdDisplacementMetres != 0)
                {
                    bool precise;
                    double heading = GetTrueBearing(out precise);
                    // Without a precise bearing, the threshold position is returned unmoved.
                    if (precise)
                    {
                        returnValue = GreatCircle.CalculatePosition(returnValue, heading - 180, ThresholdDisplacementMetres / 1852d);
                    }
                }
                
                return returnValue;
            }
        }

        /// <summary>
        /// This is the position of the threshold of the runway.
        /// It will be in the dead centre of the runway.
        /// </summary>
        public EarthPosition ThresholdPosition
        {
            get { return this.thresholdPosition; }
            set { this.thresholdPosition = value; }
        }

        /// <summary>
        /// This is the AMSL elevation of the threshold of the runway as best surveyed.
        /// </summary>
        public float ThresholdElevation
        {
            get { return this.thresholdElevation; }
            set { this.thresholdElevation = value; }
        }

        /// <summary>
        /// From this starting point of the runway, computes the true bearing to the opposite runway end (or NaN if the position is
        /// not reliable).
        /// </summary>
        public float TrueBearing
        {
            get
            {
                // Same test as GetTrueBearing, but it gives NaN instead of an identifier-derived
                // bearing.
                if (this.ThresholdPosition != EarthPosition.Unknown && this == runway.BaseEnd && 
                    runway.FarEnd != null && runway.FarEnd.ThresholdPosition != EarthPosition.Unknown)
                {
                    return (float)GreatCircle.CalculateHeading(this.ThresholdPosition, runway.FarEnd.ThresholdPosition);
                }
                else if (this.ThresholdPosition != EarthPosition.Unknown && this == runway.FarEnd && 
                    runway.BaseEnd.ThresholdPosition != EarthPosition.Unknown)
                {
                    return (float)GreatCircle.CalculateHeading(this.ThresholdPosition, runway.BaseEnd.ThresholdPosition);
                }

                return float.NaN;
            }
        }

        /// <summary>
        /// This is the runway that this is the end of.
        /// </summary>
        public Runway Runway
        {
            get { return this.runway; }
        }

        public override string ToString()
        {
            return Identifier;
        }

        #endregion
    }

    /// <summary>
    /// Contains data about a runway at an airfield. A runway can have two names, one for each end.
    /// </summary>
    public class Runway
    {
        private Aerodrome airfield;
        private RunwayEnd baseEnd;
        private RunwayEnd farEnd;
        /// <summary>
        /// Packed bits: 0 disused, 1-5 surface type, 6-7 accuracy, 8-21 width in tenths of a metre.
        /// </summary>
        private uint flags;
        private string notes;
        private float length;

        /// <summary>
        /// Creates a runway with the given length, width and surface. The length must not be NaN.
        /// </summary>
        public Runway(float length, float width, RunwaySurfaceType surfaceType)
        {
            // Width and SurfaceType go through their setters, so an out-of-range width throws here
            // too.
            if (float.IsNaN(length))
            {
                throw new System.ArgumentException("length");
            }

            this.length = length;
            this.Width = width;
            this.SurfaceType = surfaceType;
        }

        /// <summary>
        /// Creates a runway with no data set.
        /// </summary>
        public Runway()
        {
        }
		
        public Aerodrome Airfield
        {
            get { return this.airfield; }
            set { this.airfield = value; }
        }
		
        public RunwayEnd BaseEnd
        {
            get { return this.baseEnd; }
            set { this.baseEnd = value; }
        }

        public RunwayEnd FarEnd
        {
            get { return this.farEnd; }
            set { this.farEnd = value; }
        }

        /// <summary>
        /// Indexes the surface type for a basic sort order, placing paved runways before grass ones,
        /// which are in turn before all others.
        /// </summary>
        public int SortOrder
        {
            get
            {
                // Paved surfaces give 2, grass gives 1, and everything else gives 0.
                switch (this.SurfaceType)
                {
                    case RunwaySurfaceType.Concrete:
                    case RunwaySurfaceType.Asphalt:
                    case RunwaySurfaceType.Metal: 
                        return 2;

                    case RunwaySurfaceType.Grass:
                        return 1;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Surface type for the runway. Default is Unknown.
        /// </summary>
        public RunwaySurfaceType SurfaceType
        {
            get { return (RunwaySurfaceType)(byte)((this.flags & (0x1F << 1)) >> 1); }
            // Only values 0 to 31 fit the five-bit field.
            set { this.flags = (this.flags & ~((uint)0x1F << 1)) | ((uint)(byte)value << 1); }
        }

        public RunwayAccuracy Accuracy
        {
            get { return (RunwayAccuracy)(byte)((flags & (0x3 << 6)) >> 6); }
            // Only values 0 to 3 fit the two-bit field.
            set { this.flags = (this.flags & ~((uint)0x3 << 6)) | ((uint)(byte)value << 6); }
        }

        /// <summary>
        /// Physical length of runway. Default is zero.
        /// </summary>
        public float Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        /// <summary>
        /// Physical width of runway. Default is NaN. If set to 0 or negative means NaN.
        /// </summary>
        public bool HasWidth
        {
            get { return !float.IsNaN(this.Width); }
        }

        public float Width
        {
            get
            {
                // A stored width of 0 means no width. 45 m is stored as 450 and read back as 45.
                if ((this.flags & (0x3FFFu << 8)) == 0)
                {
                    return float.NaN;
                }
                return (float)((this.flags & (0x3FFFu << 8)) >> 8) / 10;
            }
            set
            {
                // NaN, zero and negative widths clear the field. Very small widths such as 0.04
                // round to 0 and also read back as NaN.
                if (float.IsNaN(value) || value <= 0)
                {
                    this.flags &= ~(0x3FFFu << 8);
                }
                else
                {
                    // The 1600 m cap keeps 16000 within the 14-bit field, whose maximum is 16383.
                    if (value < 0 || value > 1600)
                    {
                        throw new System.ArgumentOutOfRangeException();
                    }
                    int packedWidth = (int)System.Math.Round((double)value * 10);
                    packedWidth = packedWidth << 8;
                    this.flags = (this.flags & ~(0x3FFFu << 8)) | (uint)packedWidth;
                }
            }
        }
        
        /// <summary>
        /// Allows for notes on the runway.
        /// </summary>
        public string Notes
        {
            get { return this.notes; }
            set { this.notes = value; }
        }

        public string Identifier
        {
            get
            {
                // BaseEnd must be set. Ends "09" and "27" give "09/27", and an empty far
                // identifier gives just "09".
                if (FarEnd == null || FarEnd.Identifier.Length == 0)
                {
                    return BaseEnd.Identifier;
                }
                return BaseEnd.Identifier + "/" + FarEnd.Identifier;
            }
        }

        /// <summary>
        /// This property is no longer used. It simply points to Disused now.
        /// </summary>
        [System.ObsoleteAttribute("Use Disused instead")]
        public bool Active
        {
            get { return !Disused; }
            set { Disused = !value; }
        }

        /// <summary>
        /// Returns true if the runway is disused.
        /// </summary>
        public bool Disused
        {
            // Disused is held in bit 0.
            get { return (this.flags & 1) == 1; }
            set { this.flags = (this.flags & ~1u) | (value ? 1u : 0); }
        }
    }
}
