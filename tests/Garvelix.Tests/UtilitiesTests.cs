using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
	public class UtilitiesTests
	{
		[Fact]
		public void AiracPeriodsIgnoreTheTimeOfDay()
		{
			DateTime cycleStart = new DateTime(2024, 1, 25);
			Assert.Equal(cycleStart, Airac.GetAiracPeriodStartDate(new DateTime(2024, 2, 21, 23, 0, 0)));
			Assert.Equal(cycleStart.AddDays(28), Airac.GetAiracPeriodStartDate(new DateTime(2024, 2, 22)));
			Assert.Equal(cycleStart.AddDays(28), Airac.GetAiracPeriodEndDate(new DateTime(2024, 2, 1)));
			Assert.Equal(cycleStart, Airac.GetAiracPeriodEndDate(cycleStart));
			Assert.Equal(cycleStart, Airac.GetAiracPeriodEndDate(cycleStart.AddHours(12)));
		}

		[Fact]
		public void FuelPricesAreReportedMergedFoundAndSerialized()
		{
			CurrencyType currency = CurrencyType.GBP;
			EarthPosition pump = new EarthPosition(-1.0, 51.0);
			EarthPosition nearby = GreatCircle.CalculatePosition(pump, 45, 0.3);
			FuelPriceManager manager = new FuelPriceManager();
			int changes = 0;
			manager.PricesChanged += (s, e) => changes++;

			manager.FuelPriceReported(pump, FuelType.AvGas100LL, currency, 2.45m);
			manager.FuelPriceReported(pump, FuelType.JetA, currency, 1.80m);
			manager.FuelPriceReported(nearby, FuelType.AvGas100LL, currency, 2.55m);
			Assert.Equal(2, manager.Prices.Count());
			Assert.Equal(2.55m, manager.FindPrice(pump, FuelType.AvGas100LL, currency));
			Assert.Equal(0m, manager.FindPrice(new EarthPosition(-1.0, 51.1), FuelType.AvGas100LL, currency));
			Assert.Equal(currency, manager.FindProbableCurrency(pump));
			Assert.Equal(CurrencyType.Invalid, manager.FindProbableCurrency(EarthPosition.ComptonAbbas));

			FuelPriceManager update = new FuelPriceManager();
			update.FuelPriceReported(nearby, FuelType.JetA, currency, 1.95m);
			update.FuelPriceReported(EarthPosition.ComptonAbbas, FuelType.Mogas, currency, 1.51m);
			update.FuelPriceReported(new EarthPosition(139.78, 35.55), FuelType.JetA, CurrencyType.JPY, 1234m);
			manager.MergeNewFuelPrices(update);
			Assert.Equal(4, manager.Prices.Count());
			Assert.Equal(1.95m, manager.FindPrice(pump, FuelType.JetA, currency));
			Assert.Equal(4, changes);

			MemoryStream stream = new MemoryStream();
			manager.Serialize(stream);
			FuelPriceManager read = new FuelPriceManager();
			read.Deserialize(new MemoryStream(stream.ToArray()));
			Assert.Equal(1.51m, read.FindPrice(EarthPosition.ComptonAbbas, FuelType.Mogas, currency));
			Assert.Equal(2.55m, read.FindPrice(pump, FuelType.AvGas100LL, currency));
			Assert.Equal(1234m, read.FindPrice(new EarthPosition(139.78, 35.55), FuelType.JetA, CurrencyType.JPY));
			Assert.Equal(DateTime.UtcNow.Date, read.Prices.First().Recorded);
		}

		[Fact]
		public void FormattingOptionsConvertUnits()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			FormattingOptions options = new FormattingOptions { DistanceType = DistanceType.Kilometres, VerticalDistanceType = VerticalDistanceType.Metres, PressureType = PressureType.Inches };
			Assert.Equal("185 km", options.FormatDistance(100));
			Assert.Equal("kph", options.GetSpeedUnits());
			Assert.Equal(100, options.ConvertDistanceBack("185.2 km"), 3);
			Assert.Equal("305m", options.FormatVerticalDistance(1000));
			Assert.Equal("29.92 Hg", options.FormatPressure(1013.25f));
			Assert.Equal("FL65", options.FormatLevel(VerticalPosition.FlightLevel(65)));
			Assert.Equal("005°", options.FormatAngle(-355));
		}

		[Fact]
		public void MorseIsGivenForAnIdentifier()
		{
			Assert.Equal("·-·· --- -·", MorseCode.GetMorseForRadioAidIdentifier("lon"));
			Assert.Equal("-·· · - 2", MorseCode.GetMorseForRadioAidIdentifier("DET(DME)2"));
		}

		[Fact]
		public void CsvWithQuotesIsWrittenAndParsed()
		{
			string[][] lines = { new[] { "EGKA", "Shoreham, \"Brighton City\"", "" }, new[] { "multi\r\nline", "x" } };
			string csv = Csv.CreateCsv(lines);
			Assert.StartsWith("EGKA,\"Shoreham, \"\"Brighton City\"\"\",\r\n", csv);
			Assert.Equal(lines, Csv.ParseCsv(csv).ToArray());

			StringWriter writer = new StringWriter();
			Csv.WriteCsvColumns(writer, new[] { "a;b", "c" }, ';');
			Assert.Equal(new[] { "a;b", "c" }, Assert.Single(Csv.ParseCsv(writer.ToString(), ';')));

			string[][] streamed = Csv.ParseCsvStream(new StringReader("a,\"multi\n\"\"line\"\"\",b\n")).ToArray();
			Assert.Equal(new[] { "a", "multi" + Environment.NewLine + "\"line\"", "b" }, Assert.Single(streamed));

			string[][] unclosed = null;
			System.Threading.Thread parser = new System.Threading.Thread(() => unclosed = Csv.ParseCsvStream(new StringReader("EGKA,Shoreham\nEGMD,\"Lydd")).ToArray()) { IsBackground = true };
			parser.Start();
			Assert.True(parser.Join(TimeSpan.FromSeconds(10)));
			Assert.Equal(new[] { "EGKA", "EGMD" }, unclosed.Select(row => row[0]));
		}

		[Fact]
		public void RadialAndDistanceFixFromUserWaypoint()
		{
			UserWaypoint home = new UserWaypoint("Home", "HOME", new EarthPosition(0, 0));
			EarthPosition fix = UserWaypoint.GetRelativePosition(home, 90, 60.1077);
			Assert.Equal(1, fix.LongitudeInDegrees, 3);
			Assert.Equal(0, fix.LatitudeInDegrees, 3);
		}
	}
}
