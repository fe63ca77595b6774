namespace Garvelix.Aviation
{
	/// <summary>
	/// A point of the aircraft where load is carried, such as a seat, a baggage area or a fuel tank.
	/// Lever arms are measured from the aircraft's datum.
	/// </summary>
	public abstract class LoadingPointBase
	{
		private string name;
		private double leverArmLon;
		private double leverArmLat;
		private double defaultValue;

		/// <summary>
		/// Values are stored as given, with no check for a null name or a negative load. A point
		/// cannot be changed after it is built, so it must be replaced in the aircraft's
		/// collection. The replacement raises the aircraft's weight and balance notice.
		/// </summary>
		protected LoadingPointBase(string name, double leverArmLon, double leverArmLat, double defaultValue)
		{
			this.name = name;
			this.leverArmLon = leverArmLon;
			this.leverArmLat = leverArmLat;
			this.defaultValue = defaultValue;
		}

		/// <summary>
		/// Gets the name of the loading point, e.g. 'Pilot'.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the load a journey starts with at this point (a mass, or the fuel in the aircraft's fuel units).
		/// </summary>
		public double DefaultValue
		{
			get { return defaultValue; }
		}

		/// <summary>
		/// Gets the longitudinal lever arm of the loading point.
		/// </summary>
		public double LeverArmLon
		{
			get { return leverArmLon; }
		}

		/// <summary>
		/// Gets the lateral lever arm of the loading point.
		/// </summary>
		public double LeverArmLat
		{
			get { return leverArmLat; }
		}
	}
}
