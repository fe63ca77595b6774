using System;
using System.Collections.Generic;
using Garvelix.Mapping.Managers;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Class for clipping and caching the current map data. Whenever the current map data becomes invalid it raises an event.
	/// 
	/// This class will remove different pieces of map data for different resolutions etc, with the input being various properties
	/// of the current map's display, a region, and a parameter determining the smallest detail. The output is the reduced map data.
	/// </summary>
	public class EarthClippingManager : IDisposable
	{
		public event EventHandler MappedEntitiesChanged;

		public EarthClippingManager(MapDataManager mapData)
		{
			this.mapData = mapData;
			// This subscription keeps the manager reachable from mapData until Dispose removes it.
			this.mapData.MappedEntitiesChanged += OnMappedEntitiesChanged;

			this.entities = new List<Entity>();
		}

		/// <summary>
		/// Unhooks from the <see cref="MapDataManager"/> when disposed.
		/// </summary>
		public void Dispose()
		{
			this.mapData.MappedEntitiesChanged -= OnMappedEntitiesChanged;
		}

		protected virtual void OnMappedEntitiedChanged(EventArgs e)
		{			
			// If there are any listeners, let them know
			if (MappedEntitiesChanged != null)
			{
				MappedEntitiesChanged(this, e);
			}
		}

		/// <summary>
		/// Called when the map data changes - so that we can trigger our own MappedEntitiesChanged event.
		/// </summary>
		private void OnMappedEntitiesChanged(object sender, EventArgs e)
		{
			// Resetting to Empty makes the next GetEntities call cull again instead of returning
			// the cached list.
			this.clippingRegion = SphereRegion.Empty;
			OnMappedEntitiedChanged(e);
		}

		/// <summary>
		/// Gets entities for a specified region, culling non-essential detail for the specified resolution.
		/// </summary>
		public IEnumerable<Entity> GetEntities(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
		{
			// A cache hit needs the same scale and detail sizes, and the cached, expanded region
			// must contain the requested one. The same list instance is returned every time and is
			// cleared and refilled on the next miss, so a caller holding it sees it change.
			if (scale == this.scale && smallestDetailSizePixels == this.smallestDetailSizePixels && smallestDetailSizeNm == this.smallestDetailSizeNm && !this.clippingRegion.IsEmpty && this.clippingRegion.Contains(clippingRegion))
			{
				// We already have the entities culled for this region, resolution and detail
				return this.entities;
			}

			// Clear the working list
			this.entities.Clear();
			
			// Grow the clipping region
			SphereRegion expandedClip = new SphereRegion();
			// The region grows by one span on each side, so start 10 with span 20 becomes start
			// -10 with span 60, capped at 360. Latitude grows by one height each way, clamped to
			// ±90. Small pans then stay inside the cache.
			expandedClip.LongitudeStart = BearingUtilities.Normalize180((clippingRegion.LongitudeStart - clippingRegion.LongitudeSpan));
			expandedClip.LongitudeSpan = Math.Min(clippingRegion.LongitudeSpan * 3, 360);
			expandedClip.FurthestNorth = Math.Min((clippingRegion.FurthestNorth + (clippingRegion.FurthestNorth - clippingRegion.FurthestSouth)), 90);
			expandedClip.FurthestSouth = Math.Max((clippingRegion.FurthestSouth - (clippingRegion.FurthestNorth - clippingRegion.FurthestSouth)), -90);

			// Simple loop to clip the map entities
			foreach (Entity e in mapData.MappedEntities)
			{
				if (!e.ShouldCull(expandedClip, scale, smallestDetailSizePixels, smallestDetailSizeNm))
				{
					this.entities.Add(e);
				}
			}

			// Update the last known state of things
			this.clippingRegion = expandedClip;
			this.scale = scale;
			this.smallestDetailSizePixels = smallestDetailSizePixels;
			this.smallestDetailSizeNm = smallestDetailSizeNm;
			return this.entities;
		}

		private MapDataManager mapData;
		private SphereRegion clippingRegion;
		private double scale;
		private float smallestDetailSizePixels;
		private float smallestDetailSizeNm;

		private List<Entity> entities;
	}
}
