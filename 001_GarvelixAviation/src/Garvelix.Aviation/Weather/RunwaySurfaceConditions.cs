/*
 * Decodes a runway surface group such as R24/451293 into a runway identifier, a deposit type, a
 * contamination extent and two raw two-digit codes, and renders them as one sentence. Parse keeps
 * the depth and braking codes as raw bytes. The DepositDepth and BrakingConditions properties
 * interpret those codes on each read, and ToString builds its text from those properties. Parse
 * returns null instead of throwing when the text after the slash is malformed.
 */
using System;
using System.Text;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	public class RunwaySurfaceConditions
	{
		/// <summary>
		/// Shape of the group: 'R', two runway digits, an optional letter, a slash, then six
		/// characters that are each a digit or a slash.
		/// </summary>
		public static readonly string REGEX = @"R([0-9]{2})([A-Z]{1})?\/([0-9]|\/){6}";

		string runwayIdentifier;

		RunwaySurfaceDepositType depositType;
		RunwaySurfaceContaminationExtent contaminationExtent;
		/// <summary>
		/// Raw two-digit codes; 100 stands for "//" and lies outside the 0 to 99 range of reported
		/// codes.
		/// </summary>
		byte depositDepthRaw;
		byte brakingConditionsRaw;


		private RunwaySurfaceConditions()
		{
		}

		public override string ToString()
		{
			StringBuilder result = new StringBuilder();

			if (this.DepositType == RunwaySurfaceDepositType.NotReported) result.Append("Deposit type not reported");
			else result.Append(Obstruction.GetFriendlyEnum(typeof(RunwaySurfaceDepositType), this.DepositType));

			result.Append(", ");

			if (this.ContaminationExtent == RunwaySurfaceContaminationExtent.NotReported) result.Append("contamination extent not reported");
			else result.Append(Obstruction.GetFriendlyEnum(typeof(RunwaySurfaceContaminationExtent), this.ContaminationExtent).ToLower());

			result.Append(", ");

			// A code that maps to no depth type matches no case, so nothing is added between the
			// separators.
			switch (this.DepositDepthType)
			{
				case RunwaySurfaceDepositDepthType.LessThan1MM:
					result.Append("less than 1mm");
					break;
				case RunwaySurfaceDepositDepthType.NotOperational:
					result.Append("runway not operational");
					break;
				case RunwaySurfaceDepositDepthType.NotSignificantOrMeasurable:
					result.Append("depth not significant or measurable"); 
					break;
				case RunwaySurfaceDepositDepthType.ExactDepth: 
					result.Append("depth " + this.DepositDepthExactMM.ToString() + "mm");
					break;
			}

			result.Append(", ");

			switch (this.BrakingConditionsType)
			{
				case RunwaySurfaceBrakingConditionsType.Good: result.Append("good braking action"); break;
				case RunwaySurfaceBrakingConditionsType.MediumGood: result.Append("medium-good braking action"); break;
				case RunwaySurfaceBrakingConditionsType.Medium: result.Append("medium braking action"); break;
				case RunwaySurfaceBrakingConditionsType.MediumPoor: result.Append("medium-poor braking action"); break;
				case RunwaySurfaceBrakingConditionsType.Poor: result.Append("poor braking action"); break;
				case RunwaySurfaceBrakingConditionsType.UnreliableOrNotMeasurable: result.Append("braking action unreliable or not measurable"); break;
				case RunwaySurfaceBrakingConditionsType.ExactFrictionCoefficient: 
					// The coefficient is shown as a whole percentage and then banded: 0.35 reads
					// medium because that bound is inclusive, and 0.30 also reads medium because
					// the medium-poor band stops just below it.
					result.Append("friction coefficient " + this.BrakingConditionsExactFrictionCoefficient.ToString("p0"));
					if (this.BrakingConditionsExactFrictionCoefficient <= 0.25f) result.Append(" (poor)");
					else if (this.BrakingConditionsExactFrictionCoefficient < 0.30f) result.Append(" (medium-poor)");
					else if (this.BrakingConditionsExactFrictionCoefficient <= 0.35f) result.Append(" (medium)");
					else if (this.BrakingConditionsExactFrictionCoefficient < 0.40f) result.Append(" (medium-good)");
					else result.Append(" (good)");
					break;
			}

			return result.ToString();
		}


		public static RunwaySurfaceConditions Parse(string text)
		{
			RunwaySurfaceConditions result = new RunwaySurfaceConditions();
			int value;

			int i = text.IndexOf('/');

			if (i == -1) return null;

			// Everything before the first slash, including the leading 'R', becomes the runway
			// identifier.
			result.runwayIdentifier = text.Substring(0, i);
			
			i += 1;

			// Exactly six characters must follow the slash, so the fixed offsets below stay inside
			// the string.
			if (text.Length - i != 6) return null;

			if (text[i] == '/') result.depositType = RunwaySurfaceDepositType.NotReported;
			else if (int.TryParse(text[i].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) result.depositType = (RunwaySurfaceDepositType)value;
			
			else return null;

			i += 1;

			if (text[i] == '/') result.contaminationExtent = RunwaySurfaceContaminationExtent.NotReported;
			else if (int.TryParse(text[i].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) result.contaminationExtent = (RunwaySurfaceContaminationExtent)value;
			else return null;

			i += 1;

			// "//" is stored as 100 in both two-digit fields. Example R24/451293: deposit 4,
			// extent 5, depth code 12, braking code 93.
			if (text.Substring(i, 2) == "//") result.depositDepthRaw = 100;
			else if (int.TryParse(text.Substring(i, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) result.depositDepthRaw = (byte)value;
			else return null;

			i += 2;

			if (text.Substring(i, 2) == "//") result.brakingConditionsRaw = 100;
			else if (int.TryParse(text.Substring(i, 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) result.brakingConditionsRaw = (byte)value;
			else return null;

			return result;
		}


		public string RunwayIdentifier { get { return this.runwayIdentifier; } }

		public RunwaySurfaceDepositType DepositType { get { return this.depositType; } }
		public RunwaySurfaceContaminationExtent ContaminationExtent { get { return this.contaminationExtent; } }

		public byte BrakingConditionsRaw { get { return this.brakingConditionsRaw; } }
		public float BrakingConditionsExactFrictionCoefficient
		{
			get
			{
				// Only codes 1 to 90 are coefficients, so 35 becomes 0.35; any other code throws,
				// so check BrakingConditionsType first.
				if (this.BrakingConditionsRaw < 1 || this.BrakingConditionsRaw > 90) throw new InvalidOperationException();
				return (float)this.BrakingConditionsRaw / 100.0f;
			}
		}

		public RunwaySurfaceBrakingConditionsType BrakingConditionsType
		{
			get
			{
				if (this.BrakingConditionsRaw == 91) return RunwaySurfaceBrakingConditionsType.Poor;
				if (this.BrakingConditionsRaw == 92) return RunwaySurfaceBrakingConditionsType.MediumPoor;
				if (this.BrakingConditionsRaw == 93) return RunwaySurfaceBrakingConditionsType.Medium;
				if (this.BrakingConditionsRaw == 94) return RunwaySurfaceBrakingConditionsType.MediumGood;
				if (this.BrakingConditionsRaw == 95) return RunwaySurfaceBrakingConditionsType.Good;
				if (this.BrakingConditionsRaw == 99) return RunwaySurfaceBrakingConditionsType.UnreliableOrNotMeasurable;
				
				if (this.BrakingConditionsRaw >= 1 && this.BrakingConditionsRaw <= 90) return RunwaySurfaceBrakingConditionsType.ExactFrictionCoefficient;
				// Any other code, including 0 and the 100 stored for "//", gives -1 cast to the
				// enum.
				return (RunwaySurfaceBrakingConditionsType)(-1);
			}
		}


		public byte DepositDepthRaw { get { return this.depositDepthRaw; } }

		/// <summary>
		/// millimeters
		/// </summary>
		public int DepositDepthExactMM
		{
			get
			{
				// Exact depth reported
				if (this.DepositDepthRaw >= 1 && this.DepositDepthRaw <= 90) return this.DepositDepthRaw;
				// Codes 92 to 98 step by 50 mm from 100 mm to 400 mm; 0, 91, 99 and 100 throw.
				switch (this.DepositDepthRaw)
				{
					case 92: return 100;
					case 93: return 150;
					case 94: return 200;
					case 95: return 250;
					case 96: return 300;
					case 97: return 350;
					case 98: return 400;
					default: throw new InvalidOperationException();
				}
			}
		}

		public RunwaySurfaceDepositDepthType DepositDepthType
		{
			get
			{
				// 0, 99 and 100 are special codes; 91 falls through to -1 cast to the enum.
				if (this.DepositDepthRaw == 0) return RunwaySurfaceDepositDepthType.LessThan1MM;
				if (this.DepositDepthRaw == 99) return RunwaySurfaceDepositDepthType.NotOperational;
				if (this.DepositDepthRaw == 100) return RunwaySurfaceDepositDepthType.NotSignificantOrMeasurable;

				// Exact depth reported
				if ((this.DepositDepthRaw >= 1 && this.DepositDepthRaw <= 90) || (this.DepositDepthRaw >= 92 && this.DepositDepthRaw <= 98)) return RunwaySurfaceDepositDepthType.ExactDepth;

				return (RunwaySurfaceDepositDepthType)(-1);
			}
		}
	}
}
