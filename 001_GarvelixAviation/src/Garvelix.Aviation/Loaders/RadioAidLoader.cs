/*
 * Saves radio aids as CSV rows and loads them back; SaveRadioAids and ConvertLineToRadioAid share
 * the column order location, identifier, frequency, altitude, position, type, magnetic
 * declination, coverage. Missing values are held in memory as sentinels (int.MinValue altitude,
 * NaN declination or coverage) and appear as empty cells when read. Type names are mapped to and
 * from RadioAidType by two switch methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	public static class RadioAidLoader
	{
		public static void SaveRadioAids(StreamWriter writer, IEnumerable<RadioAid> radioAids)
		{
			List<string[]> rows = new List<string[]>();
			foreach (RadioAid ra in radioAids)
			{
				// Frequency keeps three decimals, e.g. 113.9 becomes "113.900"; every number uses
				// the invariant culture so files parse the same in any locale.
				rows.Add(new string[]
				{
					ra.Location,
					ra.Identifier,
					ra.Frequency.ToString("f3", CultureInfo.InvariantCulture),
					ra.Altitude == int.MinValue ? null : ra.Altitude.ToString(CultureInfo.InvariantCulture),
					ra.Position.ToPlainString(),
					FormatRadioAidType(ra.Type),
					FormatMagneticDeclination(ra.MagneticDeclination),
					double.IsNaN(ra.DocumentedOperationalCoverage) ? null : ra.DocumentedOperationalCoverage.ToString(CultureInfo.InvariantCulture)
				});
			}
			string data = Csv.CreateCsv(rows);
			writer.Write(data);
		}

		// Format the magnetic declination, in the format <number><E or W>
		private static string FormatMagneticDeclination(double magdec)
		{
			if (double.IsNaN(magdec))
				return string.Empty;
			// e.g. -3.456 becomes "3.46W" and 2 becomes "2.00E".
			return Math.Abs(magdec).ToString("f2", CultureInfo.InvariantCulture) + ((magdec < 0) ? "W" : "E");
		}

		public static EntityPackage<RadioAid> LoadRadioAids(Stream stream, Managers.MagneticDeclination calculator)
		{
			List<RadioAid> radioAids = new List<RadioAid>();
			string data;
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				data = reader.ReadToEnd();
			// Each parsed row is passed to ConvertLineToRadioAid with this state array, whose
			// first entry is the list being filled.
			Csv.ParseCsvEx(data, ConvertLineToRadioAid, new object[] { radioAids, calculator });
			return new EntityPackage<RadioAid>(radioAids);
		}

		private static void ConvertLineToRadioAid(List<string> columns, object[] state)
		{
			List<RadioAid> radioAids = (List<RadioAid>)state[0];
			try
			{
				// Row consists of [location, identifier, frequency, altitude, position, type, variation, range]
				string location = columns[0];
				string identifier = columns[1];
				decimal frequency = decimal.Parse(columns[2], CultureInfo.InvariantCulture);
				// An empty altitude cell maps back to int.MinValue, the same sentinel
				// SaveRadioAids treats as no altitude.
				int altitude = columns[3].Length == 0 ? int.MinValue : int.Parse(columns[3], CultureInfo.InvariantCulture);
				string posstring = columns[4];
				string magstring = columns[6];
				// Coverage is optional and is read only when the row has exactly eight columns.
				string rangeString = columns.Count == 8 ? columns[7] : string.Empty;
				RadioAidType type = ConvertRadioAidType(columns[5]);
				EarthPosition position = EarthPosition.Parse(posstring);
				double magdec = double.NaN;
				if (magstring.Length != 0)
				{
					// Only a trailing W makes the value negative; any other last character is
					// dropped and the value read as east, e.g. "3.46W" gives -3.46.
					int sign = magstring[magstring.Length - 1] == 'W' ? -1 : 1;
					magstring = magstring.Substring(0, magstring.Length - 1);
					magdec = double.Parse(magstring, CultureInfo.InvariantCulture) * sign;
				}
				double range = double.NaN;
				if (rangeString.Length != 0)
					range = double.Parse(rangeString, CultureInfo.InvariantCulture);
				radioAids.Add(new RadioAid(location, identifier, position, type, altitude, magdec, frequency, range));
			}
			catch (Exception ex)
			{
				// Any parse failure, including an unknown type name, is rethrown with the row's
				// location so the bad row can be found.
				throw new Exception("Error reading radio aid \"" + columns[0] + "\": " + ex.Message, ex);
			}
		}

		private static string FormatRadioAidType(RadioAidType type)
		{
			switch (type)
			{
				case RadioAidType.VorDme: return "VOR/DME";
				case RadioAidType.Vor: return "VOR";
				case RadioAidType.Ndb: return "NDB";
				case RadioAidType.Locator: return "L";
				case RadioAidType.Dme: return "DME";
				case RadioAidType.Tacan: return "TACAN";
				case RadioAidType.VorTac: return "VOR/TAC";
				case RadioAidType.Ils: return "ILS";
				default: throw new NotSupportedException();
			}
		}

		private static RadioAidType ConvertRadioAidType(string type)
		{
			switch (type)
			{
				case "VOR/DME": return RadioAidType.VorDme;
				case "VOR": return RadioAidType.Vor;
				case "NDB": return RadioAidType.Ndb;
				// LOC is accepted as an alias of L on load, but saving always writes L.
				case "LOC":
				case "L": return RadioAidType.Locator;
				case "DME": return RadioAidType.Dme;
				case "TACAN": return RadioAidType.Tacan;
				case "VOR/TAC": return RadioAidType.VorTac;
				case "ILS": return RadioAidType.Ils;
				default: throw new NotSupportedException();
			}
		}
	}
}
