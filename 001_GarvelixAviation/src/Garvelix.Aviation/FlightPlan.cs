using System;

namespace Garvelix.Aviation {
	/// <summary>
	/// An ICAO flight plan; holds the supplementary information of item 19 (dinghies, life jackets,
	/// survival equipment and emergency radio) and reports every change to it.
	/// </summary>
	public class FlightPlan {
		private Dinghies dinghies;
		private LifeJackets lifeJackets;
		private SurvivalEquipment survivalEquipment;
		private EmergencyRadio emergencyRadio;

		public event EventHandler Changed;

		/// <summary>
		/// Each section gets this plan as its owner. Every setter on a section calls OnChanged, so
		/// Changed fires on each assignment, even when the value stays the same.
		/// </summary>
		public FlightPlan() {
			dinghies = new Dinghies(this);
			lifeJackets = new LifeJackets(this);
			survivalEquipment = new SurvivalEquipment(this);
			emergencyRadio = new EmergencyRadio(this);
		}

		public Dinghies Dinghies {
			get {
				return dinghies;
			}
		}

		public LifeJackets LifeJackets {
			get {
				return lifeJackets;
			}
		}

		public SurvivalEquipment SurvivalEquipment {
			get {
				return survivalEquipment;
			}
		}

		public EmergencyRadio EmergencyRadio {
			get {
				return emergencyRadio;
			}
		}

		/// <summary>
		/// Raises the Changed event.
		/// </summary>
		internal void OnChanged(EventArgs e) {
			// Handlers run synchronously on the thread that set the property.
			if(Changed != null) {
				Changed(this, e);
			}
		}
	}
}
