/*
 * Carries the journey that changed and whether the change was to conditions or geography.
 */
using System;

namespace Garvelix.Aviation;

public class RouteChangeEventArgs : EventArgs
{
	private Journey journey;

	private RouteChangeType changeType;

	internal RouteChangeEventArgs(Journey journey, RouteChangeType changeType)
	{
		this.journey = journey;
		this.changeType = changeType;
	}

	public Journey Journey => journey;

	public RouteChangeType ChangeType => changeType;
}
