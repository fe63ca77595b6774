namespace Garvelix.Aviation
{
	/// <summary>
	/// A fuel tank. Its values are amounts of fuel in the aircraft's fuel units.
	/// </summary>
	public class FuelLoadingPoint : LoadingPointBase
	{
		private double capacity;

		/// <summary>
		/// The capacity is stored as given. Nothing compares it with the default value or checks
		/// that it is positive.
		/// </summary>
		public FuelLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue, double capacity)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
			this.capacity = capacity;
		}

		/// <summary>
		/// Gets how much fuel the tank holds.
		/// </summary>
		public double Capacity
		{
			get { return capacity; }
		}
	}
}
