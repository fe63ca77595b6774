using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation;

/// <summary>
/// The airfields a journey refers to, held by ICAO identifier and position so that they outlive reloads
/// of the chart data. <see cref="Resolve"/> finds the aerodromes they refer to in the current data.
/// </summary>
public class WeakAirfieldCollection
{
	private List<WeakAirfieldReference> airfieldReferences = new List<WeakAirfieldReference>();

	private List<Aerodrome> resolvedAirfields = new List<Aerodrome>();

	public event EventHandler ResolvedAirfieldsChanged;

	public IEnumerable<WeakAirfieldReference> AirfieldReferences => airfieldReferences;

	/// <summary>
	/// Gets the aerodromes found by the last <see cref="Resolve"/>.
	/// </summary>
	public IEnumerable<Aerodrome> ResolvedAirfields => resolvedAirfields;

	public void Add(WeakAirfieldReference airfieldReference)
	{
		airfieldReferences.Add(airfieldReference);
	}

	/// <summary>
	/// Finds the aerodrome of each reference, by its ICAO identifier or else as the nearest within a mile of its position,
	/// and raises ResolvedAirfieldsChanged if they differ from those found before.
	/// </summary>
	public void Resolve(AerodromeManager aerodromeManager)
	{
		List<Aerodrome> airfields = new List<Aerodrome>();
		foreach (WeakAirfieldReference airfieldReference in airfieldReferences)
		{
			Aerodrome aerodrome = (airfieldReference.Icao != null) ? aerodromeManager.FindByIcao(airfieldReference.Icao) : null;
			if (aerodrome == null)
				aerodrome = aerodromeManager.FindNearest(airfieldReference.Position, 1.0);
			if (aerodrome != null)
			{
				airfields.Add(aerodrome);
			}
		}
		if (!airfields.SequenceEqual(resolvedAirfields))
		{
			resolvedAirfields = airfields;
			if (ResolvedAirfieldsChanged != null)
				ResolvedAirfieldsChanged(this, EventArgs.Empty);
		}
	}
}
