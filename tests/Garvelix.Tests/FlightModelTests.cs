/*
 * Checks the route flight model built for a Journey from its Trip and a TestDataSupply. It covers
 * total time and fuel, the top-of-climb and top-of-descent points, and how wind changes leg
 * results once the trip is told the supply changed. It also covers the FlightData wind-triangle
 * fallback used for a very short leg. The last test checks that a FlightPlan's item 19 equipment
 * fields raise Changed and normalise their values. Positions are given longitude first, so the
 * first routes run east along the equator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
	public class FlightModelTests
	{
		static Journey CreateJourney(TestDataSupply supply, params EarthPosition[] positions)
		{
			// Each Trip starts with a selected journey. A fixed UTC takeoff time keeps the model
			// independent of the clock.
			Journey journey = new Trip(supply).SelectedJourney;
			journey.TakeoffTime = new DateTime(2024, 6, 1, 10, 0, 0, DateTimeKind.Utc);
			foreach (EarthPosition position in positions)
				journey.AddTurningpoint(position);
			return journey;
		}

		[Fact]
		public void FlightModelGivesTimeFuelAndVerticalProfile()
		{
			TestDataSupply supply = new TestDataSupply();
			Journey journey = CreateJourney(supply, new EarthPosition(0, 0), new EarthPosition(1, 0), new EarthPosition(2, 0));
			FlightModel calm = journey.Model;
			// The basic aircraft cruises at 108 kt calibrated at 3000 ft. Its true airspeed there
			// sets the cruise-only baseline.
			double cruiseTas = Altimetry.CalibratedAirspeedToTrueAirspeed(108, 3000);

			// climbing and descending take a little longer than cruising all the way, at 35 per hour
			double cruiseHours = journey.TotalDistance / cruiseTas;
			// The upper bound allows 0.05 h, three minutes, for the slower climb and descent.
			Assert.InRange(journey.TotalTime.TotalHours, cruiseHours, cruiseHours + 0.05);
			Assert.InRange(journey.TotalFuel, 35 * cruiseHours, 35 * cruiseHours + 2);
			Assert.False(calm.DataBroken);

			// climb at about 620 fpm and 80 kt to 3000 ft; descent at 1000 fpm and 98 kt from 3000 ft
			FlightModelPositionEntry topOfClimb = calm.LinearEntries.Single(e => e.Label == VerticalNavigationLabel.TopOfClimb);
			Assert.Equal(3000, topOfClimb.Altitude, 0);
			// At 80 kt and about 620 fpm, 3000 ft takes about 4.8 minutes, roughly 6.5 along the
			// route, inside the 6 to 7.5 range.
			Assert.InRange(topOfClimb.DistanceAlongRoute, 6, 7.5);
			FlightModelPositionEntry topOfDescent = calm.LinearEntries.Last(e => e.Label == VerticalNavigationLabel.DecreaseAltitude);
			Assert.Equal(3000, topOfDescent.Altitude, 0);
			// Descending 3000 ft at 1000 fpm takes 3 minutes, or 0.05 h at 98 kt, which is about
			// 4.9.
			Assert.InRange(journey.TotalDistance - topOfDescent.DistanceAlongRoute, 4.5, 5.5);
			Assert.Equal(0, calm.LinearEntries.Last().Altitude, 0);
			// A point 2.5 before the end is about halfway through the descent, so about 1500 ft.
			Assert.InRange(calm.GetAltitudeFromDistance(journey.TotalDistance - 2.5), 1300, 1700);

			// a 20 kt headwind: slower and thirstier, and the ground speed is 20 kt below the airspeed
			supply.Wind = new Velocity(90, 20);
			// NotifyDataSupplyChanged makes the trip pick up the new wind before the totals are
			// read again.
			journey.Trip.NotifyDataSupplyChanged();
			Assert.InRange(journey.TotalTime.TotalHours, journey.TotalDistance / (cruiseTas - 20), journey.TotalDistance / (cruiseTas - 20) + 0.06);
			Assert.True(journey.TotalFuel > 35 * journey.TotalDistance / (cruiseTas - 20));
			LegModelBase leg = journey.GetLegModel(journey.Legs[0]);
			// Wind from 090 meets the eastbound leg head-on, so there is no drift: heading stays
			// 090 and ground speed is airspeed less 20 kt.
			Assert.InRange(leg.GroundSpeed, leg.TrueAirspeed - 20.5, leg.TrueAirspeed - 19.5);
			Assert.Equal(90, leg.TrueHeading, 3);

			// a leg model without entries takes no time
			RhumbLineLegFlightModel empty = new RhumbLineLegFlightModel(journey.Legs[0], new List<FlightModelPositionEntry>(), supply);
			Assert.Equal(TimeSpan.Zero, empty.Time);
			Assert.Equal(0, empty.FuelBurn);

			// an entry placed past the end of the first leg lies that far along the second, a leg twice as long
			Journey turning = CreateJourney(supply, new EarthPosition(0, 0), new EarthPosition(1, 0), new EarthPosition(1, 2));
			RhumbLineLeg first = turning.Legs[0];
			FlightModelPositionEntry before = new FlightModelPositionEntry(first, first.Distance - 1, first.Distance - 1);
			FlightModelPositionEntry after = new FlightModelPositionEntry(turning.Legs[1], first.Distance + 1, 1);
			// Interpolating by route distance puts the new entry 0.5 past the turn. It takes the
			// leg of the entry after the turn.
			FlightModelPositionEntry between = FlightModelPositionEntry.CreateIntermediate(before, after, first.Distance + 0.5);
			Assert.Same(turning.Legs[1], between.Leg);
			Assert.Equal(0.5, between.DistanceAlongLeg, 6);
		}

		[Fact]
		public void ShortLegFallsBackOnTheWindTriangle()
		{
			TestDataSupply supply = new TestDataSupply { Wind = new Velocity(0, 20), Declination = -2 };
			Journey journey = CreateJourney(supply, new EarthPosition(0, 0), new EarthPosition(0.01, 0));
			// A leg 0.01° long gives no route model, so Model is null and GetLegModel returns a
			// FlightData instead.
			Assert.Null(journey.Model);

			LegModelBase leg = journey.GetLegModel(journey.Legs[0]);
			Assert.IsType<FlightData>(leg);
			double tas = Altimetry.CalibratedAirspeedToTrueAirspeed(108, 3000);
			// A 20 kt wind from the north crosses the eastbound track. The heading turns into it
			// by asin(20 / TAS), about 10° at roughly 113 kt.
			double drift = Math.Asin(20 / tas) * 180 / Math.PI;
			Assert.Equal(tas, leg.TrueAirspeed, 6);
			Assert.Equal(90 - drift, leg.TrueHeading, 3);
			// Declination -2 is subtracted, so the magnetic track is 092 and the magnetic heading
			// is 2° more than the true heading.
			Assert.Equal(92 - drift, leg.MagneticHeading, 3);
			Assert.Equal(92, leg.MagneticTrack, 3);
			// With the wind at right angles to the track, ground speed is the remaining side of
			// the triangle: sqrt(TAS² - 20²).
			Assert.Equal(Math.Sqrt(tas * tas - 400), leg.GroundSpeed, 3);
			Assert.Equal(journey.Legs[0].Distance / leg.GroundSpeed, journey.TotalTime.TotalHours, 6);
			// Fuel is 35 per hour of leg time.
			Assert.Equal(35 * journey.TotalTime.TotalHours, journey.TotalFuel, 6);

			journey.Legs[0].ExtraTimeAtStart = TimeSpan.FromMinutes(6);
			// Six extra minutes at the start add 0.1 h, or 3.5, to the fuel.
			Assert.Equal(35 * (0.1 + journey.Legs[0].Distance / leg.GroundSpeed), journey.TotalFuel, 6);
		}

		[Fact]
		public void FlightPlanItem19ReportsEachChange()
		{
			FlightPlan plan = new FlightPlan();
			int changes = 0;
			plan.Changed += (s, e) => changes++;

			// Each of the six setters below raises Changed once, including the capacity that is
			// then clamped.
			plan.Dinghies.Number = 2;
			plan.Dinghies.Capacity = 1200;
			plan.Dinghies.Colour = "orange";
			// Life jackets count as specified only once one of their options is set.
			Assert.False(plan.LifeJackets.AreSpecified());
			plan.LifeJackets.Light = true;
			plan.SurvivalEquipment.Maritime = true;
			plan.EmergencyRadio.Elba = true;

			Assert.Equal(6, changes);
			// Capacity is capped at 999 and the colour is upper-cased. A 21-character colour is
			// refused with ArgumentException.
			Assert.Equal(999, plan.Dinghies.Capacity);
			Assert.Equal("ORANGE", plan.Dinghies.Colour);
			Assert.True(plan.LifeJackets.AreSpecified());
			Assert.Throws<ArgumentException>(() => plan.Dinghies.Colour = new string('R', 21));
		}
	}
}
