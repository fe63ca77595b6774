namespace Garvelix.Aviation
{
	/// <summary>
	/// A loading point carrying a mass, such as a seat or a baggage area.
	/// </summary>
	public class WeightLoadingPoint : LoadingPointBase
	{
		/// <summary>
		/// This class adds nothing to the base. The serializer writes it without a Capacity
		/// attribute.
		/// </summary>
		public WeightLoadingPoint(string name, double leverArmLon, double leverArmLat, double defaultValue)
			: base(name, leverArmLon, leverArmLat, defaultValue)
		{
		}
	}
}
