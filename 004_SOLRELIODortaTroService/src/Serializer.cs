using System;
using System.IO;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// XML serialisation of an object handed to an external program.
    /// </summary>
    public static class Serializer<T>
    {
        /// <summary>
        /// The object as XML text, or null when it cannot be serialised (the failure is logged).
        /// </summary>
        public static string SerializeObject(T value)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, value);
                    return writer.ToString();
                }
            }
            catch (Exception ex)
            {
                DPI.Log.Error("Serializer->SerializeObject: " + typeof(T).Name, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Which verification results are e-mailed (the scheduler stores the same values).
    /// </summary>
    public enum EmailNotificationType
    {
        All = 0,
        FailNotification = 1
    }
}
