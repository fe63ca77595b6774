using System;
using System.IO;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Identifies a NOTAM by its NOTAM office, series, number and year, as in "EKDK-A1234/24".
    /// </summary>
    public struct NotamIdentifier : IEquatable<NotamIdentifier>
    {
        /// <summary>
        /// The identifier of a NOTAM that has none.
        /// </summary>
        public static readonly NotamIdentifier Empty = new NotamIdentifier();

        /// <summary>
        /// A default struct has a null nof, which is what IsEmpty tests. Empty is simply the
        /// default value.
        /// </summary>
        private IcaoEntity nof;
        private char series;
        private ushort number;
        private byte year;

        private NotamIdentifier(IcaoEntity nof, char series, int number, int year)
        {
            this.nof = nof;
            this.series = series;
            // The casts do not check ranges. The number must fit 0 to 65535 and the year 0 to 255,
            // otherwise they wrap.
            this.number = (ushort)number;
            this.year = (byte)year;
        }

        /// <summary>
        /// Parses the text form of an identifier, e.g. "EKDK-A1234/24".
        /// </summary>
        public static NotamIdentifier Parse(string identifier)
        {
            string nof, series;
            int number, year;
            Notam.ParseIdentifier(identifier, out nof, out series, out number, out year);
            // Only the first character of the series is kept. An empty series throws here.
            return new NotamIdentifier(IcaoEntity.GetIcaoEntity(nof), series[0], number, year);
        }

        /// <summary>
        /// Gets whether this is the empty identifier.
        /// </summary>
        public bool IsEmpty
        {
            get { return nof == null; }
        }

        /// <summary>
        /// Reads an identifier written by <see cref="Serialize"/>: the NOTAM office as 3 packed bytes, the series character as a byte, the number as a UInt16 and the two-digit year as a byte.
        /// </summary>
        public static NotamIdentifier Deserialize(BinaryReader reader)
        {
            // The fields must be read in exactly the order Serialize writes them, 7 bytes in all.
            IcaoEntity nof = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
            char series = (char)reader.ReadByte();
            return new NotamIdentifier(nof, series, reader.ReadUInt16(), reader.ReadByte());
        }

        public void Serialize(BinaryWriter writer)
        {
            // Requires a non-empty identifier. The empty one has no nof to write.
            writer.Write(nof.ToBytes());
            // The series is written as one byte, so the high bits of any character above 255 are
            // lost.
            writer.Write((byte)series);
            writer.Write(number);
            writer.Write(year);
        }

        public bool Equals(NotamIdentifier other)
        {
            return nof == other.nof && series == other.series && number == other.number && year == other.year;
        }

        public override bool Equals(object obj)
        {
            return obj is NotamIdentifier && Equals((NotamIdentifier)obj);
        }

        public override int GetHashCode()
        {
            // The empty identifier contributes 0 for nof, so hashing never touches a null
            // reference.
            return (IsEmpty ? 0 : nof.GetHashCode()) ^ series.GetHashCode() ^ number.GetHashCode() ^ year.GetHashCode();
        }

        public static bool operator ==(NotamIdentifier left, NotamIdentifier right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NotamIdentifier left, NotamIdentifier right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns the text form, e.g. "EKDK-A1234/24", or an empty string for the empty identifier.
        /// </summary>
        public override string ToString()
        {
            return IsEmpty ? string.Empty : Notam.CreateIdentifier(nof.Identifier, series.ToString(), number, year);
        }
    }
}
