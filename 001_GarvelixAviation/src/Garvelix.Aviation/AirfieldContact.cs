/*
 * Converts between one comma-separated contact string and a sequence of contact/description pairs.
 * ParseContactList splits the text at commas outside brackets, then takes a trailing bracketed
 * part of each chunk as its description; FormatContactList writes pairs back in that
 * comma-and-bracket form.
 */
using System.Collections.Generic;
using System.Text;

namespace Garvelix.Aviation
{
    public class AirfieldContact
    {
        private string contact;
        private string description;
		
        internal AirfieldContact(string contact, string description)
        {
            this.contact = contact;
            this.description = description;
        }

        public static IEnumerable<AirfieldContact> ParseContactList(string contactList)
        {
            foreach (string chunk in ParseContactListIntoChunks(contactList))
            {
                // For "ops (a)", bracket lands on the '(' at index 4, the description is the one
                // character before the final ')', "a", and the contact trims to "ops". Only the
                // last bracketed group becomes the description; other chunks are kept whole, and
                // empty chunks, as from "a,,b", are dropped.
                if (chunk.Length >= 4 && chunk.IndexOf(" (") != -1 && chunk[chunk.Length - 1] == ')')
                {
                    int bracket = chunk.LastIndexOf(" (") + 1;
                    string desc = chunk.Substring(bracket + 1, chunk.Length - bracket - 2);
                    yield return new AirfieldContact(chunk.Substring(0, bracket).Trim(), desc.Trim());
                }
                else if (chunk.Length > 0)
                {
                    yield return new AirfieldContact(chunk, string.Empty);
                }
            }
        }

        /// <summary>
        /// For "a, b" this yields "a" at the first comma and then, once no comma remains, the
        /// trimmed rest "b". A bracketed comma leaves lastPosition alone, so "x (a, b)" stays one
        /// chunk.
        /// </summary>
        private static IEnumerable<string> ParseContactListIntoChunks(string contactList)
        {
            int lastPosition = 0;
            int commaPosition = contactList.IndexOf(',', lastPosition);
            while (commaPosition != -1)
            {
                if (!IsCharacterWithinBrackets(contactList, commaPosition))
                {
                    string part = contactList.Substring(lastPosition, commaPosition - lastPosition);
                    part = part.Trim();
                    yield return part;
                    lastPosition = commaPosition + 1;
                }
				
                commaPosition = contactList.IndexOf(',', commaPosition + 1);
                if (commaPosition == -1)
                {
                    string rest = contactList.Substring(lastPosition, contactList.Length - lastPosition);
                    rest = rest.Trim();
                    yield return rest;
                }

            }

            // Reached with output only when the list has no comma at all; an empty list yields
            // nothing.
            if (lastPosition == 0 && contactList.IndexOf(',') == -1 && contactList.Length > 0)
            {
                yield return contactList;
            }
        }

        private static bool IsCharacterWithinBrackets(string contactList, int commaPosition)
        {
            int openBracket = contactList.LastIndexOf('(', commaPosition);
            // A comma counts as bracketed when the nearest '(' before it comes after the nearest
            // ')' before it.
            if (openBracket != -1 && contactList.LastIndexOf(')', commaPosition) < openBracket)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// "+44 (0)12  34" becomes "+44 12  34" and then "+44 12 34"; "(0)" is only removed when
        /// the number starts with '+'.
        /// </summary>
        public static string SanitizeTelephoneNumber(string tel)
        {
            // Handle parsing of international phone numbers.
            if (tel.StartsWith("+"))
            {
                tel = tel.Replace("(0)", string.Empty);
            }

            while (tel.IndexOf("  ") != -1)
            {
                tel = tel.Replace("  ", " ");
            }

            return tel;
        }

        public string Contact
        { 
            get { return this.contact; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public static string FormatContactList(IEnumerable<AirfieldContact> contacts)
        {
            StringBuilder sb = new StringBuilder();
            // No contacts gives an empty string; an empty description adds no brackets.
            foreach (AirfieldContact contact in contacts)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(contact.Contact);

                if (contact.Description != null && contact.Description.Length > 0)
                {
                    sb.Append(" (" + contact.description + ")");
                }
            }
            return sb.ToString();
        }
    }
}
