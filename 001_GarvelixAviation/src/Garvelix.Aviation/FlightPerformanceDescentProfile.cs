/*
 * Describes a descent by one indicated airspeed, fuel burn and vertical speed that hold at every
 * altitude. The altitude arguments are ignored, except when converting to true airspeed.
 */
using System;

namespace Garvelix.Aviation
{
	public class FlightPerformanceDescentProfile : FlightPerformanceProfile
	{
		double indicatedAirspeed;
		double fuelBurn;
		double fpm;

		public FlightPerformanceDescentProfile(string text, double indicatedAirspeed, double fuelBurn, double fpm)
			: base(text)
		{
			// The vertical speed is negative for a descent, so zero or positive values are
			// rejected.
			if (fpm >= 0)
				throw new ArgumentException("fpm");

			if (fuelBurn <= 0)
				throw new ArgumentException("fuelBurn");

			if (indicatedAirspeed <= 0)
				throw new ArgumentException("indicatedAirspeed");

			this.indicatedAirspeed = indicatedAirspeed;
			this.fuelBurn = fuelBurn;
			this.fpm = fpm;
		}

		public override FlightPerformanceProfileType Type
		{
			get { return FlightPerformanceProfileType.Descent; }
		}

		/// <summary>
		/// Exposes the IAS, indicated airspeed for this profile.
		/// </summary>
		public double IndicatedAirspeed
		{
			get { return indicatedAirspeed; }
			set
			{
				value = Math.Max(value, 10);
				value = Math.Min(value, 2000);
				if (value != indicatedAirspeed)
				{
					indicatedAirspeed = value;
					NotifyPropertyChanged();
				}
			}
		}

		public override double GetIndicatedAirspeed(double altitude)
		{
			return IndicatedAirspeed;
		}

		/// <summary>
		/// Exposes the fuel burned in FPH, fuel per hour, for this profile.
		/// </summary>
		public double FuelBurn
		{
			get { return fuelBurn; }
			set
			{
				value = Math.Max(value, 0);
				if (value != fuelBurn)
				{
					fuelBurn = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Exposes the FPM, feet per minute, for this profile.
		/// </summary>
		public double Fpm
		{
			get { return fpm; }
			set
			{
				// Forces at least 100 fpm of descent: -50 or 0 become -100, while -800 is kept.
				value = Math.Min(value, -100);
				if (value != fpm)
				{
					fpm = value;
					NotifyPropertyChanged();
				}
			}
		}

		public override double GetTrueAirspeed(double altitude)
		{
			// The fixed indicated airspeed is converted at the given altitude, so true airspeed
			// varies with altitude although IAS does not.
			return Altimetry.CalibratedAirspeedToTrueAirspeed(IndicatedAirspeed, altitude);
		}

		public double GetDescentFpm(double altitude)
		{
			return Fpm;
		}

		public double GetDescentFuel(double altitude)
		{
			return FuelBurn;
		}
	}
}
