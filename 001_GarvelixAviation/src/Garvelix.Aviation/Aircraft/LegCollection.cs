using System.Collections.ObjectModel;

namespace Garvelix.Aviation;

/// <summary>
/// The legs of a journey, in order. Every change joins the legs to the journey, chains each leg
/// to the finish of the one before (the first to the journey's start) and raises the journey's geography change.
/// </summary>
public class LegCollection : Collection<RhumbLineLeg>
{
	private Journey journey;

	public LegCollection(Journey journey)
	{
		this.journey = journey;
	}

	/// <summary>
	/// Finds the leg finishing at the given turning point, or null if no leg of the journey finishes there.
	/// </summary>
	public RhumbLineLeg FindLegFromFinishTurningpoint(Turningpoint turningpoint)
	{
		foreach (RhumbLineLeg leg in this)
		{
			if (leg.Finish == turningpoint)
			{
				return leg;
			}
		}
		return null;
	}

	protected override void InsertItem(int index, RhumbLineLeg item)
	{
		base.InsertItem(index, item);
		item.SetJourney(journey);
		LegsChanged();
	}

	protected override void SetItem(int index, RhumbLineLeg item)
	{
		Detach(this[index]);
		base.SetItem(index, item);
		item.SetJourney(journey);
		LegsChanged();
	}

	protected override void RemoveItem(int index)
	{
		RhumbLineLeg leg = this[index];
		base.RemoveItem(index);
		Detach(leg);
		LegsChanged();
	}

	protected override void ClearItems()
	{
		foreach (RhumbLineLeg leg in this)
		{
			Detach(leg);
		}
		base.ClearItems();
		LegsChanged();
	}

	private static void Detach(RhumbLineLeg leg)
	{
		leg.SetJourney(null);
		leg.SetStart(null);
	}

	private void LegsChanged()
	{
		journey.ChainLegsTogether();
		journey.OnGeographyChanged();
	}
}
