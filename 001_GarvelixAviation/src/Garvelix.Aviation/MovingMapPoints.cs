/*
 * Map entities located at a single position: labels, points of interest, tunnel entrances,
 * instrument approach tracks and a mountain pass derived from Waypoint. As with the line entities,
 * each gives a MapLayer and a ShouldCull that applies a scale window before deferring to the base
 * check. Several classes store an angle as a byte holding half the degrees and double it when
 * read, giving two-degree steps. InstrumentApproachFan computes its end point once at
 * construction, uses both ends for region tests, and adds airfield details only when the service
 * provider is a DataManager.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
	public abstract class PointGeography : SpotEntity {
		protected PointGeography(EarthPosition position) : base(position) {}
	}

	// Layer 125: 
	public class InstrumentApproachFan : PointGeography {
		/// <summary>
		/// Track length in nautical miles, read only in the constructor; changing this mutable
		/// static affects only fans created afterwards.
		/// </summary>
		public static int LENGTHNM = 8;

		private IcaoEntity icao;
		private byte angle;

		private EarthPosition endPosition;

		public InstrumentApproachFan(EarthPosition position, IcaoEntity icao, byte angleInHalfDegrees) : base(position) {
			this.icao = icao;
			this.angle = angleInHalfDegrees;

			// End point computed once from the reciprocal of the stored angle: an angle byte of 45
			// gives 90 degrees, so bearing -90 is passed with LENGTHNM.
			this.endPosition = GreatCircle.CalculatePosition(position, AngleInDegrees - 180, LENGTHNM);
		}

		public IcaoEntity Icao {
			get {
				return icao;
			}
		}

		public int AngleInDegrees {
			get {
				return angle * 2;
			}
		}

		public EarthPosition EndPosition {
			get {
				return endPosition;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Kept only for scales from 100000 to 500000 inclusive.
			if(scale > 500000 || scale < 100000) { 
				return true;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override bool IsInside(SphereRegion clippingRegion) {
			// Make sure the clipping area includes the whole track - including end:
			return clippingRegion.Contains(Position) || clippingRegion.Contains(EndPosition);
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider) {
			base.GetInformation(information, serviceProvider);

			// When serviceProvider is not a DataManager, or no aerodrome matches the ICAO, only
			// the base information is added. The radio line formats the frequency as "000.000",
			// e.g. 119.2 becomes "119.200".
			DataManager dataManager = (serviceProvider as DataManager);
			if(dataManager != null) {
				Aerodrome airfield = dataManager.WaypointManager.AerodromeManager.FindByIcao(Icao);
				if(airfield != null) {
					information.Add(new KeyValuePair<string, string>("Airfield", airfield.Name));
					RadioStation frequency = FindApproachFrequency(airfield);
					if(frequency != null) {
						information.Add(new KeyValuePair<string, string>("Radio", frequency.Callsign + " on " + frequency.Frequency.ToString("000.000")));
					}
				}
			}
		}

		/// <summary>
		/// Three full passes give the priority APP, then RAD, then AFIS, so an APP entry anywhere
		/// beats an earlier RAD. Matching is exact and case-sensitive; the result is null when none
		/// match.
		/// </summary>
		private RadioStation FindApproachFrequency(Aerodrome airfield) {
			// Find approach frequency:
			foreach(RadioStation station in airfield.Frequencies) {
				if(station.Designation == "APP") {
					return station;
				}
			}
			// Find radar frequency:
			foreach(RadioStation station in airfield.Frequencies) {
				if(station.Designation == "RAD") {
					return station;
				}
			}
			// Find AFIS frequency
			foreach(RadioStation station in airfield.Frequencies) {
				if(station.Designation == "AFIS") {
					return station;
				}
			}
			return null;
		}

		public override int MapLayer {
			get {
				return 125;
			}
		}

		public override string Name {
			get {
				return "Instrument Approach Track";
			}
		}
	}

	// layer 60:
	public class PointOfInterest : PointGeography {
		private PoiType type;
		private string name;

		public PointOfInterest(EarthPosition position, PoiType type, string name) : base(position) {
			this.type = type;
			this.name = name;
		}

		protected override string GetNameForDisplay() {
			// An empty name falls back to the friendly text of the enum value; Name must be
			// non-null because its Length is read.
			if(Name.Length > 0) {
				return Name;
			}
			return Obstruction.GetFriendlyEnum(typeof(PoiType), Type);
		}

		public PoiType Type {
			get {
				return type;
			}
		}

		public override string Name {
			get {
				return name;
			}
		}

		public override int MapLayer {
			get {
				return 60;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// The general 500000 cap is checked first, then tighter caps for some types; other POI
			// types are limited only by the cap and the base check.
			if(scale > 500000) {
				return true;
			}
			
			switch(Type) {
				case PoiType.StatelyHome:
					if(scale > 250000) {
						return true;
					}
					break;
				case PoiType.Castle:
				case PoiType.RaceTrack:
				case PoiType.Monument:
					if(scale > 350000) {
						return true;
					}
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	// layer 60:
	public class NamePoint : PointGeography {
		private SceneryLabelType type;
		private string name;

		public NamePoint(EarthPosition position, SceneryLabelType type, string name) : base(position) {
			this.type = type;
			this.name = name;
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
			if(scale > NameLine.GetScaleLimitForLabelInclusion(type)) {
				return true;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	// layer 70:
	public class RoadLabel : PointGeography {
		private RoadType type;
		private string label;
		/// <summary>
		/// Holds half the angle in degrees; the three-argument constructor passes 0, which reads
		/// back as 0 degrees.
		/// </summary>
		private byte halfAngle = 0;

		public RoadLabel(EarthPosition position, RoadType type, string label) : this(position, type, label, 0) {}
		
		public RoadLabel(EarthPosition position, RoadType type, string label, byte halfAngle) : base(position) {
			this.type = type;
			this.label = label;
			this.halfAngle = halfAngle;
		}

		public static byte GetHalfAngle(float angle) {
			// The normalised float is truncated to int and then halved with integer division: if
			// Normalize returns 271.6, this gives 271 / 2 = 135, which AngleInDegrees reads back
			// as 270.
			return (byte)((int)(BearingUtilities.Normalize(angle)) / 2);
		}

		public int AngleInDegrees {
			get {
				return halfAngle * 2;
			}
		}

		public RoadType Type {
			get {
				return type;
			}
		}

		public string Label {
			get {
				return label;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// Types not listed here, such as SlipRoad, Local and Tunnel, skip the scale test and
			// rely on the base check alone.
			switch(Type) {
				case RoadType.Motorway:
					if(scale > 500000) {
						return true;
					}
					break;
				case RoadType.Trunk:
					if(scale > 350000) {
						return true;
					}
					break;
				case RoadType.Primary:
					if(scale > 250000) {
						return true;
					}
					break;
				case RoadType.Secondary:
					if(scale > 100000) {
						return true;
					}
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 70;
			}
		}
	}

	// Layer 70: Mountain Pass
	public class MountainPass : Waypoint {
		private string name;
		private short elevationFeet;
		private short recommendedAltitudeFeet;
		private byte angleInHalfDegrees;

		/// <summary>
		/// The name goes to the Waypoint base and is also kept here, where the Name override
		/// returns it.
		/// </summary>
		public MountainPass(EarthPosition position, string name, short elevationFeet, short recommendedAltitudeFeet, byte angleInHalfDegrees) : base(name, position) {
			this.name = name;
			this.elevationFeet = elevationFeet;
			this.recommendedAltitudeFeet = recommendedAltitudeFeet;
			this.angleInHalfDegrees = angleInHalfDegrees;
		}

		protected override string GetNameForDisplay() {
			// Appends a suffix, so a name X is displayed as "X Pass".
			return Name + " Pass";
		}

		public override string FriendlyType {
			get {
				return "Mountain Pass";
			}
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider) {
			base.GetInformation(information, serviceProvider);

			information.Add(new KeyValuePair<string, string>("Elevation", FormattingOptions.Default.FormatVerticalDistance(ElevationFeet)));
			// Elevation is always listed; a recommended altitude of 0 is treated as none and
			// omitted.
			if(RecommendedAltitudeFeet != 0) {
				information.Add(new KeyValuePair<string, string>("Min Alt", FormattingOptions.Default.FormatVerticalDistance(RecommendedAltitudeFeet)));
			}
		}

		public override string Name {
			get {
				return name;
			}
		}

		public short ElevationFeet {
			get {
				return elevationFeet;
			}
		}

		public short RecommendedAltitudeFeet {
			get {
				return recommendedAltitudeFeet;
			}
		}

		public bool HasAngle {
			get {
				// 255 means no angle was given; AngleInDegrees would still return 510, so check
				// HasAngle before using it.
				return (angleInHalfDegrees != 255);
			}
		}

		public short AngleInDegrees {
			get {
				// Doubles the stored byte, e.g. 90 becomes 180 degrees.
				return (short)(angleInHalfDegrees * 2);
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			if(scale > 750000) {
				return true;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 70;
			}
		}
	}

	// layer 70:
	public class TunnelEntrance : PointGeography {
		private TunnelEntranceType type;
		private byte angle;

		public TunnelEntrance(EarthPosition position, TunnelEntranceType type, byte angleInHalfDegrees) : base(position) {
			angle = angleInHalfDegrees;
			this.type = type;
		}

		public TunnelEntranceType Type {
			get {
				return type;
			}
		}

		public int AngleInDegrees {
			get {
				// Doubles the half-degree byte, e.g. 45 becomes 90 degrees.
				return angle * 2;
			}
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			if(scale > 500000) {
				return true;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override int MapLayer {
			get {
				return 70;
			}
		}
	}
}
