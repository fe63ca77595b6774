using System;
using System.Collections.Generic;

namespace Garvelix.Aviation;

/// <summary>
/// Holds the load at each loading point of the trip's aircraft for a journey (masses, and fuel in the
/// aircraft's fuel units), and the fuel expected on landing. Loading points are matched by name, so the
/// values carry over to another aircraft with loading points of the same names.
/// </summary>
public class WeightBalanceFuel
{
	private Journey journey;

	private Dictionary<string, double> values = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);

	private double fuelAtLanding = double.NaN;

	public WeightBalanceFuel(Journey journey)
	{
		this.journey = journey;
	}

	/// <summary>
	/// Gets the load at a loading point: the value set for this journey, or else the loading point's default.
	/// </summary>
	public double GetLoadingPointValue(LoadingPointBase loadingPoint)
	{
		if (values.TryGetValue(loadingPoint.Name, out var value))
		{
			return value;
		}
		return loadingPoint.DefaultValue;
	}

	/// <summary>
	/// Sets the load at a loading point for this journey.
	/// </summary>
	public void SetLoadingPointValue(LoadingPointBase loadingPoint, double value)
	{
		values[loadingPoint.Name] = value;
		journey.OnConditionsChanged();
	}

	/// <summary>
	/// Gets the fuel left on landing: the fuel in all tanks less the taxi fuel and the journey's fuel burn.
	/// </summary>
	public double FuelAtLanding
	{
		get
		{
			if (double.IsNaN(fuelAtLanding))
			{
				double fuel = -journey.Trip.Aircraft.TaxiFuel - journey.TotalFuel;
				foreach (FuelLoadingPoint tank in journey.Trip.Aircraft.GetFuelTanks())
				{
					fuel += GetLoadingPointValue(tank);
				}
				fuelAtLanding = fuel;
			}
			return fuelAtLanding;
		}
	}

	/// <summary>
	/// Marks the fuel figures as out of date, after the route or its conditions changed.
	/// </summary>
	public void InvalidateFuel()
	{
		fuelAtLanding = double.NaN;
	}

	/// <summary>
	/// Drops the values of loading points the trip's aircraft no longer has, after it was changed or replaced.
	/// </summary>
	public void NotifyTripAircraftChanged(bool properties)
	{
		List<string> names = new List<string>(values.Keys);
		foreach (string name in names)
		{
			if (!HasLoadingPoint(name))
			{
				values.Remove(name);
			}
		}
		InvalidateFuel();
	}

	private bool HasLoadingPoint(string name)
	{
		foreach (LoadingPointBase loadingPoint in journey.Trip.Aircraft.LoadingPoints)
		{
			if (StringComparer.InvariantCultureIgnoreCase.Equals(loadingPoint.Name, name))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns every loading point to its default value.
	/// </summary>
	public void Reset()
	{
		values.Clear();
		InvalidateFuel();
	}
}
