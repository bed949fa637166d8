using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DPI.Util
{
    /// <summary>
    /// Argument checks that throw the matching Argument*Exception.
    /// </summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void ArgumentNotNullOrEmptyString(string argumentValue, string argumentName)
        {
            StringNotNullOrEmpty(argumentValue, argumentName);
        }

        public static void StringNotNullOrEmpty(string argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (argumentValue.Length == 0)
            {
                throw new ArgumentException("The string must not be empty.", argumentName);
            }
        }

        public static void CollectionNotNullOrEmpty(ICollection argumentValue, string argumentName)
        {
            ArgumentNotNull(argumentValue, argumentName);
            if (argumentValue.Count == 0)
            {
                throw new ArgumentException("The collection must not be empty.", argumentName);
            }
        }

        public static void ExpectedKeysPresentInDictionary<TValue>(IDictionary<string, TValue> dictionary, string argumentName, params string[] keys)
        {
            ArgumentNotNull(dictionary, argumentName);
            // Throws on the first missing key, so only that one is reported.
            foreach (string key in keys.Where(k => !dictionary.ContainsKey(k)))
            {
                throw new ArgumentException("The key " + key + " is missing.", argumentName);
            }
        }
    }

    /// <summary>
    /// Finds a type by its configured name: "Namespace.Type, Assembly" or a full name in any
    /// assembly loaded or beside the program.
    /// </summary>
    public static class TypeLoader
    {
        public static Type LoadType(string typeName)
        {
            Type type;
            Assembly assembly;
            Load(typeName, out type, out assembly);
            return type;
        }

        public static void Load(string typeName, out Type type, out Assembly assembly)
        {
            type = null;
            assembly = null;
            // A null or empty name leaves both outputs null.
            if (string.IsNullOrEmpty(typeName))
            {
                return;
            }
            // Without an assembly part, Type.GetType searches only the calling assembly and
            // mscorlib, hence the fallbacks below.
            type = Type.GetType(typeName, false);
            if (type == null)
            {
                string[] parts = typeName.Split(',');
                string name = parts[0].Trim();
                if (parts.Length > 1)
                {
                    string assemblyName = parts[1].Trim();
                    // An assembly already loaded under that simple name is reused before anything
                    // is loaded from disk.
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    if (assembly == null)
                    {
                        string folder = Path.GetDirectoryName(typeof(TypeLoader).Assembly.Location);
                        string file = Path.Combine(folder, assemblyName + ".dll");
                        // A DLL beside this assembly wins; otherwise Assembly.Load resolves the
                        // name and throws if it cannot be found.
                        assembly = File.Exists(file) ? Assembly.LoadFrom(file) : Assembly.Load(assemblyName);
                    }
                    type = assembly.GetType(name, false);
                }
                else
                {
                    // The first loaded assembly holding the name wins, in the order the domain
                    // lists them.
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
                }
            }
            // When the type is not found, assembly keeps whatever was loaded above and may be
            // non-null.
            if (type != null)
            {
                assembly = type.Assembly;
            }
        }
    }

    /// <summary>
    /// A timeout over the system's high-resolution clock.
    /// </summary>
    public class HiPerfTimer
    {
        private readonly Stopwatch _Watch = new Stopwatch();
        private long _TimeoutMilliseconds;

        /// <summary>
        /// Starts (or restarts) a timeout of the given milliseconds.
        /// </summary>
        public void Start(long timeoutMilliseconds)
        {
            _TimeoutMilliseconds = timeoutMilliseconds;
            // Restart zeroes the elapsed time, so calling Start again always begins a fresh
            // timeout.
            _Watch.Restart();
        }

        public bool IsExpired
        {
            // Before any Start, the timeout is 0 and this is already true; a zero or negative
            // timeout expires at once.
            get { return _Watch.ElapsedMilliseconds >= _TimeoutMilliseconds; }
        }
    }
}
