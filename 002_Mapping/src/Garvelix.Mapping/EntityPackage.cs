using System.Collections.Generic;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Non type-specific <see cref="EntityPackage"/> base.
	/// </summary>
	public abstract class EntityPackageBase
	{
		/// <summary>
		/// Gets the number of entities this instance contains.
		/// </summary>
		public abstract int EntityCount { get; }

		/// <summary>
		/// Internal, so only types in this assembly can derive from this base.
		/// </summary>
		internal EntityPackageBase() { }

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		public bool User
		{
			get { return user; }
			set { user = value; }
		}

		private string filename;
		private bool user;
	}

	/// <summary>
	/// Represents additional entity data - typically this will contain navigation aid and anchorage data; but any kind of entity can be specified.
	/// </summary>
	public class ExtraDataPackage<T> : EntityPackageBase
	{
		public ExtraDataPackage(T[] entities)
		{
			// The caller's array is kept, not copied, so later writes to it show through Entities;
			// EntityCount reads its Length, so it must not be null.
			this.entities = entities;
		}

		public IEnumerable<T> Entities { get { return this.entities; } }

		public override int EntityCount { get { return this.entities.Length; } }

		private T[] entities;
	}

	/// <summary>
	/// Represents a package of strongly-typed entity data which is sent to the map for display.
	/// </summary>
	public class EntityPackage<T> : EntityPackageBase where T : Entity
	{
		public EntityPackage(IReadOnlyList<T> entities)
		{
			// The list is kept as given; EntityCount reads its Count, so it must not be null.
			this.entities = entities;
		}

		public IReadOnlyList<T> Entities { get { return entities; } }

		public override int EntityCount { get { return this.entities.Count; } }

		private IReadOnlyList<T> entities;
	}
}
