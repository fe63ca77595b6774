using System.Collections.Generic;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a manager that manages instances of <see cref="Town"/>.
	/// </summary>
	public class TownManager : PositionEntityManager<Town>
	{
		#region Constructor

		/// <summary>
		/// Creates a new instance of TownManager.
		/// </summary>
		/// <param name="entityLoader">The entity loader.</param>
		public TownManager(MapDataManager entityLoader) : base(entityLoader)
		{
		}

		#endregion // Constructor

		/// <summary>
		/// Returns the towns large enough to report positions by, as the position reports of the
		/// <see cref="WaypointManager"/> do: those up to <see cref="TownImportance.MajorLocal"/>.
		/// </summary>
		public IEnumerable<Town> GetTownsForVirtualRadar()
		{
			// Towns are filtered lazily on each enumeration.
			foreach (Town town in this)
			{
				// Keeps MajorLocal and every importance with a lower value, so the enum must run
				// from most to least important.
				if (town.Importance <= TownImportance.MajorLocal)
					yield return town;
			}
		}
	}
}
