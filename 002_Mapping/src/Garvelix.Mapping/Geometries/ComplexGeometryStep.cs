namespace Garvelix.Mapping
{
	public class ComplexGeometryStep
	{
		private EarthPosition point;

		public ComplexGeometryStep( EarthPosition point )
		{
			this.point = point;
		}

		/// <summary>
		/// Centre of a circle or end of a connecting arc.
		/// </summary>
		public EarthPosition Point
		{
			get
			{
				return this.point;
			}
		}

		/// <summary>
		/// Arc steps override this to return their end point instead of the stored centre.
		/// </summary>
		public virtual EarthPosition FinishPosition
		{
			get
			{
				return this.point;
			}
		}
	}

	public class ComplexGeometryHoleStartStep : ComplexGeometryStep
	{
		public ComplexGeometryHoleStartStep( EarthPosition position ) : base( position )
		{
		}
	}
}
