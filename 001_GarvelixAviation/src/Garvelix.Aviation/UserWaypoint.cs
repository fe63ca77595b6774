using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a user waypoint (UWPT).
    /// </summary>
    public class UserWaypoint : WaypointWithIdentifier
    {
        private readonly string category;
        private readonly UserWaypointSymbol symbol;

        /// <summary>
        /// Creates a new UWPT.
        /// </summary>
        /// <param name="name">The name of this UWPT.</param>
        public UserWaypoint(string name, string identifier, EarthPosition position) : this(CheckForNewlines(name), identifier, position, string.Empty, UserWaypointSymbol.Circle)
        {
        }
        /// <summary>
        /// Creates a new UWPT.
        /// </summary>
        /// <param name="name">The name of this UWPT.</param>
        /// <param name="category">The category of this user waypoint.</param>
        /// <param name="symbol">The symbol that represents this user waypoint.</param>
        public UserWaypoint(string name, string identifier, EarthPosition position, string category, UserWaypointSymbol symbol) : base(CheckForNewlines(name), identifier, position)
        {
            this.category = category;
            this.symbol = symbol;
        }

        /// <summary>
        /// Gets the layer this waypoint should be drawn. Implements the MapLayer property of ICanBeDraw.
        /// </summary>
        public override int MapLayer
        {
            get { return 144; }
        }

        /// <summary>
        /// Strips CR and LF so names stay on one line. For example, "North\r\nField" becomes
        /// "NorthField". The name must not be null, because this runs before the null check in
        /// Waypoint.
        /// </summary>
        private static string CheckForNewlines(string name)
        {
            if (name.IndexOfAny(new char[] { '\r', '\n' }) != -1)
            {
                return name.Replace("\r", "").Replace("\n", "");
            }
            return name;
        }

        #region Static Methods
        /// <summary>
        /// Gets the relative position of a waypoint on a radial at a given distance.
        /// </summary>
        /// <param name="waypoint">The waypoint to get the relative position of. May not be NULL.</param>
        /// <param name="radial">The radial in degrees from the given waypoint.</param>
        /// <param name="distance">The distance in nm from the given waypoint.</param>
        public static EarthPosition GetRelativePosition(Waypoint waypoint, double radial, double distance)
        {
            if (waypoint == null)
            {
                throw new ArgumentNullException("waypoint");
            }

            EarthPosition position;
            RadioAid radioAid = waypoint as RadioAid;
            // For VOR types the radial is taken as magnetic and turned into true by adding the
            // aid's declination. For example, 270 with declination -1.5 gives 268.5. Other
            // waypoints use the radial as given.
            if (radioAid != null && (radioAid.Type == RadioAidType.Vor || radioAid.Type == RadioAidType.VorDme || radioAid.Type == RadioAidType.VorTac))
            {
                position = GreatCircle.CalculatePosition(radioAid.Position, radial + radioAid.MagneticDeclination, distance);
            }
            else
            {
                position = GreatCircle.CalculatePosition(waypoint.Position, radial, distance);
            }
            return position;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the user defined category.
        /// </summary>
        public string Category
        {
            get { return category; }
        }

        /// <summary>
        /// Gets a boolean indicating if this instance is temporary or not.
        /// </summary>
        public bool Temporary
        {
            // Always false for this class.
            get { return false; }
        }

        /// <summary>
        /// Returns a user-friendly symbolic representation of the entity.
        /// </summary>
        public override string FriendlyType
        {
            get { return "User Waypoint"; }
        }

        /// <summary>
        /// Gets the symbol that represents this user waypoint.
        /// </summary>
        /// <value>The symbol.</value>
        public UserWaypointSymbol Symbol
        {
            get { return symbol; }
        }
        #endregion
    }
}
