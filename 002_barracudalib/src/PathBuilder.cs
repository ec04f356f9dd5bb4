using System;
using System.Text;
using System.IO;

namespace barracudalib
{
    /// <summary>
    /// Builds platform independend paths. Can be prefixed.
    /// </summary>
    class PathBuilder
    {
        private StringBuilder pathSb;
        private char separator;

        /// <summary>
        /// Initializes a new PathBuilder
        /// </summary>
        public PathBuilder()
        {
            // Always true when reached, since field initializers have not assigned pathSb.
            if (this.pathSb == null)
            {
                this.pathSb = new StringBuilder(100); // inital size guess
            }
            // Defaults to the separator of the host platform; other constructors may override it.
            this.separator = Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Initializes a new PathBuilder with given path.
        /// </summary>
        /// <param name="path">The initial path</param>
        public PathBuilder(String path)
            : this()
        {
            // Replaces the buffer created by this(); the extra 100 chars of capacity leave room
            // for appended segments.
            this.pathSb = new StringBuilder(path, path.Length + 100);
            // The trailing-separator check uses the host separator set by this().
            if (!path.EndsWith(separator.ToString()))
            {
                this.pathSb.Append(separator);
            }
        }

        /// <summary>
        /// Initializes a new PathBuilder with given path and separator char.
        /// </summary>
        /// <param name="path">The initiale path</param>
        /// <param name="separator">The separator</param>
        public PathBuilder(String path, char separator)
            : this(path, String.Empty, separator)
        {
            // The prefix constructor, with no prefix, sets this separator and ends the path with it.
        }

        /// <summary>
        /// Initializes a new PathBuilder with given path, prefix and separator.
        /// The prefix is prepended to the path.
        /// </summary>
        /// <param name="path">The initial path.</param>
        /// <param name="prefix">The prefix, which is prepended to the path.</param>
        /// <param name="separator">The separator.</param>
        public PathBuilder(String path, String prefix, char separator)
            : this()
        {
            // The prefix goes before the path, and only the path's ending is checked for a
            // separator. An empty path would give prefix plus separator.
            this.pathSb = new StringBuilder(prefix + path, path.Length + prefix.Length + 100);
            // Assigned before the check below so the trailing separator matches the chosen one.
            this.separator = separator;
            if (!path.EndsWith(separator.ToString()))
            {
                this.pathSb.Append(separator);
            }
        }


        /// <summary>
        /// Appends the path. It is ensured, that the path ends with a separator.
        /// </summary>
        /// <param name="path">Path appended to the built Path.</param>
        public void appendPath(String path)
        {
            this.pathSb.Append(path);
            // Adds a separator unless the segment already ends with one, so the built path always
            // ends with a separator after this call.
            if (!path.EndsWith(separator.ToString()))
            {
                this.pathSb.Append(separator);
            }
        }

        /// <summary>
        /// Appends the filename. No separator is inserted.
        /// </summary>
        /// <param name="fileName">Filename appended to the built Path.</param>
        public void appendFileName(String fileName)
        {
            // Usually called last, because no separator follows the file name.
            this.pathSb.Append(fileName);
        }

        /// <summary>
        /// Returns the Path as String.
        /// </summary>
        /// <returns>The built Path as String.</returns>
        public override String ToString()
        {
            return this.pathSb.ToString();
        }

        /// <summary>
        /// Replaces forbitten chars for FAT32 filesystem in a String.
        /// Replaced with an underscore.
        /// </summary>
        /// <param name="s">String to be checked.</param>
        /// <returns>String, where forbitten symbols are replaced with underscores.</returns>
        internal static String ReplaceForbiddenChars(String s)
        {
            // The backslash is not in this list, so directory separators inside the string remain.
            char[] forbidden = new char[] { '/', ':', '*', '?', '"', '<', '>', '|' };
            // The per-character replacement runs only when at least one forbidden character is
            // present.
            if (s.IndexOfAny(forbidden) >= 0)
            {
                foreach (char c in forbidden)
                {
                    s = s.Replace(c, '_');
                }
            }
            return s;
        }
    }
}
