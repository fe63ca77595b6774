using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a recently deleted file entry.
    /// </summary>
    public struct DeletedFileEntry
    {
        /// <summary>
        /// The filename. The path will <em>never</em> be in here.
        /// </summary>
        public string Filename;

        /// <summary>
        /// A timestamp of when this file was deleted.
        /// </summary>
        public DateTime Deleted;

        /// <summary>
        /// Creates a new DeletedFileEntry.
        /// </summary>
        public DeletedFileEntry(string filename, DateTime deleted)
        {
            Filename = filename;
            Deleted = deleted;
        }
    }

    /// <summary>
    /// Provides static methods that enable the querying of and inserting data to read and write to a list of recently deleted files.
    /// </summary>
    public static class DeletedFileManager
    {
        /// <summary>
        /// One lock is shared by every directory. Monitor locks are re-entrant, so
        /// SetDeletedInformation can call GetDeletedFiles and SetDeletedFiles while already holding
        /// it without deadlocking.
        /// </summary>
        private static object sync;

        static DeletedFileManager()
        {
            sync = new object();
        }

        #region Public methods
        /// <summary>
        /// Gets an enumerable list of recently deleted files. This method may return an empty list but never null.
        /// </summary>
        /// <param name="directory">The directory to inspect the .deletedfiles index file in.</param>
        /// <param name="searchPattern">The expected file extension, for example "afnx" (do not include the dot at the beginning).
        /// This method filters the results using this extension.</param>
        public static IEnumerable<DeletedFileEntry> GetDeletedFiles(string directory, string searchPattern)
        {
            // This is an iterator, so nothing here runs until the result is enumerated. The
            // directory check happens at that point, not when the method is called.
            if (!Directory.Exists(directory))
                yield break;

            // Only dots are escaped, and the pattern is anchored to the end of the name. For
            // example, "afnx" becomes "^.*\.afnx$", which matches "Route.AFNX" because of
            // IgnoreCase.
            string regex = "^.*\\." + searchPattern.Replace(".", "\\.") + "$";
            foreach (DeletedFileEntry entry in GetDeletedFiles(directory))
            {
                if (Regex.IsMatch(entry.Filename, regex, RegexOptions.IgnoreCase))
                    yield return entry;
            }
        }

        /// <summary>
        /// Gets an enumerable list of recently deleted files. This method may return an empty list but never null.
        /// </summary>
        /// <param name="directory">The directory to inspect the .deletedfiles index file in.</param>
        public static IEnumerable<DeletedFileEntry> GetDeletedFiles(string directory)
        {
            lock (sync)
            {
                if (!Directory.Exists(directory))
                    return new DeletedFileEntry[] { };

                string deletedFilesFilename = Path.Combine(directory, ".deletedfiles");

                // If the existence check throws, the caller gets an empty list, the same as when
                // there is no index.
                try
                {
                    if (!FileSystem.FileExists(deletedFilesFilename))
                        return new DeletedFileEntry[] { };
                }
                catch
                {
                    return new DeletedFileEntry[] { };
                }

                List<DeletedFileEntry> list = new List<DeletedFileEntry>();
                using (StreamReader sr = new StreamReader(deletedFilesFilename, Encoding.UTF8))
                {
                    while (sr.Peek() != -1)
                    {
                        string line = sr.ReadLine();

                        // The name ends at the first colon. GetValidFilename strips ':' from
                        // names, so a name made by it cannot contain one.
                        int colonIndex = line.IndexOf(':');
                        string name = line.Substring(0, colonIndex);
                        long totalFileTime;
                        // Lines whose timestamp does not parse are skipped silently instead of
                        // failing the whole read.
                        if (long.TryParse(line.Substring(colonIndex + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out totalFileTime))
                        {
                            // The value is a UTC file time, the counterpart of ToFileTimeUtc in
                            // SetDeletedFiles. The resulting DateTime has Kind Utc.
                            DateTime timestamp = DateTime.FromFileTimeUtc(totalFileTime);
                            list.Add(new DeletedFileEntry(name, timestamp));
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Sets the list of recently deleted files. This will replace the existing index.
        /// </summary>
        /// <param name="directory">The directory in which the .deletedfiles is stored.</param>
        public static void SetDeletedFiles(string directory, IEnumerable<DeletedFileEntry> entries)
        {
            lock (sync)
            {
                // The new index goes to a separate ".new" file first, so a failure while writing
                // leaves the existing index untouched.
                string deletedFilesFilename = Path.Combine(directory, ".deletedfiles.new");
                try
                {
                    using (StreamWriter sw = new StreamWriter(deletedFilesFilename, false, Encoding.UTF8))
                    {
                        foreach (DeletedFileEntry entry in entries)
                        {
                            // ToFileTimeUtc converts Local values to UTC and treats any other Kind
                            // as UTC already. Dates before 1601 throw, and the catch below turns
                            // that into a silent no-op.
                            sw.WriteLine(entry.Filename + ":" + entry.Deleted.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                catch
                {
                    // On any write failure the partial temporary file is removed and the old index
                    // stays as it was. No error reaches the caller.
                    FileSystem.TryDeleteFile(deletedFilesFilename);
                    return;
                }

                // we don't need to worry about the chance of a filename clash and its
                // potential to delete the real data file because the temporary index file here is .new
                // and is never left behind without being renamed or deleted
                try
                {
                    // set hidden attribute
                    File.SetAttributes(deletedFilesFilename, File.GetAttributes(deletedFilesFilename) | FileAttributes.Hidden);
                }
                catch
                {
                    return;
                }

                string newName = Path.Combine(directory, ".deletedfiles");

                try
                {
                    // File.Delete does not throw for a missing file, so the first write works.
                    // File.Move fails if the target exists, which is why the delete comes first.
                    // Between the two calls no index exists.
                    File.Delete(newName);
                    File.Move(deletedFilesFilename, newName);
                }
                catch
                {
                    // the rename could potentially not succeed if the file was recreated in meantime perhaps?
                    // there's nothing we can really do about it, just ignore
                    return;
                }
            }
        }

        /// <summary>
        /// Sets up deletion information for the given file.
        /// </summary>
        /// <param name="file">The full path to the file and its extension.</param>
        /// <param name="deletedTimestamp">The time the file was deleted. Specify an UTC timestamp.</param>
        public static void SetDeletedInformation(string file, DateTime deletedTimestamp)
        {
            string directory = Path.GetDirectoryName(file);
            string filename = Path.GetFileName(file);
            lock (sync)
            {
                // The list is materialised before the file is rewritten. GetDeletedFiles takes the
                // same lock again on this thread, which is allowed because the lock is re-entrant.
                List<DeletedFileEntry> currentFiles = new List<DeletedFileEntry>(GetDeletedFiles(directory));
                bool found = false;
                for (int i = currentFiles.Count - 1; i >= 0; i--)
                {
                    // Names match case-insensitively. Every matching entry is replaced, so
                    // existing duplicates stay duplicated but share the new timestamp.
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(currentFiles[i].Filename, filename) == 0)
                    {
                        currentFiles[i] = new DeletedFileEntry(filename, deletedTimestamp);
                        found = true;
                    }
                }

                if (!found)
                {
                    currentFiles.Add(new DeletedFileEntry(filename, deletedTimestamp));
                }

                // The index is always rewritten, and it is created if it did not exist. If the
                // directory is missing, the write fails inside SetDeletedFiles and is ignored.
                SetDeletedFiles(directory, currentFiles);
            }
        }

        /// <summary>
        /// Removes deletion information for the given file.
        /// </summary>
        /// <param name="file">The full path to the file and its extension.</param>
        public static void RemoveDeletedInformation(string file)
        {
            string directory = Path.GetDirectoryName(file);
            string filename = Path.GetFileName(file);
            lock (sync)
            {
                List<DeletedFileEntry> currentFiles = new List<DeletedFileEntry>(GetDeletedFiles(directory));
                bool found = false;
                // The loop runs backwards so RemoveAt does not skip the element after a removed
                // one. All case-insensitive matches are removed.
                for (int i = currentFiles.Count - 1; i >= 0; i--)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(currentFiles[i].Filename, filename) == 0)
                    {
                        currentFiles.RemoveAt(i);
                        found = true;
                    }
                }

                // The file is rewritten only when something was removed, so no index is created
                // for a file that was never recorded.
                if (found)
                {
                    SetDeletedFiles(directory, currentFiles);
                }
            }
        }
        #endregion
    }
}
