using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class PlannedRouteParameters : PenetrationCalculationParameters
	{
		readonly DataManager dataManager;
		readonly IEnumerable<AirspaceEntity> inputAirspace;

		readonly VerticalPosition[] plannedVerticalPositions;
		readonly bool hasAlternate;
		readonly FlightModel verticalNavigation;
		readonly double startBufferDistance;
		readonly double finishBufferDistance;

		/// <summary>
		/// Routes holds a start buffer leg, the journey legs, the alternate if any, then a finish
		/// buffer leg, so level i belongs to Routes[i + 1]. A journey with no legs or zero distance
		/// yields an empty route array, which the base constructor rejects with ArgumentException.
		/// </summary>
		public PlannedRouteParameters(Journey journey, IEnumerable<AirspaceEntity> inputAirspace, DataManager dataManager)
			: base(PlannedRouteParameters.GetRhumbLineRoutes(journey))
		{
			this.inputAirspace = inputAirspace;
			this.dataManager = dataManager;

			plannedVerticalPositions = new VerticalPosition[journey.Legs.Count + (journey.HasAlternate ? 1 : 0)];
			int i = 0;
			foreach (RhumbLineLeg leg in journey.AllLegs)
				plannedVerticalPositions[i++] = leg.EffectiveLevel;

			hasAlternate = journey.HasAlternate;
			verticalNavigation = journey.Model;

			if (Routes.Length > 0)
			{
				// The first and last routes are the buffer legs, so these are the buffer lengths.
				startBufferDistance = Routes[0].Distance;
				finishBufferDistance = Routes[Routes.Length - 1].Distance;
			}
		}

		public override IEnumerable<SpotEntity> InputSpotEntities
		{
			get { return PenetrationCalculationParameters.GetAllSpotEntities(dataManager); }
		}

		/// <summary>
		/// distance is measured from the start of the start buffer leg. The flight model is used
		/// while it covers the distance. Otherwise the leg's planned level applies, and the buffers
		/// and anything past the route give 0.
		/// </summary>
		public override float GetAltitude(double distance)
		{
			// Compute and return the effective altitude at the
			// specified distance along the route.

			// Check whether the distance is before the start of the route, in which
			// case the altitude is zero
			if (distance < StartBufferDistance)
				return 0;

			// Compute the distance in the particular leg
			distance -= StartBufferDistance;

			// Use the vertical flight model if available, otherwise calculate
			if (verticalNavigation != null && distance <= verticalNavigation.TotalDistance)
				return (float)verticalNavigation.GetAltitudeFromDistance(distance);

			// Locate the effective vertical position.
			double distanceAlongLeg;
			// The buffer is added back because GetLegFromDistance counts from the start of Routes.
			CourseBase leg = GetLegFromDistance(distance + StartBufferDistance, out distanceAlongLeg);
			if (leg == null)
				return 0;

			// Return the altitude.
			int index = Array.IndexOf(Routes, leg);
			// Index 0 is the start buffer and the last index is the finish buffer; neither has a
			// level. With three legs and no alternate, Routes has five entries and only indexes 1
			// to 3 pass.
			if (index >= 1 && index < plannedVerticalPositions.Length + 1)
				return plannedVerticalPositions[index - 1].GetAltitude(0);
			else
				return 0;
		}

		public override IEnumerable<AirspaceEntity> InputAirspace
		{
			get { return inputAirspace; }
		}

		/// <summary>
		/// 2% of the route, clamped to 1..5. For example, 100 gives 2, 20 gives 1 and 400 gives 5.
		/// </summary>
		public static double GetBufferDistance(double totalDistance)
		{
			// Compute the proper spatial buffer attached to the
			// start and end of the route.
			return Math.Max(Math.Min(totalDistance * 0.02, 5), 1);
		}

		/// <summary>
		/// The buffers extend the first leg backwards from the start, and the final leg (the
		/// alternate when present) forwards from its finish. The capacity counts the two buffers
		/// and a possible alternate.
		/// </summary>
		static CourseBase[] GetRhumbLineRoutes(Journey journey)
		{
			if (journey.Legs.Count == 0 || journey.TotalDistance == 0)
				return new RhumbLine[0];

			// Compute the proper spatial buffer attached to the
			// start and end of the route.
			double distance = PlannedRouteParameters.GetBufferDistance(journey.TotalDistance);

			// Create a list with route data instances.
			List<CourseBase> rhumbLines = new List<CourseBase>(journey.Legs.Count + 3);

			if (journey.Legs[0].CourseType == CourseType.RhumbLine)
			{
				rhumbLines.Add(new RhumbLine(
					RhumbLine.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, distance),
					journey.Start.Position));
			}
			else
			{
				rhumbLines.Add(new GreatCircle(
					GreatCircle.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, distance),
					journey.Start.Position));
			}


			foreach (RhumbLineLeg routeData in journey.Legs)
			{
				rhumbLines.Add(routeData.CreateCourse());
			}

			// If the journey has an alternate, add it to the list of legs
			if (journey.HasAlternate)
				rhumbLines.Add(journey.Alternate.CreateCourse());

			RhumbLineLeg finalLeg = journey.HasAlternate ? journey.Alternate : journey.Legs[journey.Legs.Count - 1];
			if (finalLeg.CourseType == CourseType.RhumbLine)
			{
				rhumbLines.Add(new RhumbLine(finalLeg.Finish.Position, RhumbLine.CalculatePosition(
					finalLeg.Finish.Position, finalLeg.Track, distance)));
			}
			else
			{
				rhumbLines.Add(new GreatCircle(finalLeg.Finish.Position, GreatCircle.CalculatePosition(
					finalLeg.Finish.Position, finalLeg.Track, distance)));
			}

			// Return all the routes
			return rhumbLines.ToArray();
		}

		/// <summary>
		/// Buffer legs, and legs not found in Routes, return Invalid.
		/// </summary>
		public VerticalPosition GetVerticalPosition(CourseBase leg)
		{
			// Return the vertical position of the given leg
			int index = Array.IndexOf(Routes, leg);

			if (index >= 1 && index < plannedVerticalPositions.Length + 1)
				return plannedVerticalPositions[index - 1];
			else
				return VerticalPosition.Invalid;
		}

		public double StartBufferDistance
		{
			get { return startBufferDistance; }
		}

		public double FinishBufferDistance
		{
			get { return finishBufferDistance; }
		}

		public bool HasAlternate
		{
			get { return hasAlternate; }
		}

		public VerticalPosition[] Levels
		{
			get { return plannedVerticalPositions; }
		}

		public FlightModel VerticalNavigation
		{
			get { return verticalNavigation; }
		}
	}
}
