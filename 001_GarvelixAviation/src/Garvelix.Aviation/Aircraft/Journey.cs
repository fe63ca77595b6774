/*
 * Represents one stretch of a trip: a start turningpoint, an ordered list of legs, an optional
 * alternate leg, and the settings that govern them (level, cruise profile, flight rules, takeoff
 * time, weight and balance). Changes to these mostly flow through OnConditionsChanged or
 * OnGeographyChanged into OnRouteChanged. That marks the flight model stale and raises
 * RouteChanged, unless a BeginBulkChanges/EndBulkChanges bracket is open. Time, fuel and per-leg
 * figures call EnsureModels, which reruns the simulation only when stale and refills a per-leg
 * cache. Deleting or joining at a journey boundary goes through the trip's JoinJourneys inside a
 * trip-level bulk change, and Serialize writes the whole journey to XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;

namespace Garvelix.Aviation;

public class Journey
{
	public event EventHandler<RouteChangeEventArgs> RouteChanged;

	private CourseType courseType = DefaultCourseType;

	private Trip trip;

	private LegCollection legs;

	private double totalDistance;

	private Turningpoint start;

	private RhumbLineLeg alternate;

	private WeightBalanceFuel weightBalanceFuel;

	/// <summary>
	/// DateTime.MinValue means no takeoff time is set: Serialize then omits the Time attribute, and
	/// EnsureModels simulates with the current UTC time instead.
	/// </summary>
	private DateTime takeoffTime = DateTime.MinValue;

	private WeakAirfieldCollection referencedAirfields;

	/// <summary>
	/// Per-leg FlightData for every leg in AllLegs, the alternate included, rebuilt from scratch on
	/// each model rebuild.
	/// </summary>
	private Dictionary<RhumbLineLeg, FlightData> simpleDataCache;

	private FlightModel model;

	/// <summary>
	/// Cleared by every OnRouteChanged call, even inside a bulk change, so the next figure request
	/// reruns the simulation.
	/// </summary>
	private bool modelValid;

	private CruiseProfile cruiseProfile;

	private VerticalPosition level;

	private JourneyFlightRules flightRules;

	/// <summary>
	/// Nesting depth of BeginBulkChanges calls; while above zero, RouteChanged is held back until
	/// the outermost EndBulkChanges.
	/// </summary>
	private int bulkChangeCount;

	/// <summary>
	/// Set when any Geography change arrives during a bulk change, so the single closing event
	/// reports Geography rather than Conditions.
	/// </summary>
	private bool bulkChangeGeographyChanged;

	public static CourseType DefaultCourseType => CourseType.GreatCircle;

	internal Journey(Trip trip)
	{
		this.trip = trip;
		legs = new LegCollection(this);
		simpleDataCache = new Dictionary<RhumbLineLeg, FlightData>();
		start = Turningpoint.CreateStartingTurningpoint(this);
		start.PositionChanged += OnStartPositionChanged;
		cruiseProfile = trip.Aircraft.GetDefaultCruiseProfile();
		level = trip.Aircraft.DefaultLevel;
		weightBalanceFuel = new WeightBalanceFuel(this);
	}

	/// <summary>
	/// Returns the value of the first FuelLoadingPoint in the aircraft's loading points, or 1.0 if
	/// it has none; Serialize writes it with six decimals, e.g. "1.000000".
	/// </summary>
	private static double GetLegacyPlannedFuel(Journey journey)
	{
		foreach (LoadingPointBase loadingPoint in journey.Trip.Aircraft.LoadingPoints)
		{
			if (loadingPoint is FuelLoadingPoint)
			{
				return journey.WeightBalanceFuel.GetLoadingPointValue(loadingPoint);
			}
		}
		return 1.0;
	}

	/// <summary>
	/// Writes one element holding the journey attributes, one child per leg (named "Alternate" for
	/// the alternate), a WeightBalance block for real aircraft and the referenced airfields; cruise
	/// profiles and weights are skipped for placeholder aircraft.
	/// </summary>
	public static void Serialize(Journey journey, XmlWriter writer, string elementName)
	{
		writer.WriteStartElement(elementName);
		writer.WriteAttributeString("CourseType", journey.CourseType.ToString());
		writer.WriteAttributeString("Start", journey.Start.Position.ToPlainString());
		writer.WriteAttributeString("Level", journey.Level.ToPlainString());
		if (!journey.Trip.Aircraft.IsPlaceholder)
		{
			writer.WriteAttributeString("CruiseProfile", journey.CruiseProfile.Text);
		}
		if (journey.TakeoffTime != DateTime.MinValue)
		{
			// Stored as a UTC file time number in invariant culture.
			writer.WriteAttributeString("Time", journey.TakeoffTime.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
		}
		writer.WriteAttributeString("Rules", journey.FlightRules.ToString());
		writer.WriteAttributeString("PlannedFuel", GetLegacyPlannedFuel(journey).ToString("f6", CultureInfo.InvariantCulture));
		// AllLegs is empty when there are no main legs, so an alternate on its own is not written.
		foreach (RhumbLineLeg leg in journey.AllLegs)
		{
			writer.WriteStartElement((leg == journey.Alternate) ? "Alternate" : "RhumbLineRoute");
			writer.WriteAttributeString("To", leg.Finish.Position.ToPlainString());
			if (leg.Finish.UserName != null && leg.Finish.UserName.Length > 0)
			{
				writer.WriteAttributeString("UserName", leg.Finish.UserName);
			}
			writer.WriteAttributeString("Level", leg.Level.ToPlainString());
			// Any direction other than Forward is written as "B".
			writer.WriteAttributeString("LevelChange", (leg.AltitudeChangeDirection == AltitudeChangeDirection.Forward) ? "F" : "B");
			if (!journey.Trip.Aircraft.IsPlaceholder && leg.CruiseProfile != null)
			{
				writer.WriteAttributeString("CruiseProfile", leg.CruiseProfile.Text);
			}
			writer.WriteEndElement();
		}
		if (!journey.Trip.Aircraft.IsPlaceholder)
		{
			writer.WriteStartElement("WeightBalance");
			foreach (LoadingPointBase loadingPoint in journey.Trip.Aircraft.LoadingPoints)
			{
				writer.WriteStartElement("LoadingPoint");
				writer.WriteAttributeString("Name", loadingPoint.Name);
				writer.WriteAttributeString("Weight", SerializationUtilities.ConvertToString(journey.WeightBalanceFuel.GetLoadingPointValue(loadingPoint)));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		writer.WriteStartElement("ReferencedAirfields");
		foreach (WeakAirfieldReference airfieldReference in journey.ReferencedAirfields.AirfieldReferences)
		{
			writer.WriteStartElement("Airfield");
			if (airfieldReference.Icao != null)
			{
				writer.WriteAttributeString("ICAO", airfieldReference.Icao.Identifier);
			}
			writer.WriteAttributeString("Position", airfieldReference.Position.ToPlainString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
		writer.WriteEndElement();
	}

	/// <summary>
	/// Null when there is no trip, when this journey is not in the trip's list, or when it is the
	/// first journey.
	/// </summary>
	public Journey PreviousJourney
	{
		get
		{
			if (Trip == null)
			{
				return null;
			}
			int index = Trip.Journeys.IndexOf(this);
			if (index == -1 || index == 0)
			{
				return null;
			}
			return Trip.Journeys[index - 1];
		}
	}

	public Journey NextJourney
	{
		get
		{
			if (Trip == null)
			{
				return null;
			}
			int index = Trip.Journeys.IndexOf(this);
			if (index == -1 || index == Trip.Journeys.Count - 1)
			{
				return null;
			}
			return Trip.Journeys[index + 1];
		}
	}

	public WeakAirfieldCollection ReferencedAirfields
	{
		get
		{
			// Created on first access and subscribed once, so resolved-airfield changes surface as
			// a Conditions route change.
			if (referencedAirfields == null)
			{
				referencedAirfields = new WeakAirfieldCollection();
				referencedAirfields.ResolvedAirfieldsChanged += OnReferencedAirfieldsChanged;
			}
			return referencedAirfields;
		}
	}

	private void OnReferencedAirfieldsChanged(object sender, EventArgs e)
	{
		OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Conditions));
	}

	public WeightBalanceFuel WeightBalanceFuel => weightBalanceFuel;

	public Trip Trip
	{
		get
		{
			return trip;
		}
		internal set
		{
			trip = value;
		}
	}

	private IFlightModelDataSupply DataSupply => trip.DataSupply;

	/// <summary>
	/// Every leg, the alternate included, is told first; a route change is raised only when there
	/// are main legs.
	/// </summary>
	internal void NotifyDataSupplyChanged()
	{
		foreach (RhumbLineLeg leg in AllLegs)
		{
			leg.NotifyDataSupplyChanged();
		}
		if (Legs.Count != 0)
		{
			OnGeographyChanged();
		}
	}

	private void InvalidateModel()
	{
		modelValid = false;
	}

	/// <summary>
	/// Throws without a trip or data supply. When stale, it simulates from the takeoff time (or
	/// now), then recomputes the simple-data cache. modelValid is set only after both steps
	/// succeed, so an exception leaves the model stale.
	/// </summary>
	private void EnsureModels()
	{
		if (trip == null)
		{
			throw new InvalidOperationException("No Trip!");
		}
		if (DataSupply == null)
		{
			throw new InvalidOperationException("No DataSupply");
		}
		if (!modelValid)
		{
			DateTime date = TakeoffTime;
			if (date == DateTime.MinValue)
			{
				date = DateTime.UtcNow;
			}
			FlightModelSimulation simulation = new FlightModelSimulation(this, DataSupply, trip.Aircraft.ClimbProfile, trip.Aircraft.DescentProfile, date);
			model = simulation.RunFlightModel();
			simpleDataCache.Clear();
			foreach (RhumbLineLeg item in AllLegs)
			{
				simpleDataCache[item] = FlightData.Calculate(item, DataSupply, CruiseProfile, date);
			}
			modelValid = true;
		}
	}

	public TimeSpan TotalTime
	{
		get
		{
			EnsureModels();
			// When the simulation gives no model, falls back to each main leg's extra start time
			// plus its simple time; the alternate is never counted here.
			if (Model != null)
			{
				return Model.TotalTime;
			}
			TimeSpan total = TimeSpan.Zero;
			foreach (RhumbLineLeg leg in Legs)
			{
				total += leg.ExtraTimeAtStart + GetRouteSimpleData(leg).Time;
			}
			return total;
		}
	}

	public TimeSpan TotalTimeWithAlternate
	{
		get
		{
			TimeSpan total = TotalTime;
			if (Alternate != null)
			{
				total += GetRouteSimpleData(Alternate).Time;
			}
			return total;
		}
	}

	public double TotalFuel
	{
		get
		{
			EnsureModels();
			if (Model != null)
			{
				return Model.TotalFuel;
			}
			// Fallback sums simple fuel burn over main legs only, without the alternate.
			double total = 0.0;
			foreach (RhumbLineLeg leg in Legs)
			{
				total += GetRouteSimpleData(leg).FuelBurn;
			}
			return total;
		}
	}

	public FlightModel Model
	{
		get
		{
			EnsureModels();
			return model;
		}
	}

	public void ClearGeography()
	{
		// The bracket makes listeners see one RouteChanged at the end instead of one per step.
		BeginBulkChanges();
		Legs.Clear();
		Start.Position = EarthPosition.Unknown;
		Alternate = null;
		EndBulkChanges();
	}

	public void Clear()
	{
		// ClearGeography's own bracket nests inside this one, so its EndBulkChanges only
		// decrements the count and one event fires in total.
		BeginBulkChanges();
		ClearGeography();
		TakeoffTime = DateTime.MinValue;
		Level = Trip.Aircraft.DefaultLevel;
		WeightBalanceFuel.Reset();
		EndBulkChanges();
	}

	public CruiseProfile CruiseProfile
	{
		get
		{
			return cruiseProfile;
		}
		set
		{
			// Rejects null and profiles the aircraft does not have; assigning the current profile
			// raises nothing.
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (!trip.Aircraft.HasCruiseProfile(value))
			{
				throw new ArgumentOutOfRangeException("value");
			}
			if (value != cruiseProfile)
			{
				cruiseProfile = value;
				OnConditionsChanged();
			}
		}
	}

	public IEnumerable<RhumbLineLeg> AllLegs
	{
		get
		{
			// Yields the main legs, then the alternate; nothing at all when there are no main
			// legs.
			if (Legs.Count <= 0)
			{
				yield break;
			}
			foreach (RhumbLineLeg leg in Legs)
			{
				yield return leg;
			}
			if (Alternate != null)
			{
				yield return Alternate;
			}
		}
	}

	private void OnStartPositionChanged(object sender, EventArgs e)
	{
		OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
	}

	public RhumbLineLeg Alternate
	{
		get
		{
			return alternate;
		}
		set
		{
			if (value != alternate)
			{
				// The old alternate is detached from this journey and its start, and the new one
				// is attached; ChainLegsTogether then starts it at the last finish.
				if (alternate != null)
				{
					alternate.SetJourney(null);
					alternate.SetStart(null);
				}
				alternate = value;
				if (alternate != null)
				{
					alternate.SetJourney(this);
				}
				ChainLegsTogether();
				OnGeographyChanged();
			}
		}
	}

	public bool HasAlternate => Legs.Count > 0 && Alternate != null;

	[Obsolete("Use the TotalTimeWithAlternate property instead.", true)]
	public TimeSpan GetTotalTimeWithAlternate()
	{
		TimeSpan total = TotalTime;
		if (Alternate != null)
		{
			total += GetRouteSimpleData(Alternate).Time;
		}
		return total;
	}

	/// <summary>
	/// Adds each leg's extra start time and model time until reaching the leg holding the distance,
	/// then a proportional share of that leg. Example: legs of 100 and 50 miles taking 60 and 30
	/// minutes, with miles = 120: the second leg is hit 20 miles in, giving 60 + 30 × 20/50 = 72
	/// minutes plus both extra times. Past the end, the result is zero.
	/// </summary>
	public TimeSpan GetTimeFromDistance(double miles)
	{
		TimeSpan total = TimeSpan.Zero;
		double distanceAlongLeg;
		RhumbLineLeg legFromDistance = GetLegFromDistance(miles, out distanceAlongLeg);
		if (legFromDistance != null)
		{
			foreach (RhumbLineLeg leg in AllLegs)
			{
				total += leg.ExtraTimeAtStart;
				if (leg == legFromDistance)
				{
					if (legFromDistance.Distance > 0.0)
					{
						TimeSpan partialTime = TimeSpan.FromSeconds(GetLegModel(legFromDistance).Time.TotalSeconds * distanceAlongLeg / legFromDistance.Distance);
						total += partialTime;
					}
					break;
				}
				total += GetLegModel(leg).Time;
			}
		}
		return total;
	}

	/// <summary>
	/// The boundary is inclusive: miles equal to the first leg's length returns that leg with
	/// distanceAlongLeg equal to its full length. Beyond the total including the alternate, it
	/// returns null with NaN.
	/// </summary>
	public RhumbLineLeg GetLegFromDistance(double miles, out double distanceAlongLeg)
	{
		double covered = 0.0;
		foreach (RhumbLineLeg leg in AllLegs)
		{
			if (miles <= covered + leg.Distance)
			{
				distanceAlongLeg = miles - covered;
				return leg;
			}
			covered += leg.Distance;
		}
		distanceAlongLeg = double.NaN;
		return null;
	}

	public EarthPosition GetPosition(double miles)
	{
		double distanceAlongLeg;
		RhumbLineLeg legFromDistance = GetLegFromDistance(miles, out distanceAlongLeg);
		if (legFromDistance != null)
		{
			// The fraction is the offset over leg length, e.g. 20 of 50 miles gives 0.4.
			return legFromDistance.GetPositionAtFraction(distanceAlongLeg / legFromDistance.Distance);
		}
		return EarthPosition.Unknown;
	}

	/// <summary>
	/// Order is Start, each main leg's finish, then the alternate's finish; DeleteTurningpoint
	/// indexes into this order.
	/// </summary>
	public IEnumerable<Turningpoint> AllTurningpoints
	{
		get
		{
			if (Legs.Count <= 0)
			{
				yield break;
			}
			yield return Start;
			foreach (RhumbLineLeg leg in Legs)
			{
				yield return leg.Finish;
			}
			if (HasAlternate)
			{
				yield return Alternate.Finish;
			}
		}
	}

	public ICollection<Turningpoint> GetWaypoints()
	{
		List<Turningpoint> list = new List<Turningpoint>();
		// Unlike AllTurningpoints, Start is left out when its position is unknown.
		if (Start.Position != EarthPosition.Unknown && Legs.Count > 0)
		{
			list.Add(Start);
		}
		foreach (RhumbLineLeg leg in Legs)
		{
			list.Add(leg.Finish);
		}
		if (HasAlternate)
		{
			list.Add(Alternate.Finish);
		}
		return list;
	}

	public LegModelBase GetLegModel(RhumbLineLeg leg)
	{
		// The alternate is not in Legs, so it has no model entry and always falls back to simple
		// data.
		RhumbLineLegFlightModel modelData = GetRouteModelData(leg);
		if (modelData != null)
		{
			return modelData;
		}
		return GetRouteSimpleData(leg);
	}

	public RhumbLineLegFlightModel GetRouteModelData(RhumbLineLeg leg)
	{
		int index = Legs.IndexOf(leg);
		if (index != -1 && Model != null)
		{
			// Reads the model entry at the leg's position in Legs.
			return Model.RhumbLineVerticalNavigation[index];
		}
		return null;
	}

	public FlightData GetRouteSimpleData(RhumbLineLeg leg)
	{
		EnsureModels();
		// A leg missing from the cache is computed afresh with the current UTC time rather than
		// the takeoff time, and is not stored.
		if (simpleDataCache.TryGetValue(leg, out var value))
		{
			return value;
		}
		return FlightData.Calculate(leg, DataSupply, CruiseProfile, DateTime.UtcNow);
	}

	public Turningpoint Start => start;

	public EarthPosition FinishPosition
	{
		get
		{
			if (Legs.Count == 0)
			{
				return EarthPosition.Unknown;
			}
			return Legs[Legs.Count - 1].Finish.Position;
		}
	}

	public void BeginBulkChanges()
	{
		bulkChangeCount++;
		// Only the outermost call resets the geography flag, so nested brackets accumulate into
		// one result.
		if (bulkChangeCount == 1)
		{
			bulkChangeGeographyChanged = false;
		}
	}

	public void EndBulkChanges()
	{
		// An unmatched call throws. Only the call that brings the count to zero, with a trip
		// attached, invalidates fuel and raises the single combined event.
		if (bulkChangeCount == 0)
		{
			throw new InvalidOperationException();
		}
		bulkChangeCount--;
		if (bulkChangeCount == 0 && Trip != null)
		{
			WeightBalanceFuel.InvalidateFuel();
			OnRouteChanged(new RouteChangeEventArgs(this, (!bulkChangeGeographyChanged) ? RouteChangeType.Conditions : RouteChangeType.Geography));
		}
	}

	internal void NotifyTripAircraftChanged(bool properties)
	{
		// Profiles the new aircraft lacks are replaced by one with the same text, or else by its
		// default; legs with no own profile are left alone.
		if (!trip.Aircraft.HasCruiseProfile(cruiseProfile))
		{
			CruiseProfile matchingProfile = trip.Aircraft.FindCruiseProfile(CruiseProfile.Text);
			cruiseProfile = matchingProfile ?? trip.Aircraft.GetDefaultCruiseProfile();
		}
		foreach (RhumbLineLeg leg in AllLegs)
		{
			if (leg.CruiseProfile != null && !trip.Aircraft.HasCruiseProfile(leg.CruiseProfile))
			{
				CruiseProfile legProfile = trip.Aircraft.FindCruiseProfile(leg.CruiseProfile.Text);
				leg.CruiseProfile = legProfile ?? trip.Aircraft.GetDefaultCruiseProfile();
			}
		}
		if (weightBalanceFuel != null)
		{
			weightBalanceFuel.NotifyTripAircraftChanged(properties);
		}
		// The level is reset to the aircraft default only for a non-property change when no leg
		// has its own level.
		if (!properties && !HasLegsWithExplicitLevel())
		{
			Level = trip.Aircraft.DefaultLevel;
		}
		OnConditionsChanged();
	}

	private bool HasLegsWithExplicitLevel()
	{
		foreach (RhumbLineLeg leg in Legs)
		{
			// Sea level on a leg counts as having no explicit level.
			if (leg.Level != VerticalPosition.SeaLevel)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The model is always invalidated. Outside a bulk change, fuel is invalidated and the event
	/// raised; inside one, only a Geography change is recorded.
	/// </summary>
	protected virtual void OnRouteChanged(RouteChangeEventArgs e)
	{
		InvalidateModel();
		if (bulkChangeCount == 0)
		{
			WeightBalanceFuel.InvalidateFuel();
			if (this.RouteChanged != null)
			{
				this.RouteChanged(this, e);
			}
		}
		else if (e.ChangeType == RouteChangeType.Geography)
		{
			bulkChangeGeographyChanged = true;
		}
	}

	internal void OnConditionsChanged()
	{
		OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Conditions));
	}

	internal void OnGeographyChanged()
	{
		// Distance is recomputed before the event, so handlers read an up-to-date TotalDistance.
		CalculateTotalDistance();
		OnRouteChanged(new RouteChangeEventArgs(this, RouteChangeType.Geography));
	}

	private void CalculateTotalDistance()
	{
		totalDistance = 0.0;
		// Main legs only; TotalDistanceWithAlternate adds the alternate.
		foreach (RhumbLineLeg leg in Legs)
		{
			totalDistance += leg.Distance;
		}
	}

	public JourneyFlightRules FlightRules
	{
		get
		{
			return flightRules;
		}
		set
		{
			if (value != flightRules)
			{
				flightRules = value;
				OnConditionsChanged();
			}
		}
	}

	public DateTime TakeoffTime
	{
		get
		{
			return takeoffTime;
		}
		set
		{
			if (value != takeoffTime)
			{
				takeoffTime = value;
				OnConditionsChanged();
			}
		}
	}

	public CourseType CourseType
	{
		get
		{
			return courseType;
		}
		set
		{
			if (value != courseType)
			{
				courseType = value;
				// Each leg, the alternate included, is notified before the Geography change is
				// raised.
				foreach (RhumbLineLeg leg in AllLegs)
				{
					leg.NotifyDataSupplyChanged();
				}
				OnGeographyChanged();
			}
		}
	}

	public void SetLevel(VerticalPosition level)
	{
		// When a single leg carries its own level, that leg is reset to sea level and the journey
		// level set in one bracket, producing one event.
		if (Legs.Count == 1 && Legs[0].Level != VerticalPosition.SeaLevel)
		{
			BeginBulkChanges();
			Legs[0].Level = VerticalPosition.SeaLevel;
			Level = level;
			EndBulkChanges();
		}
		else
		{
			Level = level;
		}
	}

	public VerticalPosition Level
	{
		get
		{
			return level;
		}
		set
		{
			// Heights, Invalid and Unlimited are rejected. A real change counts as geography, so
			// the distance is recomputed and a Geography event follows.
			if (value.Type == VerticalPositionType.Height)
			{
				throw new ArgumentException("Value cannot be a height.");
			}
			if (value == VerticalPosition.Invalid)
			{
				throw new ArgumentException("Value cannot be invalid.");
			}
			if (value == VerticalPosition.Unlimited)
			{
				throw new ArgumentException("Value cannot be unlimited.");
			}
			if (value != level)
			{
				level = value;
				OnGeographyChanged();
			}
		}
	}

	public double TotalDistance => totalDistance;

	public double TotalDistanceWithAlternate
	{
		get
		{
			if (HasAlternate)
			{
				return TotalDistance + Alternate.Distance;
			}
			return TotalDistance;
		}
	}

	public RhumbLineLeg LastLeg
	{
		get
		{
			if (Legs.Count == 0)
			{
				return null;
			}
			return Legs[Legs.Count - 1];
		}
	}

	public LegCollection Legs => legs;

	/// <summary>
	/// Snapshots positions, names, levels, profiles and directions, then rebuilds the legs
	/// backwards. For points P0..P3, Start becomes P3 and the new legs finish at P2, P1 and P0 with
	/// levels 2, 1 and 0. Each new leg except the first takes the opposite of the following old
	/// leg's direction.
	/// </summary>
	public void Reverse()
	{
		if (Legs.Count == 0)
		{
			return;
		}
		Turningpoint[] turningpoints = new Turningpoint[Legs.Count + 1];
		turningpoints[0] = Start;
		for (int i = 0; i < Legs.Count; i++)
		{
			turningpoints[i + 1] = Legs[i].Finish;
		}
		EarthPosition[] positions = new EarthPosition[turningpoints.Length];
		string[] userNames = new string[positions.Length];
		for (int j = 0; j < turningpoints.Length; j++)
		{
			positions[j] = turningpoints[j].Position;
			userNames[j] = turningpoints[j].UserName;
		}
		VerticalPosition[] levels = new VerticalPosition[Legs.Count];
		CruiseProfile[] cruiseProfiles = new CruiseProfile[Legs.Count];
		AltitudeChangeDirection[] directions = new AltitudeChangeDirection[Legs.Count];
		for (int k = 0; k < Legs.Count; k++)
		{
			levels[k] = Legs[k].Level;
			cruiseProfiles[k] = Legs[k].CruiseProfile;
			directions[k] = Legs[k].AltitudeChangeDirection;
		}
		BeginBulkChanges();
		RhumbLineLeg[] oldLegs = new RhumbLineLeg[Legs.Count];
		Legs.CopyTo(oldLegs, 0);
		Legs.Clear();
		// Old legs lose their finish turningpoints after removal, so none stays linked to a reused
		// point.
		foreach (RhumbLineLeg oldLeg in oldLegs)
		{
			oldLeg.Finish = null;
		}
		Level = level;
		Start.Position = positions[positions.Length - 1];
		for (int l = positions.Length - 2; l >= 0; l--)
		{
			RhumbLineLeg newLeg = new RhumbLineLeg(new Turningpoint(positions[l]), levels[l]);
			newLeg.Finish.UserName = userNames[l];
			if (l < directions.Length - 1)
			{
				newLeg.AltitudeChangeDirection = ((directions[l + 1] == AltitudeChangeDirection.Forward) ? AltitudeChangeDirection.Backward : AltitudeChangeDirection.Forward);
			}
			newLeg.CruiseProfile = cruiseProfiles[l];
			Legs.Add(newLeg);
		}
		EndBulkChanges();
	}

	/// <summary>
	/// The alternate is simply cleared. A first leg, when the previous journey has legs and this
	/// one has at least two, moves the previous journey's final point onto this leg's finish and
	/// joins the journeys. Otherwise a first leg moves Start forward. A last leg, when the next
	/// journey has two or more legs, moves that journey's start back before joining.
	/// </summary>
	public void DeleteLeg(RhumbLineLeg leg)
	{
		if (leg == null)
		{
			throw new ArgumentNullException("leg");
		}
		if (Alternate != null && leg == Alternate)
		{
			Alternate = null;
			return;
		}
		if (!Legs.Contains(leg))
		{
			throw new ArgumentOutOfRangeException("leg");
		}
		if (leg.Start == Start)
		{
			if (PreviousJourney != null && PreviousJourney.Legs.Count > 0 && Legs.Count >= 2)
			{
				Trip currentTrip = Trip;
				currentTrip.BeginBulkChanges();
				PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position = leg.Finish.Position;
				Legs.Remove(leg);
				Start.Position = PreviousJourney.Legs[PreviousJourney.Legs.Count - 1].Finish.Position;
				Trip.JoinJourneys(Start);
				currentTrip.EndBulkChanges();
				return;
			}
			BeginBulkChanges();
			Start.Position = leg.Finish.Position;
			Legs.Remove(leg);
			EndBulkChanges();
		}
		else if (leg == Legs[Legs.Count - 1] && NextJourney != null && NextJourney.Legs.Count >= 2)
		{
			Trip currentTrip = Trip;
			currentTrip.BeginBulkChanges();
			NextJourney.Start.Position = leg.Start.Position;
			Legs.Remove(leg);
			Trip.JoinJourneys(NextJourney.Start);
			currentTrip.EndBulkChanges();
		}
		else
		{
			Legs.Remove(leg);
		}
	}

	public void DeleteTurningpoint(Turningpoint turningpoint, bool resetStartPositionIfNecessary)
	{
		if (turningpoint == null)
		{
			throw new ArgumentNullException("waypoint");
		}
		if (Alternate != null && turningpoint == Alternate.Finish)
		{
			Alternate = null;
		}
		else if (turningpoint == Start && Legs.Count > 0 && PreviousJourney != null)
		{
			Trip currentTrip = Trip;
			currentTrip.BeginBulkChanges();
			int count = PreviousJourney.Legs.Count;
			Journey joined = currentTrip.JoinJourneys(turningpoint);
			// After joining, the boundary point sits at the index equal to the previous journey's
			// leg count; e.g. with 3 previous legs it is entry 3 of AllTurningpoints, and it is
			// deleted there.
			turningpoint = new List<Turningpoint>(joined.AllTurningpoints)[count];
			joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
			currentTrip.EndBulkChanges();
		}
		else if (Legs.Count > 0 && turningpoint == Legs[Legs.Count - 1].Finish && NextJourney != null)
		{
			Trip currentTrip = Trip;
			currentTrip.BeginBulkChanges();
			int count = Legs.Count;
			Journey joined = currentTrip.JoinJourneys(turningpoint);
			// This journey's leg count indexes its last finish in the joined journey's
			// turningpoints.
			turningpoint = new List<Turningpoint>(joined.AllTurningpoints)[count];
			joined.DeleteTurningpoint(turningpoint, resetStartPositionIfNecessary);
			currentTrip.EndBulkChanges();
		}
		else if (Legs.Count == 0 && turningpoint == Start)
		{
			Start.Position = EarthPosition.Unknown;
		}
		else
		{
			BeginBulkChanges();
			if (turningpoint == Start)
			{
				DeleteLeg(Legs[0]);
			}
			else
			{
				Legs.Remove(turningpoint.RouteFinishingAt);
			}
			// Removing a middle point can leave a leg that starts and ends at the same place, e.g.
			// A-B-A minus B; such legs are dropped.
			for (int i = Legs.Count - 1; i >= 0; i--)
			{
				if (Legs[i].Start.Position == Legs[i].Finish.Position)
				{
					Legs.RemoveAt(i);
				}
			}
			// Start, takeoff time and alternate are reset only when no legs remain and the caller
			// asked for it.
			if (Legs.Count == 0 & resetStartPositionIfNecessary)
			{
				Start.Position = EarthPosition.Unknown;
				TakeoffTime = DateTime.MinValue;
				Alternate = null;
			}
			EndBulkChanges();
		}
	}

	internal void ChainLegsTogether()
	{
		// The alternate's start is cleared before re-chaining. It is then attached to the last
		// main finish, or to Start when there are no legs.
		if (Alternate != null)
		{
			Alternate.SetStart(null);
		}
		Turningpoint turningpoint = Start;
		foreach (RhumbLineLeg leg in Legs)
		{
			leg.SetStart(turningpoint);
			turningpoint = leg.Finish;
		}
		if (Legs.Count == 0)
		{
			Start.SetRouteStartingFrom(null);
		}
		if (Alternate != null)
		{
			Alternate.SetStart(turningpoint);
		}
	}

	public string ToString(Aviation.Managers.WaypointManager waypointManager)
	{
		if (waypointManager == null)
		{
			throw new ArgumentNullException("waypointManager");
		}
		if (Legs.Count != 0)
		{
			return waypointManager.GetPositionName(Start.Position) + " - " + waypointManager.GetPositionName(FinishPosition);
		}
		return string.Empty;
	}

	public Turningpoint AddTurningpoint(EarthPosition position)
	{
		// The first position fills Start. A position equal to the current last point adds nothing
		// and returns null.
		if (Start.Position == EarthPosition.Unknown)
		{
			Start.Position = position;
			return Start;
		}
		if (Legs.Count == 0)
		{
			if (position != Start.Position)
			{
				Legs.Add(new RhumbLineLeg(new Turningpoint(position)));
				return Legs[0].Finish;
			}
		}
		else
		{
			RhumbLineLeg lastLeg = Legs[Legs.Count - 1];
			if (position != lastLeg.Finish.Position)
			{
				Legs.Add(new RhumbLineLeg(new Turningpoint(position), lastLeg));
				return Legs[Legs.Count - 1].Finish;
			}
		}
		return null;
	}

	/// <summary>
	/// The altitude is rounded up and the level only ever raised. Example: 4520.3 gives 4521 ft; a
	/// flight level below (4521 + 99) / 100 = 46 becomes FL46. Other level types are left
	/// unchanged.
	/// </summary>
	public void ApplyMinimumAltitude(double altitude)
	{
		int value = (int)Math.Ceiling(altitude);
		if (Level.Type == VerticalPositionType.Altitude)
		{
			if (Level.Value < value)
			{
				Level = VerticalPosition.Altitude(value);
			}
		}
		else if (Level.Type == VerticalPositionType.FlightLevel && Level.Value < (value + 99) / 100)
		{
			Level = VerticalPosition.FlightLevel((value + 99) / 100);
		}
	}

	/// <summary>
	/// Splitting is allowed only at an interior point that ends a main leg, never at Start or the
	/// final finish.
	/// </summary>
	public bool CanSplitAtTurningpoint(Turningpoint turningpoint)
	{
		if (turningpoint == Start)
		{
			return false;
		}
		if (Legs.Count > 0 && turningpoint == Legs[Legs.Count - 1].Finish)
		{
			return false;
		}
		if (Legs.FindLegFromFinishTurningpoint(turningpoint) == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Throws for a turningpoint not attached to a journey within a trip. Returns true at a start
	/// with a previous journey, or at a final finish with a next journey.
	/// </summary>
	public static bool CanJoinAtTurningpoint(Turningpoint turningpoint)
	{
		if (turningpoint == null)
		{
			throw new ArgumentNullException("turningpoint");
		}
		if (turningpoint.Journey == null || turningpoint.Journey.trip == null)
		{
			throw new InvalidOperationException();
		}
		bool joinsAtStart = turningpoint == turningpoint.Journey.Start && turningpoint.Journey.PreviousJourney != null;
		bool joinsAtFinish = turningpoint.Journey.legs.Count > 0 && turningpoint == turningpoint.Journey.legs[turningpoint.Journey.Legs.Count - 1].Finish && turningpoint.Journey.NextJourney != null;
		return joinsAtStart | joinsAtFinish;
	}
}
