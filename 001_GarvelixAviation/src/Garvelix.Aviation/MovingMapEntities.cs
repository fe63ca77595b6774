/*
 * Map entities drawn from line or area geometries, each giving a MapLayer number and a ShouldCull
 * decision for the current map scale. Each ShouldCull first applies its own scale window,
 * returning true when the scale falls outside it, and otherwise defers to the base GeometryEntity
 * check with the same arguments. The thresholds compare a scale number: values above a limit such
 * as 250000 or 2000000 hide the entity, and some types also have a lower bound such as 50000.
 * NameLine's per-label-type limit table is internal and static so other entity classes can reuse
 * it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
	public abstract class GeographyEntity : GeometryEntity {
		/// <summary>
		/// Only forwards the geometry to GeometryEntity; it adds no state or behaviour of its own.
		/// </summary>
		protected GeographyEntity(MultiplePointsGeometry geometry) : base(geometry) {}
	}

	public class GroundCover : GeographyEntity {
		private GroundCoverType type;
		/// <summary>
		/// 0xff marks the layer as not yet computed; the first MapLayer read fills it from type,
		/// and since no case yields 0xff the switch then runs only once.
		/// </summary>
		private byte mapLayer = 0xff;

		public GroundCover(AreaGeometry geometry, GroundCoverType type) : base(geometry) {
			this.type = type;
		}

		public override string ToString() {
			return "Ground Cover, " + Type.ToString();
		}

		public override int MapLayer {
			get {
				if(mapLayer == 0xff) {
					// Example: Trees stores 2, and later reads return the cached 2; any type not
					// listed falls to the default layer 20.
					switch(type) {
						case GroundCoverType.Sand:
							mapLayer = 0;
							break;
						case GroundCoverType.InlandWaterBody:
						case GroundCoverType.InlandWaterRiver:
							mapLayer = 10;
							break;
						case GroundCoverType.IslandWaterBody:
							mapLayer = 16;
							break;
						case GroundCoverType.Urban:
						case GroundCoverType.Industrial:
						case GroundCoverType.MinesDumps:
							mapLayer = 5;
							break;
						case GroundCoverType.Trees:
						case GroundCoverType.TreesDarker:
						case GroundCoverType.TreesMiddle:
							mapLayer = 2;
							break;
						default:
							mapLayer = 20;
							break;
					}
				}
				return mapLayer;
			}
		}

		public GroundCoverType Type {
			get {
				return type;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Windows per type: Sand hidden above 750000, water types above 2000000, trees outside
			// 50000..2000000, Urban and Industrial outside 50000..1000000. MinesDumps shares the
			// Urban layer above but falls to the default cull above 2000000.
			switch(type) {
				case GroundCoverType.Sand:
					if(scale > 750000) {
						return true;
					}
					break;
				case GroundCoverType.InlandWaterRiver:
				case GroundCoverType.InlandWaterBody:
				case GroundCoverType.IslandWaterBody:
					if(scale > 2000000) {
						return true;
					}
					break;
				case GroundCoverType.Trees:
				case GroundCoverType.TreesDarker:
				case GroundCoverType.TreesMiddle:
					if(scale > 2000000 || scale < 50000) {
						return true;
					}
					break;
				case GroundCoverType.Urban:
				case GroundCoverType.Industrial:
					if(scale > 1000000 || scale < 50000) {
						return true;
					}
					break;
				default:
					if(scale > 2000000) {
						return true;
					}
					break;
			}

			// If it is too small to see then cull:
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	// layer 60:
	public class NameLine : GeographyEntity {
		private SceneryLabelType type;
		private string name;
		/// <summary>
		/// Both bounds stay zero until SetScales runs, and zero means no explicit window, so
		/// ShouldCull uses the per-type limit instead.
		/// </summary>
		private int minScaleInclusive;
		private int maxScaleExclusive;

		public NameLine(PolylineGeometry line, SceneryLabelType type, string name) : base(line) {
			this.type = type;
			this.name = name;
		}

		/// <summary>
		/// No validation: if either value is zero, the explicit window is ignored and the per-type
		/// rules apply.
		/// </summary>
		public void SetScales(int minScaleInclusive, int maxScaleExclusive) {
			this.minScaleInclusive = minScaleInclusive;
			this.maxScaleExclusive = maxScaleExclusive;
		}

		public override int MapLayer {
			get {
				return 60;
			}
		}

		public SceneryLabelType Type {
			get {
				return type;
			}
		}

		public override string Name {
			get {
				return name;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// If it's the wrong type for the scale then cull 
			if(minScaleInclusive != 0 && maxScaleExclusive != 0) {
				if(scale < minScaleInclusive || scale >= maxScaleExclusive) {
					return true;
				}
			} else if(scale > GetScaleLimitForLabelInclusion(type)) {
				return true;
			} else if(scale < 50000) { 
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
		
		/// <summary>
		/// Upper scale limit per label type; callers cull only when the scale is greater, so a
		/// scale equal to the limit is kept. Example: River2 at 600000 is over 500000 and culled.
		/// Unlisted types get 1000000.
		/// </summary>
		internal static double GetScaleLimitForLabelInclusion(SceneryLabelType type) {
			switch(type) {
				case SceneryLabelType.MountainSummit:
					return 250000;
				case SceneryLabelType.Landscape1:
				case SceneryLabelType.Waterscape1:
				case SceneryLabelType.River1:
					return 350000;
				case SceneryLabelType.Landscape2:
				case SceneryLabelType.Waterscape2:
				case SceneryLabelType.River2:
					return 500000;
				case SceneryLabelType.Landscape3:
				case SceneryLabelType.Waterscape3:
				case SceneryLabelType.River3:
					return 750000;
				case SceneryLabelType.Landscape6:
				case SceneryLabelType.Waterscape6:
					return 1500000;
				default:
					return 1000000;
			}
		}
	}

	// layer 65:
	public class PowerLineScenery : GeographyEntity {
		public PowerLineScenery(PolylineGeometry geometry) : base(geometry) {}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Skip if we're too zoomed out to see them:
			if(scale > 250000) {
				return true;
			}

			// If it is too small to see then cull:
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 65;
			}
		}
	}
	
	// layer 121:
	// Border lines between countries or states
	public class GeographicalBorder : GeographyEntity {
		private string name;

		public GeographicalBorder(string name, PolylineGeometry geometry) : base(geometry) {
			this.name = name;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Uses >=, so a scale of exactly 2000000 is culled, unlike the > comparisons in the
			// other classes.
			if(scale >= 2000000) {
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 121;
			}
		}

		public override string Name {
			get {
				return name;
			}
		}
	}

	// layer 40:
	public class River : GeographyEntity {
		private RiverType type;

		public River(RiverType size, PolylineGeometry geometry) : base(geometry) {
			this.type = size;
		}

		public override string ToString() {
			return "River, " + Type.ToString();
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Skip if we're too zoomed out to see them:
			switch(type) {
				case RiverType.LargeLE1M:
					if(scale > 1000000) {
						return true;
					}
					break;
				case RiverType.MediumLE750K:
					if(scale > 750000) {
						return true;
					}
					break;
				default:
				case RiverType.SmallLE500K:
					if(scale > 500000) {
						return true;
					}
					break;
				case RiverType.TinyLE350K:
					if(scale > 350000) {
						return true;
					}
					break;
				case RiverType.TinyLE250K:
					if(scale > 250000) {
						return true;
					}
					break;
			}

			// If it is too small to see then cull:
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 40;
			}
		}

		public RiverType Type {
			get {
				return type;
			}
		}
	}

	// layer 55 or 56:
	public class Road : GeographyEntity {
		private RoadType type;
		private bool median;

		public Road(RoadType type, bool median, PolylineGeometry geometry) : base(geometry) {
			this.type = type;
			this.median = median;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Skip if we're too zoomed out to see them:
			switch(type) {
				case RoadType.Motorway:
				case RoadType.Trunk:
				case RoadType.Primary:
				case RoadType.Tunnel:
					if(scale > 1000000) {
						return true;
					}
					break;
				case RoadType.Secondary:
					if(scale > 350000) {
						return true;
					}
					break;
				case RoadType.SlipRoad:
				case RoadType.Local:
					if(scale > 250000) {
						return true;
					}
					break;
			}
			// If it is too small to see then cull:
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				// Slipway is lower priority than motorway but needs to be above secondary road
				return (Type != RoadType.SlipRoad ? 56 : 55);
			}
		}

		public RoadType Type {
			get {
				return type;
			}
		}

		public bool Median {
			get {
				return median;
			}
		}
	}

	// layer 70:
	public class Railway : GeographyEntity {
		private RailwayFlags flags;

		public Railway(RailwayFlags flags, MultiplePointsGeometry geometry) : base(geometry) {
			this.flags = flags;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// One limit for all railway flags; Flags plays no part in culling.
			if(scale > 1000000) {
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 70;
			}
		}

		public RailwayFlags Flags {
			get {
				return flags;
			}
		}
	}

	// layer 3:
	public class BuiltUpGeography : GeographyEntity {
		public BuiltUpGeography(AreaGeometry geometry) : base(geometry) {}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Kept only for scales from 50000 to 1000000 inclusive.
			if(scale > 1000000 || scale < 50000) { 
				return true;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 3;
			}
		}
	}

	// layer 2:
	public class TreesGeography : GeographyEntity {
		public TreesGeography(AreaGeometry geometry) : base(geometry) {}

		public override int MapLayer {
			get {
				return 2;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Don't show too close to the ground
			if(scale > 1000000 || scale <= 100000) { 
				return true;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	// layer 0:
	public class Sand : GeographyEntity {
		public Sand(AreaGeometry geometry) : base(geometry) {}

		public override int MapLayer {
			get {
				return 0;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Skip if we're too zoomed out to see them:
			if(scale > 750000) { 
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	// layer 1 or 15:
	public class TerrainGeography : GeographyEntity {
		private string name;
		private string countryCode;
		private bool isWorldView = false;
		/// <summary>
		/// By default Clipping is AllViews and Island is false, so only the base check culls until
		/// these are changed.
		/// </summary>
		private TerrainClipping clipping = TerrainClipping.AllViews;
		private bool island = false;

		public TerrainGeography(string name, string countryCode, AreaGeometry geometry) : base(geometry) {
			this.name = name;
			this.countryCode = countryCode;
		}

		public override string Name {
			get {
				return name;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Skip any that must not display on world view, whatever the scale:
			if(Clipping == TerrainClipping.WorldViewOnly && scale <= 3000000) {
				return true;
			} else if(Clipping == TerrainClipping.DoNotDisplayOnWorldView && scale > 3000000) {
				return true;
			}

			// Islands are also hidden above 3000000, whatever their Clipping value.
			if(Island && scale > 3000000) {
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider) {
			base.GetInformation(information, serviceProvider);
		}

		public string CountryCode {
			get {
				return countryCode;
			}
			internal set {
				countryCode = value;
			}
		}

		public bool IsWorldView {
			get {
				return isWorldView;
			}
			internal set {
				isWorldView = value;
			}
		}

		public TerrainClipping Clipping {
			get {
				return clipping;
			}
			internal set {
				clipping = value;
			}
		}

		public override int MapLayer {
			get {
				// Island terrain uses layer 15 and other terrain uses layer 1; the value is read
				// from the field each time, so setting Island takes effect on the next read.
				return (!island ? 1 : 15);
			}
		}

		public bool Island {
			get {
				return island;
			}
			set {
				island = value;
			}
		}
	}
}
