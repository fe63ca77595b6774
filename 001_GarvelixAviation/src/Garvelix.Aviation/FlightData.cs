using System;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// The simple model of a leg: flown entirely at its effective level with one wind,
	/// solved with the wind triangle. Used where the full flight model is not available.
	/// </summary>
	public class FlightData : LegModelBase
	{
		private double trueTrack;

		private double magneticTrack;

		private double trueHeading;

		private double magneticHeading;

		private double groundSpeed;

		private TimeSpan time;

		private double trueAirspeed;

		private double fuelBurn;

		private Velocity wind;

		private FlightData()
		{
		}

		/// <summary>
		/// Calculates the leg at its effective level, with the wind at its midpoint.
		/// </summary>
		/// <param name="leg">The leg, joined to its start.</param>
		/// <param name="dataSupply">Supplies the wind and the magnetic declination.</param>
		/// <param name="cruiseProfile">The profile flown if the leg has none of its own.</param>
		/// <param name="date">The time of flight.</param>
		public static FlightData Calculate(RhumbLineLeg leg, IFlightModelDataSupply dataSupply, CruiseProfile cruiseProfile, DateTime date)
		{
			// A profile set on the leg takes precedence over the profile passed in.
			CruiseProfile profile = leg.CruiseProfile ?? cruiseProfile;
			double altitude = leg.EffectiveLevel.GetAltitude(0);
			EarthPosition midpoint = leg.GetPositionAtFraction(0.5);

			FlightData data = new FlightData();
			data.trueTrack = leg.Track;
			data.trueAirspeed = profile.GetTrueAirspeed(altitude);
			data.wind = dataSupply.GetWind(date, midpoint, altitude, leg);
			// With no wind data the leg is solved in calm air rather than failing.
			if (data.wind == Velocity.Invalid)
				data.wind = Velocity.Empty;

			Velocity hng = Velocity.FindHeadingAndGroundspeed(data.wind, data.trueTrack, data.trueAirspeed);
			// Unflyable when no heading solves the wind triangle or the ground speed is zero or
			// less; the NaN then flows through hours into the fuel burn.
			bool flyable = hng != Velocity.Invalid && hng.Speed > 0;
			double hours = flyable ? leg.Distance / hng.Speed : double.NaN;
			data.trueHeading = flyable ? hng.Direction : double.NaN;
			data.groundSpeed = flyable ? hng.Speed : double.NaN;
			data.time = flyable ? TimeSpan.FromHours(hours) : TimeSpan.Zero;
			// Extra time at start is burned at the cruise flow of the leg level, so fuel is the
			// flow times total hours.
			data.fuelBurn = profile.GetFuelBurn(altitude) * (hours + leg.ExtraTimeAtStart.TotalHours);

			// Great-circle legs take the declination at their start, other legs at their midpoint.
			EarthPosition position = leg.CourseType == CourseType.GreatCircle ? leg.Start.Position : midpoint;
			MagneticDeclinationWarning warning;
			double declination = dataSupply.CalculateMagneticDeclination(date, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, (float)altitude, out warning);
			// Declination is subtracted: a true track of 90 with a declination of 5 gives a
			// magnetic track of 85.
			data.magneticTrack = data.trueTrack - declination;
			data.magneticHeading = data.trueHeading - declination;
			return data;
		}

		/// <summary>
		/// The true track (degrees) of the leg.
		/// </summary>
		public override double TrueTrack
		{
			get { return trueTrack; }
		}

		/// <summary>
		/// The magnetic track (degrees) of the leg.
		/// </summary>
		public override double MagneticTrack
		{
			get { return magneticTrack; }
		}

		/// <summary>
		/// The true heading (degrees) that corrects for the wind; NaN if the wind is too strong to fly the leg.
		/// </summary>
		public override double TrueHeading
		{
			get { return trueHeading; }
		}

		/// <summary>
		/// The magnetic heading (degrees) that corrects for the wind.
		/// </summary>
		public override double MagneticHeading
		{
			get { return magneticHeading; }
		}

		/// <summary>
		/// The ground speed in knots; NaN if the wind is too strong to fly the leg.
		/// </summary>
		public override double GroundSpeed
		{
			get { return groundSpeed; }
		}

		/// <summary>
		/// The time flying the leg, not including the extra time at start; zero if the wind is too strong to fly the leg.
		/// </summary>
		public override TimeSpan Time
		{
			get { return time; }
		}

		/// <summary>
		/// The true airspeed in knots.
		/// </summary>
		public override double TrueAirspeed
		{
			get { return trueAirspeed; }
		}

		/// <summary>
		/// The fuel burn, including the extra time at start; NaN if the wind is too strong to fly the leg.
		/// </summary>
		public override double FuelBurn
		{
			get { return fuelBurn; }
		}

		/// <summary>
		/// The wind at the midpoint of the leg.
		/// </summary>
		public override Velocity Wind
		{
			get { return wind; }
		}
	}
}
