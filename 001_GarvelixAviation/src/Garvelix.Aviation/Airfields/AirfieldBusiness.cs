using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Describes a business on the airfield
    /// </summary>
    public class AirfieldBusiness : AirfieldSpotEntity, IAirfieldDetailText
    {
        private AirfieldBusinessType type;
        private string name;
        private string website;
        private string email;
        private string telephone;

        /// <summary>
        /// The text is a '|'-separated list of "tag:value" pieces and is parsed here. A null text
        /// makes Split throw.
        /// </summary>
        public AirfieldBusiness(EarthPosition position, AirfieldBusinessType type, string text)
            :
            base(position, AirfieldSpotEntityType.Business)
        {
            this.type = type;
            this.ParseText(text);
        }

        /// <summary>
        /// Gets whether the item should be culled
        /// </summary>
        /// <param name="clippingRegion">The currently visible clipping region</param>
        /// <param name="scale">The current scale</param>
        /// <param name="smallestDetailSize">The smallest size of detail, in pixels, to be shown e.g. smallest labelled 
        /// city size</param>
        /// <param name="smallestDetailSizeNm">The size to show at the smallest detail size in nautical miles</param>
        /// <returns>Whether the item should be culled</returns>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Businesses are always culled above a scale of 10000. That is the tightest limit
            // among these airfield details.
            if (scale > 10000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }

        /// <summary>
        /// Gets information on the business
        /// </summary>
        /// <param name="information">List to which key-value pairs should be added.
        /// This list is cleared prior to calling this method, so it is safe to call
        /// the base implementation first.</param>
        /// <param name="serviceProvider">Provides access to services outside of
        /// the entity: see remarks for details.</param>
        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            // The base entries come first. Each contact detail is then added only if it is neither
            // null nor empty.
            base.GetInformation(information, serviceProvider);

            if (!string.IsNullOrEmpty(this.Website))
                information.Add(new KeyValuePair<string, string>("Website", this.Website));
            if (!string.IsNullOrEmpty(this.Email))
                information.Add(new KeyValuePair<string, string>("Email", this.Email));
            if (!string.IsNullOrEmpty(this.Telephone))
                information.Add(new KeyValuePair<string, string>("Telephone", this.Telephone));
        }

        /// <summary>
        /// Gets a name and details for display.
        /// </summary>
        /// <returns>Name for display</returns>
        protected override string GetNameForDisplay()
        {
            // The name comes only from the "n" tag. It stays null if the text has no such tag.
            return this.Name;
        }

        /// <summary>
        /// See base class for info.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the type of business on this item.
        /// </summary>
        public AirfieldBusinessType BusinessType
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Gets the website for the business.
        /// </summary>
        public string Website
        {
            get
            {
                return this.website;
            }
        }

        /// <summary>
        /// Gets the telephone number for the business.
        /// </summary>
        public string Telephone
        {
            get
            {
                return this.telephone;
            }
        }

        /// <summary>
        /// Gets the email address for the business.
        /// </summary>
        public string Email
        {
            get
            {
                return this.email;
            }
        }

        /// <summary>
        /// Each piece is split at its first colon, so a value may itself contain ':'. Pieces
        /// without a colon are skipped and unknown tags are ignored. If a tag appears twice, the
        /// later value wins. For example, "n:Cafe|x:1|t:012" gives the name "Cafe" and the
        /// telephone "012", and the "x" piece is dropped. A '|' inside a value would be taken as a
        /// separator.
        /// </summary>
        private void ParseText(string text)
        {
            string[] properties = text.Split('|');
            foreach (string property in properties)
            {
                int separator = property.IndexOf(':');
                if (separator != -1)
                {
                    string tag = property.Substring(0, separator);
                    string value = property.Substring(separator + 1);
                    switch (tag)
                    {
                        case "n":
                            this.name = value;
                            break;
                        case "w":
                            this.website = value;
                            break;
                        case "t":
                            this.telephone = value;
                            break;
                        case "e":
                            this.email = value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// All four tags are always written, in the order n, w, t, e. A null argument becomes an
        /// empty value ("n:" + null is "n:"). Parsing that text back gives an empty string, not
        /// null.
        /// </summary>
        public static string CreateText(string name, string website, string telephone, string email)
        {
            string[] strings = new string[]{
                "n:" + name,
                "w:" + website,
                "t:" + telephone,
                "e:" + email};
            return string.Join("|", strings);
        }

        /// <summary>
        /// The text is rebuilt from the parsed fields rather than kept as read. Unknown tags are
        /// therefore lost, and missing tags come back as empty values.
        /// </summary>
        public string Text
        {
            get
            {
                return AirfieldBusiness.CreateText(this.name, this.website, this.telephone, this.email);
            }
        }
    }
}
