using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation {
	/// <summary>
	/// Represents a section of an airway.
	/// </summary>
	public class AirwaySection : LinearEntity { 
		private Airway parent;

		private VerticalPosition minimumLevel;
		private VerticalPosition maximumLevel;

        /// <summary>
        /// This uses the same packing as AirwayRawSegment.PackData. Only the type and direction
        /// bytes are decoded in this class.
        /// </summary>
        private int cleverData;

        /// <summary>
        /// Creates a new airway section
        /// </summary>
        /// <param name="geometry">Geometry representing the section waypoints</param>
        /// <param name="minimumLevel">Lower limit of validity for the section</param>
        /// <param name="maximumLevel">Upper limit of validity for the section</param>
        /// <param name="cleverData">Raw data defining further the section attributes.</param>
        public AirwaySection(PolylineGeometry geometry, VerticalPosition minimumLevel, VerticalPosition maximumLevel, int cleverData)
            : base(geometry) {
            this.minimumLevel = minimumLevel;
            this.maximumLevel = maximumLevel;
            this.cleverData = cleverData;
        }


		/// <summary>
		/// The airway that the section belongs to.
		/// </summary>
		public Airway Parent {
			get { return parent; }
			internal set { parent = value; }
		}

		/// <summary>
		/// Returns the vertical geometry of the airway section.
		/// </summary>
		/// <returns></returns>
		public VerticalGeometry CreateVerticalGeometry() {
			return new VerticalGeometry(this.MinimumLevel, this.MaximumLevel);
		}

		/// <summary>
		/// The minimum level in meters or feet of this section.
		/// </summary>
		public VerticalPosition MinimumLevel {
			get { return minimumLevel; }
		}

		/// <summary>
		/// The maximum level in meters or feet of this section.
		/// </summary>
		public VerticalPosition MaximumLevel {
			get { return maximumLevel; }
		}

		/// <summary>
		/// Returns the type of the airway section.
		/// </summary>
		public AirwayType Type {
			get { return (AirwayType)(byte)(cleverData >> 16); }
		}	


		/// <summary>
		/// Returns the direction of the airway section
		/// </summary>
		public AirwayDirection Direction {
			get { return (AirwayDirection)(byte)(cleverData >> 24); }
		}


		/// <summary>
		/// Map layer for visualization.
		/// </summary>
		public override int MapLayer {
			get { return 123; }
		}

		/// <summary>
		/// Overrides for user display
		/// </summary>
		/// <returns>Readable name for display</returns>
		protected override string GetNameForDisplay() {
			string res = this.Name;
			// The friendly type prefix is added only when the decoded byte is a defined AirwayType
			// member. Otherwise only the name is shown.
			if (Enum.IsDefined(typeof(AirwayType), Type)) {
				res = Obstruction.GetFriendlyEnum(typeof(AirwayType), Type) + " " + res;
			}
			return res;
		}


		/// <summary>
		/// The name of the airway entity, i.e. the identifier of the airway.
		/// </summary>
		public override string Name {
            get {
                // Name depends on Parent, so it throws until the section has been attached to an
                // airway.
                return Parent.Identifier;
            }
		}

				/// <summary>
		/// Returns the True bearing from the second-to-last position to the last.
		/// </summary>
		public double FinishingTrack {
			get {
				// FinishingTrack and StartingTrack need at least two geometry points. With fewer,
				// indexing throws.
				return GreatCircle.CalculateHeading(this.Geometry.Points[this.Geometry.Points.Length - 2], this.Geometry.Points[this.Geometry.Points.Length - 1]);
			}
		}

		/// <summary>
		/// Returns the True bearing from first position to the second.
		/// </summary>
		public double StartingTrack {
			get {
				return GreatCircle.CalculateHeading(this.Geometry.Points[0], this.Geometry.Points[1]);
			}
		}

		/// <summary>
		/// Returns  first earh position of the track
		/// </summary>
		public EarthPosition StartPosition {
			get {
				return this.Geometry.Points[0];
			}
		}

		/// <summary>
		/// Returns the end of track earth position.
		/// </summary>
		public EarthPosition FinishPosition {
			get {
				return this.Geometry.Points[this.Geometry.Points.Length - 1];
			}
        }

        /// <summary>
        /// The clever data of the airway section.
        /// </summary>
        public int CleverData {
            get {
                return cleverData;
            }
        }

		/// <summary>
		/// Overrides for information page
		/// </summary>
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider) {
			base.GetInformation(information, serviceProvider);
			VerticalGeometry verticalGeometry = new VerticalGeometry(MinimumLevel, MaximumLevel);

			// GAFOR and pass routes show only their bottom level, and only when it is nonzero. All
			// other types show the full vertical range.
			if (this.Type == AirwayType.GaforRoute) {
				if (verticalGeometry.Bottom.Value != 0) {
					information.Add(new KeyValuePair<string, string>("Reference Level", FormattingOptions.Default.FormatVerticalDistance(verticalGeometry.Bottom.GetAltitude(0))));
				}
				
			} else if (this.Type == AirwayType.PassRoute)  {
				if (verticalGeometry.Bottom.Value != 0) {

					information.Add(new KeyValuePair<string, string>("Minimum Altitude", FormattingOptions.Default.FormatVerticalDistance(verticalGeometry.Bottom.GetAltitude(0))));
					}
				} else {
				information.Add(new KeyValuePair<string, string>("Vertical", AirspaceEntity.FormatVerticalGeometry(verticalGeometry)));
			}

			if (this.Direction == AirwayDirection.Forwards) {
				// The direction uses the chord from the first to the last point, not the
				// individual legs. Backwards reports the reciprocal of that chord.
				double track = GreatCircle.CalculateHeading(this.Geometry.Points[0], this.Geometry.Points[this.Geometry.Points.Length - 1]);
				information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(track) + " Only"));
			} else if (this.Direction == AirwayDirection.Backwards) {
				double track = GreatCircle.CalculateHeading(this.Geometry.Points[0], this.Geometry.Points[this.Geometry.Points.Length - 1]);
				information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(track - 180) + " Only"));
			}

			// Magnetic tracks are added only for ATS routes, and only when the service provider is
			// a DataManager. Declination is taken at the first point, at the current UTC time and
			// altitude 0.
			DataManager mgr = serviceProvider as DataManager;
			if (mgr != null) {
				if (this.Type == AirwayType.AtsRoute) {
					MagneticDeclinationWarning warning;
					float mv = mgr.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)this.Geometry.Points[0].LatitudeInDegrees, (float)this.Geometry.Points[0].LongitudeInDegrees, 0, out warning);
					string mt = string.Empty;
					// Unidirectional and Forwards both produce the first-to-last track.
					// Unidirectional also produces the reverse track, so it shows as "a / b". The
					// magnetic value is true minus declination: a true track of 090 with
					// declination 3 gives 087.
					if (this.Direction == AirwayDirection.Unidirectional || this.Direction == AirwayDirection.Forwards) {
						mt += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(this.Geometry.Points[0], this.Geometry.Points[this.Geometry.Points.Length - 1]) - mv);
					}

					if (this.Direction == AirwayDirection.Unidirectional || this.Direction == AirwayDirection.Backwards) {
						mt += (mt.Length != 0 ? " / " :string.Empty)+ FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(this.Geometry.Points[this.Geometry.Points.Length - 1], this.Geometry.Points[0] )- mv);
					}
					information.Add(new KeyValuePair<string, string>("Mag Track",  mt));
				}					
			}
		}

        /// <summary>
        /// Returns the next section on the track
        /// </summary>
        /// <returns>Next airway section if any, otherwise null</returns>
        /// <exception cref="InvalidOperationException">Thrown if parent is null.</exception>
        public AirwaySection GetNextSection() {
            if (Parent == null) {
                throw new InvalidOperationException();
            }

            // The cast requires Parent.Sections to be an AirwaySection array. If this section is
            // not found, index is -1, so the next section returned is sections[0] whenever the
            // array is non-empty.
            AirwaySection[] sections = (AirwaySection[])Parent.Sections;
            int index = Array.IndexOf(sections, this);
            if (index >= sections.Length - 1) {
                return null;
            }
            else {
                return sections[index + 1];
            }
        }

        /// <summary>
        /// Returns the previous section on the track
        /// </summary>
        /// <returns>Previous section if any or null</returns>
        /// <exception cref="InvalidOperationException">Thrown if parent is null</exception>
        public AirwaySection GetPreviousSection() {
            if (Parent == null) {
                throw new InvalidOperationException();
            }
            AirwaySection[] sections = (AirwaySection[])Parent.Sections;
            int index = Array.IndexOf(sections, this);
            // An index of -1 (section not in the parent) also returns null.
            if (index <= 0) {
                return null;
            }
            else {
                return sections[index - 1];
            }
        }


        /// <summary>
        /// Overrides for ShouldCull
        /// </summary>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm) {
            // Heli, VFR and military routes are hidden at scale 2,000,000 and above. Pass routes
            // are hidden above 500,000. Every type is hidden above 2,000,000.
            switch (this.Type) {

                case AirwayType.HeliRoute:
                case AirwayType.VfrRoute:
                case AirwayType.MilitaryRoute:
                    if (scale >= 2000000) {
                        return true;
                    }
                    break;
                case AirwayType.PassRoute:
                    if (scale > 500000) {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            if (scale > 2000000) {
                return true;
            }

            // GAFOR routes are also hidden below 50,000. Only what survives these scale checks
            // reaches the base culling.
            if (this.Type == AirwayType.GaforRoute && scale < 50000) {
                return true;
            }

            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }

    }
}
