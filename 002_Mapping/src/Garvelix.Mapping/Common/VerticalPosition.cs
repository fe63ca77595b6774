#region Using Directives
using System;
using System.Globalization;

#endregion

namespace Garvelix.Mapping
{
	/// <summary>
	/// Represents a distance from a position, like a ceiling or floor. The class contains
	/// static initialisers for a variety of commonly used specific cases.
	/// </summary>
	public struct VerticalPosition
	{
		/// <summary>
		/// Gets a value representing the sea level.
		/// </summary>
		public static readonly VerticalPosition SeaLevel = new VerticalPosition(VerticalPositionType.Altitude, 0);

		/// <summary>
		/// Gets a value wrapping an unlimited range.
		/// </summary>
		/// <remarks>This value is equal to 8,388,607, the largest positive 24-bit value.</remarks>
		public static readonly VerticalPosition Unlimited = new VerticalPosition(VerticalPositionType.Altitude, 8388607);

		/// <summary>
		/// Represents the terrain surface.
		/// </summary>
		public static readonly VerticalPosition Surface = new VerticalPosition(VerticalPositionType.Height, 0);

		/// <summary>
		/// Represents a null, unset, or otherwise invalid height value.
		/// </summary>
		public static readonly VerticalPosition Invalid = new VerticalPosition() { data = 7 };

		/// <summary>
		/// The low 8 bits hold the type code and the upper 24 bits hold the signed value. Equality
		/// and hashing use this whole word. Invalid is the raw pattern 7: type code 7 with value 0.
		/// </summary>
		uint data;

		/// <summary>
		/// Creates a new instance with the given value and type specification.
		/// </summary>
		/// <param name="type">The variety of height type</param>
		/// <param name="value">The height in feet</param>
		public VerticalPosition(VerticalPositionType type, int value)
		{
			// The data takes 32 bits: 8 bits used for the type code, and
			// 24 bits used for the height.
			this.data = 0;

			// data is zeroed first because a struct constructor must assign every field before
			// calling its own property setters.
			this.Type = type;
			this.Value = value;
		}

		/// <summary>
		/// Gets or sets the numeric value, held in the upper 24 bits.
		/// </summary>
		public int Value
		{
			get
			{
				// The cast to int makes the shift arithmetic, so negative values come back intact.
				// Example: -1 is stored as 0xFFFFFF00 plus the type and reads back as -1.
				return (int) data >> 8;
			}
			set
			{
				// The shift drops the top 8 bits, so values outside -8,388,608 to 8,388,607 wrap
				// without error. The low byte keeps the current type.
				data = (uint) (value << 8) | (data & 0xFF);
			}
		}

		/// <summary>
		/// Gets or sets the type of vertical position, held in the lower 8 bits.
		/// </summary>
		public VerticalPositionType Type
		{
			get
			{
				return (VerticalPositionType) (byte) (data & 0xFF);
			}
			set
			{
				data = (data & 0xFFFFFF00) | (byte) value;
			}
		}

		/// <summary>
		/// Returns a height instance as a flight level with the given height in feet.
		/// </summary>
		/// <param name="flightLevel">The height in feet</param>
		public static VerticalPosition FlightLevel(int flightLevel)
		{
			return new VerticalPosition(VerticalPositionType.FlightLevel, flightLevel);
		}

		/// <summary>
		/// Returns a height instance as an altitude with the given height in feet.
		/// </summary>
		/// <param name="altitudeFeet">The height in feet</param>
		public static VerticalPosition Altitude(int altitudeFeet)
		{
			return new VerticalPosition(VerticalPositionType.Altitude, altitudeFeet);
		}

		/// <summary>
		/// Returns a height instance as a height with the given height in feet.
		/// </summary>
		/// <param name="heightFeet">The height in feet</param>
		public static VerticalPosition Height(int heightFeet)
		{
			return new VerticalPosition(VerticalPositionType.Height, heightFeet);
		}

		/// <summary>
		/// Converts the value to an unsigned 16-bit integer, which is used in the .mrf extended format.
		/// </summary>
		public ushort ToShort()
		{
			// The sentinels are checked before the type bands. Flight levels 0 to 999 map to 64000
			// to 64999.
			if (this == VerticalPosition.Invalid)
				return 65535;
			else if (this == VerticalPosition.Unlimited)
				return 65534;
			else
			{
				if (Type == VerticalPositionType.FlightLevel)
				{
					if (Value > 999 || Value < 0)
						throw new InvalidOperationException();
					return (ushort) (64000 + Value);
				}

				// Values are stored as (value + 1000) / 5, and integer division drops the
				// remainder. Example: altitude 5000 becomes 1200 + 32000 = 33200. Height 1003
				// becomes 400 and decodes as 1000.
				ushort s = (ushort) ((Value + 1000) / 5);
				if (Type == VerticalPositionType.Altitude)
					s += 32000;
				return s;
			}
		}

		/// <summary>
		/// Converts an unsigned 16-bit integer to a <see cref="VerticalPosition"/> instance,
		/// used in the .mrf extended format.
		/// </summary>
		/// <param name="s">A short.</param>
		public static VerticalPosition FromShort(ushort s)
		{
			// 65534 and 65535 also lie in the flight-level band, so they must be matched first.
			if (s == 65535)
				return VerticalPosition.Invalid;
			else if (s == 65534)
				return VerticalPosition.Unlimited;
			else if (s >= 64000)
				return VerticalPosition.FlightLevel(s - 64000);

			// Below 32000 the code is a height; 32000 to 63999 is an altitude. Each band covers
			// -1000 to 158,995 feet.
			VerticalPositionType type = VerticalPositionType.Height;
			if (s >= 32000)
			{
				type = VerticalPositionType.Altitude;
				s -= 32000;
			}

			int value = s * 5 - 1000;

			// Values are stored in steps of 5 feet, offset by 1000 feet.
			return new VerticalPosition(type, value);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode()
		{
			return data.GetHashCode();
		}

		/// <summary>
		/// Gets a static value of the pressure. The default setting is 1013.25.
		/// </summary>
		/// <remarks>Setting the pressure to a value grossly outside of the range will cause an exception.</remarks>
		public static float Qnh
		{
			get
			{
				return VerticalPosition.qnh;
			}
			set
			{
				// Comparisons with NaN are always false, so NaN needs its own test. The accepted
				// range is 900 to 1100 inclusive.
				if (value < 900 || value > 1100 || float.IsNaN(value))
					throw new ArgumentOutOfRangeException("value");
				VerticalPosition.qnh = value;
			}
		}
		/// <summary>
		/// This is shared by every instance and shifts every flight-level altitude at once.
		/// </summary>
		static float qnh = 1013.25f;

		/// <summary>
		/// Gets an altitude value from a height above terrain.
		/// </summary>
		/// <param name="height">The terrain height in feet</param>
		public int GetAltitude(int height)
		{
			switch (this.Type)
			{
				case VerticalPositionType.Height:
					// The terrain height is only used for heights above ground.
					return this.Value + height;
				case VerticalPositionType.Altitude:
					return this.Value;
				case VerticalPositionType.FlightLevel:
				{
					// Flight levels are hundreds of feet at the standard pressure setting;
					// each hPa of difference from it is taken as 28 feet.
					float pressureAdjustment;
					try
					{
						pressureAdjustment = (VerticalPosition.qnh - 1013.25f) * 28f;
					}
					catch (OverflowException ex)
					{
						throw new OverflowException("OverflowException while calculating the pressure difference for QNH " + Qnh.ToString(), ex);
					}

					try
					{
						// Example: FL50 with a QNH of 1023.25 gives 5000 + 280 = 5280 feet.
						return (int) Math.Round(this.Value * 100 + pressureAdjustment);
					}
					catch (OverflowException ex)
					{
						throw new OverflowException("OverflowException while getting altitude for value " + Value.ToString() + " with height " + height.ToString(), ex);
					}
				}
				default:
					// Any other type code returns Value unchanged.
					return this.Value;
			}
		}

		/// <summary>
		/// Gets a string representation of this instance with minimal formatting,
		/// designed to be simpler for parsing.
		/// </summary>
		public string ToPlainString()
		{
			// Sea level and surface are Altitude 0 and Height 0, so they must be matched before
			// the general type branches.
			if (this == VerticalPosition.Invalid)
				return string.Empty;
			else if (this == VerticalPosition.SeaLevel)
				return "MSL";
			else if (this == VerticalPosition.Surface)
				return "SFC";
			else if (this == VerticalPosition.Unlimited)
				return "UNL";
			else if (Type == VerticalPositionType.Altitude)
				return Value.ToString(CultureInfo.InvariantCulture);
			else if (Type == VerticalPositionType.FlightLevel)
			{
				if (Value == 0)
					return "SFC";
				else
					return "FL" + Value.ToString("00");
			}
			else
				return Value.ToString(CultureInfo.InvariantCulture) + " AGL";
		}

		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			if (data == 7)
				return "Invalid";
			else if (this == VerticalPosition.Unlimited)
				return "Unlimited";
			switch (Type)
			{
				case VerticalPositionType.FlightLevel:
					if (Value == 0)
						return "Sea Level";
					else
						return "FL" + Value.ToString();
				// The default case shares the altitude text, so unknown type codes print as feet.
				case VerticalPositionType.Altitude:
				default:
					if (Value == 0)
						return "Sea Level";
					else
						return Value.ToString(CultureInfo.InvariantCulture) + " ft";
				case VerticalPositionType.Height:
					if (Value == 0)
						return "Surface";
					else
						return Value.ToString(CultureInfo.InvariantCulture) + " ft agl";
			}
		}

		/// <summary>
		/// Parses the given string as an expression of the height.  
		/// </summary>
		/// <param name="data">A height value expressed in accordance with any of the regular expression rules for this class.</param>
		public static VerticalPosition Parse(string data)
		{
			// Null and empty input return Invalid rather than throwing. The exact keywords and the
			// "FL" prefix are case-sensitive, but the suffixes below are not.
			if (string.IsNullOrEmpty(data))
				return VerticalPosition.Invalid;

			if (data == "MSL")
				return VerticalPosition.SeaLevel;
			if (data == "SFC" || data == "GND")
				return VerticalPosition.Surface;
			else if (data == "UNL")
				return VerticalPosition.Unlimited;
			else if (data.StartsWith("FL"))
			{
				int flightLevel;
				if (int.TryParse(data.Substring(2), out flightLevel))
					return new VerticalPosition(VerticalPositionType.FlightLevel, flightLevel);
				else
					return VerticalPosition.Invalid;
			}

			VerticalPositionType type = VerticalPositionType.Altitude;
			// ASFC must be tested before SFC, because it also ends in SFC. Otherwise "500 ASFC"
			// would leave "500 A".
			if (data.EndsWith("ASFC", StringComparison.InvariantCultureIgnoreCase))
			{
				type = VerticalPositionType.Height;
				data = data.Substring(0, data.Length - 4).Trim();
			}
			else if (data.EndsWith("AGL", StringComparison.InvariantCultureIgnoreCase) || 
					 data.EndsWith("SFC", StringComparison.InvariantCultureIgnoreCase) || 
					 data.EndsWith("GND", StringComparison.InvariantCultureIgnoreCase))
			{
				type = VerticalPositionType.Height;
				data = data.Substring(0, data.Length - 3).Trim();
			}
			else if (data.EndsWith("AMSL", StringComparison.InvariantCultureIgnoreCase))
				data = data.Substring(0, data.Length - 4).Trim();

			// The unit starts at the first space, or else at the first non-digit after index 0.
			// Example: "1500ft" splits into 1500 and "FT".
			int block = data.IndexOf(' ');
			if (block == -1)
			{
				for (int i = 1; i < data.Length; i ++)
				{
					// Look further ahead than the first number.
					if (!char.IsDigit(data, i))
					{
						block = i;
						break;
					}
				}
			}

			// With no unit, the number is taken as feet.
			if (block == -1)
			{
				// Just a number
				int value;
				if (int.TryParse(data, out value))
					return new VerticalPosition(type, value);
				else
					return VerticalPosition.Invalid;
			}

			int initialValue;
			if (!int.TryParse(data.Substring(0, block), out initialValue))
				return VerticalPosition.Invalid;

			string key = data.Substring(block).Trim().ToUpperInvariant();
			if (key == "FT")
				return new VerticalPosition(type, initialValue);
			else if (key == "M")
			{
				// Metres become rounded feet. Example: 100 M gives 328.
				initialValue = (int) Math.Round(initialValue * 3.2808399);
				return new VerticalPosition(type, initialValue);
			}
			// Any other unit gives Invalid.
			return VerticalPosition.Invalid;
		}

		/// <summary>
		/// Gets a value indicating whether this object equals another one.
		/// </summary>
		/// <param name="obj">An object to test.</param>
		public override bool Equals(object obj)
		{
			if (obj is VerticalPosition)
				return (VerticalPosition) obj == this;

			return base.Equals(obj);
		}

		/// <summary>
		/// Compares the underlying data number of this and another height object.
		/// </summary>
		/// <param name="left">The first data operand.</param>
		/// <param name="right">The second data operand.</param>
		public static bool operator==(VerticalPosition left, VerticalPosition right)
		{
			return left.data == right.data;
		}

		/// <summary>
		/// Compares the underlying data number of this and another height object.
		/// </summary>
		/// <param name="left">The first data operand.</param>
		/// <param name="right">The second data operand.</param>
		public static bool operator !=(VerticalPosition left, VerticalPosition right)
		{
			return !(left == right);
		}
	}
} 
