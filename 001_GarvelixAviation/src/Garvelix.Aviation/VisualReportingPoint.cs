using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a visual reporting point (VRP).
    /// </summary>
    public class VisualReportingPoint : ReportingPoint
    {
        public const int SCALETHRESHOLD = 750000;

        private readonly string associatedEntity;
        /// <summary>
        /// Packed layout: the low byte is the type and the next byte is the flags. For example,
        /// type 3 with flags 1 gives 3 + 256 = 259.
        /// </summary>
        private readonly int details;

        /// <summary>
        /// Creates a new VRP.
        /// </summary>
        /// <param name="position">The position of the VRP.</param>
        /// <param name="name">The name of the VRP.</param>
        /// <param name="identifier">The identifier of the VRP.</param>
        /// <param name="type">The type of this VRP.</param>
        /// <param name="flags">The flags of this VRP.</param>
        /// <param name="associatedEntity">The association with the specified identifier and type.</param>
        public VisualReportingPoint(EarthPosition position, string name, string identifier, ReportingPointType type, WaypointFlags flags, string associatedEntity)
            : base(name, identifier, position)
        {
            this.details = this.PackData(type, flags);
            this.associatedEntity = associatedEntity;
        }

        /// <summary>
        /// Internal constructor. Creates a VRP from packed details.
        /// </summary>
        internal VisualReportingPoint(EarthPosition position, string name, string identifier, int details, string associatedEntity) : base
(name, identifier, position)
        {
            // Packed details are used as given, without the Mandatory conversion in PackData. This
            // is the only way a stored type can be Mandatory.
            this.details = details;
            this.associatedEntity = associatedEntity;
        }

        /// <summary>
        /// Gets the layer this waypoint should be drawn. Implements the MapLayer property of ICanBeDraw.
        /// </summary>
        public override int MapLayer
        {
            get
            {
                // VRPs and helicopter points draw on layer 146. Other types inherit the base
                // layer.
                if (this.Type == ReportingPointType.VisualReportingPoint || this.Type == ReportingPointType.HelicopterReportingPoint)
                {
                    return 146;
                }
                else
                {
                    return base.MapLayer;
                }
            }
        }

        /// <summary>
        /// Gets a suitable string for the VRP for display in a search window, for example. 
        /// </summary>
        public override string FriendlyNameAndIdentifier
        {
            get
            {
                // When both name and identifier exist and an association starts with "EG", only
                // the name is shown.
                if (this.Name.Length > 0 && this.Identifier.Length > 0 && !String.IsNullOrEmpty(this.AssociatedEntityRaw) && this.AssociatedEntityRaw.StartsWith("EG"))
                {
                    return this.Name;
                }
                return base.FriendlyNameAndIdentifier;
            }
        }

        private int PackData(ReportingPointType type, WaypointFlags flags)
        {
            // The public constructor never stores Mandatory as a type. It becomes a VRP with the
            // Mandatory flag set, so GetInformation still reports it.
            if (type == ReportingPointType.Mandatory)
            {
                type = ReportingPointType.VisualReportingPoint;
                flags = flags | WaypointFlags.Mandatory;
            }

            // Both values are truncated to one byte. Flag bits above 0xFF are lost.
            byte typeByte = (byte)type;
            byte flagsByte = (byte)flags;
            return typeByte + (flagsByte << 8);
        }

        /// <summary>
        /// Determines if the given string meets the criteria for a VRP identifier.
        /// </summary>
        public static bool IsStringIdentifier(string s)
        {
            // The string must be non-empty and contain only uppercase letters and digits. For
            // example, "ABC1" passes, while "Abc" and "AB-1" fail.
            if (s.Length < 1)
            {
                return false;
            }
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsLetter(s, i))
                {
                    if (!char.IsUpper(s, i))
                    {
                        return false;
                    }
                }
                else if (!char.IsDigit(s, i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the identifier of a VRP from the given name, if the name contains an identifier.
        /// </summary>
        public static string GetVrpIdentifier(string name)
        {
            if (IsStringIdentifier(name))
            {
                return name;
            }

            // Accepts a leading identifier before " - ". For example, "AB - Reservoir" gives "AB".
            // Returns an empty string when there is no identifier.
            int index = name.IndexOf(" - ");
            if (index != -1)
            {
                string s = name.Substring(0, index);
                if (IsStringIdentifier(s))
                {
                    return s;
                }
            }

            return string.Empty;
        }

        #region Properties
        /// <summary>
        /// Gets the details of this VRP.
        /// </summary>
        internal int Details
        {
            get { return this.details; }
        }

        public string[] GetAssociatedEntities()
        {
            if (String.IsNullOrEmpty(this.AssociatedEntityRaw))
            {
                return new string[0];
            }

            // Entries are split on commas with empty ones dropped. They are not trimmed, so "X, Y"
            // gives " Y".
            return this.AssociatedEntityRaw.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets the list of entities associated with this VRP.
        /// </summary>
        /// <value>The associated entities.</value>
        public string AssociatedEntityRaw
        {
            get { return associatedEntity; }
        }

        /// <summary>
        /// Gets the type of this VRP.
        /// </summary>
        public ReportingPointType Type
        {
            get { return (ReportingPointType)(byte)details; }
        }

        /// <summary>
        /// Gets the flags that are associated with this VRP.
        /// </summary>
        public WaypointFlags Flags
        {
            get { return (WaypointFlags)((byte)(details >> 8)); }
        }
        #endregion

        /// <summary>
        /// Returns whether this VRP should be culled.
        /// </summary>
        /// <returns>True if the VRP should be culled, false otherwise.</returns>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Base culling comes first, then the type-specific ceiling. Types without a case use
            // SCALETHRESHOLD through the default label.
            if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
            {
                return true;
            }

            switch (Type)
            {
                case ReportingPointType.VisualReportingPoint:
                case ReportingPointType.DisusedAirfield:
                case ReportingPointType.AerodromeDesignatedPoint:
                default:
                    return scale > VisualReportingPoint.SCALETHRESHOLD;

                case ReportingPointType.AirwaysReportingPoint:
                    return scale > 1000000;

                case ReportingPointType.GliderTurningPoint:
                case ReportingPointType.HelicopterReportingPoint:
                    return scale > 500000;
            }
        }

        /// <summary>
        /// Get information about this object when it has been selected.
        /// Always call the base class implementation of this method when overriding.
        /// </summary>
        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);

            // The base class lists the identifier, so the name is added as its own row when both
            // exist.
            if (this.Identifier.Length > 0 && this.Name.Length > 0)
            {
                information.Add(new KeyValuePair<string, string>("Name", this.Name));
            }

            var services = serviceProvider as DataManager;
            // Each association becomes an Airfield row when it resolves to a known aerodrome.
            // Otherwise the raw text is shown.
            foreach (var associatedEntity in this.GetAssociatedEntities())
            {
                Aerodrome associatedAerodrome = null;
                if (services != null && IcaoEntity.IsValidIdentifier(associatedEntity))
                {
                    associatedAerodrome = services.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(associatedEntity));
                }
                if (associatedAerodrome != null)
                {
                    information.Add(new KeyValuePair<string, string>("Airfield", associatedAerodrome.FriendlyNameAndIdentifier));
                }
                else
                {
                    information.Add(new KeyValuePair<string, string>("Association", associatedEntity));
                }
            }

            if ((this.Flags & Aviation.WaypointFlags.Mandatory) == Aviation.WaypointFlags.Mandatory)
            {
                information.Add(new KeyValuePair<string, string>("Mandatory", "Yes"));
            }
        }

        /// <summary>
        /// Returns the appropriate name string when this VRP is displayed.
        /// </summary>
        protected override string GetNameForDisplay()
        {
            string name = this.FriendlyNameAndIdentifier;
            switch (this.Type)
            {
                case Aviation.ReportingPointType.VisualReportingPoint:
                // Mandatory can only occur for details passed to the internal constructor.
                case Aviation.ReportingPointType.Mandatory:
                case Aviation.ReportingPointType.DisusedAirfield:
                    return name + " VRP";
                default:
                    return name;
            }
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
                    case ReportingPointType.VisualReportingPoint:
                    case ReportingPointType.DisusedAirfield:
                        return "VRP";
                    case ReportingPointType.GliderTurningPoint:
                        return "Glider Turnpoint";
                    case ReportingPointType.HelicopterReportingPoint:
                        return "Helicopter Reporting Point";
                    default:
                        return base.FriendlyType;
                }
            }
        }
    }
}
