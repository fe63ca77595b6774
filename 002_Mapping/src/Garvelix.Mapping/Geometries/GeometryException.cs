namespace Garvelix.Mapping
{
	using System;

	/// <summary>
	/// Represents an exception for geometries.
	/// </summary>
	public class GeometryException : Exception
	{
		/// <summary>
		/// Carries only a message; no inner exception is kept.
		/// </summary>
		public GeometryException( string message )
			: base( message )
		{
		}
	}
}
