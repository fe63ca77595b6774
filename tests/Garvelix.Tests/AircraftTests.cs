/*
 * Tests the Aircraft model in three ways. It matches an edited aircraft against a library by
 * registration and serialises it to XML. It derives cruise, climb and descent performance through
 * the standard-atmosphere conversions in Altimetry. It converts and formats fuel in the aircraft's
 * chosen units. Each test starts from the CreatePA28 or CreateBasic presets, so the expected
 * counts and speeds depend on what those presets hold.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Tests
{
	public class AircraftTests
	{
		[Fact]
		public void AircraftIsEditedFoundInLibraryAndSerialized()
		{
			Aircraft stored = Aircraft.CreatePA28("Piper PA-28");
			// The registration is given in lower case with padding. Both the lookup and the
			// serialised attribute below treat it as G-ABCD.
			stored.Registration = " g-abcd ";
			Aircraft library = Aircraft.CreatePA28("Piper PA-28");
			library.Registration = "G-ABCD";
			Aircraft other = Aircraft.CreateBasic("Cessna 152");
			int changes = 0;
			stored.PropertiesChanged += (s, e) => changes++;

			bool mismatch;
			// Find picks the library aircraft over the Cessna by registration. While the two
			// PA-28s are still alike, mismatch stays false.
			Assert.Same(library, Aircraft.Find(new[] { other, library }, stored, out mismatch));
			Assert.False(mismatch);

			stored.LoadingPoints.Add(new WeightLoadingPoint("Luggage Pod", 150, 0, 10));
			stored.EmptyWeight = 700;
			// Adding a loading point and setting the empty weight each raise PropertiesChanged
			// once, which gives two.
			Assert.Equal(2, changes);
			Assert.Same(library, Aircraft.Find(new[] { other, library }, stored, out mismatch));
			// The registration still matches, but after the edits mismatch reports that the stored
			// aircraft differs from the library copy.
			Assert.True(mismatch);
			// When no candidate matches, Find returns null rather than a closest entry.
			Assert.Null(Aircraft.Find(new[] { other }, Aircraft.CreateBasic("Robin"), out mismatch));

			XElement xml = XElement.Load(new MemoryStream(stored.Serialize()));
			Assert.Equal("G-ABCD", (string)xml.Attribute("Registration"));
			Assert.Equal(700, (double)xml.Attribute("EmptyWeight"));
			Assert.Equal("S", (string)xml.Attribute("EquipmentCna"));
			Assert.Equal(182, (double)xml.Element("FuelLoadingPoint").Attribute("Capacity"));
			// The six weight points are the preset's five plus the added luggage pod.
			Assert.Equal(6, xml.Elements("WeightLoadingPoint").Count());
			Assert.Equal(5, xml.Elements("EnvelopePoint").Count());
			Assert.Equal("1000", (string)xml.Element("CruiseProfile").Element("Entry").Attribute("Level"));
			Assert.Equal(-1000, (double)xml.Element("DescentProfile").Attribute("Fpm"));
		}

		[Fact]
		public void PerformanceAtLevelUsesStandardAtmosphere()
		{
			// 36089 ft is the tropopause of the standard atmosphere, and 50000 ft checks the layer
			// above it.
			Assert.Equal(843.1, Altimetry.ConvertAltitudeToPressure(5000), 1);
			Assert.Equal(226.3, Altimetry.ConvertAltitudeToPressure(36089), 1);
			Assert.Equal(116.0, Altimetry.ConvertAltitudeToPressure(50000), 1);
			Assert.Equal(116.3, Altimetry.CalibratedAirspeedToTrueAirspeed(108, 5000), 1);
			// Converting 108 kt to true airspeed and back at 9000 ft must return 108 to six
			// places.
			Assert.Equal(108, Altimetry.TrueAirspeedToCalibratedAirspeed(Altimetry.CalibratedAirspeedToTrueAirspeed(108, 9000), 9000), 6);

			Aircraft aircraft = Aircraft.CreateBasic("Test");
			CruiseProfile cruise = aircraft.GetDefaultCruiseProfile();
			cruise.AddEntry(new CruiseProfileEntry(VerticalPosition.Altitude(9000), 100, 27));
			// The 5000 ft values are interpolated between the default entry and the new 9000 ft
			// entry with its lower 100 kt and 27. The indicated speed is then converted to true
			// airspeed at that level.
			Assert.Equal(31, cruise.GetFuelBurn(5000), 6);
			Assert.Equal(104, cruise.GetIndicatedAirspeed(5000), 6);
			Assert.Equal(Altimetry.CalibratedAirspeedToTrueAirspeed(104, 5000), cruise.GetTrueAirspeed(5000), 6);
			// Once the profile is marked as true airspeed, GetTrueAirspeed returns the
			// interpolated 104 without conversion.
			cruise.AirspeedType = AirspeedType.True;
			Assert.Equal(104, cruise.GetTrueAirspeed(5000), 6);

			// the climb profile is joined to the aircraft, so its rate falls off towards the service ceiling
			Assert.Same(aircraft, aircraft.ClimbProfile.Aircraft);
			Assert.Equal(380, aircraft.ClimbProfile.GetClimbFpm(aircraft.ServiceCeiling / 2.0), 6);
			// At 20000 ft the expected climb rate has fallen to 100 fpm.
			Assert.Equal(100, aircraft.ClimbProfile.GetClimbFpm(20000), 6);
			Assert.Same(aircraft, aircraft.DescentProfile.Aircraft);
			// The descent speed is held as 95 kt calibrated and converted to true airspeed at the
			// level asked for.
			Assert.Equal(Altimetry.CalibratedAirspeedToTrueAirspeed(95, 3000), aircraft.DescentProfile.GetTrueAirspeed(3000), 6);
		}

		[Fact]
		public void FuelIsFormattedInTheAircraftsUnits()
		{
			// Invariant culture makes the decimal separator a point, and the expected strings
			// depend on that.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			Aircraft aircraft = Aircraft.CreateBasic("Test");
			aircraft.FuelMeasurementVolumeType = LiquidVolumeType.USGallons;
			// Fuel amounts are passed in litres: 100 L divided by 3.785 L per US gallon gives 26.4
			// gal.
			Assert.Equal("26.4 gal", aircraft.FormatFuel(100));
			Assert.Equal("gal", aircraft.GetFuelUnits());
			Assert.Equal(100, aircraft.ConvertFuelBack(aircraft.ConvertFuel(100)), 6);
			// ConvertFuelBack also parses text that carries its unit, so 10 gal comes back as
			// 37.854 litres.
			Assert.Equal(37.854, aircraft.ConvertFuelBack("10 gal"), 3);

			aircraft.FuelMeasurementType = FuelMeasurementType.Weight;
			aircraft.FuelMeasurementMassType = MassType.Pounds;
			// The false argument leaves the unit off the formatted weight.
			Assert.Equal("22.0", aircraft.FormatFuel(10, false));
		}
	}
}
