namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Provides the level of depth reporting that can be made for deposit on the runway surface.
	/// </summary>
	public enum RunwaySurfaceDepositDepthType
	{
		/// <summary>
		/// Deposit depth have been specified in millimetres, and the value is less than 1 millimetre.
		/// </summary>
		LessThan1MM,

		/// <summary>
		/// Deposit depth have been specified in millimetres.
		/// </summary>
		ExactDepth,

		/// <summary>
		/// Deposit depth is reported as not operational.
		/// </summary>
		NotOperational,

		/// <summary>
		/// Deposit depth is reported as not significant or not measureable.
		/// </summary>
		NotSignificantOrMeasurable,
	}
}
