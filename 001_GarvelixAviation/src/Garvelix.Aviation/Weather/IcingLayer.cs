/*
 * Decodes a six-character icing group into intensity, base and thickness, and describes it as
 * text.
 */
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	public class IcingLayer
	{
		IcingIntensity intensity;
		int baseInFeet;
		int thicknessInFeet;


		private IcingLayer()
		{
		}


		public IcingIntensity Intensity { get { return this.intensity; } }
		public int BaseInFeet { get { return this.baseInFeet; } }
		public int ThicknessInFeet { get { return this.thicknessInFeet; } }


		public static IcingLayer Parse(string icing)
		{
			// Layout: '6', one intensity digit, three digits of base in hundreds of feet, and one
			// digit of thickness in thousands of feet. Example "641053": intensity 4, base 10500
			// ft, thickness 3000 ft. Any non-digit makes int.Parse throw.
			if (icing.Length != 6 || icing[0] != '6')
				throw new ArgumentException("icing");

			return new IcingLayer()
			{
				intensity = (IcingIntensity)int.Parse(icing.Substring(1, 1), CultureInfo.InvariantCulture),
				baseInFeet = int.Parse(icing.Substring(2, 3), CultureInfo.InvariantCulture) * 100,
				thicknessInFeet = int.Parse(icing.Substring(5, 1), CultureInfo.InvariantCulture) * 1000
			};
		}

		public override string ToString()
		{
			string result = Obstruction.GetFriendlyEnum(typeof(IcingIntensity), Intensity) + " from " + FormattingOptions.Default.FormatVerticalDistance(BaseInFeet);

			// A thickness digit of 0 is described as reaching the top of the cloud.
			if (ThicknessInFeet == 0) result += " to top of cloud";
			else result += ", thickness " + FormattingOptions.Default.FormatVerticalDistance(ThicknessInFeet);

			return result;
		}
	}
}
