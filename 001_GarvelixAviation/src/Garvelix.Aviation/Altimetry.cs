using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Converts between pressure, altitude and airspeeds using the ICAO standard atmosphere (ISA).
	/// Altitudes are pressure altitudes in feet, pressures in hectopascals.
	/// </summary>
	public static class Altimetry
	{
		const double SeaLevelPressure = 1013.25;
		const double SeaLevelTemperature = 288.15; // Kelvin
		const double LapseRate = 0.0019812; // Kelvin per foot (6.5 K per km)
		const double TropopauseAltitude = 36089.24; // feet
		const double PressureExponent = 5.25588; // g / (R * lapse rate)
		const double StratosphereScaleHeight = 20805.8; // feet, R * T / g at 216.65 K

		/// <summary>
		/// Gets the standard atmosphere pressure, in hPa, at the given pressure altitude in feet.
		/// </summary>
		public static double ConvertAltitudeToPressure(double altitude)
		{
			// Above the tropopause GetTemperature holds at 216.65 K, so this term yields the
			// tropopause pressure, about 226 hPa, which the next step decays exponentially.
			double pressure = SeaLevelPressure * Math.Pow(GetTemperature(altitude) / SeaLevelTemperature, PressureExponent);
			if (altitude > TropopauseAltitude)
				pressure *= Math.Exp(-(altitude - TropopauseAltitude) / StratosphereScaleHeight);
			return pressure;
		}

		/// <summary>
		/// Converts a calibrated airspeed to the true airspeed at the given pressure altitude in feet,
		/// using the standard density ratio (TAS = CAS / sqrt(sigma)).
		/// </summary>
		public static double CalibratedAirspeedToTrueAirspeed(double calibratedAirspeed, double altitude)
		{
			// Example: at 10000 ft the density ratio is about 0.7385, so 100 kt calibrated gives
			// about 116 kt true.
			return calibratedAirspeed / Math.Sqrt(GetDensityRatio(altitude));
		}

		/// <summary>
		/// Converts a true airspeed to the calibrated airspeed at the given pressure altitude in feet.
		/// </summary>
		public static double TrueAirspeedToCalibratedAirspeed(double trueAirspeed, double altitude)
		{
			return trueAirspeed * Math.Sqrt(GetDensityRatio(altitude));
		}

		/// <summary>
		/// Gets the standard temperature in Kelvin; constant above the tropopause.
		/// </summary>
		static double GetTemperature(double altitude)
		{
			// Only the upper end is clamped; negative altitudes give temperatures above sea level.
			return SeaLevelTemperature - LapseRate * Math.Min(altitude, TropopauseAltitude);
		}

		/// <summary>
		/// Gets the ratio of the standard air density at the altitude to that at sea level.
		/// </summary>
		static double GetDensityRatio(double altitude)
		{
			// Ideal gas law: pressure ratio times inverse temperature ratio, exactly 1 at altitude
			// 0.
			return ConvertAltitudeToPressure(altitude) / SeaLevelPressure * SeaLevelTemperature / GetTemperature(altitude);
		}
	}
}
