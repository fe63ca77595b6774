using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {

	/// <summary>
	/// Represents an approach to a runway
	/// </summary>
	public class RunwayApproach {

		private RunwayEnd runway;

		/// <summary>
		/// Creates a new runway approach using the given arguments.
		/// </summary>
		/// <param name="runway">The runway of the approach.</param>
		public RunwayApproach(RunwayEnd runway) {
			this.runway = runway;
		}

		/// <summary>
		/// Gets the referenced airfield.
		/// </summary>
		public Aerodrome Airfield {
			get {
				// A null runway end passed to the constructor fails here with a
				// NullReferenceException, not at construction.
				return runway.Runway.Airfield;
			}
		}

		/// <summary>
		/// Gets the referenced runway
		/// </summary>
		public RunwayEnd RunwayEnd {
			get {
				return runway;
			}
		}
	}

	/// <summary>
	/// Represents a generic circuit approach
	/// </summary>
	public class GenericCircuitApproach : RunwayApproach {

		private CircuitDirection direction;
		private CircuitJoinType joinType;
		private double distanceFromArp;

		/// <summary>
		/// Creates a new instance of circuit approach
		/// </summary>
		/// <param name="runway">The runway end of the approach</param>
		/// <param name="direction">The direction of processing the circuit pattern</param>
		/// <param name="joinType">The preferred join type for the published circuit</param>
		public GenericCircuitApproach(RunwayEnd runway, CircuitDirection direction, CircuitJoinType joinType)
			: base(runway) {
            // A runway end whose true bearing cannot be computed (NaN) is rejected before any
            // other field is set.
            if (double.IsNaN(runway.GetTrueBearing())) {
                throw new InvalidOperationException();
            }
			this.direction = direction;
			this.joinType = joinType;
            distanceFromArp = 0;
            // The start distance is the farthest great-circle distance from the aerodrome position
            // to any point of any lateral circuit at the airfield. With no circuits it stays 0.
            foreach (AirfieldTrafficGuidance circuit in AirfieldTrafficGuidance.GetLateralCircuits(Airfield, false)) {
                foreach(EarthPosition pos in circuit.Geometry.GetPointsUnfiltered()) {
                    double distance = GreatCircle.CalculateDistance(Airfield.Position, pos);
                    this.distanceFromArp = Math.Max(this.distanceFromArp, distance);
                }
            }
            // This adds a 20% margin, then applies a floor of 2. Example: a farthest point of 1.5
            // gives 1.8, raised to 2; 3.0 gives 3.6. With no circuits the result is 2.
            distanceFromArp *= 1.2;
            distanceFromArp = Math.Max(distanceFromArp, 2);
        }

		/// <summary>
		/// Gets the direction of processing the circuit pattern
		/// </summary>
		public CircuitDirection Direction {
			get {
				return direction;
			}
		}

		/// <summary>
		/// Gets the distance in nautical miles from ARP at which circuit should start
		/// </summary>
		public double DistanceFromArp {
			get {
				return distanceFromArp;
			}
		}

		/// <summary>
		/// The join type that was request.
		/// </summary>
		public CircuitJoinType JoinType {
			get {
				return joinType;
			}
		}
	}


	/// <summary>
	/// Represents a specific circuit approach
	/// </summary>
	public class SpecificCircuitApproach : GenericCircuitApproach {
		private AirfieldCircuit circuit;

		/// <summary>
		/// Creates a new instance of circuit approach
		/// </summary>
		/// <param name="runway">The runway end of the approach</param>
		/// <param name="direction">The direction of processing the circuit pattern</param>
		/// <param name="joinType">The preferred join type for the published circuit</param>
		/// <param name="circuit">The published circuit</param>
		public SpecificCircuitApproach(RunwayEnd runway, CircuitDirection direction, CircuitJoinType joinType, AirfieldCircuit circuit)
			: base(runway, direction, joinType) {
			this.circuit = circuit;
		}

		/// <summary>
		/// Gets the published circuit.
		/// </summary>
		public AirfieldCircuit Circuit {
			get {
				return circuit;
			}
		}

	}

	/// <summary>
	/// Represents an instrument approach
	/// </summary>
	public class InstrumentApproach : RunwayApproach {

		private AirfieldPlate plate;
		private GeoReferencingInformation georef;
		/// <summary>
		/// Creates a new instance of <see cref="InstrumentApproach"/> using the given arguments.
		/// </summary>
		/// <param name="runway">The runway of the approach.</param>
		/// <param name="plate">The plate of the approach.</param>
		/// <param name="georef">Optional georefencing, which improves the plate accuracy match</param>
		public InstrumentApproach(RunwayEnd runway, AirfieldPlate plate, GeoReferencingInformation georef)
			: base(runway) {
			this.plate = plate;
			// The georeferencing is optional, so Georef may be null.
			this.georef = georef;
		}

		/// <summary>
		/// Gets the plate of hte approach.
		/// </summary>
		public AirfieldPlate Plate {
			get {
				return plate;
			}
		}

		/// <summary>
		/// Gets the optional georeferencing of the plate.
		/// </summary>
		public GeoReferencingInformation Georef {
			get {
				return georef;
			}
		}


	}
}
