using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A list of these objects is returned from the airspace penetration algorithm.
	/// The results include any penetrations that occurred.
	/// </summary>
	public class PassedGeometryEntity<T> where T : GeometryEntity
	{
		#region Fields

		T airspace;
		EarthPosition beginsPosition;
		/// <summary>
		/// endsDistance stays 0 and endsAfterRouteFinishes false until callers set them through the
		/// public setters.
		/// </summary>
		double beginsDistance, endsDistance;
		bool endsAfterRouteFinishes;

		/// <summary>
		/// A list of penetrations that have occurred. If the airspace
		/// was not penetrated, the list is null or empty.
		/// </summary>
		public PassedEntityPenetration[] Penetrations;
		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of PassedGeometryEntity.
		/// </summary>
		/// <param name="airspace">The airspace that is penetrated or passed.</param>
		/// <param name="beginsDistance">Distance along the route where the airspace passing begins. Must not be NaN.</param>
		/// <param name="beginsPosition">Location where the airspace is reached, or EarthPosition.Unknown.</param>
		public PassedGeometryEntity(T airspace, double beginsDistance, EarthPosition beginsPosition)
		{
			// EarthPosition.Unknown is accepted as a placeholder; any other position must pass
			// IsValid. This check runs first, so an invalid position with a null airspace reports
			// beginsPosition.
			if (beginsPosition != EarthPosition.Unknown && !EarthPosition.IsValid(beginsPosition))
				throw new ArgumentException("beginsPosition");

			if (airspace == null)
				throw new ArgumentNullException("airspace");

			// Only NaN is rejected here; infinite distances are stored.
			if (double.IsNaN(beginsDistance))
				throw new ArgumentException("beginsDistance");

			this.airspace = airspace;
			this.beginsDistance = beginsDistance;
			this.beginsPosition = beginsPosition;
		}

		#endregion Constructors

		#region Methods and properties

		/// <summary>
		/// A string for this object.
		/// </summary>
		public override string ToString()
		{
			// Safe to dereference because the constructor rejects a null airspace.
			return airspace.ToString();
		}

		/// <summary>
		/// Exposes whether this object represents a penetration.
		/// </summary>
		public bool Penetrated
		{
			// A null array and an empty one both mean not penetrated, so an unpenetrated airspace
			// needs no array at all.
			get { return Penetrations != null && Penetrations.Length > 0; }
		}

		/// <summary>
		/// Exposes the underlying data object.
		/// </summary>
		public T Airspace
		{
			get { return airspace; }
		}

		/// <summary>
		/// Exposes the distance.
		/// </summary>
		public double BeginsDistance
		{
			get { return beginsDistance; }
		}

		/// <summary>
		/// Exposes the position at which this airspace begins.
		/// </summary>
		public EarthPosition BeginsPosition
		{
			get { return beginsPosition; }
		}

		/// <summary>
		/// Exposes the distance along the route where the airspace penetration/passing ends.
		/// </summary>
		public double EndsDistance
		{
			get { return endsDistance; }
			set { endsDistance = value; }
		}

		/// <summary>
		/// Exposes whether the airspace is passed or penetrated after the vertical profile
		/// has reached the destination.
		/// </summary>
		public bool EndsAfterRouteFinishes
		{
			get { return endsAfterRouteFinishes; }
			set { endsAfterRouteFinishes = value; }
		}

		#endregion Methods and properties
	}
}
