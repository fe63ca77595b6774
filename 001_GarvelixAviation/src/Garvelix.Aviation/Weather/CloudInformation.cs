using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Describes a reported cloud layer, e.g. "BKN015CB".
	/// </summary>
	public class CloudInformation
	{
		/// <summary>
		/// The pattern of a cloud group: coverage, base in hundreds of feet (or /// when not known) and an optional cloud type.
		/// </summary>
		public static readonly string Regex = @"(FEW|SCT|BKN|OVC)([0-9]{3}|///)(CB|TCU|CU|AC|CI|SC|///)?";

		CloudCoverage coverage;
		int baseInFeet;
		CloudType type;


		private CloudInformation()
		{
		}


		/// <summary>
		/// Gets the amount of sky covered by the layer.
		/// </summary>
		public CloudCoverage Coverage { get { return this.coverage; } }

		/// <summary>
		/// Gets the height of the cloud base in feet above the aerodrome, or -1 when it was not reported.
		/// </summary>
		public int BaseInFeet { get { return this.baseInFeet; } }

		/// <summary>
		/// Gets the type of cloud, Unknown when none was reported.
		/// </summary>
		public CloudType Type { get { return this.type; } }


		/// <summary>
		/// Parses a cloud group.
		/// </summary>
		/// <param name="token">The cloud group, e.g. "SCT030" or "BKN015CB".</param>
		/// <returns>The cloud layer, or null when the token is not a cloud group.</returns>
		public static CloudInformation Parse(string token)
		{
			Match match = System.Text.RegularExpressions.Regex.Match(token, "^" + Regex + "$", RegexOptions.IgnoreCase);
			if (!match.Success) return null;

			CloudInformation result = new CloudInformation();

			switch (match.Groups[1].Value.ToUpperInvariant())
			{
				case "FEW": result.coverage = CloudCoverage.Few; break;
				case "SCT": result.coverage = CloudCoverage.Scattered; break;
				case "BKN": result.coverage = CloudCoverage.Broken; break;
				default: result.coverage = CloudCoverage.Overcast; break;
			}

			result.baseInFeet = match.Groups[2].Value == "///" ? -1 : int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) * 100;

			switch (match.Groups[3].Value.ToUpperInvariant())
			{
				case "CB": result.type = CloudType.Cumulonimbus; break;
				case "TCU": result.type = CloudType.ToweringCumulus; break;
				case "CU": result.type = CloudType.Cumulus; break;
				case "AC": result.type = CloudType.Altocumulus; break;
				case "CI": result.type = CloudType.Cirrus; break;
				case "SC": result.type = CloudType.Stratocumulus; break;
				default: result.type = CloudType.Unknown; break;
			}

			return result;
		}
	}
}
