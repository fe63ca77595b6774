/*
 * Describes one arc step of a complex shape: the inherited point holds the arc's centre, and this
 * class adds the radius, the end point and the turning direction.
 */
namespace Garvelix.Mapping
{
	public class ComplexGeometryArcStep : ComplexGeometryStep
	{
		private EarthPosition toPoint;
		private double radius;
		private bool clockwise;

		public ComplexGeometryArcStep( EarthPosition centre, double radius, EarthPosition toPoint, bool clockwise )
			: base( centre )
		{
			this.radius = radius;
			this.toPoint = toPoint;
			this.clockwise = clockwise;
		}

		/// <summary>
		/// Returns the arc's end point, because the inherited Point holds the centre.
		/// </summary>
		public override EarthPosition FinishPosition
		{
			get
			{
				return this.ToPoint;
			}
		}

		public double Radius
		{
			get
			{
				return this.radius;
			}
		}

		public bool Clockwise
		{
			get
			{
				return this.clockwise;
			}
		}

		public EarthPosition ToPoint
		{
			get
			{
				return this.toPoint;
			}
		}
	}
}
