/*
 * Process-wide key/value store: one static dictionary, made by the static constructor, holds
 * objects by string key. GetSetting gives null for an unknown key, and SetSetting adds a new key
 * or replaces the existing value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.Core
{
    public class GlobalSetting
    {
        #region Private Variables

        static Dictionary<string, object> Settings;

        #endregion

        #region [Constructor - Static]

        static GlobalSetting() 
        {
            Settings = new Dictionary<string, object>();
        }

        #endregion

        #region [Public Methods]

        public static object GetSetting(string key)
        {
            object value = null;
            // A null key makes the dictionary throw ArgumentNullException.
            Settings.TryGetValue(key, out value);
            return value;
        }

        public static void SetSetting(string key, object value)
        {
            if (Settings.Keys.Contains(key) == false)
                Settings.Add(key, value);
            else
                Settings[key] = value;
        }

        #endregion
    }
}
