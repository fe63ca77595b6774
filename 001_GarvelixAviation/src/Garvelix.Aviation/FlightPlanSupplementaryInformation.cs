/*
 * Supplementary equipment settings owned by a FlightPlan: one group of counts plus a text value,
 * and three groups of boolean flags. Instances are created only with their owning plan, and every
 * property setter stores the new value and then calls that plan's OnChanged. A change made through
 * any of these objects therefore reaches the plan. Numbers are clamped into range rather than
 * rejected. The text value is checked and throws on bad input before anything is stored or
 * reported.
 */
using System;

namespace Garvelix.Aviation {
	public class Dinghies {
		private int number = 0;
		private int capacity = 0;
		private bool cover = false;
		private string colour = string.Empty;
		/// <summary>
		/// Owning plan notified by every setter here; the constructor does not check it, so it must
		/// be non-null before any property is assigned.
		/// </summary>
		internal FlightPlan flightPlan;

		internal Dinghies(FlightPlan flightplan) {
			flightPlan = flightplan;
		}

		public int Number {
			get {
				return number;
			}
			set {
				// Out-of-range values are clamped into 0..99 instead of throwing, e.g. -5 is
				// stored as 0 and 150 as 99; OnChanged fires even when the stored value does not
				// change.
				value = Math.Max(value, 0);
				value = Math.Min(value, 99);
				number = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public int Capacity {
			get {
				return capacity;
			}
			set {
				// Same clamping with an upper bound of 999, e.g. 1200 is stored as 999.
				value = Math.Max(value, 0);
				value = Math.Min(value, 999);
				capacity = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Cover {
			get {
				return cover;
			}
			set {
				// Notifies on every assignment, including assigning the value already held.
				cover = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public string Colour {
			get {
				return colour;
			}
			set {
				// Checks run in order: null, then a length over 20, then any CR or LF; a failure
				// throws before the field changes or the plan is notified.
				if(value == null) {
					throw new ArgumentNullException("value");
				}
				if(value.Length > 20) {
					throw new ArgumentException("Colour of dinghies must be twenty characters or fewer.");
				}
				if(value.IndexOfAny(new char[] { '\r', '\n' }) != -1) {
					throw new ArgumentException("Colour of dinghies cannot contain newlines.");
				}
				// Stored upper-cased with the invariant culture so the result does not depend on
				// the current culture, e.g. "red" becomes "RED".
				colour = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	public class LifeJackets {
		private bool general = false;
		private bool light = false;
		private bool fluorescent = false;
		private bool uhf = false;
		private bool vhf = false;
		internal FlightPlan flightPlan;

		internal LifeJackets(FlightPlan flightplan) {
			flightPlan = flightplan;
		}

		/// <summary>
		/// True when at least one of the five flags is set; a new instance returns false because
		/// all flags start false.
		/// </summary>
		public bool AreSpecified() {
			return general || light || fluorescent || uhf || vhf;
		}

		public bool General {
			get {
				return general;
			}
			set {
				general = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Light {
			get {
				return light;
			}
			set {
				light = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Fluorescent {
			get {
				return fluorescent;
			}
			set {
				fluorescent = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Uhf {
			get {
				return uhf;
			}
			set {
				uhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Vhf {
			get {
				return vhf;
			}
			set {
				vhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	public class SurvivalEquipment {
		private bool polar = false;
		private bool desert = false;
		private bool maritime = false;
		private bool jungle = false;
		internal FlightPlan flightPlan;

		internal SurvivalEquipment(FlightPlan flightplan) {
			flightPlan = flightplan;
		}

		public bool Polar {
			get {
				return polar;
			}
			set {
				polar = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Desert {
			get {
				return desert;
			}
			set {
				desert = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Maritime {
			get {
				return maritime;
			}
			set {
				maritime = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}


		public bool Jungle {
			get {
				return jungle;
			}
			set {
				jungle = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}

	public class EmergencyRadio {
		private bool uhf = false;
		private bool vhf = false;
		private bool elba = false;
		internal FlightPlan flightPlan;

		internal EmergencyRadio(FlightPlan flightplan) {
			flightPlan = flightplan;
		}

		public bool Uhf {
			get {
				return uhf;
			}
			set {
				uhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Vhf {
			get {
				return vhf;
			}
			set {
				vhf = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}

		public bool Elba {
			get {
				return elba;
			}
			set {
				elba = value;
				flightPlan.OnChanged(EventArgs.Empty);
			}
		}
	}
}
