/*
 * Holds one GlobalSettingsDefinition and persists it as XML. UpdateGlobalSettingsDefinition swaps
 * in a new definition and writes the whole object to GlobalSettingsDef.xml under the common
 * app-data path, and FromXMLFile reads such a file back. Both directions build an XmlSerializer
 * with the extra types listed in the GlobalSettingsTypeSection configuration section, so a file
 * round-trips only when writing and reading see the same configuration.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro.Service
{
    public class GlobalSettings
    {
        /// <summary>
        /// Public field, so XmlSerializer writes and reads it as an element of the serialized
        /// GlobalSettings; it stays null until a definition is assigned or deserialized.
        /// </summary>
        public GlobalSettingsDefinition GlobalSettingsDefinition;

        public GlobalSettingsDefinition GetGlobalSettings()
        {
            if (GlobalSettingsDefinition != null)
            {
                return GlobalSettingsDefinition;
            }
            return null;
        }

        /// <summary>
        /// The file is rewritten on every update, but SaveTasksToFile only logs a write failure, so
        /// the in-memory value can change while the file keeps the old settings.
        /// </summary>
        public void UpdateGlobalSettingsDefinition(GlobalSettingsDefinition globalSettingsDef)
        {
            this.GlobalSettingsDefinition = globalSettingsDef;
            SaveTasksToFile(Global.GetCommonAppDataPath( "GlobalSettingsDef.xml"));
        }

        public string ToXML()
        {
            Type[] types = GetTaskDefinitionTypes();

            // The extra types let the serializer handle objects of the configured types where
            // members are declared with their base types.
            XmlSerializer xmlSer = new XmlSerializer(typeof(GlobalSettings), types);
            TextWriter textWriter = new StringWriter();

            xmlSer.Serialize(textWriter, this);
            textWriter.Close();

            // StringWriter keeps its buffer after Close, so ToString still returns the full XML
            // text.
            return textWriter.ToString();
        }

        private MeterVerificationEmailAccountInfo GetGlobalEmailInfo()
        {
            if (GlobalSettingsDefinition != null && GlobalSettingsDefinition.MeterVerificationEmailAccountInfo != null)
            {
                return GlobalSettingsDefinition.MeterVerificationEmailAccountInfo;
            }
            return null;
        }
        private MeterVerificationCustomerInfo GetGlobalCustomerInfo()
        {
            if (GlobalSettingsDefinition != null && GlobalSettingsDefinition.MeterVerificationCustomerInfo != null)
            {
                return GlobalSettingsDefinition.MeterVerificationCustomerInfo;
            }
            return null;
        }

        /// <summary>
        /// Exceptions from serialization or the write are caught and logged at debug level; the
        /// caller gets no sign of failure.
        /// </summary>
        public void SaveTasksToFile(string fileName)
        {
            try
            {
                System.IO.File.WriteAllText(fileName, this.ToXML());
            }
            catch (System.Exception exception)
            {
                DPI.Log.Debug(string.Format("Error Occurred while saving file {0} exception - {1}", fileName, exception));
            }
        }

        public static GlobalSettings FromXMLFile(string xmlFileName)
        {
            Type[] types = GetTaskDefinitionTypes();
            GlobalSettings GlobalSettings;
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(GlobalSettings), types);
                TextReader textReader = new StringReader(File.ReadAllText(xmlFileName));
                // With DTDs prohibited, a file containing a DTD makes Deserialize throw, which
                // lands in the catch below.
                XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader xmlReader = XmlReader.Create(textReader, readerSettings))
                {
                    GlobalSettings = (GlobalSettings)(xmlSer.Deserialize(xmlReader));
                }
                textReader.Close();
            }
            catch (Exception e)
            {
                DPI.Log.Error(string.Format("Exception at FromXMLFile {0}", e));
                // Any failure, such as a missing file or XML that does not match the type, yields
                // a new GlobalSettings whose definition is null instead of an exception.
                GlobalSettings = new GlobalSettings();
            }
            return GlobalSettings;
        }

        private static Type[] GetTaskDefinitionTypes()
        {
            Section taskTypeSection = Global.Configuration.GetSection("GlobalSettingsTypeSection");
            // One slot per child of the section, filled in child order with the type each
            // TypeDefinition names.
            Type[] types = new Type[taskTypeSection.Children.Count];

            int i = 0;
            foreach (IConfigurationElement configElement in taskTypeSection.Children)
            {
                ElementDefinition elementDef = (ElementDefinition)configElement;
                TypeDefinition typeDef = elementDef as TypeDefinition;
                types[i] = typeDef.ObjectType;
                i++;
            }

            return types;
        }
    }
}
