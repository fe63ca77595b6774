using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Output of airspace penetration calculation algorithm.
	/// </summary>
	public class PenetrationCalculationResults
	{
		#region Constructors

		/// <summary>
		/// Constructs an instance of PenetrationCalculationResults.
		/// </summary>
		public PenetrationCalculationResults()
		{
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// A reference to the input parameters that yielded these results.
		/// </summary>
		public PenetrationCalculationParameters Parameters { get; set; }

		/// <summary>
		/// Exposes a list of the airspaces that were penetrated or just passed.
		/// </summary>
		public IList<PassedGeometryEntity<AirspaceEntity>> GeometryEntityResults { get; set; }

		/// <summary>
		/// Exposes a list of the SpotEntities (e.g. towns, aerodromes, waypoints) that were passed.
		/// </summary>
		public IList<PassedPositionedEntity> SpotEntityResults { get; set; }

		/// <summary>
		/// Exposes the maximum safe altitudes.
		/// </summary>
		public float[] Msa { get; set; }

		/// <summary>
		/// Exposes the enroute elevations.
		/// </summary>
		public EnrouteElevationEntry[][] EnrouteElevations { get; set; }
		#endregion Properties
	}
}
