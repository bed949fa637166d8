/*
 * Resolves paths relative to an application folder and reads files from there. Every read goes
 * through GetFileAbsoultePath, which drops leading slashes and combines the rest with the folder,
 * and then checks that the file exists. A missing file gives null from the reader and binary
 * methods and an empty string from the text method. Changing AppplicationPath affects every later
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DPI.Util;

namespace SOLRELIO.Core
{
    public class DPIPackage : IDPIPackage
    {
        //Variables
        private string _AppPath = String.Empty;    

        #region Constructor

        public DPIPackage(string appPath)
        {
            // Stored as given, without any check that the folder exists.
            _AppPath = appPath;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// returns the absolute Path of the file
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public string GetFileAbsoultePath(string relativePath)
        {
            Guard.StringNotNullOrEmpty(relativePath, "relativePath");
            // A leading backslash or forward slash would make Path.Combine treat the argument as rooted and drop
            // the application path, so it is trimmed first.
            if (relativePath.StartsWith("\\") || relativePath.StartsWith("/"))
            {
                relativePath = relativePath.TrimStart(new char[] { '\\', '/' });
            }            
            // With an application path of "C:\App", "/cfg/a.xml" becomes "C:\App\cfg\a.xml".
            return Path.Combine(_AppPath, relativePath);
        }

        /// <summary>
        /// Returns a file stream reader for the  for the file is Exists.
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public StreamReader GetFileStreamReader(string relativePath)
        {
            // The caller owns the returned reader and must dispose it; null means the file was not
            // found.
            string absolutePath = GetFileAbsoultePath(relativePath);
            StreamReader streamReader = null;

            if (File.Exists(absolutePath))
            {
                streamReader = new StreamReader(absolutePath);
            }

            return streamReader;
        }

        public string GetFileContent(string relativePath)
        {
            // The result is also empty for an existing empty file, so an empty string alone
            // doesn't tell the two apart.
            string returnValue = string.Empty;
            string absolutePath = GetFileAbsoultePath(relativePath);

            if (File.Exists(absolutePath))
            {
                using (StreamReader streamReader = new StreamReader(absolutePath))
                {
                    returnValue = streamReader.ReadToEnd();
                    streamReader.Close();
                    streamReader.Dispose();
                }
            }
            return returnValue;
        }

        public byte[] GetFileBinaryData(string relativePath)
        {
            byte[] returnValue = null;
            string absolutePath = GetFileAbsoultePath(relativePath);

            if (File.Exists(absolutePath))
            {
                using (StreamReader streamReader = new StreamReader(absolutePath))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Copies the raw bytes of the underlying stream, skipping the reader's
                        // text decoding, so the array holds the file exactly as stored.
                        streamReader.BaseStream.CopyTo(memoryStream);
                        returnValue = memoryStream.ToArray();
                        memoryStream.Close();
                        memoryStream.Dispose();
                    }
                    streamReader.Close();
                    streamReader.Dispose();
                }
            }
            return returnValue;
        }
        #endregion

        #region Public Properties

        public string AppplicationPath { get { return _AppPath; } set { _AppPath = value; } }
        #endregion
    }
}
