/*
 * Represents one leg of a journey, from a Start turning point to a Finish turning point. Its
 * track, distance and intermediate positions use either rhumb-line or great-circle math, depending
 * on the journey's course type. The leg writes itself into both turning points as their starting
 * or finishing leg and subscribes to their PositionChanged. Moving either end therefore recomputes
 * the cached distance, clears the MSA and tells the journey its geography changed. Other edits are
 * reported to the journey in two groups: endpoints, level and altitude-change direction count as
 * geography, while wind, cruise profile and extra time count as conditions. A level of zero means
 * the leg inherits the journey level, and SetNewLevel keeps that convention.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	public class RhumbLineLeg
	{
		private Journey journey;
		private Turningpoint start, finish;
		/// <summary>
		/// A cached value that only CalculateDistance writes. It stays zero until both ends have
		/// been set.
		/// </summary>
		private double distance;

		private Velocity overrideWind = Velocity.Invalid;
		/// <summary>
		/// NaN marks an MSA that has not been set. Every endpoint change resets it to NaN.
		/// </summary>
		private double msa = double.NaN;
		private TimeSpan extraTimeAtStart = TimeSpan.Zero;
		private VerticalPosition level;
		private CruiseProfile cruiseProfile;
		private AltitudeChangeDirection altitudeChangeDirection = AltitudeChangeDirection.Backward;

		/// <summary>
		/// Start is left null here and is assigned only through SetStart. Track, CreateCourse and
		/// the position methods need both ends before they can be used.
		/// </summary>
		public RhumbLineLeg(Turningpoint finish, VerticalPosition level)
		{
			this.Finish = finish;
			this.Level = level;
		}

		/// <summary>
		/// Copies the level, the cruise profile and the override wind from the existing leg. Extra
		/// time and altitude-change direction keep their defaults.
		/// </summary>
		public RhumbLineLeg(Turningpoint finish, RhumbLineLeg existingLeg)
		{
			this.Finish = finish;
			this.Level = existingLeg.Level;
			this.CruiseProfile = existingLeg.CruiseProfile;
			this.OverrideWind = existingLeg.OverrideWind;
		}

		public RhumbLineLeg(Turningpoint finish)
			: this(finish, VerticalPosition.SeaLevel)
		{
		}

		public CourseType CourseType
		{
			get
			{
				if (this.Journey != null)
					return this.Journey.CourseType;
				else
					return Journey.DefaultCourseType;
			}
		}

		public bool IsAlternate
		{
			// True only when the owning journey's Alternate refers to this very leg.
			get { return this.Journey != null && this.Journey.Alternate == this; }
		}

		public AltitudeChangeDirection AltitudeChangeDirection
		{
			get { return altitudeChangeDirection; }
			set
			{
				// Calculated cannot be stored, so the stored direction is only ever Forward or
				// Backward.
				if (value == AltitudeChangeDirection.Calculated)
					throw new ArgumentOutOfRangeException("value");

				if (value != altitudeChangeDirection)
				{
					altitudeChangeDirection = value;
					GeographyChanged();
				}
			}
		}

		public double Track
		{
			get
			{
				if (this.CourseType == CourseType.RhumbLine)
					return RhumbLine.CalculateHeading(this.Start.Position, this.Finish.Position);
				else
					return GreatCircle.CalculateHeading(this.Start.Position, this.Finish.Position);
			}
		}

		public EarthPosition[] GetPositions(double pointsPerMile)
		{
			// The point count is the distance times the density, truncated, with a minimum of 2 so
			// both ends are always present. For example, distance 10.4 at 0.5 points per mile
			// gives 5 points, at fractions 0, 0.25, 0.5, 0.75 and 1.
			int count = Math.Max((int)(this.Distance * pointsPerMile), 2);
			EarthPosition[] positions = new EarthPosition[count];

			for (int i = 0; i < count; i++)
			{
				double fraction = (double)i / (double)(count - 1);
				positions[i] = GetPositionAtFraction(fraction);
			}

			return positions;
		}

		public EarthPosition GetPositionAtFraction(double fraction)
		{
			if (this.CourseType == CourseType.RhumbLine)
				return RhumbLine.InterpolateCourse(this.Start.Position, this.Finish.Position, fraction);
			else
				return GreatCircle.InterpolateCourse(this.Start.Position, this.Finish.Position, fraction);
		}

		public CruiseProfile EffectiveCruiseProfile
		{
			get
			{
				// A leg's own profile takes precedence. When it is null, the journey's profile is
				// used. Without a journey, the leg's own value is returned even if it is null.
				if (this.Journey != null && this.cruiseProfile == null)
					return this.Journey.CruiseProfile;
				else
					return this.cruiseProfile;
			}
		}

		public VerticalPosition EffectiveLevel
		{
			get
			{
				// If we have 0 for the altitude in the level, use the journey level
				if (this.Level.Value == 0)
				{
					if (this.Journey != null)
						return this.Journey.Level;
					else
						return VerticalPosition.SeaLevel;
				}
				else
					return this.Level;
			}
		}

		public Velocity OverrideWind
		{
			get { return overrideWind; }
			set
			{
				if (value != overrideWind)
				{
					overrideWind = value;
					ConditionsChanged();
				}
			}
		}

		public TimeSpan ExtraTimeAtStart
		{
			get { return extraTimeAtStart; }
			set
			{
				if (value != extraTimeAtStart)
				{
					extraTimeAtStart = value;
					ConditionsChanged();
				}
			}
		}

		/// <summary>
		/// Only recomputes the distance; no journey event is raised.
		/// </summary>
		internal void NotifyDataSupplyChanged()
		{
			CalculateDistance();
		}

		private void CalculateDistance()
		{
			if (this.CourseType == CourseType.RhumbLine)
				distance = RhumbLine.CalculateDistance(this.Start.Position, this.Finish.Position);
			else
				distance = GreatCircle.CalculateDistance(this.Start.Position, this.Finish.Position);
		}

		internal void SetJourney(Journey journey)
		{
			this.journey = journey;
		}

		private void EndPointsChanged(bool raiseGeographyChanged)
		{
			// Distance is recomputed only once both ends exist. The MSA is still reset to NaN even
			// when it is not recomputed.
			if (this.Start != null && this.Finish != null)
				CalculateDistance();

			Msa = double.NaN;

			if (raiseGeographyChanged)
				GeographyChanged();
		}

		private void GeographyChanged()
		{
			if (Journey != null)
				Journey.OnGeographyChanged();
		}

		private void ConditionsChanged()
		{
			if (Journey != null)
				Journey.OnConditionsChanged();
		}

		public double Distance
		{
			get { return distance; }
		}

		private void OnFinishPositionChanged(object sender, EventArgs e)
		{
			EndPointsChanged(true);
		}

		private void OnStartPositionChanged(object sender, EventArgs e)
		{
			EndPointsChanged(true);
		}

		public Journey Journey
		{
			get { return journey; }
		}

		public Turningpoint Start
		{
			get { return start; }
		}

		/// <summary>
		/// SetStart passes false to EndPointsChanged, so assigning a start raises no geography
		/// event. A later move of the start does raise one, through OnStartPositionChanged.
		/// </summary>
		internal void SetStart(Turningpoint value)
		{
			if (value != start)
			{
				if (start != null)
				{
					// The old start's back-link is cleared only if it still points at this leg, so
					// a link already taken over by another leg is left alone.
					if (start.RouteStartingFrom == this)
						start.SetRouteStartingFrom(null);
					start.PositionChanged -= OnStartPositionChanged;
				}

				start = value;

				if (start != null)
				{
					start.SetRouteStartingFrom(this);
					start.PositionChanged += OnStartPositionChanged;
				}

				EndPointsChanged(false);
			}
		}

		public Turningpoint Finish
		{
			get { return finish; }
			set
			{
				if (value != finish)
				{
					// A turning point can finish only one leg. Assigning one that already finishes
					// another leg throws before any state is changed.
					if (value != null && value.RouteFinishingAt != null)
						throw new InvalidOperationException();

					if (finish != null)
					{
						finish.SetRouteFinishingAt(null);
						finish.PositionChanged -= OnFinishPositionChanged;
					}

					finish = value;

					if (finish != null)
					{
						finish.SetRouteFinishingAt(this);
						finish.PositionChanged += OnFinishPositionChanged;
					}

					EndPointsChanged(true);
				}
			}
		}

		public CruiseProfile CruiseProfile
		{
			get { return this.cruiseProfile; }
			set
			{
				if (value != this.cruiseProfile)
				{
					this.cruiseProfile = value;
					ConditionsChanged();
				}
			}
		}

		public VerticalPosition Level
		{
			get { return level; }
			set
			{
				// Unlike the other setters, this one raises a geography event even when the level
				// is unchanged.
				if (value.Type == VerticalPositionType.Invalid)
					throw new ArgumentException("value");

				level = value;
				GeographyChanged();
			}
		}

		public double Msa
		{
			get { return msa; }
			set { msa = value; }
		}

		public override string ToString()
		{
			return "Distance: " + FormattingOptions.Default.FormatDistance(Distance) + ", " +
				"Track: " + FormattingOptions.Default.FormatAngle(Track);
		}

		public string ToString(EntityInformationFormattingType formatting, object serviceProvider)
		{
			DataManager dataManager = serviceProvider as DataManager;
			if (dataManager != null)
			{
				string startname = dataManager.WaypointManager.GetPositionName(Start);
				string finishname = dataManager.WaypointManager.GetPositionName(Finish);
				string text = "Route Leg from " + startname + " to " + finishname;

				List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
				properties.Add(new KeyValuePair<string, string>("Planned Level", EffectiveLevel.ToString()));
				properties.Add(new KeyValuePair<string, string>("Distance", FormattingOptions.Default.FormatDistance(this.Distance)));

				string track = FormattingOptions.Default.FormatAngle(Track) + "T";
				if (dataManager.MagneticDeclination != null)
				{
					// Declination is evaluated at the leg's midpoint, for the current date and the
					// effective level's altitude. The magnetic track is true minus declination, so
					// a true track of 90 with a declination of 3 shows 87M.
					EarthPosition pos = GetPositionAtFraction(0.5);
					MagneticDeclinationWarning warning;
					float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)pos.LatitudeInDegrees, (float)pos.LongitudeInDegrees, EffectiveLevel.GetAltitude(0), out warning);
					track += ", " + FormattingOptions.Default.FormatAngle(Track - declination) + "M";
			   }
				properties.Add(new KeyValuePair<string, string>("Track", track));

				return Entity.GetDescription(text, properties, formatting);
			}
			else
				return ToString();
		}

		/// <summary>
		/// SeaLevel stored on a leg means the leg uses the journey level. A level equal to the
		/// journey's is therefore stored as SeaLevel. A journey's only leg moves the new level onto
		/// the journey itself. With no journey, the level is simply stored.
		/// </summary>
		public void SetNewLevel(VerticalPosition level)
		{
			if(this.journey != null && level == this.journey.Level)
			{
				this.Level = VerticalPosition.SeaLevel;
				return;
			}

			if (this.journey != null && this.journey.Legs.Count == 1 && this.journey.Legs[0] == this)
			{
				this.Level = VerticalPosition.SeaLevel;
				this.journey.Level = level;
				return;
			}

			if (this.journey == null)
			{
				Level = level;
				this.AltitudeChangeDirection = AltitudeChangeDirection.Backward;
				return;
			}
			
			// The edits below can touch several legs and the journey, so they are grouped in one
			// bulk change on the journey.
			this.journey.BeginBulkChanges();
			{
				// change level of actual leg
				Level = level;
				// This leg is marked Backward and the following leg Forward, so the two legs on
				// either side of the level change carry opposite directions.
				this.AltitudeChangeDirection = AltitudeChangeDirection.Backward;

				// Change altitude change direction of next leg, if there is a next leg
				int index = this.journey.Legs.IndexOf(this);
				if (index < this.journey.Legs.Count - 1)
					this.journey.Legs[index + 1].AltitudeChangeDirection = AltitudeChangeDirection.Forward;

				// Find the highest level of the legs
				bool containsSeaLevel = false;
				RhumbLineLeg highestLeg = null;
				foreach(RhumbLineLeg leg in this.journey.Legs)
				{
					if (leg.Level == VerticalPosition.SeaLevel)
					{
						containsSeaLevel = true;
						continue;
					}

					if (highestLeg != null)
					{
						// On equal altitudes the first leg found is kept, so an earlier leg wins
						// ties.
						if (leg.Level.GetAltitude(0) <= highestLeg.Level.GetAltitude(0))
							continue;
					}

					highestLeg = leg;
				}

				// When no leg inherits any more, the highest level becomes the journey level and
				// every leg at that level is reset to SeaLevel. For example, legs at 3000 and 5000
				// under a 4000 journey level give a journey level of 5000, and the 5000 leg
				// becomes SeaLevel.
				if (!containsSeaLevel)
				{
					// If no leg uses the journey level, make the highest level the journey level.
					this.journey.Level = highestLeg.Level;
					foreach (RhumbLineLeg leg in this.journey.Legs)
						if (leg.Level == this.journey.Level)
							leg.Level = VerticalPosition.SeaLevel;
				}
			}
			this.journey.EndBulkChanges();
		}

		/// <summary>
		/// Returns a new course object built from the current end positions, of the type chosen by
		/// CourseType.
		/// </summary>
		public CourseBase CreateCourse()
		{
			if (this.CourseType == CourseType.RhumbLine)
				return new RhumbLine(this.Start.Position, this.Finish.Position);
			else
				return new GreatCircle(this.Start.Position, this.Finish.Position);
		}
	}
}
