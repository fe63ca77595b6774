/*
 * Keeps one shared, upper-cased instance per four-character alphanumeric identifier, which
 * GetIcaoEntity creates and caches on first request. FromBytes and ToBytes pack an identifier into
 * three bytes at six bits per character, with A to Z as 0 to 25 and digits as 26 to 35. FromBytes
 * goes through GetIcaoEntity, so decoded identifiers land in the same cache.
 */
using System.Collections.Generic;


namespace Garvelix.Aviation
{
	/// <summary>
	/// An IcaoEntity is any unit with an ICAO identifier.
	/// </summary>
	public class IcaoEntity
	{
		#region Instance cache and constructor

		/// <summary>
		/// Keyed by the upper-cased identifier; entries are never removed, and the dictionary
		/// itself is the lock object.
		/// </summary>
		private static Dictionary<string, IcaoEntity> icaoEntities;

		static IcaoEntity()
		{
			icaoEntities = new Dictionary<string, IcaoEntity>();
		}

		/// <summary>
		/// Private so that every instance comes from GetIcaoEntity and stays unique per identifier.
		/// </summary>
		private IcaoEntity(string identifier)
		{
			if (identifier == null)
				throw new System.ArgumentNullException("identifier");

			if (!IcaoEntity.IsValidIdentifier(identifier))
				throw new System.ArgumentException("Invalid identifier specified: " + identifier, "identifier");

			this.identifier = identifier.ToUpperInvariant();
		}

		#endregion
		#region Binary representation

		/// <summary>
		/// Returns an IcaoEntity from a byte representation.
		/// </summary>
		public static IcaoEntity FromBytes(byte[] bytes, int offset)
		{
			// Reads a little-endian 24-bit value with character 0 in the lowest six bits: bytes
			// 132, 177, 44 give 2929028, which splits into 4, 6, 11, 11, that is "EGLL".
			int v = bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16);
			
			uint c0 = (uint)(v & 0x3F);
			uint c1 = (uint)((v & 0xfc0) >> 6);
			uint c2 = (uint)((v & 0x3f000) >> 12);
			uint c3 = (uint)((v & 0xfc0000) >> 18);

			// A six-bit code that decodes to '?' fails validation, so the constructor throws
			// ArgumentException.
			return IcaoEntity.GetIcaoEntity(
				new string(new char[] 
				{ 
					IcaoEntity.ByteToCharacter((byte)c0),
					IcaoEntity.ByteToCharacter((byte)c1),
					IcaoEntity.ByteToCharacter((byte)c2),
					IcaoEntity.ByteToCharacter((byte)c3)
				})
			);
		}

		/// <summary>
		/// Returns a byte representation of the IcaoEntity.
		/// </summary>
		public void ToBytes(byte[] bytes, int offset)
		{
			// The constructor guarantees four characters; the target array needs room at offset
			// through offset + 2.
			byte c3 = IcaoEntity.CharacterToByte(identifier[3]);
			byte c2 = IcaoEntity.CharacterToByte(identifier[2]);
			byte c1 = IcaoEntity.CharacterToByte(identifier[1]);
			byte c0 = IcaoEntity.CharacterToByte(identifier[0]);

			// For "EGLL" this is 4 | 6<<6 | 11<<12 | 11<<18 = 2929028, written out as bytes 132,
			// 177, 44.
			uint val = c0;
			val |= (uint)c1 << 6;
			val |= (uint)c2 << 12;
			val |= (uint)c3 << 18;

			bytes[offset] = (byte)val;
			bytes[offset + 1] = (byte)(val >> 8);
			bytes[offset + 2] = (byte)(val >> 16);
		}

		public byte[] ToBytes()
		{
			byte[] bytes = new byte[3];

			ToBytes(bytes, 0);

			return bytes;
		}

		private static char ByteToCharacter(byte b)
		{
			if (b >= 0 && b <= 25)
				return (char)(b + 65);

			if (b >= 26 && b <= 36)
				return (char)((b -26) + 48);

            return '?';
		}

		private static byte CharacterToByte(char c)
		{
			int i = (int)c;

			// Digits '0' to '9' become 26 to 35; any character that is neither a digit nor A to Z
			// becomes 63, which ByteToCharacter turns into '?'.
			if (i >= 48 && i <= 57)
				i -= 22;
			
			else if (i >= 65 && i <= 90)
				i -= 65;

			else
				i = 63;

			return (byte)i;
		}
		#endregion

		#region 

		/// <summary>
		/// Determines if an identifier is of the correct format.
		/// </summary>
		public static bool IsValidIdentifier(string identifier)
		{
			if (identifier == null)
				throw new System.ArgumentNullException("identifier");

			if (identifier.Length != 4)
				return false;

			for (int i = 0; i < identifier.Length; i++)
			{
				if (char.IsLetter(identifier, i) || char.IsNumber(identifier, i))
					continue;

				return false;
			}

			return true;
		}

        /// <summary>
        /// Returns an existing IcaoEntity, or creates it if it doesn't exist.
        /// </summary>
		public static IcaoEntity GetIcaoEntity(string identifier)
		{
			// Upper-casing before the lookup makes "egll" and "EGLL" share one instance.
			identifier = identifier.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

			IcaoEntity entity;

			// Lookup and insert happen under one lock, so two threads asking for the same new
			// identifier get the same instance.
			lock (icaoEntities)
			{
				if (icaoEntities.TryGetValue(identifier, out entity))
					return entity;
            
				// Throws for an invalid identifier before anything is cached.
				entity = new IcaoEntity(identifier);

				icaoEntities[entity.Identifier] = entity;
			}

			return entity;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the identifier of the IcaoEntity.
		/// </summary>
		public override string ToString()
		{
			return Identifier;
		}

		private string identifier;

        /// <summary>
        /// The identifier representing the IcaoEntity.
        /// </summary>
        public string Identifier
		{
			get { return identifier; }
		}

		#endregion
	}
}
