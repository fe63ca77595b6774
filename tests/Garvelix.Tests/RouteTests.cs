using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Tests
{
	/// <summary>
	/// The caller's data supply: aerodromes at sea level, one wind everywhere and a fixed declination.
	/// </summary>
	internal class TestDataSupply : IFlightModelDataSupply
	{
		public Velocity Wind = Velocity.Empty;
		public double Declination;

		public double GetAltitude(EarthPosition position)
		{
			return 0;
		}

		public Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg)
		{
			return Wind;
		}

		public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			warning = MagneticDeclinationWarning.None;
			return Declination;
		}
	}

	public class RouteTests
	{
		// One degree of a great circle on the library's sphere
		const double Degree = 60.1077;

		static readonly EarthPosition A = new EarthPosition(0, 0);
		static readonly EarthPosition B = new EarthPosition(1, 0);
		static readonly EarthPosition C = new EarthPosition(1, 1);

		[Fact]
		public void RouteIsBuiltAndEditedWithLegsJoined()
		{
			Trip trip = new Trip(new TestDataSupply());
			Journey journey = trip.SelectedJourney;
			int geographyChanges = 0;
			journey.RouteChanged += (s, e) => geographyChanges += (e.ChangeType == RouteChangeType.Geography) ? 1 : 0;

			journey.AddTurningpoint(A);
			journey.AddTurningpoint(B);
			journey.AddTurningpoint(C);
			Assert.Equal(2, journey.Legs.Count);
			Assert.Equal(3, geographyChanges);
			Assert.Same(journey.Start, journey.Legs[0].Start);
			Assert.Same(journey.Legs[0].Finish, journey.Legs[1].Start);
			Assert.Same(journey, journey.Legs[1].Finish.Journey);
			Assert.Equal(Degree, journey.Legs[0].Distance, 3);
			Assert.Equal(90, journey.Legs[0].Track, 3);
			Assert.Equal(0, journey.Legs[1].Track, 3);
			Assert.Equal(2 * Degree, journey.TotalDistance, 3);

			journey.Legs[1].SetNewLevel(VerticalPosition.Altitude(5000));
			Assert.Equal(3000, journey.Legs[0].EffectiveLevel.Value);
			Assert.Equal(5000, journey.Legs[1].EffectiveLevel.Value);

			journey.Reverse();
			Assert.Equal(C, journey.Start.Position);
			Assert.Equal(A, journey.FinishPosition);
			Assert.Equal(180, journey.Legs[0].Track, 3);
			Assert.Equal(270, journey.Legs[1].Track, 3);
			Assert.Equal(5000, journey.Legs[0].EffectiveLevel.Value);
			Assert.Equal(3000, journey.Legs[1].EffectiveLevel.Value);

			trip.SplitJourney(journey.Legs[0].Finish);
			Journey second = trip.Journeys[1];
			Assert.Equal(B, second.Start.Position);
			Assert.Same(second, Assert.Single(second.Legs).Journey);
			Assert.Equal(Degree, second.TotalDistance, 3);
			Assert.Equal(Degree, journey.TotalDistance, 3);

			Assert.Same(journey, trip.JoinJourneys(second.Start));
			Assert.Single(trip.Journeys);
			Assert.Equal(2 * Degree, journey.TotalDistance, 3);

			journey.DeleteTurningpoint(journey.Legs[0].Finish, true);
			RhumbLineLeg leg = Assert.Single(journey.Legs);
			Assert.Same(journey.Start, leg.Start);
			Assert.Equal(GreatCircle.CalculateDistance(C, A), journey.TotalDistance, 6);

			journey.CourseType = CourseType.RhumbLine;
			Assert.Equal(225, leg.Track, 0);
			Assert.Equal(RhumbLine.CalculateDistance(C, A), journey.TotalDistance, 6);

			journey.DeleteLeg(leg);
			Assert.Empty(journey.Legs);
			Assert.Equal(A, journey.Start.Position);
			Assert.Null(leg.Journey);

			// a minimum altitude between two flight levels raises the journey to the level above it
			journey.Level = VerticalPosition.FlightLevel(45);
			journey.ApplyMinimumAltitude(4550);
			Assert.Equal(VerticalPositionType.FlightLevel, journey.Level.Type);
			Assert.Equal(46, journey.Level.Value);

			// removing the only journey leaves the trip a new one, selected
			trip.RemoveJourney(journey);
			Assert.Same(Assert.Single(trip.Journeys), trip.SelectedJourney);
			Assert.NotSame(journey, trip.SelectedJourney);
			Assert.Same(trip, trip.SelectedJourney.Trip);
		}

		[Fact]
		public void TurningpointRefusesPositionsOffTheEarth()
		{
			Turningpoint turningpoint = new Turningpoint(A);
			Assert.Throws<ArgumentException>(() => turningpoint.Position = new EarthPosition(200, 10));
			Assert.Throws<ArgumentException>(() => turningpoint.Position = new EarthPosition(0, -95));
			turningpoint.Position = B;
			Assert.Equal(B, turningpoint.Position);
		}

		[Fact]
		public void ReferencedAirfieldsAreResolvedInTheChartData()
		{
			Journey journey = new Trip(new TestDataSupply()).SelectedJourney;
			IcaoEntity icao = IcaoEntity.GetIcaoEntity("EGKA");
			Aerodrome shoreham = new Aerodrome("Shoreham", new EarthPosition(-0.297, 50.836), icao, null);
			Aerodrome strip = new Aerodrome("Farm Strip", new EarthPosition(-0.5, 50.9), null, "FARM");
			AerodromeManager aerodromes = new AerodromeManager(new MapDataManager());
			aerodromes.AddPackage(new EntityPackage<Aerodrome>(new[] { shoreham, strip }), false);
			int conditionChanges = 0;
			journey.RouteChanged += (s, e) => conditionChanges += (e.ChangeType == RouteChangeType.Conditions) ? 1 : 0;

			journey.ReferencedAirfields.Add(new WeakAirfieldReference(icao, new EarthPosition(-0.3, 50.8)));
			journey.ReferencedAirfields.Add(new WeakAirfieldReference(null, GreatCircle.CalculatePosition(strip.Position, 0, 0.5)));
			journey.ReferencedAirfields.Resolve(aerodromes);
			journey.ReferencedAirfields.Resolve(aerodromes);
			Assert.Equal(new[] { shoreham, strip }, journey.ReferencedAirfields.ResolvedAirfields);
			Assert.Equal(1, conditionChanges);
		}

		[Fact]
		public void JourneyIsSerializedToXml()
		{
			Trip trip = new Trip(new TestDataSupply());
			trip.Aircraft = Aircraft.CreatePA28("Piper PA-28");
			Journey journey = trip.SelectedJourney;
			journey.AddTurningpoint(A);
			journey.AddTurningpoint(B).UserName = "Bravo";
			journey.Alternate = new RhumbLineLeg(new Turningpoint(C));
			LoadingPointBase pilot = trip.Aircraft.LoadingPoints[1];
			journey.WeightBalanceFuel.SetLoadingPointValue(pilot, 85);
			journey.ReferencedAirfields.Add(new WeakAirfieldReference(IcaoEntity.GetIcaoEntity("EGKA"), C));

			StringBuilder text = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text))
			{
				Journey.Serialize(journey, writer, "Journey");
			}

			XElement xml = XElement.Parse(text.ToString());
			Assert.Equal("GreatCircle", (string)xml.Attribute("CourseType"));
			Assert.Equal(A.ToPlainString(), (string)xml.Attribute("Start"));
			Assert.Equal("3000", (string)xml.Attribute("Level"));
			Assert.Equal("2400 RPM", (string)xml.Attribute("CruiseProfile"));
			Assert.Equal("120.000000", (string)xml.Attribute("PlannedFuel"));
			XElement leg = Assert.Single(xml.Elements("RhumbLineRoute"));
			Assert.Equal("Bravo", (string)leg.Attribute("UserName"));
			Assert.Equal(C.ToPlainString(), (string)xml.Element("Alternate").Attribute("To"));
			Assert.Equal(new[] { "120.00", "85.00", "0.00" }, xml.Element("WeightBalance").Elements("LoadingPoint").Take(3).Select(p => (string)p.Attribute("Weight")));
			Assert.Equal("EGKA", (string)xml.Element("ReferencedAirfields").Element("Airfield").Attribute("ICAO"));

			// the fuel left on landing follows the route
			double landing = journey.WeightBalanceFuel.FuelAtLanding;
			Assert.Equal(120 - trip.Aircraft.TaxiFuel - journey.TotalFuel, landing, 6);
			journey.AddTurningpoint(new EarthPosition(2, 0));
			Assert.True(journey.WeightBalanceFuel.FuelAtLanding < landing - 10);
		}
	}
}
