/*
 * Tracks loaded airway packages, registers each package's mappable sections with the map data
 * manager, and enumerates all airways under a shared lock. Adding or removing a package in the
 * foreground raises AirwaysChanged and the map change event at once. During background loading it
 * only sets a dirty flag, which PerformPostPackageLoadTasksForegroundThread later turns into a
 * single AirwaysChanged event.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	public class AirwayManager : IEnumerable<Airway>
	{
		private MapDataManager mapData;
		private AirspaceManager airspaceManager;
		private List<ExtraDataPackage<Airway>> airwayPackages;
		private bool dirty;
		/// <summary>
		/// Holds the shadow airspace package recorded for an airway package; RemovePackage removes
		/// any recorded shadow from the airspace manager together with the airway package.
		/// </summary>
		private Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>> mappedAirspace;
		/// <summary>
		/// Keeps the sections each package gave to the map, so that RemovePackage can take exactly
		/// those out again.
		/// </summary>
		private Dictionary<ExtraDataPackage<Airway>, AirwaySection[]> mappedSections;

		object sync = new object();

		public AirwayManager(MapDataManager mapData, AirspaceManager airspaceManager)
		{
			this.mapData = mapData;
			this.airspaceManager = airspaceManager;
			this.airwayPackages = new List<ExtraDataPackage<Airway>>();
			mappedAirspace = new Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>>();
			this.mappedSections = new Dictionary<ExtraDataPackage<Airway>, AirwaySection[]>();
		}

		public event EventHandler AirwaysChanged;

		protected virtual void OnAirwaysChanged(EventArgs e)
		{
			if (AirwaysChanged != null)
				AirwaysChanged(this, e);
		}

		public IEnumerable<Airway> FindAirways(string designator)
		{
			foreach(Airway airway in this)
			{
				// Every airway needs at least one section here. Only the first section's type
				// decides whether the airway is excluded as a huge airway or navtrack, and the
				// identifier match is exact and case-sensitive.
				if(airway.Sections[0].Type == AirwayType.HugeAirway ||
					airway.Sections[0].Type == AirwayType.HugeAirwayHiGram ||
					airway.Sections[0].Type == AirwayType.HugeAirwayLowGram ||
					airway.Sections[0].Type == AirwayType.HugeNavtrack ||
					airway.Sections[0].Type == AirwayType.HugeNavtrackhigram)
					continue;

				if (airway.Identifier != designator)
					continue;

				yield return airway;
			}
		}

		static void GetAirwayMappingOutput(ExtraDataPackage<Airway> airwayPackage, out AirwaySection[] sectionsToMap)
		{
			// Twice the airway count is only an initial capacity; the list grows as needed.
			var resultArrayLength = airwayPackage.EntityCount * 2;
			var sectionBuffer = new List<AirwaySection>(capacity: resultArrayLength);

			// Sections to map
			foreach(var airway in airwayPackage.Entities)
			{
				foreach(var section in airway.Sections)
				{
					// Relies on enum order: types ordered before LongAirwayUnmapped are not
					// mapped.
					if (section.Type < AirwayType.LongAirwayUnmapped)
						continue;

					sectionBuffer.Add(section);
				}
			}

			sectionsToMap = sectionBuffer.ToArray();
		}

		public virtual bool PerformPostPackageLoadTasksForegroundThread()
		{
			bool wasDirty = false;
			lock (sync)
			{
				// The flag is read and cleared under the lock, and the event is raised after the
				// lock is released. A flag set while the handler runs therefore produces another
				// event on the next call.
				wasDirty = dirty;
				dirty = false;
			}
			if (wasDirty)
				OnAirwaysChanged(EventArgs.Empty);

			return wasDirty;
		}

		public void AddPackage(ExtraDataPackage<Airway> airwayPackage, bool backgroundLoading)
		{
			lock (sync)
			{
				this.airwayPackages.Add(airwayPackage);

				if (backgroundLoading)
					this.dirty = true;

				AirwaySection[] mapSections;
				GetAirwayMappingOutput(airwayPackage, out mapSections);
				mappedSections[airwayPackage] = mapSections;
				mapData.AddEntitiesCore(mapSections);
			}

			if (!backgroundLoading)
			{
				OnAirwaysChanged(EventArgs.Empty);
				mapData.RaiseMappedEntitiesChanged();
			}
		}

		public void RemovePackage(ExtraDataPackage<Airway> airwayPackage, bool backgroundLoading)
		{
			lock(sync)
			{
				airwayPackages.Remove(airwayPackage);

				if (backgroundLoading)
					this.dirty = true;

				EntityPackage<AirspaceEntity> shadow;
				if (this.mappedAirspace.TryGetValue(airwayPackage, out shadow))
				{
					airspaceManager.RemovePackage(shadow, backgroundLoading);
					this.mappedAirspace.Remove(airwayPackage);
				}

				// The indexer throws KeyNotFoundException for a package that was never added.
				var mapEntities = mappedSections[airwayPackage];
				mapData.RemoveEntitiesCore(mapEntities);
				mappedSections.Remove(airwayPackage);
			}

			if (!backgroundLoading)
			{
				OnAirwaysChanged(EventArgs.Empty);
				mapData.RaiseMappedEntitiesChanged();
			}
		}

		private IEnumerable<Airway> GetAllItems()
		{
			foreach (ExtraDataPackage<Airway> package in airwayPackages)
				foreach (Airway airway in package.Entities)
					yield return airway;
		}

		#region IEnumerable<Airway> Members

		public IEnumerator<Airway> GetEnumerator()
		{
			return new SafeEnumerator<Airway>(this.GetAllItems(), sync);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new SafeEnumerator<Airway>(this.GetAllItems(), sync);
		}

		#endregion
	}
}
