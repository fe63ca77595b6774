using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Manages the loading, storage and access to waypoint entities.
	/// </summary>
	public class WaypointManager
	{
		private Garvelix.Mapping.Managers.MapDataManager mapDataManager;

		private AerodromeManager aerodromeManager;
		private TownManager townManager;
		private RadioAidManager radioAidManager;
		private UserWaypointManager userWaypointManager;
		private VisualReportingPointManager visualReportingPointManager;
		private InstrumentReportingPointManager instrumentReportingPointManager;
		private MiscWaypointManager miscWaypointManager;

		private object sync = new object();
		private Dictionary<Garvelix.Mapping.EarthPosition, Waypoint> waypointResolution;
		private Dictionary<Garvelix.Mapping.EarthPosition, string> hints;

		#region Constructor

		/// <summary>
		/// Creates a new instance of WaypointManager.
		/// </summary>
		public WaypointManager(Garvelix.Mapping.Managers.MapDataManager mapDataManager)
		{
			this.mapDataManager = mapDataManager;

			aerodromeManager = new AerodromeManager(mapDataManager);
			townManager = new TownManager(mapDataManager);
			radioAidManager = new RadioAidManager(mapDataManager);
			userWaypointManager = new UserWaypointManager(mapDataManager);
			visualReportingPointManager = new VisualReportingPointManager(mapDataManager);
			instrumentReportingPointManager = new InstrumentReportingPointManager(mapDataManager);
			miscWaypointManager = new MiscWaypointManager(mapDataManager);

			waypointResolution = new Dictionary<Mapping.EarthPosition, Waypoint>();
			hints = new Dictionary<Mapping.EarthPosition, string>();

			// A change in any child manager raises WaypointsChanged and invalidates cached
			// resolutions.
			aerodromeManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			townManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			radioAidManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			userWaypointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			visualReportingPointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			instrumentReportingPointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
			miscWaypointManager.EntitiesChanged += OnChildWaypointsPointsChanged;
		}

		#endregion // Constructor

		#region Position lookup

		/// <summary>
		/// Gets a description for a position report at the given position.
		/// </summary>
		/// <remarks>This method locates the nearest suitable waypoint within 15 units of the position.</remarks>
		/// <param name="position">The reporting position.</param>
		/// <param name="ifr">If set to true, the search is performed from an IFR flight perspective. Otherwise, a VFR flight is assumed.</param>
		/// <param name="allowIrps">If set to true, the report may contain the name of an IRP (IFR reporting point) if applicable.</param>
		/// <param name="waypoint">The nearest waypoint.</param>
		/// <param name="distance">The distance from the given position to the waypoint.</param>
		/// <param name="bearingFrom">The bearing of the waypoint from the given position.</param>
		/// <returns><see langword="true"/>, if the position could be described, <see langword="false"/> otherwise.</returns>
		public bool PositionReport(Mapping.EarthPosition position, bool ifr, bool allowIrps, out Waypoint waypoint, out double distance, out double bearingFrom)
		{
			waypoint = null;
			distance = 0d;

			// The region is a coarse prefilter; the exact great-circle distance below still has to
			// be under 15.
			Mapping.SphereRegion region = new Mapping.SphereRegion(position, 15);

			List<KeyValuePair<Waypoint, double>> waypoints = new List<KeyValuePair<Waypoint, double>>();
			// In IFR mode only radio aids and IRPs are candidates, so the aerodrome, town and VRP
			// checks below never match.
			foreach (Waypoint potentialWaypoint in ifr ? InstrumentWaypoints : AllWaypoints)
			{
				bool include = false;

				Aerodrome aerodrome = potentialWaypoint as Aerodrome;
				if (aerodrome != null)
					include = (aerodrome.FacilityType == AirfieldFacilityType.Airfield || aerodrome.FacilityType == AirfieldFacilityType.Military || aerodrome.IcaoEntity != null) &&
						(aerodrome.TrafficType == AirfieldPrimaryTrafficType.Unknown || aerodrome.TrafficType == AirfieldPrimaryTrafficType.SeaplaneBase);

				if (potentialWaypoint is VisualReportingPoint)
				{
					VisualReportingPoint vrp = (VisualReportingPoint)potentialWaypoint;
					if (vrp.Type == ReportingPointType.VisualReportingPoint)
						include = true;
					else if (vrp.Type == ReportingPointType.AirwaysReportingPoint && allowIrps)
						include = true;
				}

				// This assignment overrides any earlier result, so an IRP is included exactly when
				// allowIrps is set.
				if (potentialWaypoint is InstrumentReportingPoint)
					include = allowIrps;

				Town town = potentialWaypoint as Town;
				if (town != null && town.Importance <= TownImportance.MajorLocal)
					include = true;

				RadioAid radioAid = potentialWaypoint as RadioAid;
				if (radioAid != null)
					switch (radioAid.Type)
					{
						case RadioAidType.Vor:
						case RadioAidType.Ndb:
						case RadioAidType.VorDme:
						case RadioAidType.VorTac:
							include = true;
							break;
					}

				if (include && region.Contains(potentialWaypoint.Position))
				{
					// distance serves as scratch space here and is recomputed for the chosen
					// waypoint before returning.
					distance = Mapping.GreatCircle.CalculateDistance(position, potentialWaypoint.Position);
					if (distance < 15)
						waypoints.Add(new KeyValuePair<Waypoint, double>(potentialWaypoint, distance));
				}
			}

			// Nearest first. Aerodromes, reporting points and radio aids within 10 are preferred,
			// even over a nearer town. For example, a town at 3 and a VOR at 8 give the VOR.
			waypoints.Sort((s1, s2) => s1.Value.CompareTo(s2.Value));

			foreach (KeyValuePair<Waypoint, double> s in waypoints)
			{
				if (s.Key is Aerodrome || s.Key is ReportingPoint || s.Key is RadioAid)
				{
					if (s.Value < 10)
					{
						waypoint = s.Key;
						break;
					}
				}
			}

			// If no preferred kind is within 10, the nearest candidate of any kind within 15 is
			// used, towns included.
			if (waypoint == null)
				waypoint = waypoints.Count == 0 ? null : waypoints[0].Key;

			if (waypoint != null)
			{
				bearingFrom = Mapping.GreatCircle.CalculateHeading(waypoint.Position, position);
				distance = Mapping.GreatCircle.CalculateDistance(position, waypoint.Position);
				return true;
			}
			else
			{
				bearingFrom = 0;
				return false;
			}
		}

		#endregion // Position lookup

		#region Map hints

		/// <summary>
		/// Removes any map hints.
		/// </summary>
		public void ClearHints()
		{
			hints.Clear();
			OnWaypointsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Adds a new map hints.
		/// </summary>
		public void AddHint(Garvelix.Mapping.EarthPosition position, string name)
		{
			// An existing hint at the same position is replaced. The change event also clears the
			// resolution cache.
			hints[position] = name;
			OnWaypointsChanged(EventArgs.Empty);
		}

		#endregion // Map hints

		#region Resolution

		/// <summary>
		/// Gets a designation for the specified position.
		/// </summary>
		public string GetPositionName(Turningpoint turningpoint)
		{
			Waypoint waypoint = ResolveWaypoint(turningpoint.Position);
			if (waypoint != null)
			{
				// An empty name falls back to the identifier.
				if (waypoint.Name.Length == 0)
					return waypoint.Identifier;
				return waypoint.Name;
			}
			else if (turningpoint.UserName != null && turningpoint.UserName.Length != 0)
				return turningpoint.UserName;
			else
				return FormattingOptions.Default.FormatPosition(turningpoint.Position);
		}

		/// <summary>
		/// Gets a designation for the specified position.
		/// </summary>
		public string GetPositionName(Garvelix.Mapping.EarthPosition position)
		{
			Waypoint waypoint = ResolveWaypoint(position);
			if (waypoint != null)
			{
				if (waypoint.Name.Length == 0)
					return waypoint.Identifier;
				return waypoint.Name;
			}
			else
			{
				string hint;
				// Hints are used only when no loaded waypoint sits exactly at the position.
				if (hints.TryGetValue(position, out hint))
					return hint;
				else
					return FormattingOptions.Default.FormatPosition(position);
			}
		}

		/// <summary>
		/// Attempts to resolve a waypoint from a position. The loaded waypoints are searched for a waypoint at the exact given position.
		/// </summary>
		public Waypoint ResolveWaypoint(Garvelix.Mapping.EarthPosition position)
		{
			lock (sync)
			{
				Waypoint waypoint;
				// Misses are cached too, as null entries, so repeated lookups of an unknown
				// position skip the full scan until the next change clears the cache.
				if (waypointResolution.TryGetValue(position, out waypoint))
					return waypoint;
			}

			// The scan runs outside the lock, so two threads may scan the same position at once.
			// Both store the same result, because AllWaypoints has a fixed order and the first
			// exact match wins.
			foreach (Waypoint waypoint in AllWaypoints)
			{
				if (waypoint.Position == position)
				{
					lock (sync)
					{
						waypointResolution[position] = waypoint;
					}
					return waypoint;
				}
			}

			lock (sync)
			{
				waypointResolution[position] = null;
			}
			return null;
		}

		/// <summary>
		/// Attempts to resolve a waypoint from a position. If a waypoint could not be resolved, the nearest waypoint is returned.
		/// </summary>
		public Waypoint ResolveOrFindCloseWaypoint(Mapping.EarthPosition position)
		{
			// Maximum distance between a waypoint coordinate and a turning point coordinate is 2+2+10 arc seconds, that
			// is 14 arc seconds or 0.0039 arc degrees or 0.24 arc minutes or 0.24NM
			return ResolveOrFindCloseWaypoint(position, 0.24);
		}

		/// <summary>
		/// Attempts to resolve a waypoint from a position. If a waypoint could not be resolved, the nearest waypoint is returned.
		/// </summary>
		public Waypoint ResolveOrFindCloseWaypoint(Mapping.EarthPosition position, double distanceNM)
		{
			// An exact match at the position wins; otherwise the nearest waypoint strictly within
			// distanceNM is returned, or null.
			Waypoint resolution = ResolveWaypoint(position);
			if (resolution != null)
				return resolution;
			return FindNearest(position, distanceNM);
		}

		#endregion // Resolution

		#region Entity properties

		/// <summary>
		/// Gets the waypoint manager for accessing user waypoints.
		/// </summary>
		public UserWaypointManager UserWaypointManager
		{
			get { return userWaypointManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing towns.
		/// </summary>
		public TownManager TownManager
		{
			get { return townManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing airports.
		/// </summary>
		public AerodromeManager AerodromeManager
		{
			get { return aerodromeManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing navigational aids.
		/// </summary>
		public RadioAidManager RadioAidManager
		{
			get { return radioAidManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing visual reporting points.
		/// </summary>
		public VisualReportingPointManager VisualReportingPointManager
		{
			get { return visualReportingPointManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing instrument reporting points.
		/// </summary>
		public InstrumentReportingPointManager InstrumentReportingPointManager
		{
			get { return instrumentReportingPointManager; }
		}

		/// <summary>
		/// Gets the waypoint manager for accessing miscellaneous waypoints.
		/// </summary>
		public MiscWaypointManager MiscWaypointManager
		{
			get { return miscWaypointManager; }
		}

		#endregion // Entity properties

		#region WaypointsChanged event

		/// <summary>
		/// Occurs when the set of waypoints has changed.
		/// </summary>
		public event EventHandler WaypointsChanged;

		/// <summary>
		/// Raises the <see cref="WaypointsChanged"/> event.
		/// </summary>
		protected virtual void OnWaypointsChanged(EventArgs e)
		{
			lock (sync)
			{
				// The cache is dropped before handlers run, so a handler that resolves positions
				// sees the changed set rather than stale entries.
				waypointResolution.Clear();
			}

			if (WaypointsChanged != null)
				WaypointsChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="WaypointsChanged"/> event.
		/// </summary>
		private void OnChildWaypointsPointsChanged(object sender, EventArgs e)
		{
			OnWaypointsChanged(EventArgs.Empty);
		}

		#endregion // WaypointsChanged event

		#region Waypoint enumeration

		/// <summary>
		/// Returns an enumeration of all radio aids and instrument reporting points.
		/// </summary>
		public IEnumerable<Waypoint> InstrumentWaypoints
		{
			get
			{
				foreach (RadioAid ra in radioAidManager)
					yield return ra;

				foreach (InstrumentReportingPoint irp in instrumentReportingPointManager)
					yield return irp;
			}
		}

		/// <summary>
		/// Returns an enumeration of all waypoints sorted by priority.
		/// </summary>
		public IEnumerable<Waypoint> AllWaypoints
		{
			get { return GetWaypoints(true); }
		}

		/// <summary>
		/// Returns an enumeration of all waypoints sorted by priority.
		/// </summary>
		public IEnumerable<Waypoint> GetWaypoints(bool includeTowns)
		{
			foreach (Aerodrome aerodrome in aerodromeManager)
				yield return aerodrome;

			foreach (RadioAid ra in radioAidManager)
				yield return ra;

			foreach (UserWaypoint uw in userWaypointManager)
				yield return uw;


			// Two passes put visual and helicopter reporting points ahead of other reporting point
			// types. The order matters because the first exact match in ResolveWaypoint and the
			// first of equal distances in FindNearest win.
			foreach (VisualReportingPoint vrp in visualReportingPointManager)
				if (vrp.Type == ReportingPointType.VisualReportingPoint || vrp.Type == ReportingPointType.HelicopterReportingPoint)
					yield return vrp;

			foreach (VisualReportingPoint vrp in visualReportingPointManager)
				if (vrp.Type != ReportingPointType.VisualReportingPoint && vrp.Type != ReportingPointType.HelicopterReportingPoint)
					yield return vrp;

			foreach (InstrumentReportingPoint irp in instrumentReportingPointManager)
				yield return irp;

			foreach (Waypoint mw in miscWaypointManager)
				yield return mw;

			if (includeTowns)
			{
				// Towns ranked above VillageHamlet come first. This relies on the enum order of
				// TownImportance.
				foreach (Town town in townManager)
					if (town.Importance < TownImportance.VillageHamlet)
						yield return town;
				foreach (Town town in townManager)
					if (town.Importance >= TownImportance.VillageHamlet)
						yield return town;
			}
		}

		#endregion // Waypoint enumeration

		#region Waypoint search

		/// <summary>
		/// Returns the nearest waypoints from the specified position.
		/// </summary>
		/// <param name="position">The position to search from.</param>
		/// <returns>The nearest waypoint from the position.</returns>
		public Waypoint FindNearest(Mapping.EarthPosition position)
		{
			return FindNearest(position, double.NaN);
		}

		/// <summary>
		/// Returns the nearest waypoints from the specified position.
		/// </summary>
		/// <param name="position">The position to search from.</param>
		/// <param name="maximumRadius">The maximum distance of a waypoint.</param>
		/// <returns>The nearest waypoint from the position.</returns>
		public Waypoint FindNearest(Mapping.EarthPosition position, double maximumRadius)
		{
			return FindNearest(AllWaypoints, position, maximumRadius);
		}

		/// <summary>
		/// Finds the nearest waypoint in a given collection of waypoints. 
		/// </summary>
		/// <param name="waypoints">The waypoints to search.</param>
		/// <param name="position">The position to search from.</param>
		/// <param name="maximumRadius">The maximum distance of a waypoint.</param>
		/// <returns>The nearest waypoint from the position in the specified collection.</returns>
		public Waypoint FindNearest(IEnumerable waypoints, Mapping.EarthPosition position, double maximumRadius)
		{
			double distance = double.MaxValue;
			Waypoint result = null;

			// A NaN radius means no limit. The empty region then disables the region test and the
			// distance cap.
			Mapping.SphereRegion region = double.IsNaN(maximumRadius) ? Mapping.SphereRegion.Empty : new Mapping.SphereRegion(position, maximumRadius);

			foreach (Waypoint waypoint in waypoints)
			{
				if (region.IsEmpty || waypoint.IsInside(region))
				{
					double currentDistance = Mapping.GreatCircle.CalculateDistance(position, waypoint.Position);
					// The strict < keeps the earlier waypoint on equal distances, so enumeration
					// order decides ties. A waypoint exactly at maximumRadius is excluded.
					if ((double.IsNaN(maximumRadius) || currentDistance < maximumRadius) && currentDistance < distance)
					{
						distance = currentDistance;
						result = waypoint;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Finds the waypoints matching the specified identifier (airport/VOR/NDB).
		/// </summary>
		/// <param name="identifier">The identifier to search for.</param>
		/// <returns>The waypoints matching the specified identifier.</returns>
		public IEnumerable<Waypoint> SearchByIdentifier(string identifier)
		{
			if (identifier == null)
				throw new ArgumentNullException("identifier");

			// Identifiers are compared uppercased and trimmed. Whitespace-only input yields
			// nothing. Towns are never searched here.
			identifier = identifier.ToUpper().Trim();
			if (identifier.Length == 0)
				yield break;

			foreach (Waypoint waypoint in GetWaypoints(false))
			{
				Aerodrome airfield = waypoint as Aerodrome;

				// Name is compared against the uppercased text, so only names stored in upper case
				// can match.
				if (waypoint.Identifier == identifier || waypoint.Name == identifier)
					yield return waypoint;
				else if (airfield != null && airfield.LocalIdentifier == identifier)
					yield return waypoint;
			}
		}

		/// <summary>
		/// Finds the waypoints matching the specified search text.
		/// </summary>
		/// <remarks>
		/// Nearby instrument reporting points are returned first, followed by the remaining matches in priority order.
		/// </remarks>
		/// <param name="searchText">The text to search for.</param>
		/// <param name="currentPosition">The current position of the map (to favor nearby IRPs).</param>
		/// <param name="cancellationToken">A cancellation token that can be used for terminating the search.</param>
		/// <returns>An enumeration of the matching locations.</returns>
		public IEnumerable<Waypoint> Search(string searchText, Mapping.EarthPosition currentPosition, CancellationToken cancellationToken)
		{
			if (searchText == null)
				throw new ArgumentNullException("searchText");

			if (searchText.Length == 0)
				yield break;

			List<Waypoint> nearby = new List<Waypoint>();
			// IRPs within 60 whose identifier starts with the text are yielded first and
			// remembered, so the later passes do not return them twice.
			if (Mapping.EarthPosition.IsValid(currentPosition))
			{
				Mapping.SphereRegion region = new Mapping.SphereRegion(currentPosition, 60);
				foreach (InstrumentReportingPoint irp in InstrumentReportingPointManager)
				{
					if (region.Contains(irp.Position) && irp.Identifier.StartsWith(searchText, StringComparison.InvariantCultureIgnoreCase) && Mapping.GreatCircle.CalculateDistance(irp.Position, currentPosition) < 60)
					{
						nearby.Add(irp);
						yield return irp;
					}
				}
			}

			// Text shorter than 3 characters is forced to upper case and always takes the
			// identifier search. For example, "eg" becomes "EG".
			if (searchText.Length < 3)
				searchText = searchText.ToUpper(); // Used by airports, IRP's and UIWs

			CompareInfo ci = CultureInfo.InvariantCulture.CompareInfo;

			// Text with no lower-case letters, such as "EGLL" or "123", is treated as an
			// identifier. Any lower-case letter switches to a name substring search.
			if (searchText.ToUpper() == searchText)
			{
				foreach (Waypoint waypoint in SearchByIdentifier(searchText))
				{
					if (!nearby.Contains(waypoint))
						yield return waypoint;

					// Cancellation is checked after each candidate, so at most one further result
					// is yielded after the token is cancelled.
					if (cancellationToken != null && cancellationToken.Cancelled)
						break;
				}
			}
			else
			{
				foreach (Waypoint waypoint in GetWaypoints(true))
				{
					// IRPs and airways reporting points match only on their full identifier, never
					// on a name substring.
					bool isIdentifierMatch = StringComparer.InvariantCultureIgnoreCase.Compare(waypoint.Identifier, searchText) == 0;

					bool isWaypoint = true;
					if (waypoint is InstrumentReportingPoint)
						isWaypoint = false;
					else if (waypoint is VisualReportingPoint && ((VisualReportingPoint)waypoint).Type == ReportingPointType.AirwaysReportingPoint)
						isWaypoint = false;

					if ((isIdentifierMatch || (isWaypoint && ci.IndexOf(waypoint.Name, searchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != -1)) && !nearby.Contains(waypoint))
						yield return waypoint;

					if (cancellationToken != null && cancellationToken.Cancelled)
						break;
				}
			}
		}

		#endregion // Waypoint search

		/// <summary>
		/// Performs post-loading tasks after a partial load.
		/// </summary>
		/// <returns>True, if new data was indexed, false otherwise.</returns>
		public bool PerformPostLoadTasks()
		{
			bool newlyIndexedDataExists = false;

			// Every manager runs its tasks even after an earlier one reported new data. The flags
			// are combined rather than short-circuited with ||.
			if (AerodromeManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (TownManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (RadioAidManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (UserWaypointManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (VisualReportingPointManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (InstrumentReportingPointManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;
			if (MiscWaypointManager.PerformPostPackageLoadTasksForegroundThread())
				newlyIndexedDataExists = true;

			return newlyIndexedDataExists;
		}
	}
}
