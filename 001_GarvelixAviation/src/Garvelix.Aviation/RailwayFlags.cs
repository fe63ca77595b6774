using System;

namespace Garvelix.Aviation;

/// <summary>
/// Flags of a railway.
/// </summary>
[Flags]
public enum RailwayFlags : byte
{
	/// <summary>
	/// A plain railway.
	/// </summary>
	Default = 0,

	/// <summary>
	/// The railway runs in a tunnel.
	/// </summary>
	Tunnel = 1,
}
