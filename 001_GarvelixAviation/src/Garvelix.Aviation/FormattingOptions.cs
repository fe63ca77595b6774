using System;
using System.Globalization;
using System.Xml;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Collects options for how values are formatted for display.
	/// </summary>
	public class FormattingOptions
	{
		/// <summary>
		/// These are conversion factors: US and imperial gallons per litre, nautical miles per
		/// statute mile, nautical miles per kilometre, and metres per foot. KNOTS and KPH also
		/// convert distances, because a knot is one nautical mile per hour.
		/// </summary>
		private const double USGALLONS = 0.264172052;
		private const double IMPGALLONS = 0.219969157;
		private const double KNOTS = 0.868976242;
		private const double KPH = 0.539956803;
		private const double FEET = 0.3048;

		private static FormattingOptions _default;

		private DistanceType distanceType;
		private LengthType lengthType;
		private LiquidVolumeType liquidVolumeType;
		/// <summary>
		/// -1 is not a defined speed unit. It means no speed unit was chosen, so the SpeedType
		/// getter follows DistanceType until a unit is assigned.
		/// </summary>
		private SpeedType speedType = (SpeedType)(-1);
		private VerticalDistanceType verticalDistanceType;
		private MassType massType;
		private PositionType positionType;
		private PressureType pressureType;
		private VisibilityType visibilityType;

		private bool showLocalTime = false;
		private string customDateFormat;

		/// <summary>
		/// A single shared instance, created on first access and kept for the life of the process.
		/// </summary>
		public static FormattingOptions Default
		{
			get
			{
				if (_default == null)
				{
					_default = new FormattingOptions();
				}
				return _default;
			}
		}

		public event EventHandler OptionsChanged;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FormattingOptions()
		{
			// This equals the field's initial value, so the setter raises no OptionsChanged here.
			ShowLocalTime = false;
			customDateFormat = "dd MMM yyyy";
		}

		#region Misc Formatting Methods

		/// <summary>
		/// Formats a currency.
		/// </summary>
		public string FormatCurrency(decimal value)
		{
			// "c" uses the current culture's currency symbol and decimal places.
			return value.ToString("c");
		}

		/// <summary>
		/// Gets the two-letter ISO code of the region that the computer 
		/// is currently located in.
		/// </summary>
		public static string CountryCode
		{
			get
			{
				if (RegionInfo.CurrentRegion != null)
					return RegionInfo.CurrentRegion.TwoLetterISORegionName;
				return null;
			}
		}

		/// <summary>
		/// Raises the <see cref="OptionsChanged"/> event.
		/// </summary>
		protected virtual void OnOptionsChanged(EventArgs e)
		{
			if (OptionsChanged != null)
			{
				OptionsChanged(this, e);
			}
		}

		/// <summary>
		/// Formats the wind vector as a string.
		/// </summary>
		public string FormatWindVector(Velocity velocity)
		{
			// The direction is normalised and padded to three digits. The speed is converted to
			// the display unit and padded to at least two digits. For example, 270 and 8 kt give
			// "270/08".
			string dir = BearingUtilities.Normalize(velocity.Direction).ToString("000");
			string speed = ConvertSpeed(velocity.Speed).ToString("00");
			return dir + "/" + speed;
		}

		#endregion

		#region Position

		/// <summary>
		/// Gets or sets the way a position is formatted when 
		/// expressed as a string.
		/// </summary>
		public PositionType PositionType
		{
			get
			{
				return positionType;
			}
			set
			{
				// Only a real change raises OptionsChanged. The other unit setters follow the same
				// rule.
				if (value != positionType)
				{
					positionType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Formats an earth position according to the current options.
		/// </summary>
		public string FormatPosition(EarthPosition position)
		{
			// Dms is shown with no decimals and Dm with two. Degrees uses three decimals joined by
			// the current culture's list separator. Any other value throws NotSupportedException.
			switch (PositionType)
			{
				case PositionType.Dms:
					return position.ToStringDms(CultureInfo.CurrentCulture, 0);
				case PositionType.Dm:
					return position.ToStringDm(CultureInfo.CurrentCulture, 2);
				case PositionType.Degrees:
					CultureInfo culture = CultureInfo.CurrentCulture;
					return position.LatitudeInDegrees.ToString("f3", culture) +
						culture.TextInfo.ListSeparator +
						position.LongitudeInDegrees.ToString("f3", culture);
				default:
					throw new NotSupportedException();
			}
		}

		#endregion

		#region Pressure

		/// <summary>
		/// Gets or sets the units used when formatting pressures.
		/// </summary>
		public PressureType PressureType
		{
			get
			{
				return pressureType;
			}
			set
			{
				if (value != pressureType)
				{
					pressureType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a string that represents the current pressure units.
		/// </summary>
		public string GetPressureUnits()
		{
			// Inches are labelled "Hg". Every other pressure type is treated and labelled as
			// hectopascals.
			if (pressureType == PressureType.Inches)
			{
				return "Hg";
			}
			return "hPa";
		}

		/// <summary>
		/// Formats a pressure.
		/// </summary>
		/// <param name="pressureHPa">Pressure in hectopascals.</param>
		public string FormatPressure(float pressureHPa)
		{
			return FormatPressure(pressureHPa, true);
		}

		/// <summary>
		/// Formats a pressure.
		/// </summary>
		/// <param name="pressureHPa">Pressure in hectopascals.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatPressure(float pressureHPa, bool units)
		{
			float converted = ConvertPressure(pressureHPa);
			string unitString = units ? " " + GetPressureUnits() : string.Empty;
			// Inches are shown to two decimals and hectopascals as whole numbers. For example,
			// 1013.25 hPa gives "29.92 Hg" or "1013 hPa".
			if (PressureType == PressureType.Inches)
			{
				return converted.ToString("f2") + unitString;
			}
			return converted.ToString("f0") + unitString;
		}

		/// <summary>
		/// Converts a pressure to the display format.
		/// </summary>
		/// <param name="pressureHPa">Pressure in hectopascals.</param>
		public float ConvertPressure(float pressureHPa)
		{
			if (PressureType == PressureType.Inches)
			{
				// There are 33.8637 hPa per inch of mercury.
				return pressureHPa / 33.8637F;
			}
			return pressureHPa;
		}

		/// <summary>
		/// Converts a pressure from the display format.
		/// </summary>
		/// <param name="displayValue">Value in the display format.</param>
		public float ConvertPressureBack(float displayValue)
		{
			if (PressureType == PressureType.Inches)
			{
				displayValue = displayValue * 33.8637F;
			}
			return displayValue;
		}

		/// <summary>
		/// Converts a string of input into a pressure.
		/// </summary>
		/// <param name="input">Pressure measured in the current format.</param>
		public float ConvertPressureBack(string input)
		{
			string units = GetPressureUnits();
			// The suffix is stripped only when it matches the current unit exactly. A leftover
			// space is accepted by the parse. Unparseable text gives NaN instead of throwing, but
			// a null input throws at EndsWith.
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				return ConvertPressureBack((float)result);
			}
			return float.NaN;
		}

		#endregion

		#region Visibility

		/// <summary>
		/// Gets or sets the units used when formatting visibilities.
		/// </summary>
		public VisibilityType VisibilityType
		{
			get
			{
				return visibilityType;
			}
			set
			{
				if (value != visibilityType)
				{
					visibilityType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a string that represents the current visibility units.
		/// </summary>
		public string GetVisibilityUnits()
		{
			if (visibilityType == VisibilityType.StatuteMiles)
			{
				return "mi";
			}
			return "m";
		}

		/// <summary>
		/// Formats a visibility.
		/// </summary>
		/// <param name="visibilityMetres">Visibility in metres.</param>
		public string FormatVisibility(float visibilityMetres)
		{
			return FormatVisibility(visibilityMetres, true);
		}

		/// <summary>
		/// Formats a visibility.
		/// </summary>
		/// <param name="visibilityMetres">Visibility in metres.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatVisibility(float visibilityMetres, bool units)
		{
			float converted = ConvertVisibility(visibilityMetres);
			string unitString = units ? " " + GetVisibilityUnits() : string.Empty;
			if (VisibilityType == VisibilityType.StatuteMiles)
			{
				// Statute miles are shown to two decimals, so 5000 m gives "3.11 mi". Metres are
				// shown as whole numbers.
				return converted.ToString("f2") + unitString;
			}
			return converted.ToString("f0") + unitString;
		}

		/// <summary>
		/// Converts a visibility to the display format.
		/// </summary>
		/// <param name="visibilityMetres">Visibility in metres.</param>
		public float ConvertVisibility(float visibilityMetres)
		{
			if (VisibilityType == VisibilityType.StatuteMiles)
			{
				// There are 1609.344 metres per statute mile.
				return visibilityMetres / 1609.344F;
			}
			return visibilityMetres;
		}

		/// <summary>
		/// Converts a visibility from the display format.
		/// </summary>
		/// <param name="displayValue">Value in the display format.</param>
		public float ConvertVisibilityBack(float displayValue)
		{
			if (VisibilityType == VisibilityType.StatuteMiles)
			{
				displayValue = displayValue * 1609.344F;
			}
			return displayValue;
		}

		/// <summary>
		/// Converts a string of input into a visibility.
		/// </summary>
		/// <param name="input">Visibility measured in the current format.</param>
		public float ConvertVisibilityBack(string input)
		{
			string units = GetVisibilityUnits();
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				return ConvertVisibilityBack((float)result);
			}
			return float.NaN;
		}

		#endregion

		#region Mass

		/// <summary>
		/// Gets or sets the units used when formatting mass values.
		/// </summary>
		public MassType MassType
		{
			get
			{
				return massType;
			}
			set
			{
				if (value != massType)
				{
					massType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a string that represents the current mass units.
		/// </summary>
		public string GetMassUnits()
		{
			// Any type other than Kilograms is labelled "lb", but ConvertMass converts only for
			// Pounds.
			if (MassType == MassType.Kilograms) { return "kg"; }
			return "lb";
		}

		/// <summary>
		/// Formats a mass.
		/// </summary>
		/// <param name="mass">Mass in kilograms.</param>
		public string FormatMass(double mass)
		{
			return FormatMass(mass, true);
		}

		/// <summary>
		/// Formats a mass.
		/// </summary>
		/// <param name="mass">Mass in kilograms.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatMass(double mass, bool units)
		{
			mass = ConvertMass(mass);
			string unitString = units ? " " + GetMassUnits() : string.Empty;
			return mass.ToString("f1") + unitString;
		}

		/// <summary>
		/// Converts mass in kilograms to the display format.
		/// </summary>
		public double ConvertMass(double mass)
		{
			if (MassType == MassType.Pounds)
				return mass / 0.45359237; /* http://en.wikipedia.org/wiki/Kilogram */
			return mass;
		}

		/// <summary>
		/// Converts mass from the display format to kilograms.
		/// </summary>
		public double ConvertMassBack(double input)
		{
			if (MassType == MassType.Pounds)
				input = input * 0.45359237; /* http://en.wikipedia.org/wiki/Kilogram */
			return input;
		}

		/// <summary>
		/// Converts a string of input into a mass.
		/// </summary>
		/// <param name="input">Mass measured in the current format, or appended with kg or lb.</param>
		public double ConvertMassBack(string input)
		{
			double mass;
			// An explicit "lb" or "kg" suffix overrides MassType and is matched
			// case-insensitively. So "10 lb" always returns about 4.54 kg. Text without a suffix
			// is read in the current unit.
			if (input.EndsWith("lb", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 2).Trim();
				if (TryParseDouble(input, out mass))
				{
					return mass * 0.45359237; /* http://en.wikipedia.org/wiki/Kilogram */
				}
				return double.NaN;
			}
			if (input.EndsWith("kg", StringComparison.InvariantCultureIgnoreCase))
			{
				input = input.Substring(0, input.Length - 2).Trim();
				if (TryParseDouble(input, out mass))
				{
					return mass;
				}
				return double.NaN;
			}
			if (TryParseDouble(input, out mass))
			{
				return ConvertMassBack(mass);
			}
			return double.NaN;
		}

		#endregion

		#region Liquid Volume

		/// <summary>
		/// Gets or sets the units used when formatting liquid volume values.
		/// </summary>
		public LiquidVolumeType LiquidVolumeType
		{
			get
			{
				return liquidVolumeType;
			}
			set
			{
				if (value != liquidVolumeType)
				{
					liquidVolumeType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets a string that represents the current liquid volume units.
		/// </summary>
		public string GetLiquidVolumeUnits()
		{
			// Both gallon types share the "gal" label. Reading a string back therefore depends on
			// the current LiquidVolumeType.
			if (LiquidVolumeType == LiquidVolumeType.Litres) { return "ltr"; }
			return "gal";
		}

		/// <summary>
		/// Formats a liquid volume.
		/// </summary>
		/// <param name="volume">Volume in litres.</param>
		public string FormatLiquidVolume(double volume)
		{
			return FormatLiquidVolume(volume, true);
		}

		/// <summary>
		/// Formats a liquid volume.
		/// </summary>
		/// <param name="volume">Volume in litres.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatLiquidVolume(double volume, bool units)
		{
			volume = ConvertLiquidVolume(volume);
			string unitString = units ? " " + GetLiquidVolumeUnits() : string.Empty;
			return volume.ToString("f1") + unitString;
		}

		/// <summary>
		/// Converts a liquid volume measured in litres to the display format.
		/// </summary>
		/// <param name="volume">Volume in litres.</param>
		public double ConvertLiquidVolume(double volume)
		{
			// An unknown type throws here, while ConvertLiquidVolumeBack returns such input
			// unchanged.
			if (LiquidVolumeType == LiquidVolumeType.USGallons)
			{
				// For example, 100 litres gives 26.4 US gallons or 22.0 imperial gallons.
				return volume * USGALLONS;
			}
			if (LiquidVolumeType == LiquidVolumeType.ImperialGallons)
			{
				return volume * IMPGALLONS;
			}
			else if (LiquidVolumeType == LiquidVolumeType.Litres)
			{
				return volume;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Converts a liquid volume to litres from the display format.
		/// </summary>
		/// <param name="input">Volume in the display format.</param>
		public double ConvertLiquidVolumeBack(double input)
		{
			if (LiquidVolumeType == LiquidVolumeType.USGallons)
			{
				input = input / USGALLONS;
			}
			else if (LiquidVolumeType == LiquidVolumeType.ImperialGallons)
			{
				input = input / IMPGALLONS;
			}
			// don't do anything if units are in Litres since
			// it is already in litres
			return input;
		}

		/// <summary>
		/// Converts a string of input into a liquid volume.
		/// </summary>
		/// <param name="input">Volume measured in the current format.</param>
		public double ConvertLiquidVolumeBack(string input)
		{
			string units = GetLiquidVolumeUnits();
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				return ConvertLiquidVolumeBack(result);
			}
			return double.NaN;
		}

		#endregion

		#region Speed

		/// <summary>
		/// Gets a string that represents the current speed units.
		/// </summary>
		public string GetSpeedUnits()
		{
			// Any speed type other than Knots or MilesPerHour is labelled "kph".
			if (SpeedType == SpeedType.Knots) { return "kt"; }
			if (SpeedType == SpeedType.MilesPerHour) { return "mph"; }
			return "kph";
		}

		/// <summary>
		/// Converts a speed measured in knots to the display format.
		/// </summary>
		/// <param name="speedInKnots">Speed in knots.</param>
		public double ConvertSpeed(double speedInKnots)
		{
			if (SpeedType == SpeedType.MilesPerHour)
			{
				// KNOTS and KPH are nautical miles per display unit, so dividing converts out of
				// knots. For example, 100 kt gives 115.1 mph or 185.2 km/h.
				speedInKnots = speedInKnots / KNOTS;
			}
			else if (SpeedType == SpeedType.KilometresPerHour)
			{
				speedInKnots = speedInKnots / KPH;
			}
			return speedInKnots;
		}

		/// <summary>
		/// Converts a speed to knots from the display format.
		/// </summary>
		/// <param name="speedInConvertedUnits">Speed in the display format.</param>
		public double ConvertSpeedBack(double speedInConvertedUnits)
		{
			if (SpeedType == SpeedType.MilesPerHour)
			{
				speedInConvertedUnits = speedInConvertedUnits * KNOTS;
			}
			else if (SpeedType == SpeedType.KilometresPerHour)
			{
				speedInConvertedUnits = speedInConvertedUnits * KPH;
			}
			return speedInConvertedUnits;
		}

		/// <summary>
		/// Formats a speed.
		/// </summary>
		/// <param name="speed">Speed in knots.</param>
		public string FormatSpeed(double speed)
		{
			return FormatSpeed(speed, true);
		}

		/// <summary>
		/// Formats a speed.
		/// </summary>
		/// <param name="speed">Speed in knots.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatSpeed(double speed, bool units)
		{
			speed = ConvertSpeed(speed);
			string unitString = units ? " " + GetSpeedUnits() : string.Empty;
			// Values below 9.95 keep one decimal. From 9.95 up they are whole numbers, so 9.94
			// shows "9.9" and 9.95 shows "10". "n" formats add group separators.
			if (speed < 9.95)
			{
				return speed.ToString("n1") + unitString;
			}
			else
			{
				return speed.ToString("n0") + unitString;
			}
		}

		/// <summary>
		/// Converts a string in the display format to a speed in knots.
		/// </summary>
		public double ConvertSpeedBack(string input)
		{
			string units = GetSpeedUnits();
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				result = ConvertSpeedBack(result);
				return result;
			}
			return double.NaN;
		}

		#endregion

		#region Length

		/// <summary>
		/// Gets a string that represents the current length units.
		/// </summary>
		public string GetLengthUnits()
		{
			// This reads the field directly. Any type other than Metres is treated as feet.
			if (lengthType == LengthType.Metres) { return "m"; }
			return "ft";
		}

		/// <summary>
		/// Formats a length in metres according to the current formatting options.
		/// </summary>
		/// <param name="lengthMetres">The length in metres.</param>
		public string FormatLength(double lengthMetres)
		{
			return FormatLength(lengthMetres, true);
		}

		/// <summary>
		/// Formats a length in metres according to the current formatting options.
		/// </summary>
		/// <param name="lengthMetres">The length in metres.</param>
		/// <param name="units">Whether to include the units as part of the string.</param>
		public string FormatLength(double lengthMetres, bool units)
		{
			double converted = ConvertLength(lengthMetres);
			string unitString = units ? " " + GetLengthUnits() : string.Empty;
			// Lengths are shown as whole numbers with group separators, so 1000 m in feet shows
			// "3,281 ft".
			return converted.ToString("n0") + unitString;
		}

		/// <summary>
		/// Converts a distance expressed in metres to the display format.
		/// </summary>
		/// <param name="lengthMetres">The length in metres.</param>
		public double ConvertLength(double lengthMetres)
		{
			if (lengthType == LengthType.Feet)
			{
				lengthMetres = lengthMetres / FEET;
			}
			return lengthMetres;
		}

		/// <summary>
		/// Converts a distance from the display format to metres.
		/// </summary>
		/// <param name="input">The length in the display format.</param>
		public double ConvertLengthBack(double input)
		{
			if (lengthType == LengthType.Feet)
			{
				input = input * FEET;
			}
			return input;
		}

		#endregion

		#region Distance

		/// <summary>
		/// Gets a string that represents the current distance units.
		/// </summary>
		public string GetDistanceUnits()
		{
			// Any distance type other than NauticalMiles or StatuteMiles is labelled "km".
			if (DistanceType == DistanceType.NauticalMiles) { return "nm"; }
			if (DistanceType == DistanceType.StatuteMiles) { return "mi"; }
			return "km";
		}

		/// <summary>
		/// Formats a distance.
		/// </summary>
		/// <param name="distance">Distance in nautical miles.</param>
		public string FormatDistance(double distance)
		{
			return FormatDistance(distance, true);
		}


		/// <summary>
		/// Converts a distance expressed in nautical miles to the display format.
		/// </summary>
		/// <param name="distance">Distance in nautical miles.</param>
		public double ConvertDistance(double distance)
		{
			if (DistanceType == DistanceType.StatuteMiles)
			{
				// The speed factors are reused here. For example, 10 nm gives 11.5 mi or 18.5 km.
				distance = distance / KNOTS;
			}
			else if (DistanceType == DistanceType.Kilometres)
			{
				distance = distance / KPH;
			}
			return distance;
		}

		/// <summary>
		/// Formats a distance.
		/// </summary>
		/// <param name="distance">Distance in nautical miles.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatDistance(double distance, bool units)
		{
			distance = ConvertDistance(distance);
			string unitString = units ? " " + GetDistanceUnits() : string.Empty;
			// The switch to whole numbers at 9.95 matches FormatSpeed.
			if (distance < 9.95)
			{
				return distance.ToString("n1") + unitString;
			}
			else
			{
				return distance.ToString("n0") + unitString;
			}
		}

		/// <summary>
		/// Converts a distance from the display format to nautical miles.
		/// </summary>
		/// <param name="input">Distance in the display format.</param>
		public double ConvertDistanceBack(double input)
		{
			if (DistanceType == DistanceType.StatuteMiles)
			{
				input = input * KNOTS;
			}
			else if (DistanceType == DistanceType.Kilometres)
			{
				input = input * KPH;
			}
			return input;
		}

		/// <summary>
		/// Converts a string of input into a distance.
		/// </summary>
		/// <param name="input">Distance measured in the current format.</param>
		public double ConvertDistanceBack(string input)
		{
			string units = GetDistanceUnits();
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				return ConvertDistanceBack(result);
			}
			return double.NaN;
		}

		/// <summary>
		/// Gets or sets the display format used for lengths.
		/// </summary>
		public LengthType LengthType
		{
			get
			{
				return lengthType;
			}
			set
			{
				if (value != lengthType)
				{
					lengthType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the custom date format string to be used.
		/// </summary>
		public string CustomDateFormat
		{
			get
			{
				return customDateFormat;
			}
			set
			{
				// If this is null or empty, FormatDate falls back to the culture's short date
				// pattern.
				if (value != customDateFormat)
				{
					customDateFormat = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}


		#endregion

		#region Time

		/// <summary>
		/// Formats a time span.
		/// </summary>
		public string FormatTimeSpan(TimeSpan elapsed)
		{
			return FormatTimeSpan(elapsed, true);
		}

		/// <summary>
		/// Formats a time span.
		/// </summary>
		public string FormatTimeSpan(TimeSpan elapsed, bool verbose)
		{
			if (verbose)
			{
				// Hours are truncated and minutes are the remainder, so 90.5 minutes shows "1 hr
				// 30 m". Seconds are rounded, so 59.6 s shows "60 sec". A negative span falls
				// through to the seconds branch.
				if (elapsed.TotalHours >= 1)
				{
					return ((int)elapsed.TotalHours).ToString() + " hr " +
						elapsed.Minutes.ToString("n0") + " m";
				}
				else if (elapsed.TotalMinutes >= 1)
				{
					return ((int)elapsed.TotalMinutes).ToString() + " min";
				}
				return elapsed.TotalSeconds.ToString("n0") + " sec";
			}
			else
			{
				if (elapsed.TotalHours >= 1)
				{
					return ((int)elapsed.TotalHours).ToString() + "h " +
						elapsed.Minutes.ToString("n0") + "m";
				}
				else if (elapsed.TotalMinutes >= 1)
				{
					return ((int)elapsed.TotalMinutes).ToString() + "m";
				}
				return elapsed.TotalSeconds.ToString("n0") + "s";
			}
		}

		/// <summary>
		/// Converts a time from the display format to a DateTime instance in 
		/// the appropriate time zone.
		/// </summary>
		public DateTime ConvertDateTimeBack(DateTime dateTime)
		{
			// The incoming Kind is ignored. The value is read in the current display zone, and
			// local values are then moved to UTC, so the result is always of Utc kind.
			if (ShowLocalTime)
			{
				dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
			}
			else
			{
				dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			}
			if (dateTime.Kind == DateTimeKind.Local)
			{
				// Convert to UTC for basic internal storage scheme.
				dateTime = dateTime.ToUniversalTime();
			}
			return dateTime;
		}


		/// <summary>
		/// Converts a DateTime instance to the appropriate time zone.
		/// </summary>
		public DateTime ConvertDateTime(DateTime dateTime)
		{
			// A value of Unspecified kind is returned unchanged, whatever the display zone.
			if (dateTime.Kind == DateTimeKind.Utc && ShowLocalTime)
			{
				return dateTime.ToLocalTime();
			}
			if (dateTime.Kind == DateTimeKind.Local && !ShowLocalTime)
			{
				return dateTime.ToUniversalTime();
			}
			return dateTime;
		}

		/// <summary>
		/// Gets a string that represents the current time units.
		/// </summary>
		public string GetTimeUnits()
		{
			if (ShowLocalTime)
			{
				return "L";
			}
			return "Z";
		}

		/// <summary>
		/// Formats a time.
		/// </summary>
		public string FormatTime(DateTime time)
		{
			return FormatTime(time, true);
		}

		/// <summary>
		/// Formats a time.
		/// </summary>
		public string FormatTime(DateTime time, bool units)
		{
			// MinValue and MaxValue are shown as "ERROR" and are never converted.
			if (time == DateTime.MinValue || time == DateTime.MaxValue)
			{
				return "ERROR";
			}
			time = ConvertDateTime(time);
			string unitString = units ? " " + GetTimeUnits() : string.Empty;
			// The time is shown on a 24-hour clock, followed by "L" for local time or "Z" for UTC.
			return time.ToString("HH:mm") + unitString;
		}

		/// <summary>
		/// Formats a date.
		/// </summary>
		/// <param name="dateTime">The date to format.</param>
		/// <param name="friendly">True to format as 'Today', 'Yesterday', 'Tomorrow' 
		/// etc. if applicable.</param>
		public string FormatDate(DateTime dateTime, bool friendly)
		{
			if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
			{
				return "ERROR";
			}
			DateTime converted = ConvertDateTime(dateTime);

			string result;
			try
			{
				// The friendly labels are used only for local display. They compare the local
				// calendar date with today's local date.
				if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date)
				{
					result = "Today";
				}
				else if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(1))
				{
					result = "Tomorrow";
				}
				else if (friendly && ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(-1))
				{
					result = "Yesterday";
				}
				else if (customDateFormat != null && customDateFormat.Length > 0)
				{
					result = converted.ToString(customDateFormat);
				}
				else
				{
					result = converted.ToShortDateString();
				}
			}
			catch
			{
				// This also catches a FormatException from an invalid custom format, which then
				// falls back to the short date.
				result = converted.ToShortDateString();
			}
			return result;
		}

		/// <summary>
		/// Formats a date and time.
		/// </summary>
		/// <param name="dateTime">The date and time to format.</param>
		public string FormatDateTime(DateTime dateTime)
		{
			return FormatDateTime(dateTime, false);
		}

		/// <summary>
		/// Formats a date and time.
		/// </summary>
		/// <param name="dateTime">The date and time to format.</param>
		/// <param name="friendly">True to format as 'Today', 'Yesterday', 'Tomorrow' 
		/// etc. if applicable.</param>
		public string FormatDateTime(DateTime dateTime, bool friendly)
		{
			// The time part always carries its unit suffix.
			return FormatDate(dateTime, friendly) + " " + FormatTime(dateTime);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show times in 
		/// local time (true) or UTC (false).
		/// </summary>
		public bool ShowLocalTime
		{
			get { return showLocalTime; }
			set
			{
				if (value != showLocalTime)
				{
					showLocalTime = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Vertical Level

		/// <summary>
		/// Formats an aviation vertical level.
		/// </summary>
		public string FormatLevel(VerticalPosition level)
		{
			// Special levels are checked before the level type. A flight level of 0 shows "SFC".
			// Others are padded to at least two digits, so 5 shows "FL05" and 350 shows "FL350".
			if (level == VerticalPosition.Invalid)
			{
				return string.Empty;
			}
			else if (level == VerticalPosition.SeaLevel)
			{
				return "MSL";
			}
			else if (level == VerticalPosition.Surface)
			{
				return "SFC";
			}
			else if (level == VerticalPosition.Unlimited)
			{
				return "UNL";
			}
			else if (level.Type == VerticalPositionType.Altitude)
			{
				// When displaying in metres, FormatVerticalDistance still adds the unit. For
				// example, 1000 ft shows "305m".
				return FormatVerticalDistance(level.Value, false, false);
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				if (level.Value == 0)
					return "SFC";
				else
					return "FL" + level.Value.ToString("00");
			}
			// This covers every other level type, which is shown as a height with " AGL" appended.
			return FormatVerticalDistance(level.Value, false, false) + " AGL";
		}

		#endregion

		#region Vertical Distance

		/// <summary>
		/// Gets or sets the units used when formatting vertical distance values.
		/// </summary>
		public VerticalDistanceType VerticalDistanceType
		{
			get
			{
				return verticalDistanceType;
			}
			set
			{
				if (value != verticalDistanceType)
				{
					verticalDistanceType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a string that represents the current vertical distance units.
		/// </summary>
		public string GetVerticalDistanceUnits()
		{
			if (VerticalDistanceType == VerticalDistanceType.Feet) { return "ft"; }
			return "m";
		}

		/// <summary>
		/// Converts a vertical distance measured in feet to the display format.
		/// </summary>
		/// <param name="distanceInFeet">Vertical distance in feet.</param>
		public double ConvertVerticalDistance(double distanceInFeet)
		{
			if (VerticalDistanceType == VerticalDistanceType.Metres)
			{
				distanceInFeet = distanceInFeet * FEET;
			}
			return distanceInFeet;
		}

		/// <summary>
		/// Converts a vertical distance to feet from the display format.
		/// </summary>
		/// <param name="distanceInConvertedUnits">Vertical distance in the display format.</param>
		public double ConvertVerticalDistanceBack(double distanceInConvertedUnits)
		{
			if (VerticalDistanceType == VerticalDistanceType.Metres)
			{
				distanceInConvertedUnits = distanceInConvertedUnits / FEET;
			}
			return distanceInConvertedUnits;
		}

		/// <summary>
		/// Formats a vertical distance.
		/// </summary>
		/// <param name="distanceFeet">Vertical distance in feet.</param>
		public string FormatVerticalDistance(double distanceFeet)
		{
			return FormatVerticalDistance(distanceFeet, true);
		}

		/// <summary>
		/// Formats a vertical distance.
		/// </summary>
		/// <param name="distanceFeet">Vertical distance in feet.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		public string FormatVerticalDistance(double distanceFeet, bool units)
		{
			return FormatVerticalDistance(distanceFeet, units, true);
		}

		/// <summary>
		/// Formats a vertical distance.
		/// </summary>
		/// <param name="distanceFeet">Vertical distance in feet.</param>
		/// <param name="units">Whether to include the units as part of the returned string.</param>
		/// <param name="thousandsSeparator">Whether to include a thousands separator.</param>
		public string FormatVerticalDistance(double distanceFeet, bool units, bool thousandsSeparator)
		{
			// Metres are always labelled and written without a space, as in "305m". Feet are
			// labelled only on request, as in "1,000 ft".
			if (VerticalDistanceType == VerticalDistanceType.Metres) { units = true; /* since it's not obvious */ }
			distanceFeet = ConvertVerticalDistance(distanceFeet);
			string unitString = units ? (VerticalDistanceType == VerticalDistanceType.Metres ? string.Empty : " ") +
				GetVerticalDistanceUnits() : string.Empty;
			return distanceFeet.ToString(thousandsSeparator ? "n0" : "f0") + unitString;
		}

		/// <summary>
		/// Converts a string of input into a vertical distance.
		/// </summary>
		/// <param name="input">Distance measured in the current format.</param>
		public double ConvertVerticalDistanceBack(string input)
		{
			string units = GetVerticalDistanceUnits();
			if (input.EndsWith(units))
			{
				input = input.Substring(0, input.Length - units.Length);
			}
			double result;
			if (TryParseDouble(input, out result))
			{
				result = ConvertVerticalDistanceBack(result);
				return result;
			}
			return double.NaN;
		}

		#endregion

		#region Numeric conversion

		private bool TryParseDouble(string input, out double result)
		{
			// This uses the current culture and the default number styles. It allows surrounding
			// whitespace and thousands separators, so "1,500 " parses under en-US.
			return double.TryParse(input, out result);
		}
		#endregion

		#region Target format preferences

		/// <summary>
		/// Gets or sets the preferred speed unit to be used.
		/// If left unspecified, this will be whatever the 
		/// nautical-mile/kilometre/statute mile preference is set to.
		/// </summary>
		public SpeedType SpeedType
		{
			get
			{
				// While unset, kilometres map to km/h, statute miles to mph, and everything else
				// to knots.
				if (speedType == (SpeedType)(-1))
				{
					switch (DistanceType)
					{
						case DistanceType.Kilometres: return SpeedType.KilometresPerHour;
						case DistanceType.StatuteMiles: return SpeedType.MilesPerHour;
						default: return SpeedType.Knots;
					}
				}
				return speedType;
			}
			set
			{
				// Assigning (SpeedType)(-1) makes the speed unit follow DistanceType again.
				if (value != speedType)
				{
					speedType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the display format used for distances.
		/// </summary>
		public DistanceType DistanceType
		{
			get
			{
				return distanceType;
			}
			set
			{
				if (value != distanceType)
				{
					distanceType = value;
					OnOptionsChanged(EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Misc Formatting

		/// <summary>
		/// Formats an angle, stripping negative or overflown values back 
		/// into the appropriate range.
		/// </summary>
		public string FormatAngle(double angle)
		{
			return FormatAngle(angle, true);
		}

		/// <summary>
		/// Formats an angle, stripping negative or overflown values back 
		/// into the appropriate range.
		/// </summary>
		public string FormatAngle(double angle, bool units)
		{
			// Negative angles are wrapped into 0..360, so -90 gives 270 and 725 gives 5. "000"
			// rounds, so 359.6 shows "360".
			while (angle < 0)
			{
				angle += 360;
			}
			angle %= 360;

			string unitString = units ? "°" : string.Empty;
			return angle.ToString("000") + unitString;
		}

		#endregion
	}
}
