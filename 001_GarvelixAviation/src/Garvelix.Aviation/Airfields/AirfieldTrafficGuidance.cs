using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Displays circuit patterns and other traffic guidance information such as left/right-hand
    /// patterns (on an aerodrome where both are operational)
    /// </summary>
    public class AirfieldTrafficGuidance : AirfieldDetail2D
    {
        private AirfieldTrafficGuidanceType guidanceType;
        private AirfieldTrafficGuidanceLevel[] trafficLevels;
        private string runwayIdentifier;
        private string notes;
        private bool forSecondaryAircraft;

        /// <summary>
        /// Constructs a new traffic guidance line.
        /// </summary>
        /// <param name="line">Line that defines the traffic guidance</param>
        /// <param name="runwayIdentifier">Runway identifier that can use the circuit</param>
        /// <param name="identifier">Line identifier</param>
        /// <param name="guidanceType">Type of guidance for the circuit</param>
        /// <param name="trafficLevels">Levels for the circuit</param>
        public AirfieldTrafficGuidance(PolylineGeometry line, string runwayIdentifier, string identifier, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels)
            :
            base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            this.runwayIdentifier = runwayIdentifier;
            this.notes = identifier;
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            // Cached once because levels never change afterwards. trafficLevels must be assigned
            // first and must not be null, since the check reads its Length.
            this.forSecondaryAircraft = this.DetermineForSecondaryAircraft();
        }

        /// <summary>
        /// Reads the "runway|notes" string written by GetStringsForSerialization. The string must
        /// contain at least one '|', because parts[1] is read unconditionally. An empty notes part
        /// comes back as null. With throwExceptionForFutureData set, more than two parts is
        /// refused. Without it, extra parts are ignored.
        /// </summary>
        public AirfieldTrafficGuidance(PolylineGeometry line, string serializedStrings, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels, bool throwExceptionForFutureData)
            :
            base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            string[] parts = serializedStrings.Split('|');
            if (throwExceptionForFutureData && parts.Length > 2)
                throw new NotSupportedException();
            this.runwayIdentifier = parts[0];
            this.notes = parts[1].Length > 0 ? parts[1] : null;
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            this.forSecondaryAircraft = this.DetermineForSecondaryAircraft();
        }

        /// <summary>
        /// Returns the first circuit for this end, in aerodrome entity order, that is
        /// orientation-only or does not join both thresholds and flies the given direction. Returns
        /// null if there is none.
        /// </summary>
        public static AirfieldTrafficGuidance FindNonFullLateralCircuit(RunwayEnd runway, CircuitDirection direction)
        {
            foreach (AirfieldTrafficGuidance circuit in GetLateralCircuitsForRunway(runway, true))
            {
                if (circuit.IsOrientationOnlyCircuit || !circuit.IsFullCircuit(runway.Runway))
                {
                    if (GetCircuitDirection(circuit, runway) == direction)
                        return circuit;
                }
            }
            return null;
        }

        /// <summary>
        /// Lazy. Orientation-only circuits (two points) are skipped unless includeOrientationOnly
        /// is set.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetLateralCircuits(Aerodrome airfield, bool includeOrientationOnly)
        {
            foreach (Entity entity in airfield.MappedEntities)
            {
                AirfieldTrafficGuidance guidance = entity as AirfieldTrafficGuidance;
                if (guidance != null && guidance.GuidanceType == AirfieldTrafficGuidanceType.LateralCircuit
                    && (!guidance.IsOrientationOnlyCircuit || includeOrientationOnly))
                {
                    yield return guidance;
                }
            }
        }

        public static IEnumerable<AirfieldTrafficGuidance> GetLateralCircuitsForRunway(RunwayEnd runway, bool includeOrientationOnly)
        {
            foreach (AirfieldTrafficGuidance circuit in AirfieldTrafficGuidance.GetLateralCircuits(runway.Runway.Airfield, includeOrientationOnly))
            {
                if (circuit.AppliesToRunwayIdentifier(runway.Identifier))
                    yield return circuit;
            }
        }

        /// <summary>
        /// Yields one AirfieldCircuit per traffic level. A circuit with no levels still yields one
        /// with a null level, so it is not dropped.
        /// </summary>
        public static IEnumerable<AirfieldCircuit> GetCircuitsForRunway(RunwayEnd runway, bool includeOrientationOnly)
        {
            foreach (AirfieldTrafficGuidance circuit in AirfieldTrafficGuidance.GetLateralCircuitsForRunway(runway, includeOrientationOnly))
            {
                foreach (AirfieldTrafficGuidanceLevel level in circuit.TrafficLevels)
                    yield return new AirfieldCircuit(circuit, level);
                if (circuit.TrafficLevels.Length == 0)
                    yield return new AirfieldCircuit(circuit, null);
            }
        }

        /// <summary>
        /// Orientation-only circuits never pass IsFullCircuit, so they are never returned here.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetFullCircuits(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction)
        {
            foreach (AirfieldTrafficGuidance circuit in GetLateralCircuitsForRunway(runway, true))
            {
                if (circuit.IsFullCircuit(runway.Runway) && AirfieldTrafficGuidance.GetCircuitDirection(circuit, runway) == direction)
                    yield return circuit;
            }
        }

        public static CircuitDirection GetCircuitDirection(AirfieldTrafficGuidance circuit, RunwayEnd runway)
        {
            bool dummy;
            return AirfieldTrafficGuidance.GetCircuitDirection(circuit, runway, out dummy);
        }

        /// <summary>
        /// A multi-direction identifier such as "09/27" stores its geometry for the first end. For
        /// any other end the path is flown the opposite way, so left and right swap. Example: drawn
        /// right-hand, it reports left-hand and reversed = true for end "27". An identifier without
        /// '/' is never reversed.
        /// </summary>
        public static CircuitDirection GetCircuitDirection(AirfieldTrafficGuidance circuit, RunwayEnd runway, out bool reversed)
        {
            CircuitDirection circuitDirection = circuit.GetCircuitDirection();
            if (circuit.RunwayIdentifier.IndexOf('/') != -1
                && circuit.RunwayIdentifier.Substring(0, circuit.RunwayIdentifier.IndexOf('/')) != runway.Identifier)
            {
                reversed = true;
                circuitDirection = circuitDirection == CircuitDirection.RightHand ? CircuitDirection.LeftHand : CircuitDirection.RightHand;
            }
            else
                reversed = false;
            return circuitDirection;
        }

        /// <summary>
        /// Tries the whole runway identifier first, which yields the base end, then each end's
        /// identifier. The first runway in enumeration order wins. end stays null when nothing
        /// matches.
        /// </summary>
        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier)
        {
            RunwayEnd end;
            return FindRunway(runways, identifier, out end);
        }

        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier, out RunwayEnd end)
        {
            end = null;
            foreach (Runway runway in runways)
            {
                if (runway.Identifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.BaseEnd.Identifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.FarEnd.Identifier == identifier)
                {
                    end = runway.FarEnd;
                    return runway;
                }
            }
            return null;
        }

        /// <summary>
        /// An empty level list gives false. A single level that includes NormalPoweredAircraft or
        /// is Unspecified is enough to give false.
        /// </summary>
        private bool DetermineForSecondaryAircraft()
        {
            bool forSecondaryAircraft = this.TrafficLevels.Length > 0;
            foreach (AirfieldTrafficGuidanceLevel level in this.TrafficLevels)
            {
                if ((level.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft
                    || level.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
                {
                    forSecondaryAircraft = false;
                    break;
                }
            }
            return forSecondaryAircraft;
        }

        /// <summary>
        /// Returns the direction of the circuit
        /// </summary>
        /// <returns>Direction of the circuit</returns>
        public CircuitDirection GetCircuitDirection()
        {
            // Only lateral circuits have a direction. The path needs at least two points.
            if (this.GuidanceType != AirfieldTrafficGuidanceType.LateralCircuit)
                throw new InvalidOperationException();

            // With three or more points the winding of the path itself decides: clockwise is
            // right-hand.
            EarthPosition[] flightPath = this.Geometry.GetPointsUnfiltered();
            if (flightPath.Length > 2)
                return this.PolygonDirectionToCircuitDirection(GeometryUtilities.GetPolygonDirection(flightPath));

            // For "27/09" only "27" is parsed. An unparseable identifier gives a negative heading,
            // which defaults to left-hand.
            string runwayIdentifier = this.RunwayIdentifier;
            if (runwayIdentifier.IndexOf('/') != -1)
                runwayIdentifier = runwayIdentifier.Substring(0, runwayIdentifier.IndexOf('/'));
            float heading = RunwayEnd.ParseRunwayIdentifierToMagneticDirection(runwayIdentifier);
            if (heading < 0)
                return CircuitDirection.LeftHand;

            // With only two points, a third point is added at distance 1 on bearing heading - 180
            // from the first point. The three points then form a triangle whose winding can be
            // measured.
            EarthPosition[] addedPositions = new EarthPosition[3] {
                GreatCircle.CalculatePosition(flightPath[0], heading - 180, 1),
                flightPath[0],
                flightPath[1]
            };
            return this.PolygonDirectionToCircuitDirection(GeometryUtilities.GetPolygonDirection(addedPositions));
        }

        private CircuitDirection PolygonDirectionToCircuitDirection(PolygonDirection polygonDirection)
        {
            switch (polygonDirection)
            {
                case PolygonDirection.Clockwise:
                    return CircuitDirection.RightHand;
                case PolygonDirection.Anticlockwise:
                    return CircuitDirection.LeftHand;
                // Any other polygon direction, such as one from points that do not enclose an
                // area, throws.
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets a string containing the serialized strings of the flight path
        /// </summary>
        /// <returns>String containing the serialized strings of the flight path</returns>
        public string GetStringsForSerialization()
        {
            // Read back by the string constructor. Null notes are written as empty and return as
            // null. A '|' inside either value would produce extra parts on reading.
            List<string> strings = new List<string>();

            strings.Add(this.RunwayIdentifier);
            strings.Add(this.Notes != null ? this.Notes : string.Empty);

            return string.Join("|", strings.ToArray());
        }

        /// <summary>
        /// Gets whether the flight path should be culled
        /// </summary>
        /// <param name="clippingRegion">The currently visible clipping region</param>
        /// <param name="scale">The current scale</param>
        /// <param name="smallestDetailSize">The smallest size of detail, in pixels, to be shown e.g. smallest labelled 
        /// city size</param>
        /// <param name="smallestDetailSizeNm">The size to show at the smallest detail size in nautical miles</param>
        /// <returns>Whether the flight path should be culled</returns>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Hidden when zoomed out beyond 250000 and also when zoomed in to 5000 or less. The
            // base check receives zero for both detail sizes instead of the caller's values.
            if (scale > 250000 || scale <= 5000)
                return true;
            return base.ShouldCull(clippingRegion, scale, 0, 0);
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            // An orientation-only circuit's own bounds are tiny. Inflating them by 2 nautical
            // miles keeps it drawn while its surroundings are on screen.
            if (this.IsOrientationOnlyCircuit)
            {
                SphereRegion region = this.Geometry.ClippingRegion.InflateNauticalMiles(2);
                return clippingRegion.IntersectsWith(region);
            }
            return base.IsInside(clippingRegion);
        }

        /// <summary>
        /// Gets whether this circuit applies only to aircraft other than normal, powered aircraft
        /// (e.g. gliders or microlights), i.e. it has traffic levels and none of them is for normal,
        /// powered aircraft or for unspecified traffic.
        /// </summary>
        public bool ForSecondaryAircraft
        {
            get { return this.forSecondaryAircraft; }
        }

        /// <summary>
        /// Gets whether this circuit is a multi-direction circuit, i.e. a circuit that can apply to either runway
        /// direction.
        /// </summary>
        public bool IsMultiDirection
        {
            get
            {
                // runwayIdentifier must not be null here, nor in the other identifier checks.
                return this.runwayIdentifier.IndexOf('/') != -1;
            }
        }

        /// <summary>
        /// Checks if the circuit is a full circuit.
        /// </summary>
        /// <param name="runway">The runway to check the circuit against</param>
        /// <returns>Whether the circuit is a full circuit</returns>
        public bool IsFullCircuit(Runway runway)
        {
            if (this.GuidanceType != AirfieldTrafficGuidanceType.LateralCircuit)
                return false;
            if (this.IsOrientationOnlyCircuit)
                return false;
            // Without both threshold positions the ends cannot be matched, so the circuit does not
            // count as full.
            if (runway.BaseEnd.ThresholdPosition == EarthPosition.Unknown || runway.FarEnd.ThresholdPosition == EarthPosition.Unknown)
                return false;

            // Full means one end of the path lies near the base threshold and the other end near
            // the far threshold. If the first point is near the base end, only the base-to-far
            // order is tried.
            EarthPosition[] flightPath = this.Geometry.GetPointsUnfiltered();
            if (AirfieldTrafficGuidance.IsCloseToThreshold(runway.BaseEnd, flightPath[0]))
            {
                if (AirfieldTrafficGuidance.IsCloseToThreshold(runway.FarEnd, flightPath[flightPath.Length - 1]))
                    return true;
            }
            else if (AirfieldTrafficGuidance.IsCloseToThreshold(runway.BaseEnd, flightPath[flightPath.Length - 1])
                    && AirfieldTrafficGuidance.IsCloseToThreshold(runway.FarEnd, flightPath[0]))
            {
                return true;
            }
            return false;
        }

        private static bool IsCloseToThreshold(RunwayEnd runway, EarthPosition position)
        {
            // The distance is taken in nautical miles, and 1852 converts it to metres, so the
            // limit is 200 m. Example: 0.1 nm is 185.2 m and counts as close. 0.11 nm is 203.72 m
            // and does not. A known displaced threshold can also match.
            return GreatCircle.CalculateDistance(position, runway.ThresholdPosition) * 1852 < 200
                || (runway.DisplacedThresholdPosition != EarthPosition.Unknown && GreatCircle.CalculateDistance(position, runway.DisplacedThresholdPosition) * 1852 < 200);
        }

        /// <summary>
        /// Gets whether the circuit only defines an orientation i.e. it only has two points that are so close
        /// together that they are representing the orientation of the runway.
        /// </summary>
        public bool IsOrientationOnlyCircuit
        {
            get
            {
                // Any lateral circuit with exactly two points counts, whatever their separation.
                return this.GuidanceType == AirfieldTrafficGuidanceType.LateralCircuit && this.Geometry.GetPointsUnfiltered().Length == 2;
            }
        }

        /// <summary>
        /// Gets the type of this circuit i.e. whether it's a lateral circuit or another type.
        /// </summary>
        public AirfieldTrafficGuidanceType GuidanceType
        {
            get
            {
                return this.guidanceType;
            }
        }

        /// <summary>
        /// Gets the traffic levels for this traffic 
        /// </summary>
        public AirfieldTrafficGuidanceLevel[] TrafficLevels
        {
            get
            {
                return this.trafficLevels;
            }
        }

        /// <summary>
        /// Gets the identifier of the runway associated with this item
        /// </summary>
        public string RunwayIdentifier
        {
            get
            {
                return this.runwayIdentifier;
            }
        }

        /// <summary>
        /// Gets notes associated with this item
        /// </summary>
        public string Notes
        {
            get
            {
                return this.notes;
            }
        }

        /// <summary>
        /// Gets a name for display
        /// </summary>
        /// <returns>Name for display</returns>
        protected override string GetNameForDisplay()
        {
            return "Traffic Guidance, " + this.GuidanceType.ToString() + ", " + this.RunwayIdentifier.ToString();
        }

        public bool AppliesToRunwayIdentifier(string identifier)
        {
            // Example: "09/27" applies to "09" and "27" but not to "09/27". Without a '/' the
            // match must be exact. Only the first '/' splits, so "A/B/C" gives "A" and "B/C".
            int separatorIndex = this.RunwayIdentifier.IndexOf('/');
            if (separatorIndex == -1)
                return this.RunwayIdentifier == identifier;
            string first = this.RunwayIdentifier.Substring(0, separatorIndex);
            string second = this.RunwayIdentifier.Substring(separatorIndex + 1);
            return identifier == first || identifier == second;
        }
    }
}
