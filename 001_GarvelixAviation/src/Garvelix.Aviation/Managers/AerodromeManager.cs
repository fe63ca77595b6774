using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="Aerodrome"/>.
	/// </summary>
	public class AerodromeManager : PositionEntityManager<Aerodrome>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of AerodromeManager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public AerodromeManager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor

		/// <summary>
		/// Finds the aerodrome with the given ICAO identifier.
		/// </summary>
		/// <param name="icao">The ICAO identifier of the aerodrome.</param>
		/// <returns>The aerodrome, or null if none is loaded with that identifier.</returns>
		public Aerodrome FindByIcao(IcaoEntity icao)
		{
			// Linear scan over the loaded aerodromes. The first match in enumeration order wins,
			// and no match gives null.
			foreach (Aerodrome aerodrome in this)
			{
				if (aerodrome.IcaoEntity == icao)
					return aerodrome;
			}

			return null;
		}
	}
}
