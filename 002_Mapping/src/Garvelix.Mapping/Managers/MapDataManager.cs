using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.Mapping.Managers
{
	// This is a class which divides the MappedEntityPackages into buckets according to the
	// link MapLayer of each entity in the package. Buckets are necessary for two reasons:
	//
	// Efficiency:
	//   Currently, if there are many entities (e.g. thousands) which are in one single map
	//   layer (MapLayer=0), then each time the map layers are drawn, all those thousands of
	//   entities need to be enumerated. Using buckets divides the entities into map layers,
	//   so each layer's enumeration only encompasses entities in that particular map layer.
	//   Thus, even if 10,000 map entities exist, if only, say, 50 are mapped to MapLayer 5, then
	//   when map layer 5 is drawn, only 50 entities get enumerated.
	//
	// Determinism:
	//   When entities are packaged by the user, there's a very high likelihood that there
	//   will be a mix of map layers in a single package. When the buckets were not used
	//   for efficiency, it was necessary to sort the entities by map layer when drawing them:
	//   i.e. ((IEnumerable<Entity>) MappedEntities).Sorted(delegate(Entity ent1, Entity ent2) { return ent1.MapLayer.CompareTo(ent2.MapLayer); });
	//   However, this produces a problem with packages containing entities with the same
	//   map and operation layers: the order in which they're drawn is random. To remedy
	//   this problem, it would be necessary to write a backing store for storing individual
	//   entities from MappedEntityPackages sorted into their respective map layers. This
	//   buckets routine handles that entity storage.
	//

	/// <summary>
	/// Provides methods for retrieving information about the data which is currently mapped
	/// within an instance of <see cref="MapPanel"/> belonging to the current process.
	/// </summary>
	/// <remarks>
	/// MapDataManager is an important part of data retrieval in Mapping and it should always
	/// be used in determining whether an <see cref="Entity"/> is currently mapped,
	/// by checking if it appears in <see cref="MappedEntities"/>.
	/// </remarks>
	public class MapDataManager
	{
		/// <summary>
		/// One bucket per map layer, indexed by the layer number. Reading the buckets in index
		/// order yields entities by ascending layer, and within a layer in the order their packages
		/// were added.
		/// </summary>
		MapLayerEntityBucket[] mappedEntityBuckets;
		/// <summary>
		/// Keyed by the package list itself, which is the handle callers later pass to
		/// ContainsEntityPackage and RemoveEntitiesCore.
		/// </summary>
		Dictionary<IReadOnlyList<Entity>, MappedEntityWrapper> entityWrappers;
		object sync;


		/// <summary>
		/// Creates a new instance of <see cref="MapDataManager"/>
		/// </summary>
		public MapDataManager()
		{
			// 160 buckets allow map layers 0 to 159. A package holding a higher layer is rejected
			// in AddEntitiesCore.
			mappedEntityBuckets = new MapLayerEntityBucket[160];
			for (int i = 0; i < mappedEntityBuckets.Length; i++)
				mappedEntityBuckets[i] = new MapLayerEntityBucket();

			entityWrappers = new Dictionary<IReadOnlyList<Entity>, MappedEntityWrapper>();
			sync = new object();
		}

		/// <summary>
		/// Called internally, Adds the specified MappedEntityPackage to the internal list of mapped entities.
		/// </summary>
		/// <param name="entities">
		/// The entities which should be added to the internal mapped entities list.
		/// </param>
		public void AddEntitiesWithEvent(IReadOnlyList<Entity> entities)
		{
			AddEntitiesCore(entities);
			OnMappedEntitiesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called internally, Adds the specified MappedEntityPackage to the internal list of mapped entities.
		/// </summary>
		/// <param name="entities">
		/// The entities which should be added to the internal mapped entities list.
		/// </param>
		public void AddEntitiesCore(IReadOnlyList<Entity> entities)
		{
			// The wrapper is built before taking the lock, so grouping the entities by layer does
			// not hold up readers.
			MappedEntityWrapper mappedEntityWrapper = new MappedEntityWrapper(entities);

			lock (sync)
			{
				foreach (KeyValuePair<int, IReadOnlyList<Entity>> pair in mappedEntityWrapper.EntitiesByMapLayer)
				{
					// The rollback re-enumerates EntitiesByMapLayer with TakeWhile. It takes back
					// exactly the groups added so far only if that enumeration yields the layers
					// in the same order both times.
					if (pair.Key >= mappedEntityBuckets.Length)
					{
						// Take back the layers already added, so that nothing of the package stays mapped
						foreach (KeyValuePair<int, IReadOnlyList<Entity>> added in mappedEntityWrapper.EntitiesByMapLayer.TakeWhile(p => p.Key != pair.Key))
							mappedEntityBuckets[added.Key].Remove(added.Value);
						// The sample entity only names a type in the message. An empty group gives
						// a message without one.
						Entity sample = pair.Value.Count > 0 ? pair.Value[0] : null;
						throw new NotSupportedException("Map layer of " + pair.Key + " is too high." +
							(sample != null ? " Type: " + sample.GetType().FullName : string.Empty));
					}
					mappedEntityBuckets[pair.Key].Add(pair.Value);
				}
				// The wrapper is stored only after every layer has been placed, so a rejected
				// package is never reported by ContainsEntityPackage.
				entityWrappers[entities] = mappedEntityWrapper;
			}
		}

		/// <summary>
		/// Determines whether the manager contains the specified mapped entity package.
		/// </summary>
		/// <param name="entities">
		/// The entities to locate in the current <see cref="Managers.MapDataManager"/>.
		/// </param>
		/// <returns>
		/// True if the entities are currently mapped; otherwise false.
		/// </returns>
		public bool ContainsEntityPackage(IReadOnlyList<Entity> entities)
		{
			lock (sync)
			{
				return entityWrappers.ContainsKey(entities);
			}
		}

		/// <summary>
		/// Called internally, removes the specified MappedEntityPackage from the internal list of mapped entities.
		/// </summary>
		/// <param name="entities">
		/// The entities which should be removed from the internal mapped entities list.
		/// </param>
		public void RemoveEntitiesWithEvent(IReadOnlyList<Entity> entities)
		{
			RemoveEntitiesCore(entities);
			OnMappedEntitiesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called internally, removes the specified MappedEntityPackage from the internal list of mapped entities.
		/// </summary>
		/// <param name="entities">
		/// The entities which should be removed from the internal mapped entities list.
		/// </param>
		public void RemoveEntitiesCore(IReadOnlyList<Entity> entities)
		{
			lock (sync)
			{
				MappedEntityWrapper wrapper;
				// A package that was never added, or was already removed, throws rather than being
				// ignored.
				if (!entityWrappers.TryGetValue(entities, out wrapper))
					throw new InvalidOperationException("The specified entities have not been added.");
				foreach (KeyValuePair<int, IReadOnlyList<Entity>> pair in wrapper.EntitiesByMapLayer)
				{
					mappedEntityBuckets[pair.Key].Remove(pair.Value);
				}
				entityWrappers.Remove(entities);
			}
		}

		/// <summary>
		/// Gets an enumerable of <see cref="Entity"/> objects which are currently mapped.
		/// </summary>
		public IEnumerable<Entity> MappedEntities
		{
			get
			{
				// The lock is taken on the first MoveNext, not when the property is read. It is
				// held across every yield until the enumeration ends or the enumerator is
				// disposed, so adds and removes on other threads wait for the whole walk.
				lock (sync)
				{
					// Ascending bucket index means lower map layers come first, which is the
					// drawing order.
					for (int i = 0; i < mappedEntityBuckets.Length; i++)
						foreach (Entity entity in mappedEntityBuckets[i].MappedEntities)
							yield return entity;
				}
			}
		}

		/// <summary>
		/// Raised when the objects mapped to the entity collection are changed.
		/// </summary>
		public event EventHandler MappedEntitiesChanged;

		/// <summary>
		/// Provides an overridable mechanism for raising the <see cref="MappedEntitiesChanged"/> event.
		/// </summary>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		protected virtual void OnMappedEntitiesChanged(EventArgs e)
		{
			if (MappedEntitiesChanged != null)
				MappedEntitiesChanged(this, e);
		}

		/// <summary>
		/// Calls <see cref="O:OnMappedEntitiesChanged"/> with an argument of <see cref="EventArgs.Empty"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is used primarily by <see cref="MapPanel"/> to derive when it should
		/// and when it shouldn't redraw Entities on the screen.
		/// </para>
		/// <para>
		/// This method should be called, by you, after you have modified an Entity.
		/// </para>
		/// </remarks>
		public void RaiseMappedEntitiesChanged()
		{
			this.OnMappedEntitiesChanged(EventArgs.Empty);
		}
	}
}
