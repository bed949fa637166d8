using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SOLRELIO.Core;

namespace DPI.Localization
{
    /// <summary>
    /// Texts read from a language file, AppData\Languages\&lt;language id&gt;\Application.lang:
    /// UTF-8 (a byte order mark selects UTF-16), one <c>key=value</c> per line. Key and value are
    /// trimmed; the value is the rest of the line after the first '=', where \n, \t and \\ stand
    /// for a new line, a tab and a backslash. Blank lines and lines starting with '#' or ';' are skipped; a
    /// repeated key keeps its last value.
    /// </summary>
    public class ResourceProvider : IResourceProvider
    {
        /// <summary>
        /// Replaced as a whole by Load, never changed in place; ordinal keys make lookups
        /// case-sensitive.
        /// </summary>
        private Dictionary<string, string> _Strings = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly object _Lock = new object();

        public IDPIPackage Package { get; set; }

        public event LanguageChangedDelegate LanguageChanged;

        public bool Load(string path)
        {
            // Returns before touching the held texts, so the current language stays.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Log.Error("ResourceProvider: language file not found " + path);
                return false;
            }

            // Built apart and swapped in only once the whole file was read, so a failed Load keeps
            // the previous language's texts.
            Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string text = line.TrimStart();
                    if (text.Length == 0 || text[0] == '#' || text[0] == ';')
                    {
                        continue;
                    }
                    int separator = text.IndexOf('=');
                    // A line without '=', or starting with '=', has no key and is skipped.
                    if (separator <= 0)
                    {
                        continue;
                    }
                    string key = text.Substring(0, separator).Trim();
                    if (key.Length > 0)
                    {
                        // Indexer, not Add: a repeated key overwrites instead of throwing, so the
                        // last value wins.
                        strings[key] = Unescape(text.Substring(separator + 1).Trim());
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("ResourceProvider: could not read the language file " + path, exception);
                return false;
            }

            lock (_Lock)
            {
                _Strings = strings;
            }

            // Copied to a local so an unsubscribe on another thread between the check and the call
            // cannot leave it null.
            LanguageChangedDelegate handler = LanguageChanged;
            if (handler != null)
            {
                // The language id is the folder name: ...\Languages\1033\Application.lang gives
                // "1033". Backslashes are mapped first so Windows-style paths also split where the
                // separator differs.
                handler(Path.GetFileName(Path.GetDirectoryName(path.Replace('\\', Path.DirectorySeparatorChar))));
            }
            return true;
        }

        public string GetString(string key)
        {
            if (key == null)
            {
                return string.Empty;
            }
            string value;
            lock (_Lock)
            {
                return _Strings.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value;
            }
            StringBuilder builder = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // A trailing backslash, or one before any other character, is kept as written:
                // "a\qb" stays "a\qb".
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[i + 1];
                    if (next == 'n' || next == 't' || next == '\\')
                    {
                        builder.Append(next == 'n' ? '\n' : next == 't' ? '\t' : '\\');
                        // Skip the escaped character already appended.
                        i++;
                        continue;
                    }
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
