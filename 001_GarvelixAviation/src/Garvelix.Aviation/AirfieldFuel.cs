/*
 * Holds one fuel type and free-text comments, both settable after construction; Aerodrome.Fuel
 * keeps these in an array that is never null.
 */
using System;

namespace Garvelix.Aviation
{
    public class AirfieldFuel
    {
        private FuelType type;
        private string comments;

        public AirfieldFuel(FuelType type, string comments)
        {
            this.type = type;
            this.comments = comments;
        }

        public FuelType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public string Comments
        {
            get { return this.comments; }
            set { this.comments = value; }
        }
    }
}
