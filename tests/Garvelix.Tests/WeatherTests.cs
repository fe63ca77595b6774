using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
    public class WeatherTests
    {
        // W1: a TAF decoded into its parts and queried at two times.
        [Fact]
        public void TafIsDecodedIntoPartsAndQueriedByTime()
        {
            DateTime issued = DateTime.UtcNow.Date.AddHours(5);
            string d0 = issued.Day.ToString("00"), d1 = issued.AddDays(1).Day.ToString("00");
            string raw = $"TAF EGLL {d0}0500Z {d0}06/{d1}12 24010G25KT 9999 SCT030\n" +
                $"TEMPO {d0}12/{d0}18 4000 RA BKN012 BECMG {d0}18/{d0}20 30015KT\n" +
                $"PROB30 TEMPO {d1}00/{d1}06 1 1/2SM +TSRA BLPY BKN008CB FM{d1}0830 20005KT RMK NXT FCST BY 11Z";

            TafDecode taf = new Taf(raw, issued).Decode;

            Assert.Null(taf.ParsingErrors);
            Assert.Null(taf.UndecodedTokens);
            Assert.Equal(issued, taf.ForecastDate);
            Assert.Equal(issued.AddHours(1), taf.FromDate);
            Assert.Equal(issued.AddHours(31), taf.ToDate);
            Assert.Equal("NXT FCST BY 11Z", taf.Remarks);
            Assert.Equal(4, taf.Parts.Count);
            Assert.Equal(issued.AddHours(27.5), taf.Parts.Last().FromDate);

            TafPart part = taf.GetPart(issued.AddHours(9), out List<TafPart> tempos);
            Assert.Same(taf, part);
            Assert.Equal(25, part.Wind.GustSpeed);
            Assert.Equal(9999f, part.PrevailingVisibility.Value);
            CloudInformation cloud = Assert.Single(part.CloudLayers);
            Assert.Equal(CloudCoverage.Scattered, cloud.Coverage);
            Assert.Equal(3000, cloud.BaseInFeet);
            Assert.Equal(4000f, Assert.Single(tempos).PrevailingVisibility.Value);

            part = taf.GetPart(issued.AddHours(22), out tempos);
            Assert.Equal(TafPartType.Becoming, part.Type);
            Assert.Equal(300, part.Wind.Direction);
            TafPart prob = Assert.Single(tempos);
            Assert.Equal(30, prob.Probability);
            Assert.Equal(1.5f * 1609.344f, prob.PrevailingVisibility.Value, 0.01f);
            Assert.Equal(new[] { WeatherType.Thunderstorm, WeatherType.Rain }, prob.Weather.Select(w => w.Type));
            Assert.Equal(CloudType.Cumulonimbus, Assert.Single(prob.CloudLayers).Type);

            Assert.Null(taf.GetPart(issued.AddHours(40), out tempos));
        }

        [Fact]
        public async Task TafReportsBadDateGroupsAndCloudParseRejectsOtherGroups()
        {
            DateTime issued = DateTime.UtcNow.Date;
            TafDecode taf = new Taf($"TAF EGLL 322500Z {issued.Day:00}00/{issued.Day:00}12 24010KT", issued).Decode;

            Assert.Equal("322500Z", taf.ParsingErrors);
            string badFrom = $"FM{issued.Day:00}2500 30015KT";
            Task<TafDecode> decoding = Task.Run(() => new Taf($"TAF EGLL {issued.Day:00}0000Z {issued.Day:00}00/{issued.Day:00}12 24010KT {badFrom}", issued).Decode);
            TafDecode bad = await decoding.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(badFrom, bad.ParsingErrors);
            Assert.Equal(10, bad.Wind.Speed);
            Assert.Throws<ArgumentOutOfRangeException>(() => MetarDecode.ParseWeatherReportMonth("00"));
            Assert.Null(CloudInformation.Parse("24010KT"));
        }

        // W2: each weather group parser on a typical and on a malformed group.
        [Fact]
        public void WindGroup()
        {
            WindInformation wind = WindInformation.Parse("24010G25KT");
            Assert.Equal((240, 10, 25), (wind.Direction, wind.Speed, wind.GustSpeed));
            Assert.Null(WindInformation.Parse("240//KT"));
        }

        [Fact]
        public void VisibilityGroup()
        {
            Assert.Equal(0.5f * 1609.344f, VisibilityInformation.Parse("1/2SM").Value, 0.01f);
            Assert.Equal(0.25f * 1609.344f, VisibilityInformation.Parse("M1/4SM").Value, 0.01f);
            Assert.Throws<ArgumentException>(() => VisibilityInformation.Parse("800"));
        }

        [Fact]
        public void RunwayVisualRangeGroup()
        {
            RunwayVisualRange rvr = RunwayVisualRange.Parse("R27L/P1500U");

            Assert.Equal("27L", rvr.RunwayIdentifier);
            Assert.Equal(1500, rvr.ValueInMetres);
            Assert.Equal(RunwayVisualRangeValueQuantifier.MoreThan, rvr.ValueQuantifier);
            Assert.Equal(RunwayVisualRangeTendency.Up, rvr.Tendency);
            Assert.Null(RunwayVisualRange.Parse("R27L/XXXXD"));
        }

        [Fact]
        public void TemperatureGroup()
        {
            TemperatureInformation temperature = TemperatureInformation.Parse("M05/M12");
            Assert.Equal((-5, -12), (temperature.Temperature, temperature.Dewpoint));
            Assert.Throws<FormatException>(() => TemperatureInformation.Parse("M05/XX"));
        }

        [Fact]
        public void IcingGroup()
        {
            IcingLayer icing = IcingLayer.Parse("640502");
            Assert.Equal((IcingIntensity.Moderate, 5000, 2000), (icing.Intensity, icing.BaseInFeet, icing.ThicknessInFeet));
            Assert.Throws<ArgumentException>(() => IcingLayer.Parse("64050"));
        }

        [Fact]
        public void RunwayStateGroup()
        {
            RunwaySurfaceConditions state = RunwaySurfaceConditions.Parse("R27/451293");
            Assert.Equal(RunwaySurfaceDepositType.DrySnow, state.DepositType);
            Assert.Equal(RunwaySurfaceContaminationExtent.Percent26to50, state.ContaminationExtent);
            Assert.Equal(12, state.DepositDepthExactMM);
            Assert.Equal(RunwaySurfaceBrakingConditionsType.Medium, state.BrakingConditionsType);
            state = RunwaySurfaceConditions.Parse("R27/4512//");
            Assert.Equal(RunwaySurfaceDepositType.DrySnow, state.DepositType);
            Assert.Equal(RunwaySurfaceContaminationExtent.Percent26to50, state.ContaminationExtent);
            Assert.Equal(12, state.DepositDepthExactMM);
            Assert.Null(RunwaySurfaceConditions.Parse("R27/4512"));
        }

        // W3: a 2x2 wind grid written, read back, queried with and without interpolation, and cut to its north row.
        [Fact]
        public void WindGridRoundTripsAndIsRead()
        {
            RawDataGrid grid = new RawDataGrid(0.0, 50.0, 2, 2, 1.0, 1.0, new byte[] { 3, 4 });
            byte direction = WindGridInterpreter.ConvertDirectionToByte(180f);
            // Rows south to north, west to east: SW, SE, NW, NE.
            grid.Data = new byte[] { direction, 10, direction, 20, direction, 30, direction, 40 };

            MemoryStream stream = new MemoryStream();
            grid.Serialize(stream);
            stream.Position = 0;
            RawDataGrid read = RawDataGrid.Deserialize(stream);
            WindGridReader reader = new WindGridReader(read);

            Assert.Equal(20, reader.GetWind(new EarthPosition(0.9, 50.1), false).Speed);
            Assert.Equal(30, reader.GetWind(new EarthPosition(0.1, 50.9), false).Speed);
            Velocity wind = reader.GetWind(new EarthPosition(0.5, 50.5), true);
            Assert.Equal((180.0, 25.0), (wind.Direction, wind.Speed));
            Assert.Equal(32.5, reader.GetWind(new EarthPosition(0.25, 51.0), true).Speed, 6);
            Assert.True(reader.GetWind(new EarthPosition(3.0, 50.0), true) == Velocity.Invalid);
            Assert.True(reader.GetWind(new EarthPosition(3.0, 50.0), false) == Velocity.Invalid);

            RawDataGrid northRow = read.CreateSubGrid(SphereRegion.FromSpan(0.0, 2.0, 51.0, 52.0));
            Assert.Equal(40, new WindGridReader(northRow).GetWind(new EarthPosition(1.0, 51.0), false).Speed);
        }
    }
}
