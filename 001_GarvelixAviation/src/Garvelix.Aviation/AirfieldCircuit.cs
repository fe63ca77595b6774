/*
 * Pairs a lateral traffic-guidance entity with its traffic level into one read-only value; both
 * are stored exactly as given at construction, without null checks, and have no setters.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldCircuit
    {
        private AirfieldTrafficGuidance lateralCircuit;
        private AirfieldTrafficGuidanceLevel trafficLevel;

        public AirfieldCircuit(AirfieldTrafficGuidance lateralCircuit, AirfieldTrafficGuidanceLevel trafficLevel)
        {
            this.lateralCircuit = lateralCircuit;
            this.trafficLevel = trafficLevel;
        }

        public AirfieldTrafficGuidance LateralCircuit
        {
            get { return lateralCircuit; }
        }

        public AirfieldTrafficGuidanceLevel TrafficLevel
        {
            get { return trafficLevel; }
        }
    }
}
