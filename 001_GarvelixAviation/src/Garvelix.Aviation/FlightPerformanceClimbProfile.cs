/*
 * Models a climb: one fixed indicated airspeed, plus a climb rate and a fuel burn each given at
 * sea level and at the aircraft's service ceiling. Values between those two points are
 * interpolated linearly by altitude. The constructor rejects any zero or negative input. The
 * setters instead clamp the value to a floor, and they raise a change notification only when the
 * clamped value differs from the stored one. True airspeed comes from converting the indicated
 * airspeed at the requested altitude.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class FlightPerformanceClimbProfile : FlightPerformanceProfile
	{
		double indicatedAirspeed;
		double fpmSeaLevel;
		double fpmServiceCeiling;
		double fuelBurnSeaLevel;
		double fuelBurnServiceCeiling;

		public FlightPerformanceClimbProfile(string text, double indicatedAirspeed, double fpmSeaLevel, double fpmServiceCeiling, double fuelBurnSeaLevel, double fuelBurnServiceCeiling)
			: base(text)
		{
			if (indicatedAirspeed <= 0.0)
				throw new ArgumentException("indicatedAirspeed");

			if (fpmSeaLevel <= 0.0)
				throw new ArgumentException("fpmSeaLevel");

			if (fpmServiceCeiling <= 0.0)
				throw new ArgumentException("fpmServiceCeiling");

			if (fuelBurnSeaLevel <= 0.0)
				throw new ArgumentException("fuelBurnSeaLevel");

			if (fuelBurnServiceCeiling <= 0.0)
				throw new ArgumentException("fuelBurnServiceCeiling");

			this.indicatedAirspeed = indicatedAirspeed;
			this.fpmSeaLevel = fpmSeaLevel;
			this.fpmServiceCeiling = fpmServiceCeiling;
			this.fuelBurnSeaLevel = fuelBurnSeaLevel;
			this.fuelBurnServiceCeiling = fuelBurnServiceCeiling;
		}

		public override FlightPerformanceProfileType Type
		{
			get { return FlightPerformanceProfileType.Climb; }
		}

		public double IndicatedAirspeed
		{
			get { return this.indicatedAirspeed; }
			set
			{
				// The value is clamped to the range 10 to 2000 before the comparison. Setting 2500
				// stores 2000, and setting 2500 again when 2000 is already stored raises no
				// notification.
				value = Math.Max(value, 10);
				value = Math.Min(value, 2000);
				if (value != this.indicatedAirspeed)
				{
					this.indicatedAirspeed = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The same airspeed is returned for every altitude, because a climb here is flown at one
		/// indicated speed.
		/// </summary>
		public override double GetIndicatedAirspeed(double altitude)
		{
			return this.IndicatedAirspeed;
		}

		public double FpmSeaLevel
		{
			get { return this.fpmSeaLevel; }
			set
			{
				value = Math.Max(value, 100);
				if (value != this.fpmSeaLevel)
				{
					this.fpmSeaLevel = value;
                    NotifyPropertyChanged();
				}
			}
		}

		public double FpmServiceCeiling
		{
			get { return this.fpmServiceCeiling; }
			set
			{
				value = Math.Max(value, 10);
				if (value != this.fpmServiceCeiling)
				{
					this.fpmServiceCeiling = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double FuelBurnSeaLevel
		{
			get { return this.fuelBurnSeaLevel; }
			set
			{
				// The fuel burn setters accept zero, although the constructor requires a value
				// greater than zero.
				value = Math.Max(value, 0);
				if (value != this.fuelBurnSeaLevel)
				{
					this.fuelBurnSeaLevel = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double FuelBurnServiceCeiling
		{
			get { return this.fuelBurnServiceCeiling; }
			set
			{
				value = Math.Max(value, 0);
				if (value != this.fuelBurnServiceCeiling)
				{
					this.fuelBurnServiceCeiling = value;
					NotifyPropertyChanged();
				}
			}
		}

		public override double GetTrueAirspeed(double altitude)
		{
			return Altimetry.CalibratedAirspeedToTrueAirspeed(this.IndicatedAirspeed, altitude);
		}

		public double GetClimbFuel(double altitude)
		{
			// Without an aircraft there is no ceiling to interpolate against, so the sea-level
			// figure is returned whatever the altitude.
			if (Aircraft == null)
				return this.FuelBurnSeaLevel;
			else
			{
				double ceiling = Aircraft.ServiceCeiling;
				// Altitudes above the ceiling are capped, so the result never goes past the
				// service-ceiling figure. Altitudes below zero are not clamped and extrapolate
				// beyond the sea-level figure.
				if (altitude > ceiling) altitude = ceiling;
				// Linear interpolation example: sea level 10, ceiling burn 6, service ceiling
				// 12000 and altitude 6000 give 10 + (6 - 10) * 0.5 = 8.
				return this.FuelBurnSeaLevel + ((this.FuelBurnServiceCeiling - this.FuelBurnSeaLevel) * (altitude / ceiling));
			}
		}

		public double GetClimbFpm(double altitude)
		{
			if (Aircraft == null)
				return this.FpmSeaLevel;
			else
			{
				double ceiling = Aircraft.ServiceCeiling;
				if (altitude > ceiling) altitude = ceiling;
				// Same interpolation for climb rate: 700 fpm at sea level, 100 at a 14000 ceiling,
				// and altitude 7000 give 700 + (-600 * 0.5) = 400.
				return this.FpmSeaLevel + ((this.FpmServiceCeiling - this.FpmSeaLevel) * (altitude / ceiling));
			}
		}
	}
}
