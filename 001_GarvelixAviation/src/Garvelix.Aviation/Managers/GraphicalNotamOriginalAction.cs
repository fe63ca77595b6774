namespace Garvelix.Aviation.Managers;

/// <summary>
/// Provides what actions are taken regarding the original notam that has an associated graphical notam.
/// </summary>
public enum GraphicalNotamOriginalAction
{
	/// <summary>
	/// HideOriginal is zero, so an unset action means hide the original.
	/// </summary>
	HideOriginal,
	ShowOriginal,
	ShowOutlineOnly,
}
