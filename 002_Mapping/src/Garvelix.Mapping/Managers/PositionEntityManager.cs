using System;
using System.Collections.Generic;

using Garvelix.Mapping.Managers;

namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// Provides methods and properties used to manage the use of certain entities in the map.
	/// </summary>
	/// <typeparam name="T">The type of <see cref="SpotEntity"/> which will be managed by this instance.</typeparam>
	public class PositionEntityManager<T> : EntityManager<T> where T : SpotEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PositionEntityManager&lt;S&gt;"/> class.
		/// </summary>
		/// <param name="mapData">A reference to the class which can retrieve the map's data.</param>
		public PositionEntityManager(MapDataManager mapData)
			: base(mapData)
		{
		}

		/// <summary>
		/// Find all entities within the specified radius.
		/// </summary>
		/// <param name="centerPoint">
		/// The center point of the region from which entities should be found.
		/// </param>
		/// <param name="radius">
		/// The radius of the region from which entities should be found.
		/// </param>
		/// <returns>
		/// An enumerable of entities which are within the specified region.
		/// </returns>
		public IEnumerable<T> FindWithin(EarthPosition centerPoint, double radius)
		{
			// A null delegate means every entity is a candidate.
			return FindWithin(centerPoint, radius, null);
		}

		/// <summary>
		/// Delegate type used for <see cref="FindWithin(EarthPosition, double, IsSuitableDelegate)"/>
		/// and <see cref="FindNearest(EarthPosition, double, IsSuitableDelegate)"/>
		/// </summary>
		/// <param name="candidate">
		/// The entity for which it is possible to return true.
		/// </param>
		/// <returns>
		/// True if the candidate is suitable; otherwise false.
		/// </returns>
		public delegate bool IsSuitableDelegate(T candidate);

		/// <summary>
		/// Find all entities within the specified radius.
		/// </summary>
		/// <param name="centerPoint">
		/// The center point of the region from which entities should be found.
		/// </param>
		/// <param name="radius">
		/// The radius of the region from which entities should be found.
		/// </param>
		/// <param name="suitable">
		/// A delegate used for optionally filtering candidate entities.
		/// </param>
		/// <returns>
		/// An enumerable of entities which are within the specified region.
		/// </returns>
		public IEnumerable<T> FindWithin(EarthPosition centerPoint, double radius,
			IsSuitableDelegate suitable)
		{
			// Each entity is tested against the region first. The delegate runs only on entities
			// inside it, and the exact great-circle distance decides last, including the boundary
			// (<= radius).
			SphereRegion clippingRegion = new SphereRegion(centerPoint, radius);
			// This is lazy: nothing is searched until the result is enumerated, and each
			// enumeration walks all managed entities again.
			foreach (T item in this)
			{
				if (item.IsInside(clippingRegion))
					if (suitable == null || suitable(item))
						if (GreatCircle.CalculateDistance(centerPoint, item.Position) <= radius)
							yield return item;
			}
		}

		/// <summary>
		/// Finds an entity which is at the specified position
		/// </summary>
		/// <param name="position">
		/// The geographical position of the entity to find.
		/// </param>
		/// <returns>
		/// The entity which matches the specified position. If none were found, null is returned.
		/// </returns>
		public T FindAt(EarthPosition position)
		{
			// This uses exact equality on the position and returns the first match in enumeration
			// order. A nearby but unequal position never matches.
			foreach (T entity in this)
			{
				if (entity.Position == position)
					return entity;
			}

			return null;
		}

		/// <summary>
		/// Finds the entity which is nearest to the specified geographical position, regardless of maximum radius.
		/// </summary>
		/// <param name="position">
		/// The position which is the center of the region for which entities are searched.
		/// </param>
		/// <returns>
		/// The entity which is nearest to the specified position, or null if no entities are found.
		/// </returns>
		/// <remarks>
		/// Even entities which are outside of the current map view can be found.
		/// </remarks>
		public T FindNearest(EarthPosition position)
		{
			// NaN stands for no radius limit.
			return FindNearest(position, double.NaN);
		}

		/// <summary>
		/// Finds the entity which is nearest to the specified geographical position.
		/// </summary>
		/// <param name="position">
		/// The position which is the center of the region for which entities are searched.
		/// </param>
		/// <param name="maximumRadius">
		/// The distance, from the center of the region, that should be searched.
		/// </param>
		/// <returns>
		/// The entity which is nearest to the specified position, or null if no entities are found.
		/// </returns>
		/// <remarks>
		/// Even entities which are outside of the current map view can be found.
		/// </remarks>
		public T FindNearest(EarthPosition position, double maximumRadius)
		{
			return FindNearest(position, maximumRadius, null);
		}

		/// <summary>
		/// Finds the entity which is nearest to the specified geographical position.
		/// </summary>
		/// <param name="position">
		/// The position which is the center of the region for which entities are searched.
		/// </param>
		/// <param name="maximumRadius">
		/// The distance, from the center of the region, that should be searched.
		/// </param>
		/// <param name="suitable">
		/// A delegate used for optionally filtering candidate entities.
		/// </param>
		/// <returns>
		/// The entity which is nearest to the specified position, or null if no entities are found.
		/// </returns>
		/// <remarks>
		/// Even entities which are outside of the current map view can be found.
		/// </remarks>
		public T FindNearest(EarthPosition position, double maximumRadius,
			IsSuitableDelegate suitable)
		{
			T entityFound = null;
			double shortestDistance = double.MaxValue;
			// With no radius, the empty region switches off the region test below rather than
			// standing for an area.
			SphereRegion entitySearchRegion = double.IsNaN(maximumRadius) ?
				SphereRegion.Empty : new SphereRegion(position, maximumRadius);

			foreach (T entity in this)
			{
				// Here the delegate runs on every entity, before the region test, unlike
				// FindWithin.
				if (suitable == null || suitable(entity))
				{
					if (entitySearchRegion.IsEmpty || entity.IsInside(entitySearchRegion))
					{
						double distance = GreatCircle.CalculateDistance(position, entity.Position);
						// The radius bound is strict, so an entity exactly at maximumRadius is
						// skipped, whereas FindWithin would include it. The strict test against
						// shortestDistance keeps the first of equally near entities.
						if ((double.IsNaN(maximumRadius) || distance < maximumRadius) && distance < shortestDistance)
						{
							shortestDistance = distance;
							entityFound = entity;
						}
					}
				}
			}

			// This is null when nothing is suitable and in range, including when the manager holds
			// no entities.
			return entityFound;
		}
	}
}
