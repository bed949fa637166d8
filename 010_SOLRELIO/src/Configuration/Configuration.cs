/*
 * Collects named sections from XML configuration files and passes each matching element's inner
 * XML to the section registered under that name. Load resolves the requested name against the
 * given path and the include directories, reads the whole file into a ConfigXmlReader, makes sure
 * a "configSections" section exists, then walks the start elements, skipping names no section is
 * registered for. Two string collections persist across calls: the include directories, newest
 * first, and the names of files already processed, which makes a repeat load return false.
 * GetConfigElementType reads type definitions held in the "typeSection" section.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DPI;
using DPI.Util;

namespace SOLRELIO.Configuration
{
    public class Configuration : ConfigurationElement, IConfiguration, IDisposable
    {
        #region Variables

        /// <summary>
        /// Directories searched for a file given by bare name; each Load puts its file's directory
        /// at the front, so the most recently used directory is tried first.
        /// </summary>
        protected StringCollection _IncludeDirectoryCollection;
        /// <summary>
        /// Names of files already processed, as reported by ConfigXmlReader.Filename; Load returns
        /// false for any name listed here.
        /// </summary>
        protected StringCollection _LoadedConfigFilesCollection;
        #endregion


        #region Constructors.
        /// <summary>
        /// Represents configuration section of the configuration file.
        /// </summary>
        public Configuration()
        {
            _IncludeDirectoryCollection = new StringCollection();
            _LoadedConfigFilesCollection = new StringCollection();
        }
        #endregion

        #region Public Methods

        public bool HasSection(string sectionName)
        {
            return (ContainsElement(sectionName));
        }

        public Section GetSection(string sectionName)
        {
            // Gives null when the name is absent or the element stored under it is not a Section.
            return GetElement(sectionName) as Section;
        }
        public void AddSection(Section section)
        {
            Guard.ArgumentNotNull(section, "section");
            AddElement(section);
       
           
        }

        public void RemoveSection(Section section)
        {
            Guard.ArgumentNotNull(section, "section");
            RemoveElement(section);
        }
        public void RemoveSection(string sectionName)
        {
            Guard.StringNotNullOrEmpty(sectionName, "sectionName");
            RemoveElement(sectionName);
        
        }

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1")]
        public virtual bool Load(string configurationFilePath)
        {
            Log.Debug(" Configuration Load : " + configurationFilePath);
            Guard.StringNotNullOrEmpty(configurationFilePath, "configurationFilePath");
            // Only the directory part of this FileInfo is used, to seed the search list.
            FileInfo fileInfo = new FileInfo(configurationFilePath);
            StringCollection filePathCollection = new StringCollection();

            // Loading "C:\cfg\main.xml" and then "D:\more\extra.xml" leaves the list as D:\more,
            // C:\cfg, so later bare names are tried in D:\more first.
            if (!_IncludeDirectoryCollection.Contains(fileInfo.DirectoryName))
            {
                _IncludeDirectoryCollection.Insert(0, fileInfo.DirectoryName);
            }
            fileInfo = null;
            // A name holding a path separator is first tried exactly as given; every name is also
            // tried under each include directory, joined with a backslash.
            if (configurationFilePath.Contains("\\") || configurationFilePath.Contains("/"))
            {
                filePathCollection.Add(configurationFilePath);
            }
            foreach (string directoryPath in _IncludeDirectoryCollection)
            {
                filePathCollection.Add(directoryPath + "\\" + configurationFilePath);
            }

            ConfigXmlReader configXmlReader = null;
            string configFilePath = String.Empty;

            // The first candidate that exists is used and the rest are ignored.
            foreach (string filePath in filePathCollection)
            {
                if (File.Exists(filePath))
                {
                    configFilePath = filePath;
                    break;
                }
            }

            if (string.IsNullOrEmpty(configFilePath))
            {
                Log.Error("Could not find configuration file " + configurationFilePath);
                return false;
            }
            try
            {
                // The whole file is read into memory; a read error is logged and leaves
                // configXmlReader null, which the check below turns into a false result.
                using (StreamReader reader = new StreamReader(configFilePath))
                {
                    configXmlReader = new ConfigXmlReader(reader.ReadToEnd(), configFilePath);
                    reader.Close();
                    Log.Debug(" Configuration Load : Loaded the file : " + configFilePath);
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                Log.Error("Could not find configuration file " + configFilePath, fileNotFoundException);
            }
            catch (Exception exception)
            {
                Log.Error("Error while loading configuration file " + configFilePath, exception);
            }

            if (configXmlReader == null)
            {
                Log.Error("Could not find configuration file " + configurationFilePath);
                return false;
            }

            
            // Ensures the "configSections" section is registered before any element is matched, so
            // its elements in the file reach ConfigurationSection.
            if (!HasSection("configSections"))
            {
                ConfigurationSection configSectionsSection = new ConfigurationSection("configSections", this);
                AddSection(configSectionsSection);
            }

            // This check comes after the file is read but before any element is processed, so a
            // repeat load returns false and changes no section.
            if (_LoadedConfigFilesCollection.Contains(configXmlReader.Filename))
            {
                Log.Debug("The configuration file " + configXmlReader.Filename + " is already loaded ");
                return false;
            }

            try
            {
                // Each start element whose name matches a registered section has its inner XML
                // handed to that section's Process; elements with no matching section are passed
                // over.
                while (configXmlReader.Read())
                {
                    if (configXmlReader.IsStartElement() == true)
                    {
                        if (HasSection(configXmlReader.Name) == true)
                        {
                            Section section = GetSection(configXmlReader.Name);
                            using (ConfigXmlReader innerReader = configXmlReader.GetInnerXmlConfigReader())
                            {
                                if (innerReader!=null)
                                {
                                    section.Process(innerReader);
                                    innerReader.Close();
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception exception)
            {
                // An exception ends the walk for this file and is logged; the steps below still
                // record the file as loaded and return true.
                Log.Error("Failed to load device application configuration file" + configXmlReader.Filename,  exception);
                
               
            }

       
            _LoadedConfigFilesCollection.Add(configXmlReader.Filename);
            configXmlReader.Dispose();
            configXmlReader = null;
			Log.Debug(" Exiting Configuration Load for " + configurationFilePath);
            return true;
        }

        public Type GetConfigElementType(string elementName)
        {
            Guard.StringNotNullOrEmpty(elementName, "elementName");
            Type elementType = null;


            Section section = GetSection("typeSection");
            if (section.ContainsElement(elementName))
            {
                TypeDefinition typeDefinition = section.GetElement(elementName) as TypeDefinition;
                // Gives null when typeSection holds no element of that name.
                elementType = typeDefinition.ObjectType;
            }
            return elementType;
        }

        /// <summary>
        /// Clears and drops both lists before the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {

                if (_IncludeDirectoryCollection != null)
                {
                    _IncludeDirectoryCollection.Clear();
                    _IncludeDirectoryCollection = null;
                }

                if (_LoadedConfigFilesCollection != null)
                {
                    _LoadedConfigFilesCollection.Clear();
                    _LoadedConfigFilesCollection = null;
                }
            }
            base.Dispose(disposing);
        }

        

        #endregion


    }
}
