/*
 * Tests for the NOTAM model and NotamManager. Create builds a Notam from a Q-line string.
 * CreateBriefing packs five such NOTAMs into a Danish FIR briefing, and CreateManager registers
 * that briefing with a new manager. The tests then check filtering by flight rules and dates,
 * mapping to geometries or existing airspace, hiding, a serialize/deserialize round trip, and
 * Q-line regeneration. Every date is an offset from the shared Now.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Xunit;

namespace Garvelix.Tests
{
    public class NotamTests
    {
        /// <summary>
        /// Read once so that all validity windows, the briefing time and the deserialization date
        /// refer to the same instant.
        /// </summary>
        static readonly DateTime Now = DateTime.UtcNow;

        // A NOTAM from its identifier, Q-line (positions in whole minutes) and items A) to G).
        static Notam Create(string id, string qLine, string a, DateTime from, DateTime until, string e, string f = "", string g = "")
        {
            // Splits into eight fields: FIR, Q-code, traffic, purpose, scope, lower, upper, and
            // position with radius; for "…/5530N01230E005", q[7] is "5530N01230E005".
            string[] q = qLine.Split('/');
            string c = q[7];
            // Reads whole degrees of the given length followed by two minute digits: deg(0, 2)
            // gives 55 + 30/60 = 55.5, and deg(5, 3) gives 12 + 30/60 = 12.5.
            Func<int, int, double> deg = (start, length) => int.Parse(c.Substring(start, length), CultureInfo.InvariantCulture) + int.Parse(c.Substring(start + length, 2), CultureInfo.InvariantCulture) / 60.0;
            // The Q-code "QWPLW" yields the subject "WP" and the condition "LW" after its leading
            // Q. EarthPosition takes longitude first, and the radius is the last three digits,
            // here 5.
            return new Notam(NotamIdentifier.Parse(id), IcaoEntity.GetIcaoEntity(q[0]), q[1].Substring(1, 2), q[1].Substring(3, 2),
                Notam.ParseTraffic(q[2]), Notam.ParsePurpose(q[3]), Notam.ParseScope(q[4]), int.Parse(q[5]), int.Parse(q[6]),
                new EarthPosition(deg(5, 3), deg(0, 2)), int.Parse(c.Substring(11)), new List<IcaoEntity> { IcaoEntity.GetIcaoEntity(a) },
                from, until, false, string.Empty, e, f, g);
        }

        // A Danish briefing: a parachuting circle (VFR), an exercise polygon given in E) across a line break,
        // an activated danger area, an IFR-only route closure and an expired NOTAM.
        static FirBriefing CreateBriefing()
        {
            var briefing = new FirBriefing(IcaoEntity.GetIcaoEntity("EKDK"), Now);
            // Traffic V only, so it shows in the default list and drops out once IFR is chosen.
            briefing.Notams.Add(Create("EKDK-A0101/25", "EKDK/QWPLW/V/BO/E/000/035/5530N01230E005", "EKRK", Now.AddDays(-1), Now.AddDays(2),
                "PJE WILL TAKE PLACE", "SFC", "3500FT AMSL"));
            // The E) text gives three coordinates split by CRLF, and N2 expects a four-point
            // polygon from them.
            briefing.Notams.Add(Create("EKDK-A0102/25", "EKDK/QWELW/IV/BO/E/000/050/5515N01245E015", "EKDK", Now.AddDays(-1), Now.AddDays(2),
                "MIL EXERCISES\r\nWITHIN 551500N 0124500E 551500N 0130000E 550000N 0130000E"));
            // Traffic IV, so it passes both flight-rule filters; N2 matches "EK D372" to chart
            // airspace.
            briefing.Notams.Add(Create("EKDK-B0103/25", "EKDK/QRDCA/IV/BO/W/000/050/5445N01115E010", "EKDK", Now.AddDays(-1), Now.AddDays(2),
                "DANGER AREA EK D372 ACTIVE"));
            briefing.Notams.Add(Create("EKDK-A0104/25", "EKDK/QARLC/I/NBO/E/245/660/5600N01000E025", "EKDK", Now.AddDays(-1), Now.AddDays(2),
                "ATS ROUTE M611 CLSD"));
            // Its window, from 5 to 2 days ago, has ended, so only a past date range reaches it.
            briefing.Notams.Add(Create("EKDK-A0105/25", "EKDK/QWPLW/IV/BO/E/000/035/5530N01230E005", "EKRK", Now.AddDays(-5), Now.AddDays(-2),
                "PJE"));
            return briefing;
        }

        static NotamManager CreateManager(out FirBriefing briefing)
        {
            // Fresh map-data and alteration managers keep each test independent.
            var manager = new NotamManager(new MapDataManager(), new AirspaceAlterationsManager());
            briefing = CreateBriefing();
            manager.Add(briefing);
            return manager;
        }

        // N1: the briefing's NOTAMs filtered by flight rules and planning dates; the expired one never passes.
        [Fact]
        public void BriefingIsFilteredByFlightRulesAndDates()
        {
            NotamManager manager = CreateManager(out _);
            // The identifier text "EKDK-A0101/25" gives "A0101" via Substring(5, 5). Results stay
            // in briefing order.
            Assert.Equal(new[] { "A0101", "A0102", "B0103" }, manager.FilteredNotams.Select(n => n.Identifier.ToString().Substring(5, 5)));

            manager.MappingOptions.SetFlightRules(JourneyFlightRules.Ifr);
            // IFR removes the VFR-only A0101 and adds A0104.
            Assert.Equal(new[] { "A0102", "B0103", "A0104" }, manager.FilteredNotams.Select(n => n.Identifier.ToString().Substring(5, 5)));

            // The range from 6 to 3 days ago overlaps only A0105's window; the others start a day
            // ago.
            manager.MappingOptions.SetSpecificDates(Now.AddDays(-6), Now.AddDays(-3), true);
            Assert.Equal(new[] { "A0105" }, manager.FilteredNotams.Select(n => n.Identifier.ToString().Substring(5, 5)));
        }

        // N2: the Q-line circle with F)/G) limits, the polygon scraped from E) (its line break does not make it a route)
        // and the danger area the NOTAM activates, found among the chart's airspace.
        [Fact]
        public void NotamsAreMappedAsCirclePolygonAndReferencedAirspace()
        {
            NotamManager manager = CreateManager(out FirBriefing briefing);

            // Under the default filter the first mapped entity is the parachuting circle.
            NotamDefaultAirspace circle = Assert.IsType<NotamDefaultAirspace>(manager.GetCurrentMappedEntities().First());
            Assert.Same(briefing.Notams[0], circle.Notam);
            Assert.Equal("Parachuting", circle.GetChartNameLabel());
            CircleGeometry disc = Assert.IsType<CircleGeometry>(circle.Geometry);
            // Longitude 12.5 and latitude 55.5, decoded from "5530N01230E".
            Assert.Equal(new EarthPosition(12.5, 55.5), disc.Centre);
            Assert.Equal(5, disc.Radius);
            // F) "SFC" gives Surface, and G) "3500FT AMSL" gives Altitude(3500).
            Assert.Equal(VerticalPosition.Surface, circle.VerticalGeometry.Bottom);
            Assert.Equal(VerticalPosition.Altitude(3500), circle.VerticalGeometry.Top);

            var exercise = Assert.IsType<NotamAlternateGeometryRepresentation>(manager.GetOrCreateRepresentation(briefing.Notams[1]));
            Assert.Equal(4, Assert.IsAssignableFrom<PolygonGeometry>(Assert.Single(exercise.AlternateGeometries)).Points.Length);

            // A geometry clipped to the FIRs is built anew after the chart's airspace changed.
            exercise.ClippedToFirs = true;
            manager.NotifyAirspaceChanged();
            Assert.IsType<NotamAlternateGeometryRepresentation>(manager.GetOrCreateRepresentation(briefing.Notams[1]));

            var mapData = new MapDataManager();
            var airspaceManager = new AirspaceManager(mapData);
            // Centred on the Q-line position 5445N01115E, with the designator EKD372 matching "EK
            // D372" in E).
            var dangerArea = new AirspaceEntity(AirspaceType.DangerArea, AirspaceClassification.Unknown, AirspaceActive.ByNotam,
                AirspaceApplicability.Unspecified, "Korsor", "EKD372", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(new EarthPosition(11.25, 54.75), 4), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)));
            // Same designator but far away; the single match below shows the designator alone is
            // not enough.
            var farDangerArea = new AirspaceEntity(AirspaceType.DangerArea, AirspaceClassification.Unknown, AirspaceActive.ByNotam,
                AirspaceApplicability.Unspecified, "Elsewhere", "EKD372", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(new EarthPosition(8, 57), 4), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)));
            airspaceManager.AddPackage(new EntityPackage<AirspaceEntity>(new[] { dangerArea, farDangerArea }), false);

            var reference = Assert.IsAssignableFrom<NotamReferenceToExistingAirspace>(manager.GetOrCreateRepresentation(briefing.Notams[2]));
            // Airspaces stays null until Match runs, which then fills it.
            Assert.Null(reference.Airspaces);
            Assert.Same(dangerArea, Assert.Single(reference.Match(airspaceManager)));
            Assert.Same(dangerArea, Assert.Single(reference.Airspaces));
        }

        // N3: a freshly added NOTAM hidden is taken off the map, and back on when unhidden.
        [Fact]
        public void HiddenNotamLeavesTheMapUntilUnhidden()
        {
            NotamManager manager = CreateManager(out FirBriefing briefing);
            Notam circle = briefing.Notams[0];

            manager.HideNotam(circle);
            Assert.True(manager.IsNotamHidden(circle));
            Assert.DoesNotContain(manager.GetCurrentMappedEntities(), e => ((NotamDefaultAirspace)e).Notam == circle);

            manager.UnhideNotam(circle);
            Assert.False(manager.IsNotamHidden(circle));
            Assert.Contains(manager.GetCurrentMappedEntities(), e => ((NotamDefaultAirspace)e).Notam == circle);
        }

        // N4: the state saved and restored into another manager: equal NOTAMs, the briefing and the hidden NOTAM.
        [Fact]
        public void StateIsSavedAndRestored()
        {
            NotamManager manager = CreateManager(out FirBriefing briefing);
            // Index 1 is the one expected hidden after restore.
            manager.HideNotam(briefing.Notams[1]);
            // A NOTAM without an until date.
            briefing.Notams.Add(Create("EKDK-A0106/25", "EKDK/QWPLW/V/BO/E/000/035/5530N01230E005", "EKRK", Now.AddDays(-1), DateTime.MinValue, "PJE"));
            var stream = new MemoryStream();
            manager.Serialize(stream, NotamManager.CURRENTVERSION);

            // Rewinds the stream; without this, Deserialize would start reading at its end.
            stream.Position = 0;
            var restored = new NotamManager(new MapDataManager(), new AirspaceAlterationsManager());
            // Deserialize returns the state, and LoadSerializedState applies it to the new
            // manager.
            restored.LoadSerializedState(restored.Deserialize(stream, Now.AddDays(-1)));

            FirBriefing copy = Assert.Single(restored.GetPackages());
            Assert.Equal(briefing.Fir, copy.Fir);
            Assert.Equal(briefing.ValidAt, copy.ValidAt);
            // Checks NOTAM equality first, then identifiers separately.
            Assert.Equal(briefing.Notams, copy.Notams);
            Assert.Equal(briefing.Notams.Select(n => n.Identifier), copy.Notams.Select(n => n.Identifier));
            // Six NOTAMs, including A0106; only A0102 comes back hidden.
            Assert.Equal(new[] { false, true, false, false, false, false }, copy.Notams.Select(restored.IsNotamHidden));
            Assert.False(copy.Notams[5].HasUntilDate);
        }

        // N5: the Q-line regenerated from the fields, the identifier's text form, and the limits from F)/G) or the Q-line.
        [Fact]
        public void QLineIdentifierAndLimitsRoundTrip()
        {
            Notam notam = Create("EKDK-B0103/25", "EKDK/QRDCA/IV/BO/W/000/050/5445N01115E010", "EKDK", Now, Now.AddDays(1), "DANGER AREA");
            // Regenerating from the parsed fields must reproduce the input string exactly.
            Assert.Equal("EKDK/QRDCA/IV/BO/W/000/050/5445N01115E010", notam.GenerateQLine());
            Assert.Equal("EKDK-B0103/25", notam.Identifier.ToString());
            // Differs only in the series letter, so the identifiers must not be equal.
            Assert.NotEqual(NotamIdentifier.Parse("EKDK-A0103/25"), notam.Identifier);

            // F) is replaced by "300M AGL": 300 / 0.3048 ≈ 984 ft height. Item G is empty, so the
            // top falls back to the Q-line upper 050, which is FL50.
            VerticalGeometry limits = Notam.CreateNotamVerticalGeometry(notam.LowerFlightLevel, notam.UpperFlightLevel, "300M AGL", notam.ItemG);
            Assert.Equal(VerticalPosition.Height(984), limits.Bottom);
            Assert.Equal(VerticalPosition.FlightLevel(50), limits.Top);
        }
    }
}
