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

	internal class MapLayerEntityBucket
	{
		/// <summary>
		/// Packages are kept in the order they were added. That order, not a sort, fixes the draw
		/// order between packages.
		/// </summary>
		List<IReadOnlyList<Entity>> packages;

		public MapLayerEntityBucket()
		{
			packages = new List<IReadOnlyList<Entity>>();
		}

		public void Add(IReadOnlyList<Entity> package)
		{
			packages.Add(package);
		}

		/// <summary>
		/// Only the first matching package is removed. Removing one that was never added does
		/// nothing.
		/// </summary>
		public void Remove(IReadOnlyList<Entity> package)
		{
			packages.Remove(package);
		}

		/// <summary>
		/// This is lazy, so adding or removing a package while it is being enumerated makes the
		/// List enumerator throw.
		/// </summary>
		public IEnumerable<Entity> MappedEntities
		{
			get
			{
				foreach (var package in packages)
					foreach (var entity in package)
						yield return entity;
			}
		}



	}
}
