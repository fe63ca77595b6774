using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Input to the airspace penetration calculation algorithm.
	/// </summary>
	public abstract class PenetrationCalculationParameters
	{
		CourseBase[] routes;

		/// <summary>
		/// Leaves Routes empty and TotalDistance zero, so GetLegFromDistance returns null and
		/// GetPosition returns Unknown for every distance.
		/// </summary>
		public PenetrationCalculationParameters()
		{
			routes = new CourseBase[0];
		}

		/// <summary>
		/// Routes must be non-null and non-empty, and every leg needs valid Start and Finish
		/// positions. Each check throws before any state is set.
		/// </summary>
		protected PenetrationCalculationParameters(CourseBase[] routes)
		{
			if (routes == null)
				throw new ArgumentNullException();

			if (routes.Length == 0)
				throw new ArgumentException("routes is empty");

			for (int i = 0; i < routes.Length; i++)
			{
				CourseBase route = routes[i];
				if (!EarthPosition.IsValid(route.Start) || !EarthPosition.IsValid(route.Finish))
					throw new ArgumentException("route index " + i + " is invalid");
			}

			// The array is kept by reference, not copied, so later changes to its elements show
			// through Routes but not through TotalDistance.
			this.routes = routes;
			CancellationToken = new CancellationToken();
			this.TotalDistance = 0;
			foreach (CourseBase course in routes)
				this.TotalDistance += course.Distance;
		}

		public virtual bool ExpandTerrainElevations
		{
			get { return true; }
		}

		public double TotalDistance { get; private set; }

		/// <summary>
		/// Lazy: the managers are read again each time the sequence is enumerated. Only mountain
		/// spot elevations are included.
		/// </summary>
		protected static IEnumerable<SpotEntity> GetAllSpotEntities(DataManager dataManager)
		{
			foreach (Obstruction obstruction in dataManager.ObstructionManager)
				yield return obstruction;

			foreach (Town town in dataManager.WaypointManager.TownManager.GetTownsForVirtualRadar())
				yield return town;

			foreach (Aerodrome aerodrome in dataManager.WaypointManager.AerodromeManager)
				yield return aerodrome;

			foreach (VisualReportingPoint point in dataManager.WaypointManager.VisualReportingPointManager)
				yield return point;

			foreach (InstrumentReportingPoint point in dataManager.WaypointManager.InstrumentReportingPointManager)
				yield return point;

			foreach (SpotElevation spotElevation in dataManager.SpotElevationManager)
				if (spotElevation.Type == SpotElevationType.Mountain)
					yield return spotElevation;

			foreach (RadioAid radioAid in dataManager.WaypointManager.RadioAidManager)
				yield return radioAid;
		}

		public CancellationToken CancellationToken { get; }

		/// <summary>
		/// An empty array gives default(SphereRegion). Otherwise the result is the union of every
		/// leg's clipping region.
		/// </summary>
		public static SphereRegion CreateJourneyClippingRegion(CourseBase[] routeData)
		{
			// Return an empty region when there are no legs.
			if (routeData.Length == 0)
				return default(SphereRegion);

			// Start with the first leg.
			SphereRegion region = SphereRegion.Empty;
			foreach (CourseBase course in routeData)
			{
				if (region.IsEmpty)
				{
					// Create a clipping region from the first leg.
					region = course.ClippingRegion;
				}
				else
				{
					// Extend the clipping region if this leg is outside the previous region partially.
					region = SphereRegion.Union(region, course.ClippingRegion);
				}
			}

			// Return the resulting region.
			return region;
		}

		#region Methods

		/// <summary>
		/// Returns the input route data.
		/// </summary>
		public CourseBase[] Routes
		{
			get { return routes; }
		}

		/// <summary>
		/// Returns the position along the route at the specified distance.
		/// </summary>
		/// <param name="miles">Travelled distance in miles.</param>
		public EarthPosition GetPosition(double miles)
		{
			double distanceAlongLeg;
			CourseBase leg = GetLegFromDistance(miles, out distanceAlongLeg);

			// A zero-length leg makes the fraction 0/0, which is NaN.
			if (leg != null)
				return leg.GetPositionAtFraction(distanceAlongLeg / leg.Distance);
			else
				return EarthPosition.Unknown;
		}

		/// <summary>
		/// Returns the leg along the route at the specified distance.
		/// </summary>
		/// <param name="miles">Travelled distance in miles.</param>
		/// <param name="distanceAlongLeg">Return in miles.</param>
		/// <returns>The requested route leg.</returns>
		public CourseBase GetLegFromDistance(double miles, out double distanceAlongLeg)
		{
			double totalDistance = 0;

			foreach (CourseBase route in Routes)
			{
				if (miles <= totalDistance + route.Distance)
				{
					distanceAlongLeg = miles - totalDistance;
					return route;
				}

				totalDistance += route.Distance;
			}

			distanceAlongLeg = double.NaN;
			return null;
		}

		#endregion Methods

		public abstract float GetAltitude(double distance);

		public abstract IEnumerable<AirspaceEntity> InputAirspace { get; }

		public abstract IEnumerable<SpotEntity> InputSpotEntities { get; }
	}
}
