using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Contains flight model data on a per-route, per-position basis.
	/// </summary>
	public class FlightModel
	{
		private FlightModelPositionEntry[] linearEntries;

		private RhumbLineLegFlightModel[] rhumbLineVerticalNavigation;

		private Dictionary<int, int> milesToIndices;
		private bool brokenData;

		private double totalDistance;

		private double totalFuel;

		private TimeSpan totalTime;

		internal FlightModel(FlightModelPositionEntry[] linearEntries, double totalDistance, RhumbLineLegFlightModel[] rhumbLineVerticalNavigation, bool brokenData)
		{
			this.linearEntries = linearEntries;
			this.rhumbLineVerticalNavigation = rhumbLineVerticalNavigation;
			this.totalDistance = totalDistance;
			this.brokenData = brokenData;
			this.totalTime = TimeSpan.Zero;
			this.totalFuel = 0;

			// Entry times exclude the extra time at start, so it is added once per leg; fuel comes
			// only from the leg models because their fuel already covers both.
			foreach (FlightModelPositionEntry entry in linearEntries)
				this.totalTime += entry.Time;
			foreach(RhumbLineLegFlightModel vnav in rhumbLineVerticalNavigation)
			{
				this.totalTime += vnav.ExtraTimeAtStart;
				totalFuel += vnav.FuelBurn;
			}

			// Maps each whole nautical mile from 0 to the truncated total distance to the last
			// entry at or before it, so a lookup starts its scan near the answer. With entries at
			// 0, 0.6, 1.2 and 2.0, mile 1 maps to index 1.
			milesToIndices = new Dictionary<int, int>((int)totalDistance);

			int index = 0;
			for (int distance = 0; distance <= totalDistance; distance ++)
			{
				while(index < linearEntries.Length - 1 && linearEntries [index + 1].DistanceAlongRoute <= distance)
					index ++;
				
				// This only fails when there are no entries, since the index never passes Length -
				// 1.
				if(index < linearEntries.Length)
					milesToIndices [distance] = index;
				else
					throw new NotSupportedException();
			}
		}

		public bool DataBroken
		{
			get { return brokenData; }
		}

		public double TotalFuel
		{
			get { return totalFuel; }
		}

		public double TotalDistance
		{
			get { return totalDistance; }
		}

		public TimeSpan TotalTime
		{
			get { return totalTime; }
		}

		public FlightModelPositionEntry[] LinearEntries
		{
			get { return linearEntries; }
		}

		public RhumbLineLegFlightModel[] RhumbLineVerticalNavigation
		{
			get { return rhumbLineVerticalNavigation; }
		}

		/// <summary>
		/// Linear interpolation of altitude between the two entries around the distance; 0 when no
		/// pair is found.
		/// </summary>
		public double GetAltitudeFromDistance(double distance)
		{
			try
			{
				int index1, index2;
				double fraction;
				if (GetSnapshotCore(distance, out index1, out index2, out fraction))
				{
					return linearEntries[index1].Altitude + (linearEntries[index2].Altitude - linearEntries[index1].Altitude) * fraction;
				}
			}
			catch(Exception e)
			{
				// Any failure, such as a distance past the last mapped mile, is rethrown with the
				// distance and entry count attached.
				throw new Exception(distance + "/" + milesToIndices + "/" + linearEntries.Length, e);
			}
			return 0;
		}

		private bool GetSnapshotCore(double distance, out int index1, out int index2, out double fraction)
		{
			// The cast truncates, so every distance below 1 nm, and every negative distance,
			// returns the first entry.
			if((int)distance <= 0)
			{
				index1 = 0;
				index2 = 0;
				fraction = 0;
				return true;
			}

			int startIndex = milesToIndices[(int)distance];

			for(int i = startIndex; i < linearEntries.Length; i ++)
			{
				if(linearEntries[i].DistanceAlongRoute <= distance)
				{
					if(i == linearEntries.Length - 1 || linearEntries [i + 1].DistanceAlongRoute >= distance)
					{
						// At or past the last entry the result is the last entry itself, with
						// fraction 1; this needs at least two entries.
						if(i == linearEntries.Length - 1)
						{ // last entry
							fraction = 1.0;
							index1 = i - 1;
							index2 = i;
							return true;
						}
						else
						{
							index1 = i;
							index2 = i+1;

							double distanceBetween = linearEntries [index2].DistanceAlongRoute - linearEntries [index1].DistanceAlongRoute;
							// Fraction of the way from index1 to index2, in 0..1 for a distance
							// between them.
							fraction = (distance - linearEntries [index1].DistanceAlongRoute) / distanceBetween;
							return true;
						}
					}
				}
			}
			index1 = 0;
			index2 = 0;
			fraction = double.NaN;
			return false;
		}
	}

	/// <summary>
	/// Base class of per-leg flight model results.
	/// </summary>
	public abstract class LegModelBase
	{
		public abstract double TrueTrack { get; }
		public abstract double MagneticTrack { get; }
		public abstract double TrueHeading { get; }
		public abstract double MagneticHeading { get; }
		public abstract double GroundSpeed { get; }
		public abstract TimeSpan Time { get; }
		public abstract double TrueAirspeed { get; }
		public abstract double FuelBurn { get; }
		public abstract Velocity Wind { get; }

		protected LegModelBase()
		{
		}
	}

	/// <summary>
	/// Contains the result of solving the vertical navigation problem for a
	/// RhumbLine.
	/// </summary>
	public class RhumbLineLegFlightModel : LegModelBase
	{
		private FlightModelPositionEntry[] entries;

		private double totalDistance;

		private double totalFuel;

		private TimeSpan totalTime;

		private TimeSpan extraTimeAtStart;

		private double averageTrueAirspeed;

		private double trueHeading;

		private double groundSpeed;

		private double trueTrack;

		private double magneticTrack;

		private double magneticHeading;

		private Velocity midpointWind;

		/// <summary>
		/// Initializes a new instance of the RhumbLineLegFlightModel class.
		/// </summary>
		public RhumbLineLegFlightModel(RhumbLineLeg leg, List<FlightModelPositionEntry> entries, IFlightModelDataSupply dataSupply)
		{
			this.entries = entries.ToArray();
			this.extraTimeAtStart = leg.ExtraTimeAtStart;
			this.totalDistance = leg.Distance;
			this.totalTime = TimeSpan.Zero;

			// The fuel starts with the extra time at start, burned at the cruise flow of the first
			// entry's altitude, or of the leg level when there are no entries.
			this.totalFuel = leg.EffectiveCruiseProfile.GetFuelBurn(entries.Count != 0 ? entries[0].Altitude : leg.EffectiveLevel.GetAltitude(0)) * leg.ExtraTimeAtStart.TotalHours;

			foreach (FlightModelPositionEntry entry in entries)
			{
				this.totalTime += entry.Time;
				this.totalFuel += entry.Fuel;
			}

			// The wind of the middle entry stands for the whole leg; a leg with no entries gets
			// calm air.
			this.midpointWind = entries.Count != 0 ? entries [entries.Count / 2].Wind : Velocity.Empty;

			// now compute averages:
			averageTrueAirspeed = 0.0;

			// Time-weighted mean: 120 kt for 600 s and 150 kt for 1200 s give 140 kt. With no
			// flying time this divides zero by zero.
			foreach(FlightModelPositionEntry entry in entries)
				averageTrueAirspeed += entry.TrueAirspeed * entry.Time.TotalSeconds;
			
			averageTrueAirspeed /= totalTime.TotalSeconds; 

			trueTrack = leg.Track;
			Velocity hng = Velocity.FindHeadingAndGroundspeed(midpointWind, leg.Track, averageTrueAirspeed);
			trueHeading = hng == Velocity.Invalid ? double.NaN : hng.Direction;
			
			// Ground speed is the leg distance over the summed entry times, so it reflects climbs
			// and descents and not just the midpoint wind.
			groundSpeed = totalDistance / totalTime.TotalHours;

			EarthPosition position = leg.CourseType == CourseType.GreatCircle ? leg.Start.Position : leg.GetPositionAtFraction(0.5);
			MagneticDeclinationWarning warning;
			// The declination is taken at the current time, not at the time of flight.
			float declination = (float)dataSupply.CalculateMagneticDeclination(DateTime.Now, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, leg.EffectiveLevel.GetAltitude(0), out warning);

			this.magneticTrack = leg.Track - declination;
			this.magneticHeading = trueHeading - declination;
		}

		public FlightModelPositionEntry[] Entries
		{
			get { return entries; }
		}

		public double TotalDistance
		{
			get { return totalDistance; }
		}

		public override Velocity Wind
		{
			get { return midpointWind; }
		}

		/// <summary>
		/// The fuel burn, including the extra time at start.
		/// </summary>
		public override double FuelBurn
		{
			get { return totalFuel; }
		}

		/// <summary>
		/// The true track (degrees) of this leg.
		/// </summary>
		public override double TrueTrack
		{
			get { return trueTrack; }
		}

		public TimeSpan ExtraTimeAtStart
		{
			get { return extraTimeAtStart; }
		}

		/// <summary>
		/// The total time spent flying along this leg. Does not include extra time at start.
		/// </summary>
		public override TimeSpan Time
		{
			get { return totalTime; }
		}

		/// <summary>
		/// The total time spent flying along this leg. Does not include extra time at start.
		/// </summary>
		public TimeSpan TotalTime
		{
			get { return totalTime; }
		}

		/// <summary>
		/// The average ground speed.
		/// </summary>
		public override double GroundSpeed
		{
			get { return groundSpeed; }
		}

		/// <summary>
		/// The average true airspeed.
		/// </summary>
		public override double TrueAirspeed
		{
			get { return averageTrueAirspeed; }
		}

		/// <summary>
		/// The true heading (degrees) that has to be maintained for the aircraft to fly along a leg.
		/// Uses the midpoint wind for calculation.
		/// </summary>
		public override double TrueHeading
		{
			get { return trueHeading; }
		}

		/// <summary>
		/// The magnetic heading (degrees) that has to be maintained for the aircraft to fly along a leg.
		/// Uses the midpoint wind for calculation and the standard magnetic variation for the midpoint position.
		/// </summary>
		public override double MagneticHeading
		{
			get { return magneticHeading; }
		}

		/// <summary>
		/// The magnetic track for a leg.
		/// </summary>
		public override double MagneticTrack
		{
			get { return magneticTrack; }
		}
	}

	/// <summary>
	/// An entry at a certain position, either resulting from en-route data
	/// (like distances) or climb/cruise/descent statistics.
	/// </summary>
	public class FlightModelPositionEntry
	{
		private RhumbLineLeg leg;

		private double distanceAlongRoute;

		private double distanceAlongLeg;

		/// <summary>
		/// NaN until a phase of the simulation sets it.
		/// </summary>
		private float altitude = float.NaN;

		private TimeSpan time = TimeSpan.Zero;

		private double trueAirspeed;

		private double fuel;

		private VerticalNavigationLabel label;

		private Velocity wind;

		private float changeAltitude = float.NaN;

		private AltitudeChangeDirection altitudeChangeType;

		/// <summary>
		/// Initializes a new instance of the FlightModelPositionEntry class.
		/// </summary>
		internal FlightModelPositionEntry(RhumbLineLeg leg, double distanceAlongRoute, double distanceAlongLeg)
		{
			this.leg = leg;
			this.distanceAlongRoute = distanceAlongRoute;
			this.distanceAlongLeg = distanceAlongLeg;
		}

		/// <summary>
		/// Creates an intermediate entry which resides in-between to others, at a certain distance.
		/// This method handles transitions between different legs.
		/// </summary>
		internal static FlightModelPositionEntry CreateIntermediate(FlightModelPositionEntry entry1, FlightModelPositionEntry entry2, double distanceAlongRoute)
		{
			RhumbLineLeg leg = entry1.Leg;
			// The new point keeps the leg of entry1 unless it falls past that leg's end. With a 10
			// nm leg, entry1 at 9.5 nm along it and the point 0.7 nm further, it moves to entry2's
			// leg at 0.2 nm.
			double newDistanceAlongLeg = distanceAlongRoute - entry1.DistanceAlongRoute + entry1.DistanceAlongLeg;

			if (newDistanceAlongLeg > leg.Distance)
			{
				leg = entry2.Leg;
				newDistanceAlongLeg -= entry1.Leg.Distance;
			}

			return new FlightModelPositionEntry (leg, distanceAlongRoute, newDistanceAlongLeg);
		}

		public float ChangeAltitude
		{
			get { return changeAltitude; }
			internal set { changeAltitude = value; }
		}

		internal AltitudeChangeDirection AltitudeChangeType
		{
			get { return altitudeChangeType; }
			set { altitudeChangeType = value; }
		}


		public Velocity Wind
		{
			get { return wind; }
			internal set { wind = value; }
		}

		/// <summary>
		/// Fuel used since the last entry.
		/// </summary>
		public double Fuel
		{
			get { return fuel; }
			internal set { fuel = value; }
		}

		public double TrueAirspeed
		{
			get { return trueAirspeed; }
			internal set { trueAirspeed = value; }
		}

		public VerticalNavigationLabel Label
		{
			get { return label; }
			internal set { label = value; }
		}

		/// <summary>
		/// The parent leg (which is affected by wind, itself)
		/// </summary>
		public RhumbLineLeg Leg
		{
			get
			{
				return leg;
			}
		}

		/// <summary>
		/// The distance along the total trip.
		/// </summary>
		public double DistanceAlongRoute
		{
			get
			{
				return distanceAlongRoute;
			}
		}

		/// <summary>
		/// The distance along the parent leg.
		/// </summary>
		public double DistanceAlongLeg
		{
			get
			{
				return distanceAlongLeg;
			}
		}

		/// <summary>
		/// The computed altitude at this route distance.
		/// </summary>
		public float Altitude
		{
			get
			{
				return altitude;
			}
			set { altitude = value; }
		}

		public override string ToString()
		{
			return FormattingOptions.Default.FormatDistance(DistanceAlongRoute) + ", , " + FormattingOptions.Default.FormatVerticalDistance(Altitude) + ", " + FormattingOptions.Default.FormatTimeSpan(Time) + ", " + Fuel.ToString("f1") + ", " + Label.ToString();
		}

		/// <summary>
		/// Time from last entry.
		/// </summary>
		public TimeSpan Time
		{
			get { return time; }
			internal set { time = value; }
		}
	}

	/// <summary>
	/// A wind manager that caches wind information to speed up computation times.
	/// </summary>
	class CachedWindManager
	{
		/// <summary>
		/// Invalid marks an empty cache; it is also stored after a failed lookup, so the next call
		/// always goes back to the data supply.
		/// </summary>
		private Velocity lastRetrievedWind = Velocity.Invalid;

		private IFlightModelDataSupply dataSupply;
		private bool brokenData;

		private int lastPositionIndex;
		private double lastAltitude;

		/// <summary>
		/// Initializes a new instance of the CachedWindManager class.
		/// </summary>
		public CachedWindManager (IFlightModelDataSupply dataSupply)
		{
			this.dataSupply = dataSupply;
		}

		public bool BrokenData
		{
			get { return brokenData; }
		}

		/// <summary>
		/// Returns the effective wind at a position, altitude and leg.
		/// </summary>
		public Velocity GetEffectiveWind(RhumbLineLeg leg, DateTime time, EarthPosition position, double altitude, int positionIndex)
		{
			if(position == EarthPosition.Unknown)
				throw new InvalidOperationException();
			
			// Reuse the cached wind within 10 entries and 2000 ft of the last lookup to cut down
			// data supply calls.
			if(lastRetrievedWind != Velocity.Invalid && Math.Abs(positionIndex - lastPositionIndex) < 10 && Math.Abs(altitude - lastAltitude) <= 2000)
				return lastRetrievedWind;
			
			Velocity newRetrWind = dataSupply.GetWind(time, position, altitude, leg);
			// A missing wind close to the last good one, within 50 entries and under 3000 ft, is
			// replaced by that wind.
			if(newRetrWind == Velocity.Invalid && lastRetrievedWind != Velocity.Invalid && Math.Abs(positionIndex - lastPositionIndex) < 50 && Math.Abs(altitude - lastAltitude) < 3000)
			   return lastRetrievedWind;
			
			if(newRetrWind == Velocity.Invalid)
			{
				// try multiple altitudes many times to find a valid one:
				for (int i = 1000; i <= 3000; i += 1000)
				{
					newRetrWind = dataSupply.GetWind(time, position, altitude + i, leg);
					if (newRetrWind != Velocity.Invalid)
						return newRetrWind;
				}
			}
			
			lastPositionIndex = positionIndex;
			lastAltitude = altitude;
			lastRetrievedWind = newRetrWind;
			
			return MakeWindValid(lastRetrievedWind);
		}
		
		/// <summary>
		/// A wind still missing after all fallbacks becomes calm air and flags the whole model as
		/// built on broken data.
		/// </summary>
		private Velocity MakeWindValid(Velocity lastRetrievedWind)
		{
			if(lastRetrievedWind == Velocity.Invalid)
			{
				brokenData = true;
				return Velocity.Empty;
			}
			return lastRetrievedWind;
		}
	}
}
