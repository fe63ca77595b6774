/*
 * A position on a journey, with an optional user name. It keeps back-links to the leg that starts
 * from it and the leg that finishes at it, and its Journey is found through those links. The
 * public constructor requires a valid position. A journey's starting turning point, made by
 * CreateStartingTurningpoint, begins as Unknown and keeps a direct owner link. Position changes
 * raise PositionChanged inside a bulk change on the linked journey, so the legs' reactions are
 * grouped into one batch.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class Turningpoint
	{
		private RhumbLineLeg routeStartingFrom;
		private RhumbLineLeg routeFinishingAt;

		private EarthPosition position;
		private Journey ownerJourney;
		private string userName;

		public event EventHandler PositionChanged;

		public Turningpoint(EarthPosition position)
		{
			if (position == EarthPosition.Unknown)
				throw new ArgumentException();

			if (!EarthPosition.IsValid(position))
				throw new ArgumentException();

			this.position = position;
		}

		private Turningpoint()
		{
			this.position = EarthPosition.Unknown;
		}

		internal static Turningpoint CreateStartingTurningpoint(Journey ownerJourney)
		{
			Turningpoint turningpoint = new Turningpoint();
			turningpoint.ownerJourney = ownerJourney;
			return turningpoint;
		}

		public string UserName
		{
			get { return userName; }
			set
			{
				// Null is accepted. Carriage return, line feed, tab and NUL are rejected with
				// NotSupportedException. A real change is reported to the journey as a conditions
				// change.
				if (value != null && value.IndexOfAny(new char[] { '\r', '\n', '\t', '\0' }) != -1)
					throw new NotSupportedException();

				if (value != userName)
				{
					userName = value;
					Journey journey = this.routeStartingFrom != null ? this.routeStartingFrom.Journey : this.routeFinishingAt != null ? this.routeFinishingAt.Journey : null;
					if (journey != null)
						journey.OnConditionsChanged();
                }
			}
		}

		public EarthPosition Position
		{
			get { return position; }
			set
			{
				if (value != EarthPosition.Unknown)
				{
					// Bounds are inclusive: latitudes of exactly ±90 and longitudes of exactly
					// ±180 are accepted.
					if (value.LatitudeInDegrees > 90 || value.LatitudeInDegrees < -90 || value.LongitudeInDegrees > 180 || value.LongitudeInDegrees < -180)
						throw new ArgumentException("Invalid position: " + value.ToPlainString());
				}
				else
				{
					// Unknown is allowed only on the start of its journey, or on a turning point
					// with no legs linked to it.
					if (this.Journey != null && this.Journey.Start != this)
						throw new ArgumentException();
				}

				// An owned starting turning point can go back to Unknown only while its journey
				// has no legs.
				if (this.ownerJourney != null && value == EarthPosition.Unknown && this.ownerJourney.Legs.Count != 0)
					throw new InvalidOperationException();

				if (value != position)
				{
					position = value;

					// When the point starts one leg and finishes another, the starting leg's
					// journey is used.
					Journey journey = this.routeStartingFrom != null ? this.routeStartingFrom.Journey : this.routeFinishingAt != null ? this.routeFinishingAt.Journey : null;
					if (journey != null)
						journey.BeginBulkChanges();

					OnPositionChanged(EventArgs.Empty);

					if (journey != null)
						journey.EndBulkChanges();
				}
			}
		}

		protected virtual void OnPositionChanged(EventArgs e)
		{
			if (PositionChanged != null)
				PositionChanged(this, e);
		}

		/// <summary>
		/// Written by the legs when they take or release this point; no checks are made here.
		/// </summary>
		internal void SetRouteStartingFrom(RhumbLineLeg route)
		{
			this.routeStartingFrom = route;
		}

		internal void SetRouteFinishingAt(RhumbLineLeg route)
		{
			this.routeFinishingAt = route;
		}

		public RhumbLineLeg RouteStartingFrom
		{
			get { return routeStartingFrom; }
		}

		public RhumbLineLeg RouteFinishingAt
		{
			get { return routeFinishingAt; }
		}

		public Journey Journey
		{
			get
			{
				if (this.RouteStartingFrom != null)
					return this.RouteStartingFrom.Journey;
				else if (this.RouteFinishingAt != null)
					return this.RouteFinishingAt.Journey;
				return null;
			}
		}

		public override string ToString()
		{
			return string.Empty;
		}
	}
}
