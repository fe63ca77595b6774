using System;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Supplies the environmental data the flight model needs: elevations, winds and magnetic declination.
	/// Provided by the user of the library when creating a <see cref="Trip"/>.
	/// </summary>
	public interface IFlightModelDataSupply
	{
		/// <summary>
		/// Gets the altitude in feet at which a flight departs from or arrives at the position (e.g. the aerodrome elevation).
		/// </summary>
		double GetAltitude(EarthPosition position);

		/// <summary>
		/// Gets the wind (direction it blows from, in degrees true, and speed in knots) at a time, position and altitude in feet
		/// on the given leg; Velocity.Invalid if no wind is known there.
		/// </summary>
		Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg);

		/// <summary>
		/// Calculates the magnetic declination in degrees (east positive) at a date, position and altitude in feet.
		/// </summary>
		double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning);
	}
}
