using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
	/// <summary>
	/// Represents a spot elevation.
	/// </summary>
	[Serializable]
	public class SpotElevation : SpotEntity {

		/// <summary>
		/// Packed layout: bits 16–31 hold the elevation in feet and bits 8–15 hold the type.
		/// PackData leaves bits 0–7 zero. For example, 1200 ft with type 2 gives 78643200 + 512 =
		/// 78643712.
		/// </summary>
		private uint cleverData;
		private string name;

		/// <summary>
		/// Creates a new spot elevation.
		/// </summary>
		public SpotElevation(EarthPosition position, string name, ushort elevationFeet, SpotElevationType type) : base(position) {
			this.name = name;
			PackData(elevationFeet, type);
		}

		/// <summary>
		/// Creates a new spot elevation.
		/// </summary>
		public SpotElevation(EarthPosition position, string name, uint cleverData) : base(position) {
			this.name = name;
			// Stores the packed value as given. The low byte is kept but never read here.
			this.cleverData = cleverData;
		}

		/// <summary>
		/// Returns a user-friendly name of the entity.
		/// </summary>
		public override string Name {
			get { return name; }
		}

		private void PackData(ushort elevationFeet, SpotElevationType type) {
			// The type is cast to a byte first, so only its low 8 bits are stored. The fields do
			// not overlap, so the addition acts as a bitwise OR.
			cleverData = ((uint)elevationFeet << 16) + ((uint)(byte)type << 8);
		}

		/// <summary>
		/// The elevation in feet.
		/// </summary>
		public ushort ElevationFeet {
			get { return (ushort)(cleverData >> 16); }
		}
		
		/// <summary>
		/// Gets the type of this spot elevation.
		/// </summary>
		public SpotElevationType Type {
			get { return (SpotElevationType)(byte)(cleverData >> 8); }
		}
	 
		/// <summary>
		/// Gets the packed data for this spot elevation.
		/// </summary>
		public uint CleverData {
			get { return cleverData; }
		}
		
		/// <summary>
		/// Gets the layer this item should be drawn. Implements the MapLayer property of ICanBeDraw.
		/// </summary>
		public override int MapLayer {
			get { return 60; }
		}

		/// <summary>
		/// Returns the appropriate name string when this spot elevation is displayed.
		/// </summary>
		protected override string GetNameForDisplay() {
            // Unlike Waypoint, a spot elevation may have a null name, which falls back to the
            // generic label.
            if (this.Name != null)
            {
                return Name + ", " + FormattingOptions.Default.FormatVerticalDistance(ElevationFeet);
            }
            else
            {
                return "Elevation " + FormattingOptions.Default.FormatVerticalDistance(ElevationFeet);
            }
		}

		/// <summary>
		/// Gets whether this item should be culled. Implements ICanBeDraw.ShouldCull. Called by the CanBeDrawnCollection display procedures.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Culled above a scale of 750,000 whatever the base rules say.
			return (scale > 750000) || base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
