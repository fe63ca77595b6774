namespace Garvelix.Aviation
{	
	/// <summary>
	/// Provides the level of complexity of weight and balance calculations.
	/// </summary>
	public enum WeightBalanceType
	{
		/// <summary>
		/// Simple weight and balance calculations.
		/// </summary>
		Simple,

		/// <summary>
		/// Standard weight and balance calculations.
		/// </summary>
		Standard,

		/// <summary>
		/// Standard weight and balance calculations with support for helicopter-specific calculations.
		/// </summary>
		Helicopter,
	}
}
