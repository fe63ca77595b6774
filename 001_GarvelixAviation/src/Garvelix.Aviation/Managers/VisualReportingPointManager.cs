/*
 * Stores visual reporting points using only the base entity manager's behaviour.
 */
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class VisualReportingPointManager : PositionEntityManager<VisualReportingPoint>
    {
        public VisualReportingPointManager(MapDataManager entityLoader) : base(entityLoader) { }
    }
}
