using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Keeps track of the NOTAMs and AUP changes that alter each airspace, one record per altered airspace.
	/// </summary>
	public class AirspaceAlterationsManager
	{
		private Dictionary<AirspaceEntity, AirspaceAlterationsRecord> records;
		/// <summary>
		/// Every access to records goes through this lock.
		/// </summary>
		private object sync = new object();

		/// <summary>
		/// Creates a new instance of AirspaceAlterationsManager.
		/// </summary>
		public AirspaceAlterationsManager()
		{
			records = new Dictionary<AirspaceEntity, AirspaceAlterationsRecord>();
		}

		/// <summary>
		/// Forgets all alterations, for example because the airspace they refer to has been reloaded.
		/// </summary>
		public void Clear()
		{
			lock (sync)
				records.Clear();
		}

		/// <summary>
		/// Called when a NOTAM no longer alters the given airspace. The record of the airspace is dropped once it
		/// holds no alterations.
		/// </summary>
		public void NotifyNotamAlterationRemoved(AirspaceEntity airspace, Notam notam)
		{
			lock (sync)
			{
				AirspaceAlterationsRecord record;
				// An airspace with no record is ignored.
				if (!records.TryGetValue(airspace, out record))
					return;

				record.RemoveNotam(notam);
				// The record is removed only once both its NOTAMs and its AUP changes are gone, so
				// empty records don't linger.
				if (record.notams.Count == 0 && record.aupChanges.Count == 0)
					records.Remove(airspace);
			}
		}
	}
}
