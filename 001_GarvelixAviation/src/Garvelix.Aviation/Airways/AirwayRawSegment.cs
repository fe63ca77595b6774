using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
	/// <summary>
	/// Represents raw segment obtained during track loading. Allows for faster data read and write than the geometry.
	/// </summary>
	public class AirwayRawSegment{
		/// <summary>
		/// Packed layout: bits 0-7 hold the left width in tenths of a nautical mile, bits 8-15 the
		/// right width, bits 16-23 the type and bits 24-31 the direction. 0xFF in a width byte
		/// marks a missing width.
		/// </summary>
		private int cleverData;
		private EarthPosition startPosition;
		private VerticalPosition minimumAltitude;
		private VerticalPosition maximumAltitude;
		private EarthPosition finishPosition;

        /// <summary>
        /// Creates a new raw segment with defined starting position.Initializes clean data.
        /// </summary>
        /// <param name="position">The earth position of the starting point of the segment.</param>
        /// <exception cref="InvalidOperationException">Thrown if the position is invalid.</exception>
        public AirwayRawSegment(EarthPosition position) {
            if (EarthPosition.IsValid(position) == false) {
                throw new InvalidOperationException();
            }

            this.startPosition = position;
            this.minimumAltitude = VerticalPosition.Invalid;
            this.maximumAltitude = VerticalPosition.Invalid;
           

            // Defaults are both widths missing, type Unknown and direction Unidirectional.
            // FinishPosition stays at its default until it is set.
            this.cleverData = PackData(float.NaN, float.NaN, AirwayType.Unknown, AirwayDirection.Unidirectional);
        }



        /// <summary>
        /// Creates a new raw segment with defined  parameters.
        /// </summary>
        /// <param name="name">The name of the point.</param>
        /// <param name="startPosition">Earth position of the initial point of the segment.</param>
        /// <param name="minimumAltitude">The vertical position of the bottom of the segment.</param>
        /// <param name="maximumAltitude">The vertical position of the top of the segment.</param>
        /// <param name="leftWidth">The left width of the segment in nautical miles. NaN for missing information.</param>
        /// <param name="rightWidth">The right width of the segment in nautical miles. NaN for missing information.</param>
        /// <param name="type">The type of the point using the airway type enumeration.</param>
        /// <param name="direction">The direction of the segments using the <see cref="AirwayDirection"/> enumeration.</param> 
        public AirwayRawSegment(string name, EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction) {
            // Unlike the other constructors, this one does not check startPosition, so
            // StartPosition may be invalid.
            this.startPosition = startPosition;
            this.minimumAltitude = minimumAltitude;
            this.maximumAltitude = maximumAltitude;
            cleverData = PackData(leftWidth, rightWidth, type, direction);
        }

		/// <summary>
		/// Creates a new raw segment with defined  parameters.
		/// </summary>
		/// <param name="startPosition">Earth position of the initial point of the segment.</param>
		/// <param name="minimumAltitude">The vertical position of the bottom of the segment.</param>
		/// <param name="maximumAltitude">The vertical position of the top of the segment.</param>
		/// <param name="cleverData">The raw data, using <see cref="PackData"/> static method to serialize values.</param>
		public AirwayRawSegment(EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, int cleverData) {
            if (EarthPosition.IsValid(startPosition) == false) {
                throw new InvalidOperationException();
            }

			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;
			this.cleverData = cleverData;
           
        }

        /// <summary>
        /// Packs clever data into integer field using proper conversions and offsets
        /// </summary>
        /// <param name="leftWidth">The left with for airways. Float.NaN for no data</param>
        /// <param name="rightWidth">The right width for airways. Float.NaN for no data</param>
        /// <param name="type">The type of the airway</param>
        /// <param name="direction">The direction of the airway</param>
        /// <returns>Clever data.</returns>
        public static int PackData(float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction) {
            int left;
            if (!float.IsNaN(leftWidth)) {
                // The width is stored in tenths and truncated to a byte: 2.57 becomes 25 and reads
                // back as 2.5. Only 0 to 25.4 round-trips, because 25.5 yields 0xFF and reads back
                // as missing.
                left = (byte)(leftWidth * 10);
            }
            else {
                left = 0xFF;
            }

            byte right = float.IsNaN(rightWidth) ? (byte)0xFF : (byte)(rightWidth * 10);

            // left and right never exceed 0xFF, so each stays in its own byte. Example: widths 2.5
            // and 4.0 give 0x19 in bits 0-7 and 0x28 in bits 8-15. A direction value of 128 or
            // more makes the int negative, and the getters still decode it because they take
            // single bytes.
            return (left) | (right << 8) | (byte)type << 16 | (byte)direction << 24;

         
        }


        /// <summary>
        /// Returns the clever data.
        /// </summary>
        internal int CleverData {
            get {
                return this.cleverData;
            }
        }

        /// <summary>
        /// Manages the finish position of the segment. Could be invalid.
        /// </summary>
        public EarthPosition FinishPosition {
            get {
                return finishPosition;
            }
            set {
                finishPosition = value;
            }
        }

        /// <summary>
        /// Manages the starting position of the segment. Could be invalid.
        /// </summary>
        public EarthPosition StartPosition {
            get {
                return this.startPosition;
            }
            internal set {
                startPosition = value;
            }
        }


        /// <summary>
        /// Manages the minimum vertical position of the segment. Could be invalid.
        /// </summary>
        public VerticalPosition MinimumAltitude {
            get {
                return this.minimumAltitude;
            }
        }

        /// <summary>
        /// Manages the maximum vertical position of the segment. Could be invalid.
        /// </summary>
        public VerticalPosition MaximumAltitude {
            get {
                return this.maximumAltitude;
            }
        }


        /// <summary>
        /// The width of the airway
        /// </summary>
        public float LeftWidth {
            get {
                // The byte cast keeps only bits 0-7 and drops the other fields.
                byte left = (byte)cleverData;
                if (left != 0xff) {
                    return ((float)left) / 10;
                }
                else {
                    return float.NaN;
                }             
            }
        }

        /// <summary>
        /// The width of the airway
        /// </summary>
        public float RightWidth {
            get {
                byte right = (byte)(cleverData >> 8);
                if (right != 0xff) {
                    return ((float)right) / 10;
                }
                else {
                    return float.NaN;
                }
            }
        }


        /// <summary>
        /// The track in True degrees from the start to finish position of the segment
        /// </summary>
        public double TrueTrack {
            get {
                // FinishPosition is set separately and may still be unset here.
                return GreatCircle.CalculateHeading(StartPosition, FinishPosition);
            }
        }

        /// <summary>
        /// The type of the airway
        /// </summary>
        public AirwayType Type {
            get {
                // The byte cast discards the direction bits above, including any sign extension
                // from the shift.
                return (AirwayType)(byte)(cleverData >> 16);
            }
        }

        /// <summary>
        /// The direction of the airway.
        /// </summary>
        public AirwayDirection Direction {
            get {
                return (AirwayDirection)(byte)(cleverData >> 24);
            }
        }
	}
}
