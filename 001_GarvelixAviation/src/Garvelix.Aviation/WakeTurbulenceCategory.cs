namespace Garvelix.Aviation
{
	/// <summary>
	/// A list of aircraft (or, rather, vehicle) categories used to separate aircraft by maximum take-off weight.
	/// </summary>
	public enum WakeTurbulenceCategory
	{
		/// <summary>
		/// A light aircraft. Such an aircraft has a maximum take-off weight of less than seven tonnes.
		/// </summary>
		Light,

		/// <summary>
		/// A medium aircraft. Such an aircraft has a maximum take-off weight of between seven and 136 tonnes.
		/// </summary>
		Medium,

		/// <summary>
		/// A heavy aircraft. Such an aircraft has a maximum take-off weight of more than 136 tonnes.
		/// </summary>
		Heavy,

		/// <summary>
		/// A jumbo aircraft, in a category above heavy.
		/// </summary>
		Jumbo,
	}
}
