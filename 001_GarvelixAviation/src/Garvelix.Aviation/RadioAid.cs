using System;
using Garvelix.Mapping;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a radio aid.
    /// </summary>
    public class RadioAid : WaypointWithIdentifier
    {
        /// <summary>
        /// Shared by all radio aids. Until SetMagneticDeclinationCalculator has been called, a NaN
        /// declination stays NaN.
        /// </summary>
        private static MagneticDeclination magneticDeclinationCalculator;

        private readonly string location;
        private readonly RadioAidType type;
        /// <summary>
        /// Not readonly because EnsureMagneticDeclination fills it in lazily when it starts as NaN.
        /// </summary>
        private double magneticDeclination;
        private readonly double documentedOperationalCoverage;
        private MagneticDeclinationSource magneticDeclinationSource;
        private readonly decimal frequency;
        private readonly int altitude;

        /// <summary>
        /// Creates a new radio aid.
        /// </summary>
        public RadioAid(string location, string identifier, EarthPosition position, RadioAidType type, int altitude, double magneticDeclination, decimal frequency, double documentedOperationalCoverage)
            : base(GetName(location, type), identifier, position)
        {
            this.location = location;
            this.type = type;
            this.altitude = altitude;
            this.magneticDeclination = magneticDeclination;
            this.frequency = frequency;
            this.documentedOperationalCoverage = documentedOperationalCoverage;

            // NaN means unknown. The source stays at its default until a calculated value replaces
            // it.
            if (!double.IsNaN(magneticDeclination))
            {
                magneticDeclinationSource = MagneticDeclinationSource.Specified;
            }
        }

        /// <summary>
        /// Adjusts the given magnetic radial to true, taking into account the magnetic declination of the radio aid.
        /// </summary>
        /// <param name="radial">The magnetic radial to adjust, in degrees.</param>
        /// <returns>The adjusted radial, in degrees.</returns>
        public double AdjustRadialForMagneticDeclination(double radial)
        {
            // Only VOR types have their radial corrected. For example, magnetic 359 with
            // declination +3 gives 362. The result is not normalised to 0–360, and a NaN
            // declination makes the result NaN.
            if (IsVor)
            {
                radial += MagneticDeclination;
            }

            return radial;
        }

        /// <summary>
        /// Adjusts the given true radial to magnetic, taking into account the magnetic declination of the radio aid.
        /// </summary>
        /// <param name="radial">The true radial to adjust, in degrees.</param>
        /// <returns>The adjusted radial, in degrees.</returns>
        public double UnadjustRadialForMagneticDeclination(double radial)
        {
            // Inverse of AdjustRadialForMagneticDeclination. For example, true 93 with declination
            // +3 gives magnetic 90.
            if (IsVor)
            {
                radial -= MagneticDeclination;
            }

            return radial;
        }

        private static string GetName(string location, RadioAidType type)
        {
            // Only VOR types carry the location as their base name. Keep this type list in step
            // with IsVor.
            if (type == RadioAidType.VorDme || type == RadioAidType.Vor || type == RadioAidType.VorTac)
            {
                return location;
            }
            return string.Empty;
        }

        /// <summary>
        /// Internal method.
        /// </summary>
        internal static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclinationCalculator)
        {
            RadioAid.magneticDeclinationCalculator = magneticDeclinationCalculator;
        }

        #region Properties

        /// <summary>
        /// Gets the layer this waypoint should be drawn. Implements the MapLayer property of ICanBeDraw.
        /// </summary>
        public override int MapLayer
        {
            get { return 145; }
        }

        /// <summary>
        /// Gets whether this radio aid should be culled. Implements ICanBeDraw.ShouldCull. Called by the CanBeDrawnCollection display procedure.
        /// </summary>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // ILS aids are always culled, at every scale, before any other rule is applied.
            if (this.Type == RadioAidType.Ils)
            {
                return true;
            }

            if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
            {
                return true;
            }

            // VOR types stay visible up to a scale of 1,500,000. All other aids are culled above
            // 1,000,000.
            if (Type == RadioAidType.Vor || Type == RadioAidType.VorDme || Type == RadioAidType.VorTac)
            {
                return scale > 1500000;
            }

            return scale > 1000000;
        }

        /// <summary>
        /// Returns the appropriate name string when this radio aid is displayed.
        /// </summary>
        protected override string GetNameForDisplay()
        {
            // The location is shown only for VOR types, and only when it is non-empty.
            if (IsVor && Location.Length > 0)
            {
                return Identifier + " (" + Location + ") " + FriendlyType;
            }
            else
            {
                return Identifier + " " + FriendlyType;
            }
        }

        /// <summary>
        /// Gets an indication of whether this navaid is a VOR.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the navaid is a VOR, VOR/DME or VOR/TACAN; otherwise <see langword="false"/>.
        /// </value>
        public bool IsVor
        {
            get { return this.Type == RadioAidType.Vor || this.Type == RadioAidType.VorDme || this.Type == RadioAidType.VorTac; }
        }

        /// <summary>
        /// Gets an indication of whether this navaid is a DME.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the navaid is a DME, VOR/DME or VOR/TACAN; otherwise <see langword="false"/>.
        /// </value>
        public bool IsDme
        {
            get { return this.Type == RadioAidType.Dme || this.Type == RadioAidType.VorDme || this.Type == RadioAidType.VorTac; }
        }

        /// <summary>
        /// Returns a user-friendly symbolic representation of the entity.
        /// </summary>
        public override string FriendlyType
        {
            get
            {
                switch (this.Type)
                {
                    case RadioAidType.Vor:
                        return "VOR";
                    case RadioAidType.VorDme:
                        return "VOR/DME";
                    case RadioAidType.Ndb:
                        return "NDB";
                    case RadioAidType.Dme:
                        return "DME";
                    case RadioAidType.Locator:
                        return "Locator";
                    case Aviation.RadioAidType.Tacan:
                        return "TACAN";
                    case Aviation.RadioAidType.VorTac:
                        return "VOR/TAC";
                    default:
                        // Types without a case here, such as Ils, display their enum name.
                        return this.Type.ToString();
                }
            }
        }

        /// <summary>
        /// Get information about this object when it has been selected.
        /// </summary>
        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);

            if (Identifier.Length > 0)
            {
                information.Add(new KeyValuePair<string, string>("Morse", MorseCode.GetMorseForRadioAidIdentifier(Identifier)));
            }

            // serviceProvider may be any object. An aerodrome lookup happens only when it is a
            // DataManager and Location is a valid ICAO identifier. Otherwise the raw location is
            // shown.
            var services = serviceProvider as DataManager;
            Aerodrome locationAerodrome = null;
            if (services != null && IcaoEntity.IsValidIdentifier(this.Location))
            {
                locationAerodrome = services.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(this.Location));
            }

            if (locationAerodrome != null)
            {
                information.Add(new KeyValuePair<string, string>("Location", locationAerodrome.Name + " (" + locationAerodrome.IcaoEntity.Identifier + ")"));
            }
            else
            {
                information.Add(new KeyValuePair<string, string>("Location", location));
            }
            // "n3" uses the current culture and three decimals. For example, 113.9 becomes
            // "113.900" in an English culture.
            information.Add(new KeyValuePair<string, string>("Frequency", frequency.ToString("n3")));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the magnetic declination of this radio aid in degrees, or NaN if no magnetic declination data is available.
        /// </summary>
        public double MagneticDeclination
        {
            get
            {
                this.EnsureMagneticDeclination();
                return magneticDeclination;
            }
        }

        /// <summary>
        /// Gets the magnetic declination source.
        /// </summary>
        public MagneticDeclinationSource MagneticDeclinationSource
        {
            get
            {
                this.EnsureMagneticDeclination();
                return magneticDeclinationSource;
            }
        }

        /// <summary>
        /// Computes the value once and caches it in the field, using the time of first access.
        /// Negative altitudes are clamped to 0 and the warning is ignored. A NaN result is
        /// recomputed on the next access.
        /// </summary>
        private void EnsureMagneticDeclination()
        {
            if (double.IsNaN(magneticDeclination) && magneticDeclinationCalculator != null)
            {
                MagneticDeclinationWarning warning;
                magneticDeclination = magneticDeclinationCalculator.CalculateDeclination(DateTime.Now, (float)this.Position.LatitudeInDegrees, (float)this.Position.LongitudeInDegrees, Math.Max(Altitude, 0), out warning);
                magneticDeclinationSource = MagneticDeclinationSource.Calculated;
            }
        }

        /// <summary>
        /// Gets the documented operational coverage of this radio aid.
        /// </summary>
        /// <value>The documented operational coverage, in nautical miles, or NaN if the documented operational coverage is unknown.</value>
        public double DocumentedOperationalCoverage
        {
            get { return documentedOperationalCoverage; }
        }

        /// <summary>
        /// Gets the altitude (MSL) of this radio aid.
        /// </summary>
        /// <value>The altitude in feet.</value>
        public int Altitude
        {
            get { return altitude; }
        }

        /// <summary>
        /// Gets the location of this radio aid.
        /// </summary>
        /// <value>The airfield associated with this radio aid, or the country in which this radio aid is located.</value>
        public string Location
        {
            get { return location; }
        }

        /// <summary>
        /// Gets the frequency of this radio aid.
        /// </summary>
        /// <value>The frequency in MHz.</value>
        public decimal Frequency
        {
            get { return frequency; }
        }

        /// <summary>
        /// Gets the type of this radio aid.
        /// </summary>
        public RadioAidType Type
        {
            get { return type; }
        }

        #endregion
    }
}
