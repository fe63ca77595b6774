using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="InstrumentReportingPoint"/>.
	/// </summary>
	public class InstrumentReportingPointManager : PositionEntityManager<InstrumentReportingPoint>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of InstrumentReportingPointManager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public InstrumentReportingPointManager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor
	}
}
