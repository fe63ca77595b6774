using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Diagnostics.Contracts;
using System.Text;
using Garvelix.Mapping;
using System.Collections;
namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a physical aircraft, not a particular flight. NOT thread-safe.
	/// </summary>
	public class Aircraft
	{
		/// <summary>
		/// Raised after a property change, but held back while bulk changes are open.
		/// </summary>
		public event EventHandler PropertiesChanged;

		/// <summary>
		/// Gets or sets the default aircraft to use in new calculations.
		/// </summary>
		public static Aircraft Default
		{
			get
			{
				return default_;
			}

			set
			{
				// IsPlaceholder compares against this value by reference, so replacing it changes
				// which aircraft counts as the placeholder.
				default_ = value;
			}
		}

		#region Public Static Members
		static Aircraft()
		{
			default_ = CreateBasic("Simple Powered Aircraft");
		}

		public static Aircraft CreateBasic(string name)
		{
			return new Aircraft(name);
		}
		
		public static Aircraft CreatePA28(string name)
		{
			Aircraft a = CreateStandard(name);
			
			a.WeightBalanceType = WeightBalanceType.Simple;
			
			a.LoadingPoints.Add(new FuelLoadingPoint("Fuel", 95, 0, fuelTankLonPa28, 182));
			a.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 80, 0, 0));
			a.LoadingPoints.Add(new WeightLoadingPoint("Front Passenger", 80, 0, 0));
			a.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 1", 118.1, 0, 0));
			a.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 2", 118.1, 0, 0));
			a.LoadingPoints.Add(new WeightLoadingPoint("Baggage", 142.8, 0, 0));
	
			a.WeightCogEnvelope = new List<KeyValuePair<double, double>>
				{
				new KeyValuePair<double, double>(83, 544.3108),
				new KeyValuePair<double, double>(83, 884.5051),
				new KeyValuePair<double, double>(87, 1054.6022),
				new KeyValuePair<double, double>(93, 1054.6022),
				new KeyValuePair<double, double>(93, 544.3108),
				};

			// Set through the field; the new object has no listeners yet, so no change event is
			// missed.
			a.emptyArmLon = 87.42;

			return a;
		}
		
		public static Aircraft CreateStandard(string name)
		{
			// These equipment lists replace the empty ones the constructor creates.
			var a = new Aircraft(name)
			{
				equipmentListCna = AircraftEquipmentList.CreateStandardCna(),
				equipmentListSurv = AircraftEquipmentList.CreateStandardSurv()
			};
			return a;
		}

		[Pure]
		public byte[] Serialize()
		{
			using (var ms = new MemoryStream())
			{
				var settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.Encoding = System.Text.Encoding.UTF8;
				// The writer must be disposed before ToArray so that its buffered output is
				// flushed into the stream.
				using (System.Xml.XmlWriter xw = XmlWriter.Create(ms, settings))
				{
					AircraftSerializationServices.SerializeAircraft(this, xw, "Aircraft");
				}

				return ms.ToArray();
			}
		}
		#endregion
		/// <summary>
		/// Gets whether the aircraft is the placeholder default aircraft.
		/// </summary>
		public bool IsPlaceholder
		{
			get
			{
				// Reference equality with the current Default, not a comparison of contents.
				return this == Default;
			}
		}
		public static double DefaultAircraftAirspeed
		{
			get
			{
				// Throws NotSupportedException if the default aircraft has no cruise profile.
				return Default.GetDefaultCruiseProfile().FirstEntry.Airspeed;
			}
			set
			{
				// NaN is ignored. The three updates share one bulk block, so listeners get a
				// single event.
				if (!double.IsNaN(value))
				{
					Default.BeginBulkChanges();
					Default.ClimbProfile.IndicatedAirspeed = value;
					Default.GetDefaultCruiseProfile().FirstEntry.Airspeed = value;
					Default.DescentProfile.IndicatedAirspeed = value;
					Default.EndBulkChanges();
				}
			}
		}

		public string FriendlyNameAndRegistration
		{
			get
			{
				// A name with a registration gives "Name (REG)"; an empty registration leaves the
				// name unchanged.
				string s = Name;
				if (Registration.Length != 0)
					s += " (" + Registration + ")";
				return s;
			}
		}
		public override string ToString()
		{
			return FriendlyNameAndRegistration;
		}

		/// <summary>
		/// Finds the aircraft with the same name and registration as the storedAircraft. If there is an aircraft in the library with the same registration, but a different name, it will return that anyway.
		/// </summary>
		/// <param name="aircraftLibrary">The library to search.</param>
		/// <param name="storedAircraft"></param>
		/// <param name="propertyMismatch">Set to true if the properties of the found aircraft differ from those of the stored aircraft.</param>
		/// <returns>Null if the aircraft can't be found.</returns>
		public static Aircraft Find(IEnumerable<Aircraft> aircraftLibrary, Aircraft storedAircraft, out bool propertyMismatch)
		{
			propertyMismatch = false;
			
			Aircraft matchedOnName = null;
			Aircraft matchedOnRego = null;
			Aircraft perfectMatch = null;
			Aircraft returnAircraft = null;
			
			// The last match of each kind in the library wins. Priority is name and registration,
			// then registration only, then name only. An empty stored registration never matches
			// on registration, so such an aircraft can only be matched by name.
			foreach (Aircraft aircraft in aircraftLibrary)
			{
				int nameCompare = StringComparer.InvariantCultureIgnoreCase.Compare(storedAircraft.Name, aircraft.Name);
				int regCompare = StringComparer.InvariantCultureIgnoreCase.Compare(storedAircraft.Registration, aircraft.Registration);
				if (nameCompare == 0 && regCompare == 0 && storedAircraft.Registration.Length != 0)
				{
					perfectMatch = aircraft;
				}
				else if (nameCompare == 0)
				{
					matchedOnName = aircraft;
				}
				else if (regCompare == 0 && storedAircraft.Registration.Length != 0)
				{
					matchedOnRego = aircraft;
				}
			}

			if (perfectMatch != null)
				returnAircraft = perfectMatch;
			else
				returnAircraft = (matchedOnRego != null) ? matchedOnRego : matchedOnName;
			
			// propertyMismatch stays false when nothing is found.
			if (returnAircraft == null)
				return null;

			propertyMismatch |= returnAircraft.AirframeType != storedAircraft.AirframeType;
			propertyMismatch |= returnAircraft.AlternateFuelType != storedAircraft.AlternateFuelType;
			propertyMismatch |= returnAircraft.ColourMarkings != storedAircraft.ColourMarkings;
			propertyMismatch |= returnAircraft.DefaultLevel != storedAircraft.DefaultLevel;
			propertyMismatch |= returnAircraft.EmptyArmLat != storedAircraft.EmptyArmLat;
			propertyMismatch |= returnAircraft.EmptyArmLon != storedAircraft.EmptyArmLon;
			// Weights count as equal within 1.0, glide airspeed within 0.01 and fuel amounts
			// within 0.001; the other values must match exactly.
			propertyMismatch |= Math.Abs(returnAircraft.EmptyWeight - storedAircraft.EmptyWeight) >= 1.0;
			propertyMismatch |= returnAircraft.EnvelopeType != storedAircraft.EnvelopeType;
			propertyMismatch |= returnAircraft.FuelContingencyMultiplier != storedAircraft.FuelContingencyMultiplier;
			propertyMismatch |= returnAircraft.FuelMeasurementMassType != storedAircraft.FuelMeasurementMassType;
			propertyMismatch |= returnAircraft.FuelMeasurementType != storedAircraft.FuelMeasurementType;
			propertyMismatch |= returnAircraft.FuelMeasurementVolumeType != storedAircraft.FuelMeasurementVolumeType;
			propertyMismatch |= returnAircraft.FuelType != storedAircraft.FuelType;
			propertyMismatch |= Math.Abs(returnAircraft.GlideAirspeed - storedAircraft.GlideAirspeed) > 0.01;
			propertyMismatch |= returnAircraft.GlideRatio != storedAircraft.GlideRatio;
			propertyMismatch |= returnAircraft.HexCode != storedAircraft.HexCode;
			propertyMismatch |= returnAircraft.HoldingMinutes != storedAircraft.HoldingMinutes;
			propertyMismatch |= returnAircraft.HourlyCost != storedAircraft.HourlyCost;
			propertyMismatch |= returnAircraft.HourlyCostIncludesFuel != storedAircraft.HourlyCostIncludesFuel;
			propertyMismatch |= Math.Abs(returnAircraft.LandingFuel - storedAircraft.LandingFuel) > 0.001;
			// The count check must come first: DoLoadingPointsDiffer indexes the second collection
			// with the first one's indices and assumes equal length.
			propertyMismatch |= (returnAircraft.LoadingPoints.Count != storedAircraft.LoadingPoints.Count || DoLoadingPointsDiffer(returnAircraft.LoadingPoints, storedAircraft.LoadingPoints));
			propertyMismatch |= Math.Abs(returnAircraft.MaximumWeight - storedAircraft.MaximumWeight) >= 1.0;
			propertyMismatch |= returnAircraft.MinimumRunwayLengthMetres != storedAircraft.MinimumRunwayLengthMetres;
			propertyMismatch |= returnAircraft.OtherCommsEquipment != storedAircraft.OtherCommsEquipment;
			propertyMismatch |= returnAircraft.OtherNavEquipment != storedAircraft.OtherNavEquipment;
			propertyMismatch |= returnAircraft.PbnEquipment != storedAircraft.PbnEquipment;
			propertyMismatch |= returnAircraft.ServiceCeiling != storedAircraft.ServiceCeiling;
			propertyMismatch |= Math.Abs(returnAircraft.TaxiFuel - storedAircraft.TaxiFuel) > 0.001;
			propertyMismatch |= returnAircraft.Type != storedAircraft.Type;
			propertyMismatch |= returnAircraft.WeightBalanceType != storedAircraft.WeightBalanceType;
			// Same count guard as for the loading points.
			propertyMismatch |= (returnAircraft.WeightCogEnvelope.Count != storedAircraft.WeightCogEnvelope.Count || DoesWeightCogEnvelopeDiffer(returnAircraft.WeightCogEnvelope, storedAircraft.WeightCogEnvelope));
			
			return returnAircraft;
		}

		/// <summary>
		/// Assumes both lists have the same count. Points are compared in order, so the same
		/// envelope listed from a different starting point counts as different.
		/// </summary>
		static bool DoesWeightCogEnvelopeDiffer(List<KeyValuePair<double, double>> wc1, List<KeyValuePair<double, double>> wc2)
		{
			for (int i = 0; i < wc1.Count; ++i)
			{
				if (wc1[i].Key != wc2[i].Key)
					return true;
				if (wc1[i].Value != wc2[i].Value)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Assumes equal counts. Compares default value (within 0.001), both lever arms and name,
		/// position by position. Reordered points count as different, and the kind of loading point
		/// is not compared.
		/// </summary>
		static bool DoLoadingPointsDiffer(AircraftLoadingPointCollection lp1, AircraftLoadingPointCollection lp2)
		{
			for (int i = 0; i < lp1.Count; ++i)
			{
				if (Math.Abs(lp1[i].DefaultValue - lp2[i].DefaultValue) > 0.001)
					return true;

				if (lp1[i].LeverArmLat != lp2[i].LeverArmLat || lp1[i].LeverArmLon != lp2[i].LeverArmLon)
					return true;

				if (lp1[i].Name != lp2[i].Name)
					return true;
			}
			return false;
		}

		
		#region Public and Private Instance Members
		protected virtual void OnPropertiesChanged(EventArgs e)
		{
			if (PropertiesChanged != null)
				PropertiesChanged(this, e);
		}
		
		#region Flight Performance Profiles
		/// <summary>
		/// Gets or sets the aircraft's climb profile.
		/// </summary>
		public FlightPerformanceClimbProfile ClimbProfile
		{
			get { return climbProfile; }
			set
			{
				// The old profile is detached before the new one is attached, so a replaced
				// profile no longer points at this aircraft.
				if (value != climbProfile)
				{
					if (climbProfile != null)
						climbProfile.Aircraft = null;
					climbProfile = value;
					if (climbProfile != null)
						climbProfile.Aircraft = this;
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft's descent profile.
		/// </summary>
		public FlightPerformanceDescentProfile DescentProfile
		{
			get { return descentProfile; }
			set
			{
				if (value != descentProfile)
				{
					if (descentProfile != null)
						descentProfile.Aircraft = null;
					descentProfile = value;
					if (descentProfile != null)
						descentProfile.Aircraft = this;
				}
			}
		}

		public CruiseProfile GetCheapestCruiseProfile()
		{
			double leastFuel = double.MaxValue;
			CruiseProfile bestProfile = null;
			foreach (var baseProfile in performanceProfiles)
			{
				var profile = baseProfile as CruiseProfile;
				if (profile == null)
					continue;
				// Profiles are ranked by their fuel burn for the argument 5000; on a tie the
				// earlier profile is kept. Returns null only when there is no cruise profile.
				if (profile.GetFuelBurn(5000) < leastFuel)
				{
					leastFuel = profile.GetFuelBurn(5000);
					bestProfile = profile;
				}
			}
			return bestProfile;
		}
		public CruiseProfile GetDefaultCruiseProfile()
		{
			// The first profile in insertion order is the default. Throws NotSupportedException
			// when there are none; the constructor adds one, and RemovePerformanceProfile refuses
			// to remove the last.
			foreach (CruiseProfile profile in performanceProfiles)
				return profile;
			throw new NotSupportedException();
		}

		public bool HasCruiseProfile(CruiseProfile profile)
		{
			return performanceProfiles.Contains(profile);
		}
		
		public CruiseProfile FindCruiseProfile(string text)
		{
			foreach (CruiseProfile profile in performanceProfiles)
			{
				// Case-insensitive match on Text; the first match wins, and null is returned if
				// none matches.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(profile.Text, text) == 0)
					return profile;
			}

			return null;
		}

		public IEnumerable<CruiseProfile> GetCruiseProfiles()
		{
			// Returns the internal list itself, not a copy.
			return performanceProfiles;
		}

		/// <summary>
		/// Adds a new performance profile to the aircraft.
		/// </summary>
		/// <param name="profile">The profile to add.</param>
		/// <exception cref="ArgumentNullException">Profile is null.</exception>
		/// <exception cref="ArgumentException">Profile is already added to the aircraft.</exception>
		/// <exception cref="ArgumentException">Profile is already added to another aircraft.</exception>
		public void AddPerformanceProfile(CruiseProfile profile)
		{
			if (profile == null)
				throw new ArgumentNullException("profile");
			if (performanceProfiles.Contains(profile))
				throw new ArgumentException("profile");
			// A profile can belong to only one aircraft at a time.
			if (profile.Aircraft != null)
				throw new ArgumentException("profile");

			performanceProfiles.Add(profile);
			profile.Aircraft = this;
			NotifyPropertyChanged();
		}

		/// <summary>
		/// Removes a performance profile from the aircraft. The profile must not be the only profile added to the aircraft.
		/// </summary>
		/// <param name="profile">The profile to remove.</param>
		/// <exception cref="ArgumentNullException">Profile is null.</exception>
		/// <exception cref="InvalidOperationException">There is only one profile added to the aircraft, which is the profile being removed.</exception>
		public void RemovePerformanceProfile(CruiseProfile profile)
		{
			if (profile == null)
				throw new ArgumentNullException("profile");
			// Checked before removal so that a default cruise profile always remains.
			if (performanceProfiles.Count < 2)
				throw new InvalidOperationException();
				
			performanceProfiles.Remove(profile);
			profile.Aircraft = null;
			NotifyPropertyChanged();
		}


		private void NotifyPropertyChanged()
		{
			if (bulkChangeCount == 0)
				OnPropertiesChanged(EventArgs.Empty);
		}
		
		/// <summary>
		/// Begins bulk changes which will postpone notification when the aircraft has property changes. Calls can be nested. To cancel out the call, call EndBulkChanges.
		/// </summary>
		public void BeginBulkChanges()
		{
			// Nested calls stack; only the outermost EndBulkChanges raises the event.
			++bulkChangeCount;
		}

		/// <summary>
		/// Ends previous bulk change notifications and issue a property changed event if the last call of bulk changes made.
		/// </summary>
		public void EndBulkChanges()
		{
			// Clamped at zero, so an unmatched call still raises the event. The event is raised on
			// closing even if nothing changed.
			bulkChangeCount = Math.Max(bulkChangeCount - 1, 0);
			if (bulkChangeCount == 0)
				OnPropertiesChanged(EventArgs.Empty);
		}
		#endregion
		#region Name, Registration and Server Data
		/// <summary>
		/// Gets or sets the aircraft name. This should identify the aircraft make and model, and is pronounceable. Cannot be null.
		/// </summary>
		/// <exception cref="ArgumentNullException">The name was set to null.</exception>
		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// The event is raised only when the value actually changes.
				if (value != name)
				{
					name = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft registration, if any. The value is stored in upper case with surrounding whitespace removed.
		/// </summary>
		public string Registration
		{
			get
			{
				return registration;
			}
			
			set
			{
				// A null value throws from ToUpper. For example, " ab-cd " is stored as "AB-CD".
				value = value.ToUpper(CultureInfo.InvariantCulture).Trim();

				if (value != registration)
				{
					registration = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the type of the aircraft in ICAO 3-4 character form;
		/// e.g. C172 for a Cessna 172.
		/// </summary>
		public string Type
		{
			get
			{
				return type;
			}
			
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// Truncation happens before upper-casing: "c1720" becomes "C172".
				if (value.Length > 4)
					value = value.Substring(0, 4);

				value = value.ToUpper(CultureInfo.InvariantCulture);

				if (value != type)
				{
					type = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the aircraft markings. Cannot be null.
		/// </summary>
		/// <exception cref="ArgumentNullException">The markings was set to null.</exception>
		public string ColourMarkings
		{
			get
			{
				return colourMarkings;
			}
			
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				
				// Cut to 60 characters, then upper-cased.
				if (value.Length > 60)
					value = value.Substring(0, 60);

				value = value.ToUpper(CultureInfo.InvariantCulture);
				
				if (value != colourMarkings)
				{
					colourMarkings = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		internal void NotifySubPropertyChanged()
		{
			if (bulkChangeCount == 0)
				OnPropertiesChanged(EventArgs.Empty);
		}

		#endregion
		#region Aircraft Performance
		/// <summary>
		/// Gets or sets the 24 bit mode-S transponder ICAO code.
		/// </summary>
		public string HexCode
		{
			get
			{
				return hexCode;
			}

			set
			{
				// A null value throws from ToUpperInvariant. The value is upper-cased, then cut to
				// 6 characters.
				value = value.ToUpperInvariant();
				if (value.Length > 6)
					value = value.Substring(0, 6);
				if (value != hexCode)
				{
					hexCode = value;
					// Kept in step with hexCode so that HexCodeNumber needs no parsing.
					hexCodeNumber = ParseHexcode(hexCode);
					NotifyPropertyChanged();
				}
			}
		}

		static uint ParseHexcode(string hexcode)
		{
			// Anything other than exactly 6 characters gives 0, and non-hex digits also give 0
			// through the catch. A valid "000000" gives 0 as well, so 0 alone does not show that
			// the code was invalid.
			if (hexcode.Length != 6)
				return 0;
				
			try
			{
				byte HH = Convert.ToByte("0x" + hexcode.Substring(0, 2), 16);
				byte MM = Convert.ToByte("0x" + hexcode.Substring(2, 2), 16);
				byte LL = Convert.ToByte("0x" + hexcode.Substring(4, 2), 16);
				// For example, "ABCDEF" gives 171 * 65536 + 205 * 256 + 239 = 11259375.
				return            HH * (uint)65536 + MM * (uint)256 + LL;
			}
			catch
			{
				return 0;
			}
		}
		
		public uint HexCodeNumber
		{
			get
			{
				return hexCodeNumber;
			}
		}

		/// <summary>
		/// Gets or sets the airframe type.
		/// </summary>
		public AircraftSymbolType AirframeType
		{
			get
			{
				return airframeType;
			}
			
			set
			{
				// Only named enum values are accepted; other numbers throw.
				if (!Enum.IsDefined(typeof(AircraftSymbolType), value))
					throw new ArgumentException("value");
				
				if (value != airframeType)
				{
					airframeType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the minimum runway length the aircraft needs. Can be between 0 and 2000 metres (inclusive).
		/// </summary>
		public float MinimumRunwayLengthMetres
		{
			get
			{
				return minimumRunwayLengthMetres;
			}
			
			set
			{
				// Clamped to 0..2000 rather than rejected.
				value = Math.Max(value, 0);
				value = Math.Min(value, 2000);

				if (value != minimumRunwayLengthMetres)
				{
					minimumRunwayLengthMetres = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the aircraft glide airspeed.
		/// </summary>
		public double GlideAirspeed
		{
			get { return glideAirspeed;}
			set
			{
				// Clamped to 1..500.
				value = Math.Max(value, 1);
				value = Math.Min(value, 500);

				if (value != glideAirspeed)
				{
					glideAirspeed = value;
					NotifyPropertyChanged();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the aircraft glide ratio (TAS versus descent rate in a zero-wind scenario).
		/// </summary>
		public double GlideRatio
		{
			get { return glideRatio;}
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100);
				// Clamped to 1..100, then rounded to two decimals; for example, 12.3456 becomes
				// 12.35.
				value = Math.Round(value, 2);

				if (value != glideRatio)
				{
					glideRatio = value;
					NotifyPropertyChanged();
				}
			}
		}
		#region Equipment
		/// <summary>
		/// Equipment on the CNA (flight plan) portion.
		/// </summary>
		public AircraftEquipmentList EquipmentListCna
		{
			get { return equipmentListCna; }
		}

		/// <summary>
		/// Surveillance equipment on the CNA (flight plan) portion.
		/// </summary>
		public AircraftEquipmentList EquipmentListSurv
		{
			get { return equipmentListSurv; }
		}
		/// <summary>
		/// PBN Equipment on an ERI line, e.g. 'PDSTUVWXYZ'.
		/// </summary>
		public string PbnEquipment
		{
			get { return pbnEquipment; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != pbnEquipment)
				{
					pbnEquipment = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Other comms equipment, e.g. 'SIW'.
		/// </summary>
		public string OtherCommsEquipment
		{
			get { return otherCommsEquipment; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != otherCommsEquipment)
				{
					otherCommsEquipment = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// "Other navigation equipment", e.g. 'D2'.
		/// </summary>
		public string OtherNavEquipment
		{
			get { return otherNavEquipment; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != otherNavEquipment)
				{
					otherNavEquipment = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the aircraft hourly cost.
		/// </summary>
		public double HourlyCost
		{
			get
			{
				return hourlyCost;
			}
			
			set
			{
				value = Math.Max(value, 0);
				value = Math.Min(value, 100000);

				// Clamping passes NaN through unchanged, so NaN is caught here and stored as 0.
				// Infinities have already been clamped to 0 or 100000.
				if (double.IsNaN(value) || double.IsInfinity(value))
					value = 0;

				if (value != hourlyCost)
				{
					hourlyCost = value;
					NotifyPropertyChanged();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets whether the hourly cost includes fuel. This can be used by a financial program to determine whether to add fuel cost on when figuring the financials for this aircraft.
		/// </summary>
		public bool HourlyCostIncludesFuel
		{
			get
			{
				return hourlyCostIncludesFuel;
			}
			
			set
			{
				if (value != hourlyCostIncludesFuel)
				{
					hourlyCostIncludesFuel = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft fuel contingency multiplier. Between 5% and 25% inclusive.
		/// </summary>
		public double FuelContingencyMultiplier
		{
			get
			{
				return fuelContingencyMultiplier;
			}
			
			set
			{
				// Clamped to 0.05..0.25, that is 5% to 25%.
				value = Math.Max(value, 0.05);
				value = Math.Min(value, 0.25);

				if (value != fuelContingencyMultiplier)
				{
					fuelContingencyMultiplier = value;
					NotifyPropertyChanged();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the aircraft holding minutes - typically 45 minutes when computing fuel for IFR flight.
		/// </summary>
		public int HoldingMinutes
		{
			get
			{
				return holdingMinutes;
			}
			
			set
			{
				// Clamped to 10..60 minutes.
				value = Math.Max(value, 10);
				value = Math.Min(value, 60);

				if (value != holdingMinutes)
				{
					holdingMinutes = value;
					NotifyPropertyChanged();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets how high the aircraft can climb above MSL, not taking into account any oxygen requirements.
		/// </summary>
		public int ServiceCeiling
		{
			get
			{
				return serviceCeiling;
			}
			
			set
			{
				// Clamped to 5000..60000.
				value = Math.Max(value, 5000);
				value = Math.Min(value, 60000);

				if (value != serviceCeiling)
				{
					serviceCeiling = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the aircraft's default cruising level.
		/// </summary>
		/// <exception cref="ArgumentException">The setter value is a height-type vertical position, Unlimited, or Invalid.</exception>
		public VerticalPosition DefaultLevel
		{
			get
			{
				return defaultLevel;
			}
			
			set
			{
				// Height, Invalid and Unlimited are rejected; negative values are raised to 0.
				if (value.Type == VerticalPositionType.Height)
					throw new ArgumentException("Value cannot be a height.");
				if (value == VerticalPosition.Invalid)
					throw new ArgumentException("Value cannot be invalid.");
				if (value == VerticalPosition.Unlimited)
					throw new ArgumentException("Value cannot be unlimited.");
				value.Value = Math.Max(value.Value, 0);

				if (value != defaultLevel)
				{
					defaultLevel = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}

			}
		}
		
		#endregion
		#region Fuel

		public string GetFuelUnits()
		{
			var option = CreateFuelFormatting();
			// FormatFuel, ConvertFuel and ConvertFuelBack follow the same split: mass when fuel is
			// measured by weight, liquid volume otherwise.
			if (FuelMeasurementType == FuelMeasurementType.Weight)
				return option.GetMassUnits();
			else
				return option.GetLiquidVolumeUnits();
		}
		
		public FormattingOptions CreateFuelFormatting()
		{
			// Both unit types are set, so the formatter works whichever measurement type is
			// selected.
			return new FormattingOptions() { LiquidVolumeType = FuelMeasurementVolumeType, MassType = FuelMeasurementMassType };
		}
		
		public string FormatFuel(double fuel)
		{
			return FormatFuel(fuel, true);
		}

		public string FormatFuel(double fuel, bool showUnits)
		{
			FormattingOptions formatter = CreateFuelFormatting();
			if (FuelMeasurementType == FuelMeasurementType.Weight)
				return formatter.FormatMass(fuel, showUnits);
			else
				return formatter.FormatLiquidVolume(fuel, showUnits);
		}
		
		public double ConvertFuel(double fuel)
		{
			FormattingOptions formatter = CreateFuelFormatting();
			if (FuelMeasurementType == FuelMeasurementType.Weight)
				return formatter.ConvertMass(fuel);
			else
				return formatter.ConvertLiquidVolume(fuel);
		}

		public double ConvertFuelBack(string fuel)
		{
			FormattingOptions formatter = CreateFuelFormatting();
			if (FuelMeasurementType == FuelMeasurementType.Weight)
				return formatter.ConvertMassBack(fuel);
			else
				return formatter.ConvertLiquidVolumeBack(fuel);
		}
		
		public double ConvertFuelBack(double fuel)
		{
			FormattingOptions formatter = CreateFuelFormatting();
			if (FuelMeasurementType == FuelMeasurementType.Weight)
				return formatter.ConvertMassBack(fuel);
			else
				return formatter.ConvertLiquidVolumeBack(fuel);
		}
		
		/// <summary>
		/// Gets or sets specifically how fuel mass is measured, assuming fuel measurement by weight is selected.
		/// </summary>
		public MassType FuelMeasurementMassType
		{
			get
			{
				return fuelMeasurementMassType;
			}
			
			set
			{
				if (!Enum.IsDefined(typeof(MassType), value))
					throw new ArgumentException("value");
				
				if (value != fuelMeasurementMassType)
				{
					fuelMeasurementMassType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets specifically how fuel volume is measured, assuming fuel measurement as volume is selected.
		/// </summary>
		/// <exception cref="ArgumentException">The value was set to a value that is not one of the supported enum values.</exception>
		public LiquidVolumeType FuelMeasurementVolumeType
		{
			get
			{
				return fuelMeasurementVolumeType;
			}
			
			set
			{
				if (!Enum.IsDefined(typeof(LiquidVolumeType), value))
					throw new ArgumentException("value");

				if (value != fuelMeasurementVolumeType)
				{
					fuelMeasurementVolumeType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets whether fuel is measured by weight or by volume.
		/// </summary>
		/// <exception cref="ArgumentException">The value was set to a value that is not one of the supported enum values.</exception>
		public FuelMeasurementType FuelMeasurementType
		{
			get
			{
				return fuelMeasurementType;
			}
			
			set
			{
				if (!Enum.IsDefined(typeof(FuelMeasurementType), value))
					throw new ArgumentException("value");
				
				if (value != fuelMeasurementType)
				{
					fuelMeasurementType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the fuel type.
		/// </summary>
		/// <exception cref="ArgumentException">The value was set to a value that is not one of the supported enum values.</exception>
		public FuelType FuelType
		{
			get
			{
				return fuelType;
			}
			
			set
			{
				if (!Enum.IsDefined(typeof(FuelType), value))
					throw new ArgumentException("value");

				if (value != fuelType)
				{
					fuelType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the alternate fuel type.
		/// </summary>
		/// <exception cref="ArgumentException">The value was set to a value that is not one of the supported enum values.</exception>
		public FuelType AlternateFuelType
		{
			get
			{
				return alternateFuelType;
			}
			
			set
			{
				if (!Enum.IsDefined(typeof(FuelType), value))
					throw new ArgumentException("value");
				
				if (value != alternateFuelType)
				{
					alternateFuelType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the amount of fuel that the aircraft uses when taxiing in preparation for takeoff.
		/// </summary>
		public double TaxiFuel
		{
			get
			{
				return taxiFuel;
			}
			
			set
			{
				// Non-finite amounts throw. Anything below 0.1 is raised to 0.1, and there is no
				// upper limit.
				if (double.IsNaN(value) || double.IsInfinity(value))
					throw new ArgumentException();

				value = Math.Max(value, 0.1);
				
				if (value != taxiFuel)
				{
					taxiFuel = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the amount of fuel that the aircraft needs for an overshoot on landing.
		/// </summary>
		public double LandingFuel
		{
			get
			{
				return landingFuel;
			}
			
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					throw new ArgumentException();

				// Same floor of 0.1 as TaxiFuel.
				value = Math.Max(value, 0.1);
				
				if (value != landingFuel)
				{
					landingFuel = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}
		#endregion
		#region Aircraft Weight and Balance

		internal void NotifyWeightBalanceChanged()
		{
			if (bulkChangeCount == 0)
				OnPropertiesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Gets or sets whether to use the simple weight and balance mode, or the advanced mode. If advanced mode is set, the empty weight and maximum weights will be ignored.
		/// </summary>
		public WeightBalanceType WeightBalanceType
		{
			get
			{
				return weightBalanceType;
			}
			
			set
			{
				if (value != weightBalanceType)
				{
					weightBalanceType = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft empty weight. Will be ignored if the advanced weight and balance mode is set.
		/// </summary>
		public double EmptyWeight
		{
			get
			{
				return emptyWeight;
			}
			
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100000);
				
				if (value != emptyWeight)
				{
					emptyWeight = value;
					// Clamped to 1..100000 above. In Simple mode the maximum is raised to match;
					// for example, empty 1200 with maximum 1000 makes the maximum 1200. In other
					// modes the two weights are independent.
					if (emptyWeight > maximumWeight && WeightBalanceType == WeightBalanceType.Simple)
						maximumWeight = emptyWeight;
					
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
					
				}
			}
		}

		/// <summary>
		/// Gets or sets the aircraft maximum weight. Will be ignored if the advanced weight and balance mode is set.
		/// </summary>
		public double MaximumWeight
		{
			get
			{
				return maximumWeight;
			}
			
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100000);
				
				if (value != maximumWeight)
				{
					maximumWeight = value;
					// In Simple mode the empty weight is lowered to match, keeping empty no
					// greater than maximum.
					if (maximumWeight < emptyWeight && WeightBalanceType == WeightBalanceType.Simple)
						emptyWeight = maximumWeight;
					
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
					
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the longitudinal lever arm of the aircraft's empty weight and balance point. Only used in the advanced weight balance mode.
		/// </summary>
		public double EmptyArmLon
		{
			get
			{
				return emptyArmLon;
			}
			
			set
			{
				if (value != emptyArmLon)
				{
					emptyArmLon = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
					
				}
			}
		}

		/// <summary>
		/// Gets or sets the lateral lever arm of the aircraft's empty weight and balance point. Only used in the advanced weight balance mode.
		/// </summary>
		public double EmptyArmLat
		{
			get
			{
				return emptyArmLat;
			}
			
			set
			{
				if (value != emptyArmLat)
				{
					emptyArmLat = value;
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
					
				}
			}
		}
		
		/// <summary>
		/// Gets the list of loading points of the aircraft.
		/// </summary>
		/// <remarks>
		/// <para>A loading point can be a fuel point (e.g. a fuel tank) or a weight point (a seat for example).</para>
		/// </remarks>
		public AircraftLoadingPointCollection LoadingPoints
		{
			get
			{
				return loadingPoints;
			}
		}
		
		/// <summary>
		/// Gets whether the aircraft has weight and balance settings entered.
		/// </summary>
		public bool HasWeightAndBalance
		{
			get
			{
				// Any loading point, fuel or weight, counts.
				return LoadingPoints.Count != 0;
			}
		}

		/// <summary>
		/// Gets whether the aircraft has any fuel tanks configured.
		/// </summary>
		public bool HasFuelTanks
		{
			get
			{
				foreach (var point in LoadingPoints)
				{
					if (point is FuelLoadingPoint)
						return true;
				}
				return false;
			}
		}
		public List<FuelLoadingPoint> GetFuelTanks()
		{
			List<FuelLoadingPoint> list = new List<FuelLoadingPoint>();
			
			foreach (var point in LoadingPoints)
			{
				var fuelPoint = point as FuelLoadingPoint;
				if (fuelPoint != null)
					list.Add(fuelPoint);
			}
			
			// Sorted by ascending longitudinal arm. List.Sort is not stable, so tanks with equal
			// arms may come in any order.
			list.Sort((s1, s2) => s1.LeverArmLon.CompareTo(s2.LeverArmLon));
			
			return list;
		}

		public IEnumerable<WeightLoadingPoint> GetWeightPoints()
		{
			List<WeightLoadingPoint> list = new List<WeightLoadingPoint>();
			
			foreach (var point in LoadingPoints)
			{
				var weightPoint = point as WeightLoadingPoint;
				if (weightPoint != null)
					list.Add(weightPoint);
			}
			
			// Same ordering rule as GetFuelTanks.
			list.Sort((s1, s2) => s1.LeverArmLon.CompareTo(s2.LeverArmLon));
			return list;
		}

		/// <summary>
		/// Gets or sets the list of weight-center of gravity envelope points, where Key=Weight, and Value=CG position.
		/// </summary>
		public List<KeyValuePair<double, double>> WeightCogEnvelope
		{
			get
			{
				return weightCogEnvelope;
			}
			
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				foreach (KeyValuePair<double, double> item in value)
				{
					// A single non-finite point rejects the whole list. The message lists every
					// point, formatted with the current culture.
					if (double.IsNaN(item.Key) || double.IsNaN(item.Value) ||
						double.IsInfinity(item.Key) || double.IsInfinity(item.Value))
					{
						string args = string.Empty;
						foreach (KeyValuePair<double, double> listItem in value)
						{
							args += (args.Length != 0) ? ", " : "";
							args += "[" + listItem.Key.ToString() + "," + listItem.Value.ToString() + "]";
						}

						throw new ArgumentException("list (setter): " + args);
					}
				}
				
				// Reference comparison: assigning the same list again after editing it raises no
				// event.
				if (value != weightCogEnvelope)
				{
					weightCogEnvelope = value;
					
					if (bulkChangeCount == 0)
						OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		public CGEnvelopeType EnvelopeType { get; set; }
		#endregion
		#endregion
		
		#region Private Static/Const Members
		private static Aircraft default_;

		const double fuelTankLonPa28 = 120;
		#endregion
		#region Private Non-Shared Fields
		private string name = string.Empty;
		private string registration = string.Empty;
		private string hexCode = string.Empty;
		private AircraftSymbolType airframeType;
		private float minimumRunwayLengthMetres;
		private FuelType fuelType;
		private FuelType alternateFuelType = FuelType.None;
		private FuelMeasurementType fuelMeasurementType;
		private LiquidVolumeType fuelMeasurementVolumeType;
		private MassType fuelMeasurementMassType;
		private int bulkChangeCount;
		private int serviceCeiling;
		/// <summary>
		/// Set directly, so DefaultLevel's setter checks are not applied to this initial value.
		/// </summary>
		private VerticalPosition defaultLevel = VerticalPosition.Altitude(3000);
		private uint hexCodeNumber;
		private string type = string.Empty;
		private string colourMarkings = string.Empty;
		
		private double taxiFuel;
		private double landingFuel;
		
		private string otherCommsEquipment = string.Empty;
		private string otherNavEquipment = string.Empty;
		private string pbnEquipment = string.Empty;
		private int holdingMinutes;
		private double fuelContingencyMultiplier;
		private double hourlyCost;
		private bool hourlyCostIncludesFuel;
		
		private WeightBalanceType weightBalanceType;
		private double emptyWeight;
		private double maximumWeight;
		private double emptyArmLon;
		private double emptyArmLat;
		private AircraftLoadingPointCollection loadingPoints;
		
		List<KeyValuePair<double, double>> weightCogEnvelope;
		
		FlightPerformanceClimbProfile climbProfile;
		FlightPerformanceDescentProfile descentProfile;
		List<CruiseProfile> performanceProfiles;
		double glideAirspeed;
		double glideRatio;

		AircraftEquipmentList equipmentListCna;
		AircraftEquipmentList equipmentListSurv;
		#endregion

		#region Private methods
		private Aircraft(string name)
		{
			// Name is set before any listener can be attached, so its change event reaches no one.
			Name = name;
			loadingPoints = new AircraftLoadingPointCollection(this);
			weightCogEnvelope = new List<KeyValuePair<double, double>>();
			equipmentListCna = new AircraftEquipmentList();
			equipmentListSurv = new AircraftEquipmentList();
			// The profile list must exist before AddPerformanceProfile below.
			performanceProfiles = new List<CruiseProfile>();

			// We need some basic defaults to make computations work
			FuelContingencyMultiplier = 0.05;
			HoldingMinutes = 45;
			TaxiFuel = 8.0;
			LandingFuel = 5.0;
			ServiceCeiling = 14300;
			// Weights and glide values go straight to the fields, skipping clamping, events and
			// the empty/maximum weight coupling.
			emptyWeight = 669.5023;
			maximumWeight = 1054.6022;
			glideRatio = 12;
			glideAirspeed = 76;

			ClimbProfile = new FlightPerformanceClimbProfile("Default",  79, 660, 100, 40, 40);
			// This single cruise profile becomes the default returned by GetDefaultCruiseProfile.
			AddPerformanceProfile(new CruiseProfile("2400 RPM", AirspeedType.Indicated, new[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), 108, 35) }));
			DescentProfile = new FlightPerformanceDescentProfile("Default", 95,20, -1000);
		}
		#endregion
	}
}
