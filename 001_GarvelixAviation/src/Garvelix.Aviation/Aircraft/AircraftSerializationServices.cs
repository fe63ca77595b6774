/*
 * Writes one aircraft as a single XML element whose attributes carry its scalar properties,
 * followed by child elements in a fixed order: the climb profile, each cruise profile with its
 * entries, the descent profile, each loading point, and each weight / centre of gravity envelope
 * point. The method opens and closes its own element but writes no document start, so the caller
 * owns the writer and where the element lands. Numbers and booleans go through XmlConvert, enums
 * through ToString, and levels through ToPlainString.
 */
using System.Collections.Generic;
using System.Xml;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Writes aircraft as XML: one element whose attributes are the aircraft's properties, with child elements
	/// for the performance profiles, the loading points and the weight / centre of gravity envelope.
	/// Numbers are written in the invariant XML form, enums by name and levels in their plain form.
	/// </summary>
	public static class AircraftSerializationServices
	{
		/// <summary>
		/// Writes the aircraft as an element with the given name.
		/// </summary>
		public static void SerializeAircraft(Aircraft aircraft, XmlWriter writer, string elementName)
		{
			// The caller must leave the writer where an element may start. The matching end is
			// written last, so the writer returns to the same depth and can go on writing
			// siblings.
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString("Name", aircraft.Name);
			writer.WriteAttributeString("Registration", aircraft.Registration);
			writer.WriteAttributeString("Type", aircraft.Type);
			writer.WriteAttributeString("ColourMarkings", aircraft.ColourMarkings);
			writer.WriteAttributeString("HexCode", aircraft.HexCode);
			// Enums are written by member name, so renaming a member changes what is written.
			writer.WriteAttributeString("AirframeType", aircraft.AirframeType.ToString());
			// XmlConvert writes numbers independently of the current culture, so 1.5 stays "1.5"
			// even where the culture would give "1,5". Infinities and NaN become INF, -INF and
			// NaN.
			writer.WriteAttributeString("MinimumRunwayLengthMetres", XmlConvert.ToString(aircraft.MinimumRunwayLengthMetres));
			writer.WriteAttributeString("GlideAirspeed", XmlConvert.ToString(aircraft.GlideAirspeed));
			writer.WriteAttributeString("GlideRatio", XmlConvert.ToString(aircraft.GlideRatio));
			writer.WriteAttributeString("ServiceCeiling", XmlConvert.ToString(aircraft.ServiceCeiling));
			writer.WriteAttributeString("DefaultLevel", aircraft.DefaultLevel.ToPlainString());
			// The codes are joined with single spaces, so a list of S, D and G becomes "S D G",
			// and an empty list gives an empty attribute.
			writer.WriteAttributeString("EquipmentCna", string.Join(" ", aircraft.EquipmentListCna));
			writer.WriteAttributeString("EquipmentSurv", string.Join(" ", aircraft.EquipmentListSurv));
			writer.WriteAttributeString("PbnEquipment", aircraft.PbnEquipment);
			writer.WriteAttributeString("OtherCommsEquipment", aircraft.OtherCommsEquipment);
			writer.WriteAttributeString("OtherNavEquipment", aircraft.OtherNavEquipment);
			writer.WriteAttributeString("HourlyCost", XmlConvert.ToString(aircraft.HourlyCost));
			// XmlConvert writes a boolean as lower-case "true" or "false".
			writer.WriteAttributeString("HourlyCostIncludesFuel", XmlConvert.ToString(aircraft.HourlyCostIncludesFuel));
			writer.WriteAttributeString("FuelContingencyMultiplier", XmlConvert.ToString(aircraft.FuelContingencyMultiplier));
			writer.WriteAttributeString("HoldingMinutes", XmlConvert.ToString(aircraft.HoldingMinutes));
			writer.WriteAttributeString("FuelType", aircraft.FuelType.ToString());
			writer.WriteAttributeString("AlternateFuelType", aircraft.AlternateFuelType.ToString());
			writer.WriteAttributeString("FuelMeasurementType", aircraft.FuelMeasurementType.ToString());
			writer.WriteAttributeString("FuelMeasurementVolumeType", aircraft.FuelMeasurementVolumeType.ToString());
			writer.WriteAttributeString("FuelMeasurementMassType", aircraft.FuelMeasurementMassType.ToString());
			writer.WriteAttributeString("TaxiFuel", XmlConvert.ToString(aircraft.TaxiFuel));
			writer.WriteAttributeString("LandingFuel", XmlConvert.ToString(aircraft.LandingFuel));
			writer.WriteAttributeString("WeightBalanceType", aircraft.WeightBalanceType.ToString());
			writer.WriteAttributeString("EnvelopeType", aircraft.EnvelopeType.ToString());
			writer.WriteAttributeString("EmptyWeight", XmlConvert.ToString(aircraft.EmptyWeight));
			writer.WriteAttributeString("MaximumWeight", XmlConvert.ToString(aircraft.MaximumWeight));
			writer.WriteAttributeString("EmptyArmLon", XmlConvert.ToString(aircraft.EmptyArmLon));
			writer.WriteAttributeString("EmptyArmLat", XmlConvert.ToString(aircraft.EmptyArmLat));

			// Every attribute of the aircraft element must already be written at this point,
			// because XmlWriter can only add attributes to the element that is still open, before
			// any child starts.
			FlightPerformanceClimbProfile climb = aircraft.ClimbProfile;
			writer.WriteStartElement("ClimbProfile");
			writer.WriteAttributeString("Text", climb.Text);
			writer.WriteAttributeString("IndicatedAirspeed", XmlConvert.ToString(climb.IndicatedAirspeed));
			writer.WriteAttributeString("FpmSeaLevel", XmlConvert.ToString(climb.FpmSeaLevel));
			writer.WriteAttributeString("FpmServiceCeiling", XmlConvert.ToString(climb.FpmServiceCeiling));
			writer.WriteAttributeString("FuelBurnSeaLevel", XmlConvert.ToString(climb.FuelBurnSeaLevel));
			writer.WriteAttributeString("FuelBurnServiceCeiling", XmlConvert.ToString(climb.FuelBurnServiceCeiling));
			writer.WriteEndElement();

			// One CruiseProfile element is written per profile, each holding its entries as Entry
			// children in the order the profile lists them. If there are no profiles, nothing is
			// written here.
			foreach (CruiseProfile cruise in aircraft.GetCruiseProfiles())
			{
				writer.WriteStartElement("CruiseProfile");
				writer.WriteAttributeString("Text", cruise.Text);
				writer.WriteAttributeString("AirspeedType", cruise.AirspeedType.ToString());
				foreach (CruiseProfileEntry entry in cruise.Entries)
				{
					writer.WriteStartElement("Entry");
					writer.WriteAttributeString("Level", entry.Level.ToPlainString());
					writer.WriteAttributeString("Airspeed", XmlConvert.ToString(entry.Airspeed));
					writer.WriteAttributeString("FuelBurn", XmlConvert.ToString(entry.FuelBurn));
					writer.WriteEndElement();
				}
				// This closes the CruiseProfile only after all of its Entry children have been
				// written.
				writer.WriteEndElement();
			}

			FlightPerformanceDescentProfile descent = aircraft.DescentProfile;
			writer.WriteStartElement("DescentProfile");
			writer.WriteAttributeString("Text", descent.Text);
			writer.WriteAttributeString("IndicatedAirspeed", XmlConvert.ToString(descent.IndicatedAirspeed));
			writer.WriteAttributeString("FuelBurn", XmlConvert.ToString(descent.FuelBurn));
			writer.WriteAttributeString("Fpm", XmlConvert.ToString(descent.Fpm));
			writer.WriteEndElement();

			foreach (LoadingPointBase loadingPoint in aircraft.LoadingPoints)
			{
				// The as cast yields null for any loading point that is not a fuel tank. Every
				// other kind, not only WeightLoadingPoint, is therefore written as a
				// WeightLoadingPoint element without a Capacity attribute.
				FuelLoadingPoint tank = loadingPoint as FuelLoadingPoint;
				writer.WriteStartElement(tank != null ? "FuelLoadingPoint" : "WeightLoadingPoint");
				writer.WriteAttributeString("Name", loadingPoint.Name);
				writer.WriteAttributeString("LeverArmLon", XmlConvert.ToString(loadingPoint.LeverArmLon));
				writer.WriteAttributeString("LeverArmLat", XmlConvert.ToString(loadingPoint.LeverArmLat));
				writer.WriteAttributeString("DefaultValue", XmlConvert.ToString(loadingPoint.DefaultValue));
				if (tank != null)
					writer.WriteAttributeString("Capacity", XmlConvert.ToString(tank.Capacity));
				writer.WriteEndElement();
			}

			// Each envelope pair becomes one EnvelopePoint, with its key written as Weight and its
			// value as Cog, in the order the envelope enumerates them.
			foreach (KeyValuePair<double, double> point in aircraft.WeightCogEnvelope)
			{
				writer.WriteStartElement("EnvelopePoint");
				writer.WriteAttributeString("Weight", XmlConvert.ToString(point.Key));
				writer.WriteAttributeString("Cog", XmlConvert.ToString(point.Value));
				writer.WriteEndElement();
			}

			// This closes the aircraft element opened at the start, after all of its children.
			writer.WriteEndElement();
		}
	}
}
