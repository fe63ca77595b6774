using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Manages the changes to airspace activation published in Airspace Use Plans (AUP).
	/// </summary>
	public class AupManager
	{
		private AirspaceManager airspaceManager;
		private AirspaceAlterationsManager alterationsManager;
		private List<AupAirspaceChange> changes;
		private object sync = new object();

		/// <summary>
		/// Creates a new instance of AupManager.
		/// </summary>
		/// <param name="airspaceManager">The manager of the airspaces the AUP changes refer to.</param>
		/// <param name="alterationsManager">The manager recording the alterations of each airspace.</param>
		public AupManager(AirspaceManager airspaceManager, AirspaceAlterationsManager alterationsManager)
		{
			this.airspaceManager = airspaceManager;
			this.alterationsManager = alterationsManager;
			this.changes = new List<AupAirspaceChange>();
		}

		/// <summary>
		/// Should be called whenever the airspace changed: the AUP changes referred to the airspaces that were
		/// replaced, whose alterations have been cleared, so they are dropped.
		/// </summary>
		public void NotifyAirspaceChanged()
		{
			// The list is only touched under sync, so clearing may be called from any thread.
			lock (sync)
				changes.Clear();
		}
	}
}
