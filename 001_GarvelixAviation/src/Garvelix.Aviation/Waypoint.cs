using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a waypoint.
    /// </summary>
    public class Waypoint : SpotEntity
    {
        private string name;

        /// <summary>
        /// Creates a new waypoint.
        /// </summary>
        public Waypoint(string name, EarthPosition position) : base(position)
        {
            // Name is never null after construction. SetName does not repeat this check.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.name = name;
        }

        /// <summary>
        /// Returns a suitable string for the waypoint for display in a search window, for example. 
        /// Equal to Name by default.
        /// </summary>
        public virtual string FriendlyNameAndIdentifier
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Returns a user-friendly symbolic representation of the entity.
        /// </summary>
        public virtual string FriendlyType
        {
            get { return "Waypoint"; }
        }

        /// <summary>
        /// Returns a user-friendly name of the entity.
        /// </summary>
        public override string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Sets the name of the entity - used by the Radial/Distance formatter.
        /// </summary>
        public void SetName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets the layer this item should be drawn. Implements the MapLayer property of ICanBeDraw.
        /// </summary>
        public override int MapLayer
        {
            // Subclasses that do not override MapLayer, and VRP types other than VRP and
            // helicopter, draw on this layer.
            get { return 135; }
        }

        /// <summary>
        /// Gets the identifier of this waypoint (irrelevant for aerodromes), otherwise string.Empty.
        /// </summary>
        public virtual string Identifier
        {
            // Empty rather than null, so callers can test Length without a null check.
            get { return string.Empty; }
        }
    }
}
