using System;
using System.Collections.Generic;

namespace Garvelix.Mapping
{
	/// <summary>
	/// An entity that represents a geographical feature or information.
	/// </summary>
	[Serializable]
	public abstract class Entity : IDescriptiveEntity
	{
		/// <summary>
		/// Determines whether this instance should be culled for the specified clipping region and scale (resulting smallest detail size).
		/// </summary>
		/// <param name="clippingRegion">The clipping region to exclude by.</param>
		/// <param name="scale">The scale being viewed.</param>
		/// <param name="smallestDetailSizePixels">The smallest size of detail [in pixels].</param>
		/// <param name="smallestDetailSizeNm">The smallest size of detail [in nautical miles].</param>
		public abstract bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm);

		/// <summary>
		/// Determines whether the entity is inside the specified clipping region.
		/// </summary>
		/// <param name="clippingRegion">The clipping region.</param>
		public abstract bool IsInside(SphereRegion clippingRegion);

		/// <summary>
		/// This class is abstract, so only derived classes construct it.
		/// </summary>
		protected Entity() { }

		public override string ToString()
		{
			return ToString(EntityInformationFormattingType.MultipleLine, null);
		}

		/// <summary>
		/// Gets a string representation of this instance formatted according to the specified information formatting.
		/// </summary>
		public string ToString(EntityInformationFormattingType formatting)
		{
			return ToString(formatting, null);
		}

		/// <summary>
		/// Gets a string representation of this instance formatted according to the specified information formatting and with the
		/// specified other data for information population including so-called extra information (such as culture-specific formatting).
		/// </summary>
		public string ToString(EntityInformationFormattingType formatting, object serviceProvider)
		{
			// A fresh list is built on every call, and overrides of GetInformation append to it.
			List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>();
			GetInformation(info, serviceProvider);

			return GetDescription(GetNameForDisplay(), info, formatting);
		}

		/// <summary>
		/// Returns the geometry of this entity if it has one, a position geometry for a spot entity, or null otherwise.
		/// </summary>
		public static Geometry GetGeometry(Entity entity)
		{
			// GeometryEntity is tested first. A SpotEntity gets a new PositionGeometry on each
			// call.
			GeometryEntity ge = entity as GeometryEntity;
			if (ge != null)
			{
				return ge.Geometry;
			}
			SpotEntity se = entity as SpotEntity;
			if (se != null)
			{
				return new PositionGeometry(se.Position);
			}

			return null;
		}

		/// <summary>
		/// Gets string content from an entity that contains name, surrounded by brackets, followed by key/value pairs.
		/// </summary>
		public static string GetDescription(string name, List<KeyValuePair<string, string>> information, EntityInformationFormattingType formatting)
		{
			// NameOnly, or an empty information list, returns just the name. SingleLine gives
			// "Name (Key: Value, Other)". MultipleLine puts each entry on its own CRLF-separated
			// line without brackets. An empty key omits its "Key: " prefix.
			string desc = name;
			if (formatting == EntityInformationFormattingType.NameOnly)
			{
				return desc;
			}

			if (information.Count > 0)
			{
				if (formatting == EntityInformationFormattingType.SingleLine)
					desc += " (";
				for (int i = 0; i < information.Count; ++i)
				{
					if (i > 0 && formatting == EntityInformationFormattingType.SingleLine)
						desc += ", ";
					else if (formatting == EntityInformationFormattingType.MultipleLine)
						desc += "\r\n";
					if (information[i].Key.Length > 0)
						desc += information[i].Key + ": ";
					desc += information[i].Value;
				}
				if (formatting == EntityInformationFormattingType.SingleLine)
					desc += ")";
			}

			return desc;
		}

		/// <summary>
		/// Gets information from this instance.
		/// </summary>
		public List<KeyValuePair<string, string>> GetInformation(object serviceProvider)
		{
			List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>();
			GetInformation(info, serviceProvider);
			return info;
		}

		/// <summary>
		/// Updates the specified list to contain extra information about this instance.
		/// </summary>
		protected virtual void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
		}

		/// <summary>
		/// A name is associated in all entities; this creates a unified way to access the names of entities.
		/// </summary>
		public virtual string Name { get { return string.Empty; } }

		/// <summary>
		/// Gets the name for the specified entity, if one is known; otherwise null.
		/// </summary>
		protected virtual string GetNameForDisplay()
		{
			// The base Name is an empty string unless a derived class overrides it.
			return Name;
		}

		/// <summary>
		/// All entities have an associated map layer.
		/// </summary>
		public virtual int MapLayer { get { return 15; } }
	}

	/// <summary>
	/// An entity that represents a line or shape.
	/// </summary>
	public abstract class LinearEntity : GeometryEntity
	{
		protected LinearEntity(PolylineGeometry geometry) : base(geometry) { }

		/// <summary>
		/// SetNewGeometry accepts any MultiplePointsGeometry, so callers must keep a
		/// PolylineGeometry here or this cast throws InvalidCastException.
		/// </summary>
		public new PolylineGeometry Geometry { get { return (PolylineGeometry)base.Geometry; } }
	}

	/// <summary>
	/// An entity that represents a geographical feature with geometry.
	/// </summary>
	public abstract class GeometryEntity : Entity
	{
		private MultiplePointsGeometry geometry;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeometryEntity"/> class.
		/// 
		/// Protected constructor for use by derived <see cref="GeometryEntity"/> classes.
		/// </summary>
		protected GeometryEntity(MultiplePointsGeometry geometry)
		{
			// Null is not checked here, but ShouldCull and IsInside dereference Geometry, so
			// derived classes must pass a geometry.
			this.geometry = geometry;
		}

		/// <summary>
		/// Sets new geometry for this entity, for use when editing.
		/// </summary>
		/// <param name="geometry">The geometry.</param>
		public void SetNewGeometry(MultiplePointsGeometry geometry)
		{
			if (geometry == null)
			{
				throw new ArgumentNullException("geometry");
			}
			this.geometry = geometry;
		}

		/// <summary>
		/// Gets the earth geometry for this instance, if any.
		/// </summary>
		public MultiplePointsGeometry Geometry
		{
			get { return geometry; }
		}

		/// <summary>
		/// Given the clipping region, this determines whether the detail is significant enough to warrant display (normally based upon the size of the entity).
		/// </summary>
		/// <param name="clippingRegion">The clipping region.</param>
		/// <param name="scale">Not used.</param>
		/// <param name="smallestDetailSize">Not used.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail represented in the view in nautical miles.</param>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// The size test runs first, so small entities are culled without the containment test.
			// scale and smallestDetailSize are ignored.
			if (this.Geometry.LargestDimensionNm < smallestDetailSizeNm)
			{
				return true;
			}
			return !IsInside(clippingRegion);
		}

		/// <summary>
		/// Determines whether the entity is inside the specified clipping region.
		/// </summary>
		/// <param name="clippingRegion">The clipping region.</param>
		public override bool IsInside(SphereRegion clippingRegion)
		{
			return this.Geometry.IsInside(clippingRegion);
		}
	}

	/// <summary>
	/// An entity that represents a geographical feature on the earth that has a position but no geometry.
	/// </summary>
	[Serializable]
	public abstract class SpotEntity : Entity
	{
		private EarthPosition position;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpotEntity"/> class.
		/// 
		/// Protected constructor for use by derived <see cref="SpotEntity"/> classes.
		/// </summary>
		protected SpotEntity(EarthPosition position)
		{
			this.position = position;
		}

		/// <summary>
		/// Gets the position of this entity in the earth.
		/// </summary>
		public EarthPosition Position
		{
			get { return position; }
			// EarthPosition is a struct, so changing fields of the returned value never alters the
			// entity. Assign a whole position instead.
			set { position = value; }
		}

		/// <summary>
		/// All positions are considered too small to be significant and so are only
		/// displayed alongside other entity detail.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
		{
			// A spot is culled when it is outside the region or when scale exceeds 2e6, whatever
			// the detail size.
			return !IsInside(clippingRegion) || scale > 2e6;
		}

		/// <summary>
		/// Determines whether the entity is inside the specified clipping region.
		/// </summary>
		/// <param name="clippingRegion">The clipping region.</param>
		public override bool IsInside(SphereRegion clippingRegion)
		{
			return clippingRegion.Contains(Position);
		}
	}
}
