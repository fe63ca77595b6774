using Garvelix.Mapping;

namespace Garvelix.Aviation {
	/// <summary>
	/// Represents an instrument reporting point (IRP).
	/// </summary>
	public class InstrumentReportingPoint : ReportingPoint {

		/// <summary>
		/// Scale value above which an IRP is always culled.
		/// </summary>
		public const int SCALETHRESHOLD = 1000000;

		/// <summary>
		/// Creates a new IRP.
		/// </summary>
		private InstrumentReportingPoint(string identifier, EarthPosition position) : base(identifier, identifier, position) {
		}

		/// <summary>
		/// Gets whether this IRP should be culled. Implements ICanBeDraw.ShouldCull. Called by the CanBeDrawnCollection display procedure.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
			// This check comes before the base culling, so above 1,000,000 the base rules are
			// never consulted.
			if (scale > SCALETHRESHOLD)
				return true;

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
