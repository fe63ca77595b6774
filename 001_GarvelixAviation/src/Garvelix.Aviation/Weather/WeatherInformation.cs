/*
 * Splits one weather group such as "-SHRA" or "VCTS" into one WeatherInformation per two-letter
 * phenomenon code. Each entry carries the intensity, the descriptor and the vicinity and recent
 * flags seen before it. Two static tables, built once in the static constructor, map codes to
 * descriptors and phenomena. Parse scans the group from left to right against them, and ToString
 * turns each entry back into words.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes the reported weather phenomenon.
	/// </summary>
	public class WeatherInformation
	{
		/// <summary>
		/// Shared lookup tables that are filled only in the static constructor and only read after
		/// that; PE and PL both map to ice pellets.
		/// </summary>
		static Dictionary<string, WeatherType> weatherTypes = new Dictionary<string, WeatherType>();
		static Dictionary<string, WeatherVariant> weatherVariants = new Dictionary<string, WeatherVariant>();

		WeatherStrength strength;
		WeatherVariant variant;
		WeatherType type;
		bool vicinity;
		bool recent;

		static WeatherInformation()
		{
			weatherTypes["DZ"] = WeatherType.Drizzle;
			weatherTypes["RA"] = WeatherType.Rain;
			weatherTypes["SN"] = WeatherType.Snow;
			weatherTypes["GR"] = WeatherType.Hail;
			weatherTypes["SQ"] = WeatherType.Squalls;
			weatherTypes["GS"] = WeatherType.SmallHail;
			weatherTypes["SG"] = WeatherType.SnowGrains;
			weatherTypes["IC"] = WeatherType.DiamondDust;
			weatherTypes["PE"] = WeatherType.IcePellets;
			weatherTypes["PL"] = WeatherType.IcePellets;
			weatherTypes["BR"] = WeatherType.Mist;
			weatherTypes["FG"] = WeatherType.Fog;
			weatherTypes["FU"] = WeatherType.Smoke;
			weatherTypes["HZ"] = WeatherType.Haze;
			weatherTypes["VA"] = WeatherType.VolcanicAsh;
			weatherTypes["DU"] = WeatherType.WidespreadDust;
			weatherTypes["SA"] = WeatherType.Sand;
			weatherTypes["SS"] = WeatherType.Sandstorm;
			weatherTypes["DS"] = WeatherType.Duststorm;
			weatherTypes["FC"] = WeatherType.FunnelCloud;
			weatherTypes["SH"] = WeatherType.Showers;
			weatherTypes["TS"] = WeatherType.Thunderstorm;
			weatherTypes["UP"] = WeatherType.UnknownPrecipitation;
			weatherTypes["PO"] = WeatherType.DustDevil;
			
			weatherVariants["MI"] = WeatherVariant.Shallow;
			weatherVariants["BC"] = WeatherVariant.Patches;
			weatherVariants["PR"] = WeatherVariant.PartialCoveringAerodrome;
			weatherVariants["DR"] = WeatherVariant.Drifting;
			weatherVariants["BL"] = WeatherVariant.Blowing;
			weatherVariants["FZ"] = WeatherVariant.Supercooled;
		}

		private WeatherInformation(WeatherStrength strength, WeatherVariant variant, WeatherType type, bool vicinity, bool recent)
		{
			this.strength = strength;
			this.variant = variant;
			this.type = type;
			this.vicinity = vicinity;
			this.recent = recent;
		}


		public static WeatherInformation[] Parse(string weatherData)
		{
			List<WeatherInformation> list = new List<WeatherInformation>();

			WeatherVariant variant = WeatherVariant.Normal;
			WeatherStrength strength = WeatherStrength.Moderate;
			bool vicinity = false;
			bool recent = false;

			// The prefixes are only recognised in the order VC then RE, and each is removed before
			// the scan.
			if (weatherData.StartsWith("VC"))
			{
				vicinity = true;
				weatherData = weatherData.Substring(2);
			}

			if (weatherData.StartsWith("RE"))
			{
				recent = true;
				weatherData = weatherData.Substring(2);
			}

			// Strength and variant carry over to every later code in the group, so "-SHRA" yields
			// light showers and light rain, and "+TSRA" yields heavy thunderstorm and heavy rain.
			for (int i = 0; i < weatherData.Length; i++)
			{
				if (weatherData[i] == '-') strength = WeatherStrength.Light;
				else if (weatherData[i] == '+') strength = WeatherStrength.Heavy;
				else
				{
					WeatherVariant typeVariant;

					// Descriptors are tried before phenomena; a recognised pair takes two
					// characters, through the i += 1 plus the loop increment.
					if (WeatherInformation.weatherVariants.TryGetValue(weatherData.Substring(i, 2), out typeVariant))
					{
						variant = typeVariant;
						i += 1;
					}
					else
					{
						WeatherType type;

						if (WeatherInformation.weatherTypes.TryGetValue(weatherData.Substring(i, 2), out type))
						{
							list.Add(new WeatherInformation(strength, variant, type, vicinity, recent));
							i += 1;
						}
						else
						{
							// An unknown pair breaks into an attached debugger and is skipped
							// without adding an entry.
							System.Diagnostics.Debugger.Break();
							i += 1;
						}
					}
				}
			}

			return list.ToArray();
		}

		public override string ToString()
		{
			string s = string.Empty;

			if (this.Recent) s += "Recent ";
			// Moderate strength and Normal variant, the defaults Parse starts from, add no words;
			// other values are written with their enum names.
			if (this.Strength != WeatherStrength.Moderate) s += this.Strength.ToString() + " ";
			if (this.Variant != WeatherVariant.Normal) s += this.Variant.ToString() + " ";

			s += Obstruction.GetFriendlyEnum(typeof(WeatherType), this.Type);

			if (this.Vicinity) s += " in vicinity";

			return s;
		}


		/// <summary>
		/// Gets a value indicating whether the weather phenomenon is recent.
		/// </summary>
		public bool Recent { get { return this.recent; } }

		/// <summary>
		/// Gets a value indicating whether the weather phenomenon takes place in the weather informtaion source's vicinity.
		/// </summary>
		public bool Vicinity { get { return this.vicinity; } }

		/// <summary>
		/// Gets a value describing the weather phenomenon's strength.
		/// </summary>
		public WeatherStrength Strength { get { return this.strength; } }

		/// <summary>
		/// Gets a value describing, with regards to the weather phenomenon, how the affected object is laid out.
		/// </summary>
		public WeatherVariant Variant { get { return this.variant; } }

		/// <summary>
		/// Gets a value describing the weather phenomenon's type.
		/// </summary>
		public WeatherType Type { get { return this.type; } }
	}
}
