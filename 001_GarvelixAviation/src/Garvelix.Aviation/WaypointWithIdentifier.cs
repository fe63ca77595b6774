using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a waypoint with a unique identifier.
    /// </summary>
    public class WaypointWithIdentifier : Waypoint
    {
        /// <summary>
        /// The identifier.
        /// </summary>
        private readonly string identifier;

        /// <summary>
        /// Creates a new waypoint with an identifier.
        /// </summary>
        public WaypointWithIdentifier(string name, string identifier, EarthPosition position) : base(name, position)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            // Stored upper-cased, so "abc" becomes "ABC". Comparisons with Name elsewhere are
            // case-sensitive, so a lower-case name with the same letters still counts as
            // different.
            this.identifier = identifier.ToUpperInvariant();
        }

        /// <summary>
        /// Returns the identifier of this waypoint if possible, otherwise the name.
        /// </summary>
        public override string FriendlyNameAndIdentifier
        {
            get
            {
                if (this.identifier.Length > 0)
                {
                    if (this.Name.Length > 0 && this.Name != this.identifier)
                    {
                        // Names longer than 25 characters are cut. For example, a 30-character
                        // name shows its first 25 characters followed by "...".
                        if (this.Name.Length > 25)
                        {
                            return this.Identifier + " (" + this.Name.Substring(0, 25) + "...)";
                        }
                        else
                        {
                            return this.Identifier + " (" + this.Name + ")";
                        }
                    }
                    else
                    {
                        return this.identifier;
                    }
                }
                else
                {
                    return this.Name;
                }
            }
        }

        /// <summary>
        /// Get information about this object when it has been selected.
        /// </summary>
        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);
            // The Ident row is left out when the identifier is empty or exactly equal to the name.
            if (this.Identifier.Length > 0 && this.Identifier != this.Name)
            {
                information.Add(new KeyValuePair<string, string>("Ident", this.Identifier));
            }
        }
        #region Properties
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public override string Identifier
        {
            get { return identifier; }
        }
        #endregion
    }
}
