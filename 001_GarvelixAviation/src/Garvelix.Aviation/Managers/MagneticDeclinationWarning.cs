namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Provides what (if any) magnetic declination warnings are in place.
	/// </summary>
	public enum MagneticDeclinationWarning
	{
		/// <summary>
		/// None is zero, so an uninitialised warning means no warning.
		/// </summary>
		None,
		WeakForce,
		VeryWeakForce,
		Pole,
	}
}
