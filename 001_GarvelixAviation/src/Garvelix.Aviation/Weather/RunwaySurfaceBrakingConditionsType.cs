namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Provides the state for runway surface braking conditions value as outlined by ICAO.
	/// </summary>
	public enum RunwaySurfaceBrakingConditionsType
	{
		/// <summary>
		/// The runway surface braking conditions has been specified as a numerical coefficient.
		/// </summary>
		ExactFrictionCoefficient,

		/// <summary>
		/// Poor braking conditions.
		/// </summary>
		Poor,

		/// <summary>
		/// Medium to poor braking conditions.
		/// </summary>
		MediumPoor,

		/// <summary>
		/// Medium braking conditions.
		/// </summary>
		Medium,

		/// <summary>
		/// Medium to good braking conditions.
		/// </summary>
		MediumGood,

		/// <summary>
		/// Good braking conditions.
		/// </summary>
		Good,

		/// <summary>
		/// Either Runway surface friction reading is unreliable, or the friction was not measurable.
		/// </summary>
		UnreliableOrNotMeasurable,
	}
}
