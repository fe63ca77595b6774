namespace Garvelix.Mapping
{
	using System;
	using System.Linq;

	/// <summary>
	/// Represents vertical extents of an airspace geometry.
	/// </summary>
	public class VerticalGeometry
	{
		/// <summary>
		/// Both limits are Invalid, and the optional max limits are Invalid as well.
		/// </summary>
		public static readonly VerticalGeometry Empty = new VerticalGeometry( VerticalPosition.Invalid, VerticalPosition.Invalid );

		private VerticalPosition bottom;
		private VerticalPosition bottomMax;
		private VerticalPosition top;
		private VerticalPosition topMax;

		public VerticalGeometry( VerticalPosition bottom, VerticalPosition top )
		{
			this.bottom = bottom;
			// The two-argument form leaves both max limits Invalid, which every member here treats
			// as "not set".
			this.bottomMax = VerticalPosition.Invalid;
			this.top = top;
			this.topMax = VerticalPosition.Invalid;
		}

		public VerticalGeometry( VerticalPosition bottom, VerticalPosition bottomMax, VerticalPosition top, VerticalPosition topMax )
			: this( bottom, top )
		{
			this.bottomMax = bottomMax;
			this.topMax = topMax;
		}

		/// <summary>
		/// Returns a value indicating if the geometry requires terrain elevation to be calculated; i.e. if any of the limits
		/// are specified relative to the surface.
		/// </summary>
		public bool RequiresTerrainElevation
		{
			get
			{
				// The main limits need terrain only when they are heights above zero. The max
				// limits need terrain for any height value.
				if( this.bottom.Type == VerticalPositionType.Height && this.bottom.Value > 0 )
				{
					return true;
				}

				if( this.top.Type == VerticalPositionType.Height && this.top.Value > 0 )
				{
					return true;
				}

				if( this.bottomMax != VerticalPosition.Invalid && this.bottomMax.Type == VerticalPositionType.Height )
				{
					return true;
				}

				if( this.topMax != VerticalPosition.Invalid && this.topMax.Type == VerticalPositionType.Height )
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the lower major limit of this geometry.
		/// </summary>
		public VerticalPosition Bottom
		{
			get
			{
				return this.bottom;
			}
		}

		/// <summary>
		/// Gets the higher major limit of this geometry.
		/// </summary>
		public VerticalPosition Top
		{
			get
			{
				return this.top;
			}
		}

		/// <summary>
		/// Gets the lower limit of this geometry, which may be the optional BottomMax if its altitude is greater than Bottom.
		/// </summary>
		public VerticalPosition BottomMax
		{
			get
			{
				return this.bottomMax;
			}
		}

		/// <summary>
		/// Gets the higher limit of this geometry, which may be the optional TopMax if its altitude is greater than Top.
		/// </summary>
		public VerticalPosition TopMax
		{
			get
			{
				return this.topMax;
			}
		}

		/// <summary>
		/// Gets the altitude of the bottom extent, taking terrain elevation and the optional max bottom into account.
		/// </summary>
		/// <param name="terrainElevation"></param>
		public float GetBottomAltitude( float terrainElevation )
		{
			// note: we ceiling the terrain elevation before taking it in account, otherwise we'd be illegally bending the rules.
			// this shouldn't be noticeable by the user though, but there might be cases like having a point of 490 feet below ground right
			// at a bend of a lower limit drawn with a few pixels of error.
			int result = this.bottom.GetAltitude( ( int )Math.Ceiling( terrainElevation ) );

			// When a max bottom is set, the higher of the two computed altitudes is used. Both are
			// computed against the same ceiled elevation.
			if( this.bottomMax != VerticalPosition.Invalid )
			{
				result = Math.Max( result, this.bottomMax.GetAltitude( ( int )Math.Ceiling( terrainElevation ) ) );
			}

			return result;
		}

		/// <summary>
		/// Gets the altitude of the top extent, taking terrain elevation and the optional max top into account.
		/// </summary>
		/// <param name="terrainElevation"></param>
		public float GetTopAltitude( float terrainElevation )
		{
			// NaN is rejected before the ceiling and the int cast.
			if( float.IsNaN( terrainElevation ) )
			{
				throw new ArgumentException( "terrainElevation" );
			}

			int result = this.top.GetAltitude( ( int )Math.Ceiling( terrainElevation ) );
			// The cap is applied before the comparison with topMax, so any topMax above 999999
			// still wins.
			if( result == int.MaxValue )
			{
				result = 999999; // this prevents the airspace geometries from looking silly when at max top unlimited overrides a bottom max.
			}

			if( this.topMax != VerticalPosition.Invalid )
			{
				result = Math.Max( result, this.topMax.GetAltitude( ( int )Math.Ceiling( terrainElevation ) ) );
			}

			return result;
		}

		public override string ToString()
		{
			string bottomText = this.Bottom.ToString();

			// Example output: "A or B - C or D", with each "or" part present only when its max
			// limit is set.
			if( this.BottomMax != VerticalPosition.Invalid )
			{
				bottomText += " or " + this.BottomMax.ToString();
			}

			string topText = this.Top.ToString();

			if( this.TopMax != VerticalPosition.Invalid )
			{
				topText += " or " + this.TopMax.ToString();
			}

			return bottomText + " - " + topText;
		}
	}
}
