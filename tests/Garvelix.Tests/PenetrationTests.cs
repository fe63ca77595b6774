using System;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
	/// <summary>
	/// Airspace penetrations, passed points, MSA and terrain along a route, with the data loaded by the DataManager.
	/// </summary>
	public class PenetrationTests : IDisposable
	{
		// A 48 NM route due north along 1°E at 2000 ft; the calculation adds a 1 NM buffer route before and after it.
		static readonly EarthPosition Start = new EarthPosition(1, 50), Finish = new EarthPosition(1, 50.8);
		const double Buffer = 1;

		/// <summary>
		/// A fresh directory for each test, since xUnit constructs the class once per test. Dispose
		/// removes it with everything written into it.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "gx-penetration-" + Guid.NewGuid().ToString("N"));

		public PenetrationTests()
		{
			// The DataManager reads charts and custom files from these two folders, so both must
			// exist before a test writes into them.
			Directory.CreateDirectory(Path.Combine(root, "charts"));
			Directory.CreateDirectory(Path.Combine(root, "custom"));
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		[Fact]
		public void RouteEntersAirspaceBoxAtItsEdgesAndPenetratesItWithinItsLimits()
		{
			// A box from 0.9°E to 1.1°E and 50.1°N to 50.2°N, which the route along 1°E crosses
			// from south to north.
			string box = string.Concat(new[] { (0.9, 50.1), (1.1, 50.1), (1.1, 50.2), (0.9, 50.2) }
				.Select(p => "POINT=" + new EarthPosition(p.Item1, p.Item2).ToPlainString() + "\n"));
			// Each TITLE starts a new airspace, and the second reuses the same points. LOW spans
			// MSL to FL100 and HIGH FL100 to FL195, so the route at 2000 ft is inside LOW only.
			WriteCustom("test.airspace", "TYPE=DANGER\nTITLE=LOW BOX\nBASE=MSL\nTOPS=FL100\n" + box + "TITLE=HIGH BOX\nBASE=FL100\nTOPS=FL195\n" + box);

			PenetrationCalculationResults results = Calculate(new WarningThresholdOptions(false));

			// Distances count from the start of the 1 NM buffer: about 1 + 6 = 7 NM in and 1 + 12
			// = 13 NM out.
			double entry = Buffer + GreatCircle.CalculateDistance(Start, new EarthPosition(1, 50.1));
			double exit = Buffer + GreatCircle.CalculateDistance(Start, new EarthPosition(1, 50.2));
			var low = Assert.Single(results.GeometryEntityResults, p => p.Airspace.Name == "LOW BOX");
			Assert.Equal(entry, low.BeginsDistance, 2);
			Assert.Equal(exit, low.EndsDistance, 2);
			Assert.Equal(1, low.BeginsPosition.LongitudeInDegrees, 4);
			var penetration = Assert.Single(low.Penetrations);
			Assert.Equal(entry, penetration.EnteredDistance, 2);
			Assert.Equal(exit, penetration.ExitedDistance, 2);

			// passed underneath: the route crosses the box but stays below its base
			var high = Assert.Single(results.GeometryEntityResults, p => p.Airspace.Name == "HIGH BOX");
			Assert.Equal(entry, high.BeginsDistance, 2);
			Assert.False(high.Penetrated);
		}

		[Fact]
		public void ObstructionsArePassedOnTheirSideAndDangerousOnlyWithinTheClearances()
		{
			EarthPosition abeam = new EarthPosition(1, 50.4);
			EarthPosition ahead = GreatCircle.CalculatePosition(Finish, 0, 3);
			string Line(string name, EarthPosition from, double bearing, double distance, int altitude) => name + "," + name + ",1,1,"
				+ GreatCircle.CalculatePosition(from, bearing, distance).ToPlainString() + "," + altitude + ",300,Y,\n";
			// MAST is 1 NM right, TOWER 7 NM left, CHIMNEY 1 NM left at 500 ft, FAR 12 NM right,
			// and AHEAD 1 NM left of a point 3 NM past the finish.
			WriteCustom("test.obstructions.csv", Line("MAST", abeam, 90, 1, 3000) + Line("TOWER", abeam, 270, 7, 3000)
				+ Line("CHIMNEY", abeam, 270, 1, 500) + Line("FAR", abeam, 90, 12, 3000) + Line("AHEAD", ahead, 270, 1, 3000));

			PenetrationCalculationResults results = Calculate(new WarningThresholdOptions(false));

			// FAR, 12 NM off, is not reported. The names are sorted because the order is checked
			// separately.
			Assert.Equal(new[] { "AHEAD", "CHIMNEY", "MAST", "TOWER" }, results.SpotEntityResults.Select(p => p.Entity.Name).OrderBy(n => n));
			// Relies on results ordered along the route: the three abeam entries come first and
			// AHEAD last.
			foreach (PassedPositionedEntity passed in results.SpotEntityResults.Take(3))
				Assert.Equal(Buffer + GreatCircle.CalculateDistance(Start, abeam), passed.DistanceAlongRoute, 2);
			var mast = results.SpotEntityResults.Single(p => p.Entity.Name == "MAST");
			Assert.Equal(PassingSide.Right, mast.PassingSide);
			Assert.Equal(1, mast.DistanceFromTrack, 2);
			Assert.True(mast.Danger); // 2000 ft is below 3000 ft + 1000 ft within 5 NM
			var tower = results.SpotEntityResults.Single(p => p.Entity.Name == "TOWER");
			Assert.Equal(PassingSide.Left, tower.PassingSide);
			Assert.Equal(7, tower.DistanceFromTrack, 2);
			Assert.False(tower.Danger); // further than 5 NM
			Assert.False(results.SpotEntityResults.Single(p => p.Entity.Name == "CHIMNEY").Danger); // 2000 ft clears 500 ft + 1000 ft

			// one past the destination is passed at its finish, on its side of the extended track
			var pastFinish = results.SpotEntityResults.Last();
			Assert.Equal(PassingSide.Left, pastFinish.PassingSide);
			Assert.Equal(1, pastFinish.DistanceFromTrack, 2);
			// About 1 + 48 + 3 = 52 NM along, although the passing point is Finish itself.
			Assert.Equal(Buffer + GreatCircle.CalculateDistance(Start, ahead), pastFinish.DistanceAlongRoute, 1);
			Assert.Equal(Finish, pastFinish.PassingPoint);

			// the mast within 5 NM raises the MSA of the leg to its altitude + 1000 ft
			Assert.Equal(4000, results.Msa[1]);
		}

		[Fact]
		public void MsaAndTerrainProfileComeFromTheElevationGridAroundTheRoute()
		{
			// 0.1° cells of 100 m from 0.8°E to 1.3°E and 49.8°N to 51°N (north row first), with a 500 m hill at 1.1-1.2°E 50.5-50.6°N,
			// 3.8 to 7.6 NM right of the route: within the 4 NM horizontal terrain clearance, outside the 1 NM around the route.
			string grid = "ncols 5\nnrows 12\nxllcorner 0.8\nyllcorner 49.8\ncellsize 0.1\n";
			for (int row = 0; row < 12; row++)
				grid += string.Join(" ", Enumerable.Range(0, 5).Select(column => row == 4 && column == 3 ? "500" : "100")) + "\n";
			File.WriteAllText(Path.Combine(root, "charts", "test.asc"), grid);

			PenetrationCalculationResults results = Calculate(new WarningThresholdOptions(false));

			const float Ground = 100 / 0.3048f, Hill = 500 / 0.3048f;
			// Three legs: the buffer before, the route itself and the buffer after. The route's
			// values are at index 1.
			Assert.Equal(3, results.Msa.Length);
			// The terrain MSA is 800 ft above the highest cell. For example, 100 m = 328.1 ft +
			// 800 = 1128.1 ft; the hill raises the route's leg to 1640.4 + 800 = 2440.4 ft.
			Assert.Equal(Ground + 800, results.Msa[0], 1);
			Assert.Equal(Hill + 800, results.Msa[1], 1);
			EnrouteElevationEntry[] profile = results.EnrouteElevations[1];
			Assert.All(profile, e => Assert.Equal(1, e.RouteIndex));
			Assert.All(profile, e => Assert.Equal(Ground, e.Elevation, 1));
			// Unlike penetration distances, profile distances count from Start without the buffer
			// and end at the 48 NM route length.
			Assert.Equal(GreatCircle.CalculateDistance(Start, Finish), profile.Last().Distance, 2);
			EnrouteElevationEntry AtLatitude(double latitude) =>
				profile.OrderBy(e => Math.Abs(e.Distance - GreatCircle.CalculateDistance(Start, new EarthPosition(1, latitude)))).First();
			// The hill stays out of Elevation but shows in MaximumElevation near 50.55°N.
			Assert.Equal(Hill, AtLatitude(50.55).MaximumElevation, 1);
			Assert.Equal(Ground, AtLatitude(50.2).MaximumElevation, 1);
		}

		void WriteCustom(string name, string content)
		{
			File.WriteAllText(Path.Combine(root, "custom", name), content);
		}

		/// <summary>
		/// Loads the data as a caller would and calculates the route's penetrations.
		/// </summary>
		PenetrationCalculationResults Calculate(WarningThresholdOptions options)
		{
			var host = new DataManagerTests.TestHost();
			var dataManager = new DataManager(host, root, Path.Combine(root, "charts"), Path.Combine(root, "custom"));
			try
			{
				bool loaded = false;
				// Subscribed before the load starts so the event cannot be missed. RunUntil pumps
				// the host until the background load has finished, so the calculation sees the
				// written files.
				dataManager.PostBackgroundLoad += delegate { loaded = true; };
				dataManager.PerformInitialChartLoad();
				host.RunUntil(() => loaded);

				Journey journey = new Trip(new TestDataSupply()).SelectedJourney;
				// The 2000 ft level is what the tests check clearances and airspace limits
				// against.
				journey.Level = VerticalPosition.Altitude(2000);
				journey.AddTurningpoint(Start);
				journey.AddTurningpoint(Finish);

				var parameters = new PlannedRouteParameters(journey, dataManager.AirspaceManager, dataManager);
				// The results are used after the finally block disposes the DataManager, so they
				// must not depend on it.
				return new PenetrationCalculation(parameters, dataManager.TerrainElevation, options).CalculateSync();
			}
			finally
			{
				((IDisposable)dataManager).Dispose();
			}
		}
	}
}
