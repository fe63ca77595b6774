/*
 * Holds the ordered journeys of a trip, the selected journey and the aircraft. The constructor,
 * Clear and RemoveJourney each leave at least one journey in the list. Each journey's RouteChanged
 * is relayed as AnyJourneyChanged, and, for the selected journey, also as SelectedJourneyChanged.
 * A nestable bulk-change counter suppresses only those two events: while it is above zero they are
 * flagged, and each fires once, with Geography, when the outermost EndBulkChanges runs. Aircraft
 * changes are pushed to every journey. JoinJourneys and SplitJourney move legs by rebuilding them
 * from position, level and cruise profile.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public class Trip
	{
		private IFlightModelDataSupply dataSupply;
		private Aircraft aircraft;
		private List<Journey> journeys;
		private Journey selectedJourney;
		/// <summary>
		/// Nesting depth of BeginBulkChanges calls. The two flags below record which events were
		/// held back while it was above zero.
		/// </summary>
		private int bulkChangeCount;
		private bool bulkSuppressedSelectedJourneyChanged;
		private bool bulkSuppressedAnyJourneyChanged;

		public event EventHandler<RouteChangeEventArgs> SelectedJourneyChanged;
		public event EventHandler AnyJourneyChanged;
		public event EventHandler AircraftChanged;
		public event EventHandler AircraftPropertiesChanged;
		public event EventHandler JourneysChanged;

		public Trip(IFlightModelDataSupply dataSupply)
		{
			if (dataSupply == null)
				throw new ArgumentNullException("dataSupply");

			this.dataSupply = dataSupply;

			this.journeys = new List<Journey>();
			// The aircraft is set before any journey exists, so the aircraft-changed fan-out
			// reaches no journeys at this point.
			this.Aircraft = Aircraft.Default;
			// The journey is created without selecting it and then assigned through the setter.
			// The setter's membership check passes because CreateJourney has already added it to
			// the list.
			this.SelectedJourney = CreateJourney(null, false);
		}

		public string ToString(WaypointManager waypointManager)
		{
			if (waypointManager == null)
				throw new ArgumentNullException("waypointManager");

			// Returns an empty string while the first journey's start is unknown or the last
			// journey has no legs.
			if(this.Journeys[0].Start.Position != EarthPosition.Unknown && this.Journeys[this.Journeys.Count -1].Legs.Count != 0)
				return waypointManager.GetPositionName(this.Journeys[0].Start.Position) + " - " + waypointManager.GetPositionName(this.Journeys[this.Journeys.Count - 1].FinishPosition);
			return String.Empty;
		}

		public void BeginBulkChanges()
		{
			bulkChangeCount++;
			// The flags are reset only when the outermost bulk change starts, so nested begins
			// keep earlier suppressions.
			if (bulkChangeCount == 1)
			{
				bulkSuppressedSelectedJourneyChanged = false;
				bulkSuppressedAnyJourneyChanged = false;
			}
		}

		public void EndBulkChanges()
		{
			// An EndBulkChanges without a matching BeginBulkChanges throws.
			if (bulkChangeCount == 0)
				throw new InvalidOperationException();

			bulkChangeCount--;
			if (bulkChangeCount == 0)
			{
				if (bulkSuppressedSelectedJourneyChanged)
					OnSelectedJourneyChanged(new RouteChangeEventArgs(SelectedJourney, RouteChangeType.Geography));

				if (bulkSuppressedAnyJourneyChanged)
					OnAnyJourneyChanged(new RouteChangeEventArgs(SelectedJourney, RouteChangeType.Geography));
			}
		}

		protected virtual void OnJourneysChanged(EventArgs e)
		{
			if (this.JourneysChanged != null)
				this.JourneysChanged(this, e);
		}

		public void Clear()
		{
			VerticalPosition level = VerticalPosition.Invalid;
			// The current level is carried over only when there is a single journey and the
			// aircraft is a placeholder.
			if (this.journeys.Count == 1 && Aircraft.IsPlaceholder)
				level = this.journeys[0].Level;

			foreach(Journey route in this.journeys)
			{
				// Handlers and Trip links are detached first, so discarded journeys can no longer
				// raise events into this trip.
				route.RouteChanged -= OnJourneyRouteChanged;
				route.Trip = null;
			}

			this.journeys.Clear();
			this.SelectedJourney = CreateJourney(null, true);

			if (level != VerticalPosition.Invalid)
				this.SelectedJourney.Level = level;

			OnJourneysChanged(EventArgs.Empty);
		}

		public IList<Journey> Journeys
		{
			get { return this.journeys; }
		}

		public Journey CreateJourney(Journey after, bool setSelectedJourney)
		{
			Journey route = new Journey(this);
			// The new journey is inserted right after the given journey and takes its course type.
			// If that journey is not in the list, IndexOf gives -1 and the insert goes to the
			// front.
			if (after != null)
			{
				int index = this.journeys.IndexOf(after);
				this.journeys.Insert(index + 1, route);
				route.CourseType = after.CourseType;
			}
			else
				this.journeys.Add(route);
			route.RouteChanged += OnJourneyRouteChanged;

			if (setSelectedJourney)
			{
				// The field is set directly rather than through the setter, which would raise
				// AnyJourneyChanged a second time; this method raises it once below.
				this.selectedJourney = route;
				OnSelectedJourneyChanged(new RouteChangeEventArgs(this.selectedJourney, RouteChangeType.Geography));
			}

			OnJourneysChanged(EventArgs.Empty);
			OnAnyJourneyChanged(EventArgs.Empty);
			return route;
		}

		public void RemoveJourney(Journey journey)
		{
			if (journey == null)
				throw new ArgumentNullException("journey");

			this.journeys.Remove(journey);
			journey.RouteChanged -= OnJourneyRouteChanged;
			journey.Trip = null;

			if (this.selectedJourney == journey)
			{
				// The first remaining journey becomes selected. When none is left, CreateJourney
				// adds a fresh one, which raises its own list events as well.
				this.selectedJourney = this.journeys.Count != 0 ? this.journeys[0] : CreateJourney(null, false);
				OnSelectedJourneyChanged(new RouteChangeEventArgs(this.selectedJourney, RouteChangeType.Geography));
			}

			OnJourneysChanged(EventArgs.Empty);
			OnAnyJourneyChanged(EventArgs.Empty);
		}

		protected virtual void OnAnyJourneyChanged(EventArgs e)
		{
			if (bulkChangeCount > 0)
				bulkSuppressedAnyJourneyChanged = true;
			else
			{
				if (AnyJourneyChanged != null)
					AnyJourneyChanged(this, e);
			}
		}

		private void OnJourneyRouteChanged(object sender, RouteChangeEventArgs e)
		{
			OnAnyJourneyChanged(e);

			// A change in the selected journey raises both events, AnyJourneyChanged first.
			if (sender == SelectedJourney)
				OnSelectedJourneyChanged(e);
		}

		protected virtual void OnSelectedJourneyChanged(RouteChangeEventArgs e)
		{
			if (bulkChangeCount > 0)
				bulkSuppressedSelectedJourneyChanged = true;
			else
			{
				if (SelectedJourneyChanged != null)
					SelectedJourneyChanged(this, e);
			}
		}

		public IFlightModelDataSupply DataSupply
		{
			get { return dataSupply; }
		}

		public Aircraft Aircraft
		{
			get { return aircraft; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				if (value != aircraft)
				{
					if (aircraft != null)
						aircraft.PropertiesChanged -= OnAircraftPropertiesChanged;

					aircraft = value;

					if (aircraft != null)
						aircraft.PropertiesChanged += OnAircraftPropertiesChanged;

					// Replacing the aircraft tells every journey with false, then raises
					// AircraftChanged and AircraftPropertiesChanged.
					OnAircraftChanged(EventArgs.Empty);
					OnAircraftPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		protected virtual void OnAircraftPropertiesChanged(EventArgs e)
		{
			if(AircraftPropertiesChanged != null)
                AircraftPropertiesChanged(this, e);
		}

		/// <summary>
		/// Subscribed to the aircraft's own PropertiesChanged. It notifies the journeys with true,
		/// unlike a replacement of the aircraft.
		/// </summary>
		private void OnAircraftPropertiesChanged(object sender, EventArgs e)
		{
			foreach (Journey route in this.journeys)
				route.NotifyTripAircraftChanged(true);
			OnAircraftPropertiesChanged(e);
		}

		protected virtual void OnAircraftChanged(EventArgs e)
		{
			foreach (Journey route in this.journeys)
				route.NotifyTripAircraftChanged(false);
			if (AircraftChanged != null)
				AircraftChanged(this, e);
		}

		public Journey SelectedJourney
		{
			get { return selectedJourney; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Only a journey already in the list can be selected.
				if (!this.journeys.Contains(value))
					throw new ArgumentOutOfRangeException("value");

				if (value != selectedJourney)
				{
					selectedJourney = value;
					OnAnyJourneyChanged(new RouteChangeEventArgs(this.selectedJourney, RouteChangeType.Geography));
					OnSelectedJourneyChanged(new RouteChangeEventArgs(this.selectedJourney, RouteChangeType.Geography));
				}
			}
		}

		public void NotifyDataSupplyChanged()
		{
			foreach (Journey route in Journeys)
				route.NotifyDataSupplyChanged();
		}

		/// <summary>
		/// A turning point at a journey's start joins that journey with the previous one; any other
		/// turning point joins it with the next one. Each leg of the later journey is rebuilt onto
		/// the earlier one from its finish position, level and cruise profile, and the later
		/// journey is then removed. When the needed neighbour is missing, nothing merges, and the
		/// result is null at a start or the journey itself at an end.
		/// </summary>
		public Journey JoinJourneys(Turningpoint turningpoint)
		{
			if (turningpoint == null)
				throw new ArgumentNullException("turningpoint");

			Journey route1 = turningpoint.Journey;
			if (!Journey.CanJoinAtTurningpoint(turningpoint))
				throw new InvalidOperationException();

			BeginBulkChanges();

			Journey preceedingRoute = null, succeedingRoute = null;
			if (turningpoint == route1.Start)
			{
				preceedingRoute = route1.PreviousJourney;
				succeedingRoute = route1;
			}
			else
			{
				preceedingRoute = route1;
				succeedingRoute = route1.NextJourney;
			}

			if (preceedingRoute != null && succeedingRoute != null)
			{
				preceedingRoute.BeginBulkChanges();
				succeedingRoute.BeginBulkChanges();
				foreach (RhumbLineLeg leg in succeedingRoute.Legs)
					preceedingRoute.Legs.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level){CruiseProfile = leg.CruiseProfile});

				route1.Trip.RemoveJourney(succeedingRoute);
				succeedingRoute.EndBulkChanges();
				preceedingRoute.EndBulkChanges();
			}

			EndBulkChanges();

			return preceedingRoute;
		}

		/// <summary>
		/// Every leg after the one finishing at the given turning point is moved to a new journey
		/// inserted right after this one. For example, splitting A-B-C-D at C leaves A-B-C and
		/// creates a journey C-D.
		/// </summary>
		public void SplitJourney(Turningpoint turningpoint)
		{
			if (turningpoint == null)
				throw new ArgumentNullException("turningpoint");

			Journey route1 = turningpoint.Journey;
			if (!route1.CanSplitAtTurningpoint(turningpoint))
				throw new InvalidOperationException();

			BeginBulkChanges();
			route1.BeginBulkChanges();

			List<RhumbLineLeg> preceedingRouteRemovedLegs = new List<RhumbLineLeg>();
			{  // Copy and remove legs from preceding route
				int index = route1.Legs.IndexOf(route1.Legs.FindLegFromFinishTurningpoint(turningpoint)) + 1;
				while (route1.Legs.Count > index)
				{
					RhumbLineLeg leg = route1.Legs[index];
					preceedingRouteRemovedLegs.Add(new RhumbLineLeg(new Turningpoint(leg.Finish.Position), leg.Level){CruiseProfile = leg.CruiseProfile});
					route1.Legs.RemoveAt(index);
				}
			}

			 // Create succeeding route, copy the cruise profile and add the removed legs to it.
			Journey route2 = route1.Trip.CreateJourney(route1, false);
			route2.BeginBulkChanges();
			
			// After the removals, this journey's finish position is the split point, so the new
			// journey starts exactly there.
			route2.Start.Position = route1.FinishPosition;
			route2.CruiseProfile = route1.CruiseProfile;
			
			foreach (RhumbLineLeg leg in preceedingRouteRemovedLegs)
				route2.Legs.Add(leg);
			
			route2.EndBulkChanges();

			route1.EndBulkChanges();
			
			EndBulkChanges();
		}

		public void Reverse()
		{
			BeginBulkChanges();

			foreach (Journey route in Journeys)
				route.Reverse();

			// Each journey reverses itself, and then the list order is reversed too, so the trip
			// reads end to start. All events are held until the outer EndBulkChanges.
			journeys.Reverse();

			EndBulkChanges();
		}

		/// <summary>
		/// Captures, for each journey, only the positions of all its turning points and whether it
		/// has an alternate. Levels, profiles and names are not kept.
		/// </summary>
		internal List<JourneySnapshot> CreateSnapshot()
		{
			List<JourneySnapshot> list = new List<JourneySnapshot>();
			foreach(Journey route in this.journeys)
			{
				JourneySnapshot snapshot = new JourneySnapshot();
				snapshot.Alternate = (route.Alternate != null);

				foreach (Turningpoint turningpoint in route.AllTurningpoints)
					snapshot.Positions.Add(turningpoint.Position);

				list.Add(snapshot);
			}
			return list;
		}
	}

	internal class JourneySnapshot
	{
		public List<EarthPosition> Positions = new List<EarthPosition>();
		public bool Alternate;

		public override string ToString()
		{
			string[] plainPositions = new string[this.Positions.Count];
			for (int i = 0; i < plainPositions.Length; i++)
				plainPositions[i] = this.Positions[i].ToPlainString();
			return "Journey (" + String.Join(", ", plainPositions) + " a: " + this.Alternate.ToString() + ")";
		}
	}
}
