#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
#endregion

namespace Garvelix.Mapping.Managers
{
	/// <summary>
	/// Manages a collection of entities, allowing iteration, querying, packaging and searching features.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class EntityManager<T> : IEnumerable<T> where T : Entity
	{
		MapDataManager mapData;
		object sync;
		List<EntityPackage<T>> packages;

		/// <summary>
		/// Set by background adds and removes. Cleared and reported by
		/// PerformPostPackageLoadTasksForegroundThread.
		/// </summary>
		bool dirty;
		/// <summary>
		/// Occurs when the entities within this manager change.
		/// </summary>
		public event EventHandler EntitiesChanged;

		/// <summary>
		/// Creates a new <see cref="EntityManager{T}"/> instance.
		/// </summary>
		public EntityManager(MapDataManager mapData)
		{
			this.mapData = mapData;
			this.packages = new List<EntityPackage<T>>();
			this.sync = new object();
		}

		/// <summary>
		/// Returns the map data manager originally passed in.
		/// </summary>
		protected MapDataManager MapDataManager
		{
			get
			{
				return this.mapData;
			}
		}

		/// <summary>
		/// Gets the number of entities in this instance.
		/// </summary>
		public int Count
		{
			get
			{
				lock (sync)
				{
					int c = 0;
					foreach (EntityPackage<T> p in packages)
						c += p.Entities.Count;
					return c;
				}
			}
		}

		/// <summary>
		/// Exports the values as an array.
		/// </summary>
		public T[] ToArray()
		{
			lock (sync)
			{
				List<T> values = new List<T>();
				foreach (EntityPackage<T> p in packages)
					values.AddRange(p.Entities);
				return values.ToArray();
			}
		}

		/// <summary>
		/// Performs any post-package-update tasks. Specifically, this invokes <see cref="EntitiesChanged"/>.
		/// </summary>
		public virtual bool PerformPostPackageLoadTasksForegroundThread()
		{
			bool result;
			lock (sync)
			{
				// The flag is read and reset under the lock, so a change flagged at the same
				// moment is reported once. The event is raised after the lock is released.
				result = dirty;
				dirty = false;
			}

			if (result)
				OnEntitiesChanged(EventArgs.Empty);

			return result;
		}

		/// <summary>
		/// Raises the <see cref="EntitiesChanged"/> event.
		/// </summary>
		protected virtual void OnEntitiesChanged(EventArgs e)
		{
			if (this.EntitiesChanged != null)
				this.EntitiesChanged(this, e);
		}

		/// <summary>
		/// Adds the given package to this instance.
		/// </summary>
		public void AddPackage(EntityPackage<T> package, bool backgroundLoading)
		{
			lock (sync)
			{
				packages.Add(package);
				if (backgroundLoading)
					dirty = true;
			}

			// Mapping and EntitiesAdded run outside the lock, after the package is already counted
			// and enumerated.
			bool mapChange = MapEntities(package.Entities);
			EntitiesAdded(package.Entities);

			// Background callers get no event here; the change is reported later by
			// PerformPostPackageLoadTasksForegroundThread. RaiseMappedEntitiesChanged is called
			// only on this foreground path.
			if (!backgroundLoading)
			{
				OnEntitiesChanged(EventArgs.Empty);
				
				if (mapChange)
					MapDataManager.RaiseMappedEntitiesChanged();
			}
		}

		/// <summary>
		/// Removes a package from this instance.
		/// </summary>
		public void RemovePackage(EntityPackage<T> package, bool backgroundLoading)
		{
			lock (sync)
			{
				packages.Remove(package);
				if (backgroundLoading)
					dirty = true;
			}

			bool mapChange = UnmapEntities(package.Entities);
			EntitiesRemoved(package.Entities);

			if (!backgroundLoading)
			{
				OnEntitiesChanged(EventArgs.Empty);

				if (mapChange)
					MapDataManager.RaiseMappedEntitiesChanged();
			}
		}

		/// <summary>
		/// Gets an enumeration of packages within this instance.
		/// </summary>
		public IEnumerable<EntityPackage<T>> GetPackages()
		{
			// The lock is held from the first MoveNext until the enumerator finishes or is
			// disposed, so dispose it as foreach does.
			lock (sync)
			{
				foreach (EntityPackage<T> p in packages)
					yield return p;
			}
		}

		/// <summary>
		/// Called after entities have been added.
		/// </summary>
		protected virtual void EntitiesAdded(IReadOnlyList<T> entities)
		{
		}

		/// <summary>
		/// Adds entities to the internal registry, or updates the locations to be used.
		/// Returns a value indicating whether any mapping change happened or not.
		/// </summary>
		protected virtual bool MapEntities(IReadOnlyList<T> entities)
		{
			// Without a map data manager, no mapping change is reported.
			if (mapData != null)
			{
				mapData.AddEntitiesCore(entities);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called after entities have been removed.
		/// </summary>
		protected virtual void EntitiesRemoved(IReadOnlyList<T> entities)
		{
		}

		/// <summary>
		/// Removes mappings for the given object.
		/// </summary>
		protected virtual bool UnmapEntities(IReadOnlyList<T> entities)
		{
			if (mapData != null)
			{
				mapData.RemoveEntitiesCore(entities);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Takes no lock itself. Both GetEnumerator methods pass it to SafeEnumerator together with
		/// sync.
		/// </summary>
		IEnumerable<T> GetAllItems()
		{
			foreach (EntityPackage<T> p in packages)
			{
				foreach (T item in p.Entities)
					yield return item;
			}
		}

		#region IEnumerable<T> Members

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return new SafeEnumerator<T>(GetAllItems(), sync);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new SafeEnumerator<T>(GetAllItems(), sync);
		}

		#endregion
	}
}
