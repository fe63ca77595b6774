using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Example
{
	/// <summary>
	/// Loads the data of a folder, lists what lies near a position and plans a two-leg route between its radio aids.
	/// Arguments: [data folder] [resources folder], by default the folders copied beside the program.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataPath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "data");
			string resourcesPath = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "resources");
			if (!Directory.Exists(dataPath))
			{
				Console.Error.WriteLine("No data folder " + dataPath);
				return 1;
			}

			// the data folder is both the charts/terrain folder (*.gxchart, *.asc) and the custom data folder
			QueueHost host = new QueueHost();
			using (DataManager dataManager = new DataManager(host, resourcesPath, dataPath, dataPath))
			{
				dataManager.PostBackgroundLoad += delegate { host.EnqueueOperation(host.Stop); };
				dataManager.PerformInitialChartLoad();
				host.Run();

				WaypointManager waypoints = dataManager.WaypointManager;
				EarthPosition position = EarthPosition.Parse("N505036.00 W0001830.00");
				Console.WriteLine("Near {0} (Lancing):", position.ToPlainString());
				Waypoint nearest = waypoints.FindNearest(position);
				Console.WriteLine("  nearest waypoint  {0} ({1}), {2:F1} NM", nearest.FriendlyNameAndIdentifier, nearest.FriendlyType, GreatCircle.CalculateDistance(position, nearest.Position));
				MagneticDeclinationWarning warning;
				Console.WriteLine("  declination       {0:F1}° (east positive)", dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, 0, out warning));
				foreach (Obstruction obstruction in dataManager.ObstructionManager.FindWithin(position, 5))
					Console.WriteLine("  obstruction       {0}, {1} ft AMSL, {2:F1} NM", obstruction.Name, obstruction.Altitude, GreatCircle.CalculateDistance(position, obstruction.Position));
				foreach (AirspaceEntity airspace in dataManager.AirspaceManager.Where(a => a.Geometry.ContainsPosition(position)))
					Console.WriteLine("  inside airspace   {0}, {1}", airspace.Name, AirspaceEntity.FormatVerticalGeometry(airspace.VerticalGeometry));

				Trip trip = new Trip(new DataManagerSupply(dataManager));
				trip.Aircraft = Aircraft.CreatePA28("Piper PA-28");
				Journey journey = trip.SelectedJourney;
				foreach (string identifier in new[] { "SHM", "MID", "SAM" })
					journey.AddTurningpoint(waypoints.SearchByIdentifier(identifier).First().Position);
				Console.WriteLine("Route at {0} with a {1}:", journey.Level, trip.Aircraft.Name);
				foreach (RhumbLineLeg leg in journey.Legs)
					Console.WriteLine("  {0} to {1}: {2:F1} NM, track {3:000}°T", waypoints.GetPositionName(leg.Start), waypoints.GetPositionName(leg.Finish), leg.Distance, leg.Track);
				Console.WriteLine("  total {0:F1} NM, time {1:h\\:mm}, fuel {2}", journey.TotalDistance, journey.TotalTime, trip.Aircraft.FormatFuel(journey.TotalFuel));
			}
			return 0;
		}
	}

	/// <summary>
	/// The program's main thread: runs the data manager's queued operations in order until stopped.
	/// </summary>
	public class QueueHost : IDataManagerHost
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

		public void EnqueueOperation(Action operation)
		{
			queue.Add(operation);
		}

		public void Run()
		{
			foreach (Action operation in queue.GetConsumingEnumerable())
				operation();
		}

		public void Stop()
		{
			queue.CompleteAdding();
		}
	}

	/// <summary>
	/// Supplies the flight model with the terrain and the magnetic declination of the data manager, and no wind.
	/// </summary>
	public class DataManagerSupply : IFlightModelDataSupply
	{
		private readonly DataManager dataManager;

		public DataManagerSupply(DataManager dataManager)
		{
			this.dataManager = dataManager;
		}

		public double GetAltitude(EarthPosition position)
		{
			float elevation = dataManager.TerrainElevation.GetPreciseElevationFeet(position);
			return float.IsNaN(elevation) ? 0 : elevation;
		}

		public Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg)
		{
			return Velocity.Empty;
		}

		public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			return dataManager.MagneticDeclination.CalculateDeclination(date, latitude, longitude, altitude, out warning);
		}
	}
}
