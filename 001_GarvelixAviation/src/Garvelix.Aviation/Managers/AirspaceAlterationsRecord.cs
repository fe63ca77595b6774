/*
 * Gathers Notam and AupAirspaceChange items in two lists. The Ensure methods add an item only when
 * the list's equality check finds no match. The Remove methods drop the first match and do nothing
 * when the item is absent.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	class AirspaceAlterationsRecord
	{
		public List<Notam> notams;
		public List<AupAirspaceChange> aupChanges;

		public AirspaceAlterationsRecord()
		{
			this.notams = new List<Notam>();
			this.aupChanges = new List<AupAirspaceChange>();
		}

		public void EnsureHasAupChange(AupAirspaceChange aupChange)
		{
			if (!aupChanges.Contains(aupChange))
				aupChanges.Add(aupChange);
		}

		public void RemoveAupChange(AupAirspaceChange aupChange)
		{
			var index = aupChanges.IndexOf(aupChange);
			if (index != -1)
				aupChanges.RemoveAt(index);
		}

		public void EnsureHasNotam(Notam notam)
		{
			if (!notams.Contains(notam))
				notams.Add(notam);
		}

		public void RemoveNotam(Notam notam)
		{
			var index = notams.IndexOf(notam);
			if (index != -1)
				notams.RemoveAt(index);
		}
	}
}
