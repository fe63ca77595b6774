using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Utility methods that do work with CSV.
    /// </summary>
    public static class Csv
    {
        /// <summary>
        /// Writes an array of columns to a TextWriter as CSV.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="columns"></param>
        /// <param name="delimiter">Value delimter character.</param>
        public static void WriteCsvColumns(TextWriter writer, string[] columns, char delimiter)
        {
            // A null column writes nothing, so null and empty both come out as an empty field. The
            // delimiter goes only between fields, never after the last one.
            for (int fieldCounter = 0; fieldCounter < columns.Length; fieldCounter++)
            {
                if (columns[fieldCounter] != null)
                {
                    WriteCsvValue(writer, columns[fieldCounter], delimiter);
                }

                if (fieldCounter < (columns.Length - 1))
                {
                    writer.Write(delimiter);
                }
            }

            // Needs to be windows line endings, not just line endings.
            writer.Write("\r\n");
        }

        private static void WriteCsvValue(TextWriter writer, string value, char delimiter)
        {
            // Quoting is needed only when the value holds the delimiter, a quote or a line break;
            // embedded quotes are doubled, so say "hi" becomes "say ""hi""".
            if (value.IndexOfAny(new char[] { delimiter, '"', '\r', '\n' }) != -1)
            {
                writer.Write("\"");
                if (value.IndexOf('"') != -1)
                {
                    writer.Write(value.Replace("\"", "\"\""));
                }
                else
                {
                    writer.Write(value);
                }
                writer.Write("\"");
            }
            else
            {
                writer.Write(value);
            }
        }

        /// <summary>
        /// Does the work of converting an enumeration of arrays of strings into CSV.
        /// Each string in the array will become one column.
        /// </summary>
        /// <param name="lines">All of the lines as arrays of strings.</param>
        /// <returns>The CSV file.</returns>
        public static string CreateCsv(IEnumerable<string[]> lines)
        {
            // Always comma-delimited. Every row, including the last, ends with CRLF.
            StringBuilder text = new StringBuilder();
            foreach (string[] columns in lines)
            {
                for (int fieldCounter = 0; fieldCounter < columns.Length; fieldCounter++)
                {
                    if (columns[fieldCounter] != null)
                    {
                        AppendCsvValue(text, columns[fieldCounter]);
                    }

                    if (fieldCounter < (columns.Length - 1))
                    {
                        text.Append(',');
                    }
                }
                // Needs to be windows line endings, not just line endings.
                text.Append("\r\n");
            }
            return text.ToString();
        }

        private static void AppendCsvValue(StringBuilder text, string value)
        {
            if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) != -1)
            {
                text.Append("\"");
                if (value.IndexOf('"') != -1)
                {
                    text.Append(value.Replace("\"", "\"\""));
                }
                else
                {
                    text.Append(value);
                }
                text.Append("\"");
            }
            else
            {
                text.Append(value);
            }
        }

        /// <summary>
        /// Does the work of converting CSV into an enumeration of arrays of strings.
        /// </summary>
        /// <param name="csv">The CSV to process.</param>
        /// <returns>All of the lines as arrays of strings.</returns>
        public static IEnumerable<string[]> ParseCsv(string csv)
        {
            return ParseCsv(csv, ',');
        }

        /// <summary>
        /// Does the work of converting CSV into an enumeration of arrays of strings.
        /// </summary>
        /// <param name="csv">The CSV to process.</param>
        /// <param name="delimiter">Value delimter character.</param>
        /// <returns>All of the lines as arrays of strings.</returns>
        public static IEnumerable<string[]> ParseCsv(string csv, char delimiter)
        {
            // Collects every row in memory before returning, unlike ParseCsvStream.
            List<string[]> lines = new List<string[]>();
            ParseCsvEx(csv, AddToLines, delimiter, true, new object[] { lines });
            return lines;
        }

        /// <summary>
        /// The parser reuses one list and clears it after each callback, so the row must be copied
        /// here.
        /// </summary>
        private static void AddToLines(List<string> data, object[] state)
        {
            ((List<string[]>)state[0]).Add(data.ToArray());
        }

        /// <summary>
        /// Does the work of iterating CSV and processing each line with a delegate.
        /// This method does not use yield so no lines are returned.
        /// </summary>
        /// <param name="csv">The CSV to process.</param>
        /// <param name="processData">The delegate used to process each line.</param>
        /// <param name="state">Object that is accessable from the processData delegate between iterations.</param>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, object[] state)
        {
            ParseCsvEx(csv, processData, ',', true, state);
        }

        /// <summary>
        /// Does the work of iterating CSV and processing each line with a delegate.
        /// This method does not use yield so no lines are returned.
        /// </summary>
        /// <param name="csv">The CSV to process.</param>
        /// <param name="processData">The delegate used to process each line.</param>
        /// <param name="delimiter">Value delimter character.</param>
        /// <param name="acceptQuotes">True to accept quotes as text qualifier, False to not accept quotes as text qualifier.</param>
        /// <param name="state">Object that is accessable from the processData delegate between iterations.</param>
        public static void ParseCsvEx(string csv, ProcessDataDelegate processData, char delimiter, bool acceptQuotes, object[] state)
        {
            List<string> columns = new List<string>();
            bool lastDelimiter = false;
            int startPos = 0;
            while (startPos < csv.Length)
            {
                // With acceptQuotes false, a leading quote is kept as ordinary text in an unquoted
                // value.
                if (csv[startPos] == '"' && acceptQuotes)
                {
                    // Find the closing quote position. 
                    int closingQuotePos = FindClosingQuotePosition(csv, '"', startPos + 1);

                    // If no closing quote exists, parsing returns at once: the pending row and
                    // every row after it are dropped without reaching processData.
                    if (closingQuotePos != -1)
                    {
                        // Extract the value, removing escaped quotes.
                        string value = csv.Substring(startPos + 1, closingQuotePos - startPos - 1).Replace("\"\"", "\"");
                        columns.Add(value);

                        // Ignore all characters beyond the closing quote.
                        startPos = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, closingQuotePos + 1);

                        // IndexOf returned -1.
                        if (startPos == -1)
                        {
                            // Pushes startPos past the end so the loop exits; the row is flushed
                            // by the checks after the loop.
                            startPos = int.MaxValue;
                        }

                        // There is another value after this one.
                        if ((startPos < csv.Length) && (csv[startPos] == delimiter))
                        {
                            startPos++;
                            lastDelimiter = true;
                        }
                        else
                        {
                            lastDelimiter = false;
                        }
                    }
                    else
                    {
                        // The closing quote does not exist. Damaged file, or something else? 
                        // Lets ignore this line altogether.
                        return;
                    }
                }
                else if (csv[startPos] == '\r' || csv[startPos] == '\n')
                {
                    // This is end of the row, a new line. 
                    if (csv[startPos] == '\r' && csv.Length > startPos + 1 && csv[startPos + 1] == '\n')
                    {
                        startPos += 2;
                    }
                    else
                    {
                        startPos++;
                    }

                    // "a,\n" gives two columns, a and an empty one.
                    if (lastDelimiter)
                    {
                        // The line ends with a delimiter, so there is one more column available that is empty.
                        columns.Add(string.Empty);
                    }

                    // A blank line reaches here with no columns and is still passed on as an empty
                    // row. The list is cleared right after, so callbacks must copy what they keep.
                    processData.Invoke(columns, state);
                    columns.Clear();
                    lastDelimiter = false;
                }
                else if (csv[startPos] == '\0')
                {
                    // Found null characters, end of input text for whatever reason.
                    break;
                }
                else
                {
                    // This value is not qualified in any way, just read until the first delimiter/end-of-line.
                    int endPos = csv.IndexOfAny(new char[] { '\r', '\n', delimiter }, startPos);
                    // Set before endPos is replaced by csv.Length, while -1 still means no
                    // terminator was found.
                    lastDelimiter = endPos != -1 && csv[endPos] == delimiter;

                    if (endPos == -1)
                    {
                        // Last value in file. 
                        endPos = csv.Length;
                    }

                    string value = csv.Substring(startPos, endPos - startPos);
                    columns.Add(value);

                    if (endPos == csv.Length)
                    {
                        // That was the last available value.
                        break;
                    }
                    else if (csv[endPos] == '\r' && csv.Length > endPos + 1 && csv[endPos + 1] == '\n')
                    {
                        // Skip CRLF new line.
                        startPos = endPos + 1;
                    }
                    else if (csv[endPos] == delimiter) // Skip delimiter character.
                    {
                        // There is more.
                        startPos = endPos + 1;
                    }
                    else // It  is either end of file, or saome other character that wont make sense if evaluated.
                    {
                        // Leaves startPos on the line break so the next pass ends the row.
                        startPos = endPos;
                    }
                }
            }

            // Input ending in a line break has already flushed its last row, so nothing is
            // delivered twice.
            if (lastDelimiter && columns.Count > 0)
            {
                // The line ends with a delimiter, so there is one more column available that is empty.
                // This is also the last line in the file, and it has not yet been added to the collection.
                columns.Add(string.Empty);
            }

            if (columns.Count > 0)
            {
                // Add the last line in the file manually.
                processData.Invoke(columns, state);
            }
        }

        /// <summary>
        /// Delegate to process each individual line of the CSV.
        /// </summary>
        /// <param name="data">All values of this line.</param>
        /// <param name="state">Custom data value to keep.</param>
        public delegate void ProcessDataDelegate(List<string> data, object[] state);

        /// <summary>
        /// Does the work of converting CSV into an enumeration of arrays of strings.
        /// Built for streaming by processing one line at a time.
        /// </summary>
        /// <param name="reader">The TextReader to read the CSV from.</param>
        /// <returns>All of the lines as arrays of strings.</returns>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader)
        {
            // Reads lazily: nothing is read from the reader until the result is enumerated, and
            // lines are read as rows are pulled.
            return ParseCsvStream(reader, ',');
        }

        /// <summary>
        /// Does the work of converting CSV into an enumeration of arrays of strings.
        /// Built for streaming by processing one line at a time.
        /// </summary>
        /// <param name="reader">The TextReader to read the CSV from.</param>
        /// <param name="delimiter">Value delimter character.</param>
        /// <returns>All of the lines as arrays of strings.</returns>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter)
        {
            return ParseCsvStream(reader, delimiter, '"');
        }

        /// <summary>
        /// Does the work of converting CSV into an enumeration of arrays of strings.
        /// Built for streaming by processing one line at a time.
        /// </summary>
        /// <param name="reader">The TextReader to read the CSV from.</param>
        /// <param name="delimiter">Value delimter character.</param>
        /// <param name="quoteCharacter">Value quote character, usually used for multi-line values.</param>
        /// <returns>All of the lines as arrays of strings.</returns>
        public static IEnumerable<string[]> ParseCsvStream(TextReader reader, char delimiter, char quoteCharacter)
        {
            List<string> columns = new List<string>();
            while (reader.Peek() != -1)
            {
                // ReadLine splits on CR, LF or CRLF, so line breaks are not visible inside a line.
                string line = reader.ReadLine();
                bool lastDelimiter = false;

                int index = 0;
                while (index < line.Length)
                {
                    // Passing char.MaxValue as quoteCharacter turns quoting off.
                    if ((quoteCharacter != char.MaxValue) && (line[index] == quoteCharacter))
                    {
                        // Find the closing quote position. 
                        int closingQuotePos = FindClosingQuotePosition(line, quoteCharacter, index + 1);

                        if (closingQuotePos != -1)
                        {
                            // Extract the value, removing escaped quotes.
                            string value = line.Substring(index + 1, closingQuotePos - index - 1).Replace(new string(quoteCharacter, 2), quoteCharacter.ToString());
                            columns.Add(value);

                            // Find the next delimiter.
                            int nextDelimiterPost = line.IndexOf(delimiter, closingQuotePos + 1);

                            lastDelimiter = (nextDelimiterPost != -1);
                            index = (lastDelimiter ? nextDelimiterPost + 1 : line.Length);
                        }
                        else
                        {
                            // This value has text on more than one line. Read more lines until the closing quote is found.
                            StringBuilder builder = new StringBuilder();
                            // AppendLine uses Environment.NewLine, so line breaks inside a quoted
                            // value come back as the platform newline, not as they were in the
                            // input.
                            builder.AppendLine(line.Substring(index + 1));

                            while (reader.Peek() != -1)
                            {
                                line = reader.ReadLine();
                                closingQuotePos = FindClosingQuotePosition(line, quoteCharacter, 0);

                                if (closingQuotePos != -1)
                                {
                                    builder.Append(line.Substring(0, closingQuotePos));

                                    // Find the next delimiter
                                    int nextDelimiterPost = line.IndexOf(delimiter, closingQuotePos);

                                    lastDelimiter = (nextDelimiterPost != -1);
                                    index = (lastDelimiter ? nextDelimiterPost + 1 : line.Length);
                                    break;
                                }
                                else
                                {
                                    builder.AppendLine(line);
                                }
                            }

                            // An unterminated quote swallows the rest of the input into this one
                            // value, which is still added.
                            if (closingQuotePos == -1)
                            {
                                // The closing quote was never found, the value runs to the end of the input.
                                index = line.Length;
                            }

                            // Doubled quotes are collapsed across the whole joined value.
                            columns.Add(builder.ToString().Replace(new string(quoteCharacter, 2), quoteCharacter.ToString()));
                        }
                    }
                    else if (line[index] == '\0')
                    {
                        // Found NULL characters, end of input text for whatever reason.
                        break;
                    }
                    else
                    {
                        // This value is not qualified in any way, just read until the first delimiter/end-of-line
                        int delimiterPos = line.IndexOf(delimiter, index);
                        lastDelimiter = (delimiterPos != -1);
                        columns.Add((lastDelimiter) ? line.Substring(index, delimiterPos - index) : line.Substring(index));

                        index = (lastDelimiter ? delimiterPos + 1 : line.Length);
                    }
                }

                if (lastDelimiter && columns.Count > 0)
                {
                    // The line ends with a delimiter, so there is one more column available that is empty.
                    columns.Add(string.Empty);
                }

                // Unlike ParseCsvEx, blank lines yield no row here.
                if (columns.Count > 0)
                {
                    // ToArray gives the caller its own copy before the shared list is cleared.
                    yield return columns.ToArray();
                    columns.Clear();
                }
            }

            if (columns.Count > 0)
            {
                yield return columns.ToArray();
            }
        }

        /// <summary>
        /// Returns the index of the first quote at or after start that is not doubled, or -1. For
        /// a""b" and start 0, the pair at 1 and 2 is skipped and 4 is returned.
        /// </summary>
        private static int FindClosingQuotePosition(string input, char quoteCharacter, int start)
        {
            int result = start;
            while (result < input.Length)
            {
                result = input.IndexOf(quoteCharacter, result);
                if (result == -1)
                {
                    // No closing quote found.
                    return -1;
                }
                else
                {
                    if ((input.Length > result + 1) && (input[result + 1] == quoteCharacter))
                    {
                        result += 2;
                    }
                    else
                    {
                        return result;
                    }
                }
            }

            // Reached when a doubled quote ends the input, as in ab"".
            return -1;
        }
    }
}
