using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Collects information on an airspace penetration.
	/// </summary>
	public class PassedEntityPenetration
	{
		#region Fields

		/// <summary>
		/// exitedDistance holds the default 0 until Finish records the exit.
		/// </summary>
		double enteredDistance, exitedDistance;
		/// <summary>
		/// Lower and upper altitudes belong to the penetration points of the lower and upper limits
		/// respectively.
		/// </summary>
		double penetrationPointLowerAltitude, penetrationPointUpperAltitude;
		EarthPosition enteredPosition;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of PassedEntityPenetration.
		/// </summary>
		/// <param name="enteredDistance">Distance along the route where the airspace violation began.</param>
		/// <param name="enteredPosition">Position where airspace violation began.</param>
		/// <param name="penetrationPointLowerAltitude">Altitude of penetration point of lower limit.</param>
		/// <param name="penetrationPointUpperAltitude">Altitude of penetration point of upper limit.</param>
		public PassedEntityPenetration(EarthPosition enteredPosition, double enteredDistance, double penetrationPointLowerAltitude, double penetrationPointUpperAltitude)
		{
			// Values are stored unchecked, so a NaN distance or EarthPosition.Unknown passes
			// straight through, as the property remarks allow.
			this.enteredPosition = enteredPosition;
			this.enteredDistance = enteredDistance;
			this.penetrationPointLowerAltitude = penetrationPointLowerAltitude;
			this.penetrationPointUpperAltitude = penetrationPointUpperAltitude;
		}

		#endregion Constructors

		#region Methods and properties

		/// <summary>
		/// Stores the distance as given, NaN included, which ExitedDistance then reports as an exit
		/// that was not detected.
		/// </summary>
		internal void Finish(double exitedDistance)
		{
            this.exitedDistance = exitedDistance;
		}

		/// <summary>
		/// Exposes the position where we entered airspace.
		/// </summary>
		/// <remarks>
		/// May return EarthPosition.Unknown in cases where the departing position has
		/// not yet been exposed.
		/// </remarks>
		public EarthPosition EnteredPosition
		{
			get { return enteredPosition; }
		}

		/// <summary>
		/// Exposes the distance in miles along the route where the airspace penetration begins.
		/// </summary>
		/// <remarks>
		/// May return NaN in cases where the departing position has not yet been exposed.
		/// </remarks>
		public double EnteredDistance
		{
			get { return enteredDistance; }
		}

		/// <summary>
		/// Exposes the distance in miles along the route where the airspace
		/// penetration finishes.
		/// </summary>
		/// <remarks>
		/// Normally returns a valid number, which can be interpreted as the
		/// distance along the route. In exceptional scenarios, a legitimate
		/// NaN may be returned, which means that the route had been penetrated
		/// so deeply that the exit from the airspace volume is not detected.
		/// </remarks>
		public double ExitedDistance
		{
			get { return exitedDistance; }
		}

		/// <summary>
		/// Exposes the lower altitude where the airspace was entered.
		/// </summary>
		public double PenetrationPointLowerAltitude
		{
			get { return penetrationPointLowerAltitude; }
		}

		/// <summary>
		/// Exposes the upper altitude where the airspace was entered.
		/// </summary>
		public double PenetrationPointUpperAltitude
		{
			get { return penetrationPointUpperAltitude; }
		}

		#endregion Methods and properties
	}
}
