using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Processes all the flight model legs, in a Journey, representing the outcome of
	/// a flight.
	/// </summary>
	public class FlightModelSimulation
	{
		private struct PointF
		{
			public static readonly PointF Empty;

			public float X;

			public float Y;

			public PointF(float x, float y)
			{
				X = x;
				Y = y;
			}
		}

		private Journey journey;

		private RhumbLineLeg[] legs;

		private IFlightModelDataSupply dataSupply;

		private FlightPerformanceClimbProfile climbProfile;

		private FlightPerformanceDescentProfile descentProfile;

		private DateTime takeoffTime;

		private CachedWindManager windManager;

		public FlightModelSimulation(Journey journey, IFlightModelDataSupply dataSupply, FlightPerformanceClimbProfile climbProfile, FlightPerformanceDescentProfile descentProfile, DateTime takeoffTime)
		{
			this.journey = journey;
			this.dataSupply = dataSupply;
			this.climbProfile = climbProfile;
			this.descentProfile = descentProfile;
			this.takeoffTime = takeoffTime;

			// The legs are copied so the simulation works on a fixed list; legs with an unknown
			// start or finish are rejected up front because every entry needs a position for its
			// wind.
			RhumbLineLeg[] journeyLegs = new RhumbLineLeg[journey.Legs.Count];
			journey.Legs.CopyTo(journeyLegs, 0);
			legs = journeyLegs;

			foreach (RhumbLineLeg leg in journeyLegs)
			{
				if (leg.Start.Position == EarthPosition.Unknown)
					throw new ArgumentException("legs");
				if (leg.Finish.Position == EarthPosition.Unknown)
					throw new ArgumentException("legs");
			}
		}

		private List<FlightModelPositionEntry> CreatePositionEntries(double distance)
		{
			float startAltitude = legs[0].EffectiveLevel.GetAltitude(0);

			List<FlightModelPositionEntry> positionEntries = new List<FlightModelPositionEntry>((int)Math.Ceiling(distance * 1d) + 10);
			double previousEndDistance = 0;
			for (int i = 0; i < legs.Length; i ++)
			{
				// create entries every 1nm
				int count = Math.Max(2, (int)Math.Ceiling(legs[i].Distance * 1d) + 1);
				for (int counter = 0; counter <= count; counter ++)
				{
					double fraction = (double)counter / (double)count;
					
					FlightModelPositionEntry entry = new FlightModelPositionEntry(legs[i], previousEndDistance + legs[i].Distance * fraction, legs[i].Distance * fraction); 

					// mark a change of level at the start of a leg
					if (counter == 0)
					{
						float legAltitude = legs[i].EffectiveLevel.GetAltitude(0);
						if (legAltitude != startAltitude)
						{
							entry.AltitudeChangeType = legs[i].AltitudeChangeDirection;
							entry.ChangeAltitude = legAltitude;
							startAltitude = legAltitude;
						}
					}

					positionEntries.Add(entry);
				}
				previousEndDistance += legs[i].Distance;
			}

			return positionEntries;
		}

		/// <summary>
		/// Runs the model. First creates position entries.
		/// 
		/// Next the en-route phase is computed, assuming cruise flight at the effective leg altitude,
		/// with climbs and descents where the effective altitude of a leg changes.
		/// In this en-route phase the time and fuel of each entry are computed.
		/// 
		/// Next a backward descent to the destination altitude is done using the FlightPerformanceDescentProfile.
		/// Afterwards a climb from the departure altitude is done until it meets the computed profile.
		/// </summary>
		public FlightModel RunFlightModel()
		{
			#region 1
			// 1. Calculate total distance and check if there is a route

			double totalDistance = 0.0;
			for(int i = 0; i < legs.Length; i ++)
			{
				totalDistance += legs[i].Distance;
			}

			// Under 1 nm there is nothing to model, and null means no result, as it does for every
			// failed phase below.
			if(totalDistance < 1.0)
				return null;
			#endregion

			#region 2
			// 2. Calculate the desired start/landing altitudes, independent of route:

			double requestedStartAltitude = this.dataSupply.GetAltitude(legs[0].Start.Position);
			double requestedFinishAltitude = this.dataSupply.GetAltitude(legs[legs.Length - 1].Finish.Position);

			#endregion

			#region 3
			// 3. Create position entries
			List<FlightModelPositionEntry> entries = CreatePositionEntries(totalDistance);

			// Later phases read entries[i - 1] around the finish and need more than two entries.
			if(entries.Count <= 2)
				return null;

			this.windManager = new CachedWindManager(this.dataSupply);
			#endregion

			#region 4
			// 4. Now process each entry in flight:
			DateTime roughTime; // the computed flight time at cruise altitude

			// Every phase returns true on failure. The en-route phase runs first because the
			// descent needs its altitudes and the rough time for its winds.
			if (ProcessEnroutePhase(entries, out roughTime))
				return null;

			// 5. Apply backward flight logic:
			int finishIndex = entries.Count - 1;
			// The descent overwrites the tail before the climb runs, so on a short route the climb
			// meets the descent instead of the cruise.
			if (ProcessBackwardAltitudeChange(entries, ref finishIndex, (float)requestedFinishAltitude, roughTime)) // descent
				return null;

			if (ProcessStartClimb(entries, requestedStartAltitude)) // and climb
				return null;

			#endregion

			#region 6
			LabelEntries(entries);
			#endregion

			#region 7
			FlightModelPositionEntry[] linearEntries = entries.ToArray();
			RhumbLineLegFlightModel[] rhumbLineNavigation = new RhumbLineLegFlightModel[legs.Length];
			for(int i = 0; i < legs.Length; i ++)
			{
				// find the corresponding entries:

				List<FlightModelPositionEntry> entriesPerLeg = new List<FlightModelPositionEntry>(linearEntries.Length);
				for(int j = 0; j < linearEntries.Length; j ++)
				{
					// Entries are matched by reference, so an inserted entry belongs to whichever
					// leg CreateIntermediate gave it.
					if(object.ReferenceEquals(linearEntries[j].Leg, legs[i]))
						entriesPerLeg.Add(linearEntries[j]);
				}
				rhumbLineNavigation[i] = new RhumbLineLegFlightModel(legs[i], entriesPerLeg, dataSupply);
			}
			#endregion

			return new FlightModel(linearEntries, totalDistance, rhumbLineNavigation, windManager.BrokenData);
		}

		/// <summary>
		/// Walks the altitudes as a small state machine starting in climb and puts each label on
		/// the last entry before the trend changes.
		/// </summary>
		private void LabelEntries(List<FlightModelPositionEntry> entries)
		{
			FlightPhase phase = FlightPhase.Climb;
			float previousAltitude = entries[0].Altitude;
			for (int i = 1; i < entries.Count; i++)
			{
				// in case of a change of course, we might have more than one entry per route dist. Exclude those.
				if (entries[i].DistanceAlongRoute - entries[i - 1].DistanceAlongRoute > 0)
				{
					switch (phase)
					{
						case FlightPhase.Climb:

							if (entries[i].Altitude <= previousAltitude)
							{
								// top of climb
								entries[i - 1].Label = VerticalNavigationLabel.TopOfClimb;
								phase = entries[i].Altitude == previousAltitude ? FlightPhase.Cruise : FlightPhase.Descent;
							}
							break;
						case FlightPhase.Cruise:
							if (entries[i].Altitude != previousAltitude)
							{
								entries[i - 1].Label = entries[i].Altitude > previousAltitude ? VerticalNavigationLabel.IncreaseAltitude : VerticalNavigationLabel.DecreaseAltitude;
								phase = entries[i].Altitude > previousAltitude ? FlightPhase.Climb : FlightPhase.Descent;
							}
							break;
						case FlightPhase.Descent:
							if (entries[i].Altitude >= previousAltitude)
							{
								// bottom of descent
								entries[i - 1].Label = VerticalNavigationLabel.BottomOfDescent;
								phase = entries[i].Altitude == previousAltitude ? FlightPhase.Cruise : FlightPhase.Climb;
							}
							break;
					}
					previousAltitude = entries[i].Altitude;
				}
			}
		}

		/// <summary>
		/// Computes the initial climb from the departure altitude until it meets the en-route profile.
		/// </summary>
		private bool ProcessStartClimb(List<FlightModelPositionEntry> entries, double startAltitude)
		{
			double effectiveAltitude = startAltitude; // negotiated start altitude
			double previousAltitude = effectiveAltitude; // for the previous leg
			double previousClimbFPM = 0;
			double previousClimbFuel = 0;

			for (int i = 0; i < entries.Count; i++)
			{
				FlightModelPositionEntry entry = entries[i];
				double distance = i > 0 ? entries[i].DistanceAlongRoute - entries[i - 1].DistanceAlongRoute : 0;

				// Winds are looked up at the takeoff time at the climb altitude, not at the
				// profile altitude.
				entry.Wind = windManager.GetEffectiveWind(entry.Leg, takeoffTime, GetEntryPosition(entry), effectiveAltitude, i);

				if(i > 0) // nothing to do for the first entry
				{
					FlightModelPositionEntry previousEntry = entries[i - 1];

					Velocity hng = Velocity.FindHeadingAndGroundspeed(entry.Wind, entry.Leg.Track, previousEntry.TrueAirspeed);
					
					// we won't get reasonable results in this case:
					if (hng == Velocity.Invalid || hng.Speed < 5)
						return true;
					
					TimeSpan requiredTime = TimeSpan.FromHours(distance / hng.Speed);
					// Each step climbs at the rate and fuel flow of the altitude reached at the
					// previous entry.
					double endingClimbAltitude = effectiveAltitude + previousClimbFPM * requiredTime.TotalMinutes;

					if(endingClimbAltitude > entry.Altitude)
					{
						// compute the interpolated distance: if the line from [i-1, previousAltitude] to [i, endingclimbaltitude] intersects with the line from [i-1, previousAltitude] to [i, entry.Altitude]:
						PointF intersectPoint;
						// Meets the profile segment between the two entries with the climb
						// segment; previousAltitude holds the profile altitude the previous entry
						// had before the climb overwrote it.
						if(!DoLinesIntersect(new PointF((float)previousEntry.DistanceAlongRoute, (float)previousAltitude),
							new PointF((float)entry.DistanceAlongRoute, entry.Altitude),
							new PointF((float)previousEntry.DistanceAlongRoute, previousEntry.Altitude),
							new PointF((float)entry.DistanceAlongRoute, (float)endingClimbAltitude),
							out intersectPoint))
							return true;

						double fraction = (intersectPoint.X - previousEntry.DistanceAlongRoute) / (entry.DistanceAlongRoute - previousEntry.DistanceAlongRoute);
						fraction = Math.Max(fraction, 0);
						fraction = Math.Min(fraction, 1);

						// ok, split the entry to use a climb/descent profile for hte count we have left:
						FlightModelPositionEntry intermediateEntry = FlightModelPositionEntry.CreateIntermediate(previousEntry, entry, intersectPoint.X);
						
						intermediateEntry.Wind = entry.Wind;
						intermediateEntry.Time = TimeSpan.FromHours(requiredTime.TotalHours * fraction);
						intermediateEntry.Fuel = previousClimbFuel * intermediateEntry.Time.TotalHours;
						intermediateEntry.Altitude = intersectPoint.Y;
						intermediateEntry.TrueAirspeed = climbProfile.GetTrueAirspeed((intermediateEntry.Altitude + entries [i - 1].Altitude) / 2);

						entries.Insert(i, intermediateEntry);
						
						// update the 2nd entry to fit the remaining time:
						entry.Time = TimeSpan.FromHours(entry.Time.TotalHours * (1d - fraction));
						entry.Fuel = entry.Fuel * (1d - fraction);
						
						return false;
					}
					else
					{
						// just update this for the full range
						entry.Time = requiredTime;
						entry.Fuel = previousClimbFuel * entry.Time.TotalHours;
						
						effectiveAltitude = endingClimbAltitude;
					}
				}

				// Save the profile altitude before overwriting it with the climb altitude.
				previousAltitude = entry.Altitude;
				entry.Altitude = (float)effectiveAltitude;
				entry.TrueAirspeed = climbProfile.GetTrueAirspeed(i > 0 ? ((effectiveAltitude + entries[i - 1].Altitude) / 2) : effectiveAltitude);

				// update values based on this:
				previousClimbFPM = climbProfile.GetClimbFpm(effectiveAltitude);
				previousClimbFuel = climbProfile.GetClimbFuel(effectiveAltitude);
			}
			return true;
		}

		/// <summary>
		/// This method implements the initial phase of the flight. It asserts that the aircraft resides at a certain
		/// altitude (and for routes with multiple altitudes, may perform a climb or descent).
		/// 
		/// This method may fail in case of missing or broken wind data.
		/// </summary>
		private bool ProcessEnroutePhase(List<FlightModelPositionEntry> entries, out DateTime roughTime)
		{
			double currentAltitude = legs[0].EffectiveLevel.GetAltitude(0); // negotiated cruise altitude
			double targetAltitude = currentAltitude; // the current climb/descent target altitude
			double previousClimbFPM = 0;
			double previousClimbFuel = 0;
			double previousTAS = 0;

			roughTime = takeoffTime;

			for (int i = 0; i < entries.Count; i++)
			{
				FlightModelPositionEntry entry = entries[i];

				if (entries[i].AltitudeChangeType == AltitudeChangeDirection.Backward)
				{
					// A backward change reshapes the entries before this one so the new level is
					// reached here. The index is passed by ref so it still points at the same
					// entry after an insertion.
					if (ProcessBackwardAltitudeChange(entries, ref i, entries[i].ChangeAltitude, roughTime))
						return true;

					currentAltitude = entries[i].ChangeAltitude;
					targetAltitude = currentAltitude;
				}
				else
				{
					double distance = i > 0 ? entries[i].DistanceAlongRoute - entries [i - 1].DistanceAlongRoute : 0;

					entry.Wind = windManager.GetEffectiveWind(entry.Leg, roughTime, GetEntryPosition(entry), currentAltitude, i);
					
					// get an updated time estimate:
					if (i > 0)
					{
						FlightModelPositionEntry previousEntry = entries[i-1];
						// The ground speed uses the airspeed of the phase chosen at the previous
						// entry, since that phase is flown over this step.
						Velocity hng = Velocity.FindHeadingAndGroundspeed(entry.Wind, entry.Leg.Track, previousTAS);
						
						// we won't get reasonable results in this case:
						if (hng == Velocity.Invalid || hng.Speed < 5) //Some calculations around here result in an infinitely long flight time estimate
							return true;
						
						entry.Time = TimeSpan.FromHours(distance / hng.Speed);
						roughTime += entry.Time;

						if (previousClimbFPM != 0)
						{
							double endingClimbAltitude = currentAltitude + previousClimbFPM * entry.Time.TotalMinutes;

							if ((previousClimbFPM > 0 && endingClimbAltitude > targetAltitude) || (previousClimbFPM < 0 && endingClimbAltitude < targetAltitude))
							{
								// We need to insert a new intermediate step:
								double fraction = (targetAltitude - currentAltitude) / (endingClimbAltitude - currentAltitude);
								fraction = Math.Max(fraction, 0);
								fraction = Math.Min(fraction, 1);

								// ok, split the entry to use a climb/descent profile for hte count we have left:
								FlightModelPositionEntry intermediateEntry = FlightModelPositionEntry.CreateIntermediate(entries[i-1], entry, entry.DistanceAlongRoute - distance * (1d - fraction));
								
								intermediateEntry.Wind = entry.Wind;
								intermediateEntry.TrueAirspeed = entry.TrueAirspeed;
								intermediateEntry.Time = TimeSpan.FromHours(distance * fraction / hng.Speed);
								intermediateEntry.Fuel = previousClimbFuel * intermediateEntry.Time.TotalHours;
								
								entries.Insert(i, intermediateEntry);
								// Only the time up to the inserted point stays counted; the
								// original entry comes up again as the next entry and is timed
								// from there.
								roughTime -= entry.Time - intermediateEntry.Time; // the rest is added with the next entry
								
								entry = intermediateEntry;
								
								currentAltitude = targetAltitude;
							}
							else
							{
								// just update this for the full range
								entry.Fuel = previousClimbFuel * entry.Time.TotalHours;
								
								currentAltitude = endingClimbAltitude;
							}
						}

						if (previousClimbFPM == 0)
							entry.Fuel = previousClimbFuel * entry.Time.TotalHours;
					}
				}

				entry.Altitude = (float)currentAltitude;

				// A forward change starts climbing or descending at this entry towards the leg
				// level.
				if (entry.AltitudeChangeType == AltitudeChangeDirection.Forward)
					targetAltitude = entry.ChangeAltitude;

				// The profile for the next step is picked by comparing the current altitude with
				// the target: climb, descent or level cruise.
				if (currentAltitude < targetAltitude)
				{
					previousClimbFPM = climbProfile.GetClimbFpm(currentAltitude);
					previousClimbFuel = climbProfile.GetClimbFuel(currentAltitude);
					previousTAS = Altimetry.CalibratedAirspeedToTrueAirspeed(climbProfile.IndicatedAirspeed, currentAltitude);
				}
				else if(currentAltitude > targetAltitude)
				{
					previousClimbFPM = descentProfile.GetDescentFpm(currentAltitude);
					previousClimbFuel = descentProfile.GetDescentFuel(currentAltitude);
					previousTAS = Altimetry.CalibratedAirspeedToTrueAirspeed(descentProfile.IndicatedAirspeed, currentAltitude);
				}
				else
				{
					previousClimbFPM = 0;
					previousClimbFuel = entry.Leg.EffectiveCruiseProfile.GetFuelBurn(currentAltitude);
					previousTAS = entry.Leg.EffectiveCruiseProfile.GetTrueAirspeed(currentAltitude);
				}
				entry.TrueAirspeed = previousTAS;
			}
			return false;
		}

		/// <summary>
		/// Handles an altitude change that is computed backwards from a given entry, such as a descent to a lower leg altitude or to the destination.
		/// </summary>
		/// <param name="finishIndex">In: index of the entry at which the target altitude is reached - Out: incremented when an intermediate entry is inserted.</param>
		private bool ProcessBackwardAltitudeChange(List<FlightModelPositionEntry> entries, ref int finishIndex, float targetAltitude, DateTime time)
		{
			double currentAltitude = targetAltitude;
			double previousAltitude = targetAltitude;

			// A previous entry below the target means the change is a climb, otherwise a descent.
			bool forward = entries[finishIndex - 1].Altitude < targetAltitude;

			entries[finishIndex].Altitude = targetAltitude;

			// Now go backwards from the finish index
			for (int i = finishIndex - 1; i >= 0; i--)
			{
				FlightModelPositionEntry entry = entries[i];
				FlightModelPositionEntry nextEntry = entries[i + 1];

				double fpm, flow, tas;
				
				if (forward)
				{
					fpm = climbProfile.GetClimbFpm(currentAltitude);
					flow = climbProfile.GetClimbFuel(currentAltitude);
					tas = climbProfile.GetTrueAirspeed(currentAltitude);
				}
				else
				{
					fpm = descentProfile.GetDescentFpm(currentAltitude);
					flow = descentProfile.GetDescentFuel(currentAltitude);
					tas = descentProfile.GetTrueAirspeed(currentAltitude);
				}

				double distance = nextEntry.DistanceAlongRoute - entry.DistanceAlongRoute;

				entry.Wind = windManager.GetEffectiveWind(entry.Leg, time, GetEntryPosition(entry), currentAltitude, i);

				Velocity hng = Velocity.FindHeadingAndGroundspeed(entry.Wind, entry.Leg.Track, tas);
				
				// we won't get reasonable results in this case:
				if (hng == Velocity.Invalid || hng.Speed < 5)
					return true;
				
				// The time and fuel of a step belong to the later entry, since each entry holds
				// the time since the one before.
				TimeSpan requiredTime = TimeSpan.FromHours(distance / hng.Speed);
				// Steps back one entry, giving the altitude one step earlier in the direction set
				// by the sign of fpm.
				double startingClimbAltitude = currentAltitude - fpm * requiredTime.TotalMinutes;
				
				// if the line from [i, start] to [i+1, startingclimb] intersects with the line from [i, start] to [i-1, prevtitude]: a new point
				// otherwise just update this: then partly remove time/fuel.
				if((fpm > 0 && startingClimbAltitude < entry.Altitude) || (fpm < 0 && startingClimbAltitude > entry.Altitude))
				{
					PointF intersectPoint;
					if(!DoLinesIntersect(new PointF((float)nextEntry.DistanceAlongRoute, (float)previousAltitude),
					                     new PointF((float)entry.DistanceAlongRoute, entry.Altitude),
					                     new PointF((float)nextEntry.DistanceAlongRoute, nextEntry.Altitude),
					                     new PointF((float)entry.DistanceAlongRoute, (float)startingClimbAltitude),
					                     out intersectPoint))
						return true;

					
					double fraction = (intersectPoint.X - entries[i].DistanceAlongRoute) / (entries[i + 1].DistanceAlongRoute - entries[i].DistanceAlongRoute);
					fraction = Math.Max(fraction, 0);
					fraction = Math.Min(fraction, 1);

					// ok, split the entry to use a climb/descent profile for hte count we have left:
					FlightModelPositionEntry intermediateEntry = FlightModelPositionEntry.CreateIntermediate(entry, nextEntry, intersectPoint.X);

					intermediateEntry.Wind = entry.Wind;
					intermediateEntry.Time = TimeSpan.FromHours(nextEntry.Time.TotalHours * fraction);
					intermediateEntry.Fuel = nextEntry.Fuel * fraction;
					intermediateEntry.TrueAirspeed = tas;
					intermediateEntry.Altitude = intersectPoint.Y;

					entries.Insert(i + 1, intermediateEntry);

					// update the next one to fit the remaining time:
					nextEntry.Time = TimeSpan.FromHours(requiredTime.TotalHours * (1d - fraction));
					nextEntry.Fuel = flow * nextEntry.Time.TotalHours;
					// The caller's index moves with the insertion so it still points at the entry
					// where the target is reached.
					finishIndex ++;
					return false;
				}
				else
				{
					nextEntry.Time = requiredTime;
					nextEntry.Fuel = flow * nextEntry.Time.TotalHours;
				}

				entry.TrueAirspeed = tas;

				currentAltitude = startingClimbAltitude;
				previousAltitude = entry.Altitude;
				entry.Altitude = (float)currentAltitude;
			}
			
			return false;
		}

		private static bool DoLinesIntersect(PointF line1start, PointF line1finish,
		                             PointF line2start, PointF line2finish, out PointF intersection)
		{
			intersection = PointF.Empty;
			float line1xStart = line1start.X;
			float line1xFinish = line1finish.X;
			float line2xStart = line2start.X;
			float line2xFinish = line2finish.X;
			float line1yStart = line1start.Y;
			float line1yFinish = line1finish.Y;
			float line2yStart = line2start.Y;
			float line2yFinish = line2finish.Y;
			
			float denominator = ((line2yFinish - line2yStart) * (line1xFinish - line1xStart)) - ((line2xFinish - line2xStart) * (line1yFinish - line1yStart));
			// Parallel segments have no single crossing.
			if (denominator == 0)
				return false;

			float ua = ((line1xFinish - line1xStart) * (line1yStart - line2yStart) - (line1yFinish - line1yStart) * (line1xStart - line2xStart)) / denominator;
			// Both parameters must lie in 0..1, so crossings outside either segment count as none.
			if (ua < 0 || ua > 1)
				return false;
			
			float ub = ((line2xFinish - line2xStart) * (line1yStart - line2yStart) - (line2yFinish - line2yStart) * (line1xStart - line2xStart)) / denominator;
			if(ub < 0 || ub > 1)
				return false;
			
			float xintercept = line1xStart + ub * (line1xFinish - line1xStart);
			float yintercept = line1yStart + ub * (line1yFinish - line1yStart); 
			
			intersection = new PointF(xintercept, yintercept);
			return true;
		}

		private static EarthPosition GetEntryPosition(FlightModelPositionEntry entry)
		{
			EarthPosition ret;
			// A zero-length leg would divide by zero, so its entries use the leg start.
			if (entry.Leg.Distance == 0)
				ret = entry.Leg.Start.Position;
			else
				ret = entry.Leg.GetPositionAtFraction(entry.DistanceAlongLeg / entry.Leg.Distance);
			
			if(ret == EarthPosition.Unknown)
				throw new Exception("GetEntryPostion returning Unknown, leg " + entry.Leg.Start.Position + " to " + entry.Leg.Finish.Position + " dist " + entry.Leg.Distance);
			return ret;
		}
	}
}
