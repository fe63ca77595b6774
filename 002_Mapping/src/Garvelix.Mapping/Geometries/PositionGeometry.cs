namespace Garvelix.Mapping
{
	using System;
	using System.Linq;

	[Serializable]
	public class PositionGeometry : Geometry
	{
		private EarthPosition position;

		public PositionGeometry( EarthPosition position )
		{
			this.position = position;
		}

		/// <summary>
		/// Converts the given positions to a geometry for each of the given positions, in the same order as the original array.
		/// </summary>
		/// <param name="positions"></param>
		public static PositionGeometry[] CreateForPositions( EarthPosition[] positions )
		{
			// A null array throws here. Each result wraps the position at the same index.
			PositionGeometry[] results = new PositionGeometry[ positions.Length ];
			for( int i = 0; i < results.Length; ++i )
			{
				results[ i ] = new PositionGeometry( positions[ i ] );
			}
			return results;
		}

		/// <summary>
		/// Gets or sets the position of this geometry.
		/// </summary>
		public EarthPosition Position
		{
			get
			{
				return this.position;
			}
			set
			{
				this.position = value;
			}
		}

		public override EarthPosition GetPosition()
		{
			return this.Position;
		}

		public override string ToString()
		{
			return "Position (" + this.position.ToString() + ")";
		}

		public override bool IsInside( SphereRegion clippingRegion )
		{
			// A point geometry is inside exactly when the region contains its single position.
			return clippingRegion.Contains( this.Position );
		}
	}
}
