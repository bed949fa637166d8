using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Named string settings (a connection string as "NAME=value;NAME=value").
    /// </summary>
    [Serializable]
    public class NamedProperties : Dictionary<string, string>, IDisposable
    {
        public NamedProperties()
        {
        }

        public NamedProperties(IDictionary<string, string> properties) : base(properties)
        {
        }

        protected NamedProperties(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public string GetValueAsString(string name)
        {
            return GetFailSafeString(name);
        }

        /// <summary>
        /// The value of name, or an empty string where it is missing.
        /// </summary>
        public string GetFailSafeString(string name)
        {
            string value;
            return name != null && TryGetValue(name, out value) && value != null ? value : string.Empty;
        }

        /// <summary>
        /// The value of name as an integer; 0 where it is missing or not a number.
        /// </summary>
        public int GetAsInteger(string name)
        {
            int value;
            return int.TryParse(GetFailSafeString(name).Trim(), out value) ? value : 0;
        }

        /// <summary>
        /// Parses "NAME=value;NAME=value"; a later repeat of a name wins.
        /// </summary>
        public static NamedProperties Split(string text)
        {
            NamedProperties properties = new NamedProperties();
            if (string.IsNullOrEmpty(text))
            {
                return properties;
            }
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                if (index > 0)
                {
                    properties[pair.Substring(0, index).Trim()] = pair.Substring(index + 1);
                }
            }
            return properties;
        }

        /// <summary>
        /// Parses a list of numbers such as "1,2,5-7" into 1, 2, 5, 6, 7.
        /// </summary>
        public static List<int> ToList(string text)
        {
            List<int> list = new List<int>();
            if (string.IsNullOrEmpty(text))
            {
                return list;
            }
            foreach (string part in text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dash = part.IndexOf('-', 1);
                if (dash > 0)
                {
                    int first = Convert.ToInt32(part.Substring(0, dash));
                    int last = Convert.ToInt32(part.Substring(dash + 1));
                    for (int i = first; i <= last; i++)
                    {
                        list.Add(i);
                    }
                }
                else
                {
                    list.Add(Convert.ToInt32(part));
                }
            }
            return list;
        }

        public override string ToString()
        {
            return string.Join(";", this.Select(pair => pair.Key + "=" + pair.Value));
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
