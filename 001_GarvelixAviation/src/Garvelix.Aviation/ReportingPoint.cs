using Garvelix.Mapping;

namespace Garvelix.Aviation {
	/// <summary>
	/// Represents a reporting point.
	/// </summary>
	public abstract class ReportingPoint : WaypointWithIdentifier {

		public const int VRPLABELSCALETHRESHOLD = 750000;

		/// <summary>
		/// Creates a reporting point.
		/// </summary>
		protected ReportingPoint(string name, string identifier, EarthPosition position) : base(name, identifier, position) {
		}

		/// <summary>
		/// Returns a user-friendly symbolic representation of the entity.
		/// </summary>
		public override string FriendlyType {
			get {
				return "Reporting Point";
			}
		}

		/// <summary>
		/// Gets the single letter from identifier or name, whichever is set.
		/// </summary>
		public string GetSingleLetter() {
			// Identifier is preferred and is already upper-cased by WaypointWithIdentifier.
			// Returns null when neither value is exactly one character.
			if (Identifier != null && Identifier.Length == 1)
				return Identifier;
			else if (Name != null && Name.Length == 1)
				return Name;

			return null;
		}
	}
}
