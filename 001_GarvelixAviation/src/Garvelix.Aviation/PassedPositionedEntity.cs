using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A list of these objects is returned from the airspace penetration algorithm.
	/// </summary>
	public class PassedPositionedEntity
	{
		#region Fields

		/// <summary>
		/// The entity passed.
		/// </summary>
		SpotEntity entity;

		/// <summary>
		/// Distance along the route to the passing point.
		/// </summary>
		double distanceAlongRoute;

		/// <summary>
		/// Distance from the route to the point being crossed over.
		/// </summary>
		double distanceFromTrack;

		/// <summary>
		/// Side of the route on which the point lies.
		/// </summary>
		PassingSide passingSide;

		/// <summary>
		/// Indicates whether the object is dangerous.
		/// </summary>
		bool danger;

		/// <summary>
		/// Stores the passing point.
		/// </summary>
		EarthPosition passingPoint;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of PassedPositionedEntity.
		/// </summary>
		/// <param name="entity">Specifies the entity that was passed.</param>
		/// <param name="distanceAlongRoute">Specifies the distance along the route to the passing point.</param>
		/// <param name="distanceFromTrack">Specifies the distance from the route to the object.</param>
		/// <param name="passingSide">Specifies the side of the route where this object lies.</param>
		/// <param name="passingPoint">Specifies the geographic position of the passing point.</param>
		/// <param name="danger">Indicates whether the object is dangerous.</param>
		public PassedPositionedEntity(SpotEntity entity, double distanceAlongRoute, double distanceFromTrack, PassingSide passingSide, EarthPosition passingPoint, bool danger)
		{
			// Nothing is validated; a null entity or unknown passing point is stored and returned
			// as given. No member changes these fields afterwards, so the object is fixed once
			// built.
			this.entity = entity;
			this.distanceAlongRoute = distanceAlongRoute;
			this.distanceFromTrack = distanceFromTrack;
			this.passingSide = passingSide;
			this.passingPoint = passingPoint;
			this.danger = danger;
		}

		#endregion Constructors

		/// <summary>
		/// Exposes the place that was passed.
		/// </summary>
		public EarthPosition PassingPoint
		{
			get { return passingPoint; }
		}

		#region Methods

		/// <summary>
		/// Exposes an indication of whether the object is dangerous.
		/// </summary>
		public bool Danger
		{
			// The flag is decided by whoever builds the object; this class applies no threshold of
			// its own.
			get { return danger; }
		}

		/// <summary>
		/// Exposes the side from which the object is passed.
		/// </summary>
		public PassingSide PassingSide
		{
			get { return passingSide; }
		}

		/// <summary>
		/// Exposes the entity that is passed.
		/// </summary>
		public SpotEntity Entity
		{
			get { return entity; }
		}

		/// <summary>
		/// Exposes the distance from the route to the object.
		/// </summary>
		public double DistanceFromTrack
		{
			// Stored as given; the side of the route is held separately in PassingSide.
			get { return distanceFromTrack; }
		}

		/// <summary>
		/// Exposes the distance along the route from the start to the passing point.
		/// </summary>
		public double DistanceAlongRoute
		{
			// Measured from the start of the route to the passing point, not to the entity itself.
			get { return distanceAlongRoute; }
		}

		#endregion Methods
	}
}
