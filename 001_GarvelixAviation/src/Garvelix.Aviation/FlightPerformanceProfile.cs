/*
 * Abstract base for performance profiles that stores display text and the owning aircraft;
 * subclasses supply the profile type and the airspeeds at an altitude.
 */
using System;

namespace Garvelix.Aviation
{
	public abstract class FlightPerformanceProfile
	{
		string text;
		Aircraft aircraft;

		protected FlightPerformanceProfile(string text)
		{
			this.text = text;
		}

		public Aircraft Aircraft
		{
			get { return aircraft; }
			internal set { aircraft = value; }
		}

		public string Text
		{
			get { return text; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value != text)
				{
					text = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Changes are reported only to the aircraft, and before Aircraft is set they go nowhere.
		/// </summary>
		internal void NotifyPropertyChanged()
		{
			if (this.Aircraft != null)
				this.Aircraft.NotifySubPropertyChanged();
		}

		public abstract FlightPerformanceProfileType Type { get; }

		public override string ToString()
		{
			return Text + " " + Type.ToString();
		}

		public abstract double GetIndicatedAirspeed(double altitude);
		public abstract double GetTrueAirspeed(double altitude);
	}
}
