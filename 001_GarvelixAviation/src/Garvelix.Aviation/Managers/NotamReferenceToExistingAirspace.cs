using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// A NOTAM represented on the map by airspace that already exists in the chart data, e.g. a danger area it activates.
	/// </summary>
	public abstract class NotamReferenceToExistingAirspace : NotamGraphicalRepresentation
	{
		AirspaceEntity[] airspaces;
		bool matched;

		protected NotamReferenceToExistingAirspace(Notam notam, GraphicalNotamOriginalAction originalAction)
			: base(notam, originalAction)
		{
		}

		/// <summary>
		/// Finds the referenced airspace, or returns null if there is none.
		/// </summary>
		protected abstract AirspaceEntity[] MatchCore(AirspaceManager airspaceManager);

		/// <summary>
		/// Finds the referenced airspace in the airspace manager, once until <see cref="Invalidate"/> is called, and returns it (null if none).
		/// </summary>
		public AirspaceEntity[] Match(AirspaceManager airspaceManager)
		{
			if (!matched)
			{
				airspaces = MatchCore(airspaceManager);
				matched = true;
			}
			return airspaces;
		}

		/// <summary>
		/// Gets the airspace found by the last <see cref="Match"/>, or null.
		/// </summary>
		public AirspaceEntity[] Airspaces
		{
			get
			{
				return airspaces;
			}
		}

		/// <summary>
		/// Forgets the airspace found, so that the next <see cref="Match"/> searches again (the airspace data changed).
		/// </summary>
		public void Invalidate()
		{
			airspaces = null;
			matched = false;
		}

		/// <summary>
		/// Gets the airspace type the NOTAM's Q-code subject (its first character pair) refers to, and the airspace subtype if the subject implies one.
		/// </summary>
		public static AirspaceType GetAirspaceTypeFromNotam(Notam notam, out string moreDetails)
		{
			moreDetails = null;
			switch (notam.Code1)
			{
				case "RD":
					return AirspaceType.DangerArea;
				case "RP":
					return AirspaceType.ProhibitedArea;
				case "RR":
					return AirspaceType.RestrictedArea;
				case "RT":
					moreDetails = "TRA";
					return AirspaceType.RestrictedArea;
				case "AC":
				case "AE":
				case "AT":
					return AirspaceType.CtrCta;
				case "AZ":
					return AirspaceType.Atz;
				case "AF":
				case "AU":
					return AirspaceType.Fir;
				case "AR":
				case "AN":
					return AirspaceType.Airway;
				case "WP":
					return AirspaceType.Parachuting;
				default:
					return AirspaceType.Unknown;
			}
		}

		/// <summary>
		/// Returns the airspace within the region that matches any of the search hints, or null if none does.
		/// </summary>
		protected static AirspaceEntity[] PerformSearch(AirspaceManager airspaceManager, SphereRegion region, NotamAirspaceSearchHint[] searchHints)
		{
			List<AirspaceEntity> result = new List<AirspaceEntity>();
			foreach (AirspaceEntity airspace in airspaceManager)
			{
				if (!airspace.IsInside(region))
				{
					continue;
				}
				foreach (NotamAirspaceSearchHint hint in searchHints)
				{
					if (hint.IsMatch(airspace))
					{
						result.Add(airspace);
						break;
					}
				}
			}
			return result.Count == 0 ? null : result.ToArray();
		}
	}
}
