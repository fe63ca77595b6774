/*
 * Holds the vertical and horizontal clearance thresholds for obstacle and terrain warnings, with
 * planning defaults and a tighter in-flight set chosen at construction. Each setter clamps to its
 * range and notifies only on a real change.
 */
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	public class WarningThresholdOptions : BufferedOptions
	{
		double verticalObstacleClearance = 1000;
		double horizontalObstacleClearance = 5;
		double verticalTerrainClearance = 800;
		double horizontalTerrainClearance = 4;

		public WarningThresholdOptions(bool inFlight)
		{
			// In flight, obstacle clearance drops to 800 vertical and 2 horizontal and terrain
			// horizontal clearance to 1; vertical terrain clearance stays 800 either way.
			if (inFlight)
			{
				verticalObstacleClearance = 800;
				horizontalObstacleClearance = 2;
				verticalTerrainClearance = 800;
				horizontalTerrainClearance = 1;
			}
		}

		public double HorizontalTerrainClearance
		{
			get { return horizontalTerrainClearance; }
			set
			{
				// Clamped to 0.2–10, so 0.05 becomes 0.2; the vertical setters clamp to 300–2000
				// and horizontal obstacle clearance to 1–10.
				value = Math.Max(value, 0.2);
				value = Math.Min(value, 10.0);
				if (value != horizontalTerrainClearance)
				{
					horizontalTerrainClearance = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double VerticalTerrainClearance
		{
			get { return verticalTerrainClearance; }
			set
			{
				value = Math.Max(value, 300);
				value = Math.Min(value, 2000);
				if (value != verticalTerrainClearance)
				{
					verticalTerrainClearance = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double HorizontalObstacleClearance
		{
			get { return horizontalObstacleClearance; }
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 10);
				if (value != horizontalObstacleClearance)
				{
					horizontalObstacleClearance = value;
					NotifyPropertyChanged();
				}
			}
		}

		public double VerticalObstacleClearance
		{
			get { return verticalObstacleClearance; }
			set
			{
				value = Math.Max(value, 300);
				value = Math.Min(value, 2000);
				if (value != verticalObstacleClearance)
				{
					verticalObstacleClearance = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
}
