using System;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Provides static methods for filesystem interaction.
    /// </summary>
    public static class FileSystem
    {
        #region Static Methods
        /// <summary>
        /// Returns a copy of a proposed filename with invalid file name characters removed.
        /// </summary>
        /// <param name="proposedFilename">Filename in question.</param>
        /// <returns></returns>
        public static string GetValidFilename(string proposedFilename)
        {
            // Offending characters are dropped, not replaced. For example, "A/B:C?.txt" becomes
            // "ABC.txt". The explicit list applies on every platform, and the platform's own
            // invalid set is also applied. The result can be empty.
            StringBuilder filename = new StringBuilder();
            foreach (char c in proposedFilename)
            {
                if (c == '/' || c == '\\')
                    continue;

                if (c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || c == '\t' || c == '\r' || c == '\n' || 
                    Array.IndexOf<char>(Path.GetInvalidFileNameChars(), c) != -1)
                    continue;
                
				filename.Append(c);
            }
            return filename.ToString();
        }

        ///<summary>
        /// Gets the last date of file modification, in UTC.
        ///</summary>
        public static DateTime GetLastModifiedUtc(string file)
        {
            return File.GetLastWriteTimeUtc(file);
        }

        ///<summary>
        /// Sets the last date of file modification, in UTC.
        ///</summary>
        public static void SetLastModifiedUtc(string file, DateTime value)
        {
            File.SetLastWriteTimeUtc(file, value);
        }

        /// <summary>
        /// Writes data to a file.
        /// </summary>
        public static void WriteFileContents(string file, byte[] contents)
        {
            // FileMode.Create inside OpenWriteStream truncates any existing file, so the whole
            // content is replaced.
            using (Stream writeStream = OpenWriteStream(file))
            {
                writeStream.Write(contents, 0, contents.Length);
            }
        }

        /// <summary>
        /// Returns size of a file.
        /// </summary>
        public static long GetFileSize(string file)
        {
            // FileInfo.Length throws if the file does not exist.
            return new FileInfo(file).Length;
        }

        /// <summary>
        /// Opens a file and returns corresponding Stream pointer if file exists. 
        /// Returns null in other cases.
        /// </summary>
        /// <param name="file">File name, with path.</param>
        /// <returns>Stream that points to the file, or null if file does not exist.</returns>
        public static Stream OpenReadStream(string file)
        {
            // Null is returned only when the file is absent at this check. Errors while opening it
            // still throw.
            if (File.Exists(file))
            {
                return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            return null;
        }

        /// <summary>
        /// Opens a stream that writes to the given file.
        /// </summary>
        /// <param name="file">File name, with path.</param>
        /// <returns>Stream that writes to the given file.</returns>
        public static Stream OpenWriteStream(string file)
        {
            // Creates the file or truncates an existing one. The caller owns and must dispose the
            // stream.
            return new FileStream(file, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Returns the files in a directory matching a pattern, or an empty array if the directory cannot be read.
        /// </summary>
        public static string[] GetFiles(string path, string pattern)
        {
            // Any exception, such as access denied or a malformed path, gives the same empty array
            // as a missing directory.
            try
            {
                if (Directory.Exists(path))
                {
                    return Directory.GetFiles(path, pattern);
                }
            }
            catch
            {
            }
            return new string[0];
        }

        /// <summary>
        /// Returns the subdirectories of a directory, or an empty array if the directory cannot be read.
        /// </summary>
        public static string[] GetDirectories(string path)
        {
            // Same rule as GetFiles: read failures and a missing directory both give an empty
            // array.
            try
            {
                if (Directory.Exists(path))
                {
                    return Directory.GetDirectories(path);
                }
            }
            catch
            {
            }
            return new string[0];
        }

        /// <summary>
        /// Moves a file to a new location.
        /// </summary>
        public static void MoveFile(string oldFile, string newFile)
        {
            File.Move(oldFile, newFile);
        }

        /// <summary>
        /// Returns whether the given file exists.
        /// </summary>
        public static bool FileExists(string file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// Deletes a file, returning whether the deletion succeeded.
        /// </summary>
        public static bool TryDeleteFile(string file)
        {
            // File.Delete succeeds when the file does not exist, so this also returns true when
            // there was nothing to delete.
            try
            {
                DeleteFile(file);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a file.
        /// </summary>
        public static void DeleteFile(string file)
        {
            File.Delete(file);
        }

        /// <summary>
        /// Returns whether the given directory exists.
        /// </summary>
        public static bool DirectoryExists(string directory)
        {
            return Directory.Exists(directory);
        }

        /// <summary>
        /// Creates a directory.
        /// </summary>
        public static void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
        }
#endregion
    }
}
