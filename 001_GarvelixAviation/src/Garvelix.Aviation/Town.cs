using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a town or city.
    /// </summary>
    public class Town : Waypoint
    {
        private TownImportance importance;

        /// <summary>
        /// Creates a new town.
        /// </summary>
        public Town(string name, EarthPosition position, TownImportance importance) : base(name, position)
        {
            this.importance = importance;
        }

        /// <summary>
        /// Gets the layer this waypoint should be drawn. Implements the MapLayer property of ICanBeDraw.
        /// </summary>
        public override int MapLayer
        {
            get { return 132; }
        }

        /// <summary>
        /// Returns a user-friendly symbolic representation of the entity.
        /// </summary>
        public override string FriendlyType
        {
            get { return "Town/City"; }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the importance of this town.
        /// </summary>
        public TownImportance Importance
        {
            get { return importance; }
            // The value is mutable, and the next ShouldCull call uses the new value.
            set { importance = value; }
        }
        #endregion

        /// <summary>
        /// Gets whether this town should be culled. Implements ICanBeDraw.ShouldCull. Called by the CanBeDrawnCollection display procedure.
        /// </summary>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Each importance level hides the town above its own scale ceiling. For example,
            // ShowBelow500k is culled at 600000 but goes on to the base checks at 400000.
            // Importance values not listed here use only the base rules.
            switch (this.Importance)
            {
                case TownImportance.ShowBelow2Mil:
                    if (scale > 2000000)
                        return true;
                    break;
                case TownImportance.ShowBelow1Mil:
                    if (scale > 1000000)
                        return true;
                    break;
                case TownImportance.ShowBelow750k:
                    if (scale > 750000)
                        return true;
                    break;
                case TownImportance.ShowBelow500k:
                    if (scale > 500000)
                        return true;
                    break;
                case TownImportance.ShowBelow350k:
                    if (scale > 350000)
                        return true;
                    break;
                case TownImportance.ShowBelow250k:
                    if (scale > 250000)
                        return true;
                    break;
                case TownImportance.ShowBelow100k:
                    if (scale > 100000)
                        return true;
                    break;
            }

            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
    }
}
