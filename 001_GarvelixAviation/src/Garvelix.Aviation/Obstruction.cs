using System;
using System.ComponentModel;
using System.Reflection;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents an obstruction to aviation, such as a mast, a wind turbine or a chimney.
    /// </summary>
    public class Obstruction : SpotEntity
    {
        private readonly string name;
        private readonly ObstructionType type;
        private readonly int count;
        private readonly ObstructionLit lit;
        private readonly int altitude;
        private readonly ushort height;

        /// <summary>
        /// Creates a new obstruction.
        /// </summary>
        /// <param name="name">The name of the obstruction.</param>
        /// <param name="position">The position of the obstruction.</param>
        /// <param name="type">The type of the obstruction.</param>
        /// <param name="count">The number of obstructions grouped at this position.</param>
        /// <param name="lit">Whether the obstruction is lit.</param>
        /// <param name="altitude">The altitude of the top of the obstruction, in feet above mean sea level.</param>
        /// <param name="height">The height of the obstruction above the ground in feet, or <see cref="ushort.MaxValue"/> if unknown.</param>
        public Obstruction(string name, EarthPosition position, ObstructionType type, int count, ObstructionLit lit, int altitude, ushort height)
            : base(position)
        {
            this.name = name;
            this.type = type;
            this.count = count;
            this.lit = lit;
            this.altitude = altitude;
            this.height = height;
        }

        /// <summary>
        /// Gets the name of the obstruction.
        /// </summary>
        public override string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the type of the obstruction.
        /// </summary>
        public ObstructionType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the number of obstructions grouped at this position.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// Gets whether the obstruction is lit.
        /// </summary>
        public ObstructionLit Lit
        {
            get { return lit; }
        }

        /// <summary>
        /// Gets the altitude of the top of the obstruction, in feet above mean sea level.
        /// </summary>
        public int Altitude
        {
            get { return altitude; }
        }

        /// <summary>
        /// Gets the height of the obstruction above the ground in feet; <see cref="ushort.MaxValue"/> (65535) if unknown.
        /// </summary>
        public ushort Height
        {
            get { return height; }
        }

        /// <summary>
        /// Gets or sets the obstruction this one is connected to, for example by an overhead cable; null if none.
        /// </summary>
        public Obstruction ConnectedTo { get; set; }

        /// <summary>
        /// Returns the user-friendly text of an enumeration value: the text of its <see cref="DescriptionAttribute"/>,
        /// or its name if it has none.
        /// </summary>
        /// <param name="enumType">The enumeration type.</param>
        /// <param name="value">The value of the enumeration.</param>
        public static string GetFriendlyEnum(Type enumType, object value)
        {
            string memberName = Enum.GetName(enumType, value);
            if (memberName == null)
            {
                return value.ToString();
            }

            DescriptionAttribute description = enumType.GetField(memberName).GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : memberName;
        }
    }
}
