/*
 * Base for snap-on device applications. It declares the startup steps that derived classes
 * implement and resolves file paths against the assembly folder or the common application data
 * folder. Path computes the assembly directory on first use and keeps it in a static field.
 * Dispose stops the device and drops the container and the device references. SnapOnControlFactory
 * chooses a WPF data template by looking up an element definition's TypeOf key in a static
 * resource element, and that element must be assigned before templates are selected.
 */
using System;
using System.Linq;
using SOLRELIO.Network;
using System.Reflection;
using System.IO;
using System.Windows;
using SOLRELIO.Configuration;
using DPI;

namespace SOLRELIO.DortaTro
{
    public abstract class SnapOnApplication : SOLRELIO.Core.DPIApplication, ISnapOnApplication
    {
        protected SOLRELIO.Common.DeviceDefinition _DeviceDefinition;
        public SOLRELIO.Common.DeviceDefinition DeviceDefinition
        {
            get { return _DeviceDefinition; }
            set { _DeviceDefinition = value; }
        }
        protected string _DeviceTag;
        private static string _Path;
        public static string Path
        {
            get
            {
                // Computed once, and because _Path is static it is shared by every instance for
                // the life of the process.
                if (string.IsNullOrEmpty(_Path))
                {
                    // CodeBase is a URI; its local path has no "file:\" prefix left to remove.
                    _Path = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    if (_Path.Contains("file:\\"))
                    {
                        _Path = _Path.Replace("file:\\", "");
                    }
                }
                return _Path;
            }
        }

        public SnapOnApplication(string absPath, int langID) : base(absPath, langID)
        {
            Log.Debug("SnapOnApplication");
        }

        //Used to read the Device Feature like RTD Supported, Liquid Supported, Gas supported and Orifice plate support.
        public abstract void ReadFeatures();
        public abstract bool InitializeDataSource();
        public abstract bool CheckDeviceValidity();
        public abstract void LoadResourceFile();
        public abstract bool StartOPCServer();

        /// <summary>
        /// Container is disposed without a null check and is left null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            if (_Device != null)
            {
                _Device.Stop();
            }
            Container.Dispose();
            Container = null;
            _DeviceRegistry = null;
            _Device = null;
            _DataSource = null;
        }

        public static string GetAbsoultePath(string relativePath)
        {
            DPI.Util.Guard.StringNotNullOrEmpty(relativePath, "relativePath");
            // remove leading \\.
            if (relativePath.StartsWith("\\"))
            {
                // TrimStart drops all leading backslashes, so \cfg\a.xml becomes cfg\a.xml and the
                // result is Path\cfg\a.xml.
                relativePath = relativePath.TrimStart('\\');
            }
            return Path + "\\" + relativePath;
        }

        public static string GetCommonAppDataPath(string relativePath)
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\GALRAVIO\AMS Snap-On\Meter Verification";
            // A null or empty relativePath returns the base folder itself, with no trailing
            // backslash.
            if (!string.IsNullOrEmpty(relativePath))
            {
                // remove leading \\.
                if (relativePath.StartsWith("\\"))
                {
                    relativePath = relativePath.TrimStart('\\');
                }
                appDataPath += "\\" + relativePath;
            }
            return appDataPath;
        }
    }
    public class SnapOnControlFactory : SOLRELIO.Controls.DeviceControlFactory
    {
        static public System.Windows.FrameworkElement ResourceElement { get; set; }
        public override System.Windows.DataTemplate SelectTemplate(object item)
        {
            // Any item that is not an ElementDefinition, including null, gets no template. A
            // TypeOf key missing from the resources makes FindResource throw.
            if (item != null && item is ElementDefinition)
            {
                ElementDefinition elementDefinition = item as ElementDefinition;
                return ResourceElement.FindResource(elementDefinition.TypeOf) as System.Windows.DataTemplate;
            }
            return null;
        }
    }
}
