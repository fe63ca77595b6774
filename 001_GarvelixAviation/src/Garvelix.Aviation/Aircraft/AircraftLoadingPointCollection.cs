using System.Collections.ObjectModel;

namespace Garvelix.Aviation
{
	/// <summary>
	/// The loading points of an aircraft. Any change is reported as a weight and balance change of the aircraft.
	/// </summary>
	public class AircraftLoadingPointCollection : Collection<LoadingPointBase>
	{
		/// <summary>
		/// The aircraft to notify of every change. It is not checked for null, so a null owner
		/// makes the first insert, set, remove or clear throw.
		/// </summary>
		private Aircraft aircraft;

		public AircraftLoadingPointCollection(Aircraft aircraft)
		{
			this.aircraft = aircraft;
		}

		protected override void InsertItem(int index, LoadingPointBase item)
		{
			base.InsertItem(index, item);
			// The notice comes after the base call, so anything that reacts to it reads the
			// updated list. All four ways of changing the list follow this order.
			aircraft.NotifyWeightBalanceChanged();
		}

		protected override void SetItem(int index, LoadingPointBase item)
		{
			base.SetItem(index, item);
			aircraft.NotifyWeightBalanceChanged();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			aircraft.NotifyWeightBalanceChanged();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			aircraft.NotifyWeightBalanceChanged();
		}
	}
}
