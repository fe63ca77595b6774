/*
 * Converts a radio aid identifier into spaced Morse code. It first strips every parenthesised part
 * from the identifier, then looks each remaining letter up, case-insensitively, in a table that
 * the static constructor builds once. Characters with no entry, other than '-' and '.', are copied
 * through unchanged. Output symbols are separated by single spaces.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Handles to and from Morse code (international standard) conversion.
    /// </summary>
    public static class MorseCode
    {
        /// <summary>
        /// Keys are the upper-case letters A to Z only; digits have no entry.
        /// </summary>
        private static Dictionary<char, string> morseCode;

        static MorseCode()
        {
            morseCode = new Dictionary<char, string>();
            morseCode['A'] = "·-";
            morseCode['B'] = "-···";
            morseCode['C'] = "-·-·";
            morseCode['D'] = "-··";
            morseCode['E'] = "·";
            morseCode['F'] = "··-·";
            morseCode['G'] = "--·";
            morseCode['H'] = "····";
            morseCode['I'] = "··";
            morseCode['J'] = "·---";
            morseCode['K'] = "-·-";
            morseCode['L'] = "·-··";
            morseCode['M'] = "--";
            morseCode['N'] = "-·";
            morseCode['O'] = "---";
            morseCode['P'] = "·--·";
            morseCode['Q'] = "--·-";
            morseCode['R'] = "·-·";
            morseCode['S'] = "···";
            morseCode['T'] = "-";
            morseCode['U'] = "··-";
            morseCode['V'] = "···-";
            morseCode['W'] = "·--";
            morseCode['X'] = "-··-";
            morseCode['Y'] = "-·--";
            morseCode['Z'] = "--··";
        }

        /// <summary>
        /// Gets the Morse code for the given radio aid.
        /// </summary>
        /// <param name="identifier">The identifier of the radio aid.</param>
        public static string GetMorseForRadioAidIdentifier(string identifier)
        {
            // Each pass removes one "(...)" group; an unmatched '(' cuts off the rest, so "ABC(X"
            // becomes "ABC".
            while (true)
            {
                int i = identifier.IndexOf('(');
                if (i == -1)
                    break;
                int j = identifier.IndexOf(')', i);
                if (j == -1)
                {
                    identifier = identifier.Substring(0, i);
                    continue;
                }

                // Keeps the text on both sides of the group, so "AB(C)D" becomes "ABD".
                identifier = identifier.Substring(0, i) + identifier.Substring(j + 1, identifier.Length - j - 1);
            }

            string morse = string.Empty;
            foreach (char c in identifier)
            {
                string result;
                if (morseCode.TryGetValue(Char.ToUpper(c), out result))
                {
                    // A separator goes in only between symbols, never at the start and not after a
                    // trailing space.
                    if (morse.Length > 0 && !morse.EndsWith(" "))
                    {
                        morse += " ";
                    }
                    morse += result;
                }
                else if (c != '-' && c != '.')
                {
                    // Unmapped characters such as digits are kept as they are, so "D1" gives "-··
                    // 1".
                    if (morse.Length > 0 && !morse.EndsWith(" "))
                    {
                        morse += " ";
                    }
                    morse += c;
                }
            }

            // An empty identifier, or one that is entirely parenthesised, yields an empty string.
            return morse;
        }
    }
}
