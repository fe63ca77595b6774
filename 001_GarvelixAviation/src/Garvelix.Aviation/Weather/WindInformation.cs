/*
 * Holds a surface wind report with a specific or variable direction, a speed and a gust, decoded
 * from a group such as 27015G25KT, and formats it in a compact or a verbose style. Parse builds
 * the instance and scales both speeds by the unit suffix; the scaling applies only when the suffix
 * is MPS or KMH. ParseVariable fills the direction range afterwards from a separate dddVddd group.
 */
using System;

namespace Garvelix.Aviation.Weather
{
	public class WindInformation
	{
		WindDirectionType directionType;
		int direction;
		int variableStart;
		int variableEnd;
		int speed;
		int gustSpeed;


		public WindInformation(int direction, int speed)
		{
			this.directionType = WindDirectionType.Specific;
			this.direction = direction;
			this.speed = speed;
		}

		public WindInformation(int variableStart, int variableEnd, int speed)
		{
			this.directionType = WindDirectionType.Variable;
			this.variableStart = variableStart;
			this.variableEnd = variableEnd;
			this.speed = speed;
		}


		private string FormatSpeedSpecial(double speed, bool units)
		{
			// Compact output is padded to two digits without units, so 5 becomes "05"; verbose
			// output adds the unit name.
			speed = FormattingOptions.Default.ConvertSpeed(speed);

			return speed.ToString(units ? "0" : "00") + (units ? " " + FormattingOptions.Default.GetSpeedUnits() : String.Empty);
		}

		public string ToString(bool verbose)
		{
			return ToString(verbose, ", ");
		}

		public string ToString(bool verbose, string separator)
		{
			if (this.DirectionType == WindDirectionType.Specific)
			{
				string result;

				// A specific wind with zero speed is written as NIL whatever its direction.
				if (this.Speed == 0)
				{
					result = "NIL";
				}
				else
				{
					result = FormattingOptions.Default.FormatAngle(this.Direction, verbose);
					result += verbose ? separator : "/";
					result += FormatSpeedSpecial(this.Speed, verbose);

					if (this.GustSpeed != 0)
					{
						result += verbose ? " G " : "G";
						result += FormattingOptions.Default.FormatSpeed(this.GustSpeed, verbose);
					}
				}

				return result;
			}
			else
			{
				return
					(verbose ? "Variable " : "VRB ") +
					FormattingOptions.Default.FormatAngle(this.VariableStart, verbose) +
					(verbose ? " - " : "-") +
					FormattingOptions.Default.FormatAngle(this.VariableEnd, verbose) +
					(verbose ? separator : "/") +
					FormatSpeedSpecial(this.Speed, verbose);
			}
		}


		public static WindInformation Parse(string windData)
		{
			// A group that starts with slashes means no wind was reported, and yields null.
			if (windData.StartsWith("///")) return null;

			WindInformation info;

			WindDirectionType directionType = windData.StartsWith("VRB") ? WindDirectionType.Variable : WindDirectionType.Specific;
			int direction = 0;
			if (directionType != WindDirectionType.Variable)
				direction = int.Parse(windData.Substring(0, 3));

			windData = windData.Substring(3);

			// The speed has three digits only when the third character is a digit: in "15G25KT"
			// that character is 'G', so the speed is 15.
			int speedLength = char.IsDigit(windData, 2) ? 3 : 2;

			string speedText = windData.Substring(0, speedLength);
			if (speedText[0] == '/') return null;

			int speed = int.Parse(speedText);

			windData = windData.Substring(speedLength);

			// A variable wind starts with a 0 to 0 range until ParseVariable sets it.
			if (directionType == WindDirectionType.Specific) info = new WindInformation(direction, speed);
			else info = new WindInformation(0, 0, speed);

			if (windData[0] == 'G')
			{
				windData = windData.Substring(1);

				// A 'G' followed directly by KT carries no gust value, so the gust stays 0.
				if (!windData.StartsWith("KT"))
				{
					speedLength = char.IsDigit(windData, 2) ? 3 : 2;
					int gustSpeed = int.Parse(windData.Substring(0, speedLength));

					windData = windData.Substring(speedLength);

					info.GustSpeed = gustSpeed;
				}
			}

			// MPS/KT Conversion.
			double speedCoeff = 1.0;
			// Whatever is left after the speed and gust is the unit: MPS and KMH scale both
			// speeds, and anything else, such as KT, leaves them as they are. Example: 18005MPS
			// gives 5 * 1.9488 = 9.7, which rounds to 10.
			switch (windData)
			{
				case "MPS":
					speedCoeff = 1.9488;
					break;
				case "KMH":
					speedCoeff = 0.540705;
					break;
			}
			info.speed = (int)Math.Round(info.Speed * speedCoeff);
			info.gustSpeed = (int)Math.Round(info.GustSpeed * speedCoeff);

			return info;
		}

		public void ParseVariable(string variableInfo)
		{
			if (variableInfo == null) throw new ArgumentNullException("variableInfo");
			// Exactly seven characters with 'V' in the middle are expected: "240V300" gives a
			// range of 240 to 300. The direction type is left as it is.
			if (variableInfo.Length != 7) throw new ArgumentException("variableInfo");
			if (variableInfo[3] != 'V') throw new ArgumentException("variableInfo");

			int start = int.Parse(variableInfo.Substring(0, 3));
			int end = int.Parse(variableInfo.Substring(4, 3));

			this.variableStart = start;
			this.variableEnd = end;
		}


		/// <summary>
		/// Gets a value indicating whether the direction is variable or specific.
		/// </summary>
		public WindDirectionType DirectionType { get { return this.directionType; } }

		/// <summary>
		/// Gets a value indicating the wind's specific direction.
		/// </summary>
		public int Direction { get { return this.direction; } }

		public int VariableStart { get { return this.variableStart; } }
		public int VariableEnd { get { return this.variableEnd; } }

		public int Speed { get { return this.speed; } }
		public int GustSpeed { get { return this.gustSpeed; } set { this.gustSpeed = value; } }
	}
}
