// Replaces the module part of Prism v2 (namespace Microsoft.Practices.Composite.Modularity): the
// module catalog read from the application configuration file and the loader that starts the
// listed modules. Written from the calls in 003/005 Bootstrapper.cs (GetModuleCatalog returns
// `new ConfigurationModuleCatalog()`; InitializeModules starts what it lists).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>A module: a unit that registers its own parts when started.</summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>One catalog entry: the module's name and the (assembly-qualified) name of its type.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(string moduleName, string moduleType)
        {
            ModuleName = moduleName;
            ModuleType = moduleType;
        }

        public string ModuleName { get; private set; }

        public string ModuleType { get; private set; }

        /// <summary>File of the assembly holding the type; null when the type name alone finds it.</summary>
        public string AssemblyFile { get; set; }
    }

    /// <summary>The list of modules the bootstrapper starts.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        /// <summary>Fills the list from its source; called once before the modules start.</summary>
        void Initialize();
    }

    /// <summary>
    /// Catalog read from the "modules" section of the application configuration file:
    /// <c>&lt;modules&gt;&lt;module moduleName="…" moduleType="Ns.Type, Assembly" assemblyFile="…"/&gt;&lt;/modules&gt;</c>
    /// (section type <see cref="ModulesConfigurationSection"/>). No section, or an empty one, lists no modules.
    /// </summary>
    public class ConfigurationModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _Modules = new List<ModuleInfo>();
        private bool _Initialized;

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _Modules; }
        }

        public void Initialize()
        {
            if (_Initialized)
                return;
            _Initialized = true;

            ModulesConfigurationSection section = ConfigurationManager.GetSection("modules") as ModulesConfigurationSection;
            if (section == null)
                return;
            foreach (ModuleConfigurationElement element in section.Modules)
            {
                _Modules.Add(new ModuleInfo(element.ModuleName, element.ModuleType)
                {
                    AssemblyFile = String.IsNullOrEmpty(element.AssemblyFile) ? null : element.AssemblyFile
                });
            }
        }
    }

    /// <summary>The "modules" configuration section: a list of &lt;module&gt; elements.</summary>
    public class ModulesConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ModuleConfigurationElementCollection Modules
        {
            get { return (ModuleConfigurationElementCollection)base[""]; }
        }
    }

    [ConfigurationCollection(typeof(ModuleConfigurationElement), AddItemName = "module",
        CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ModuleConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "module"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ModuleConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ModuleConfigurationElement)element).ModuleName;
        }
    }

    public class ModuleConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("moduleName", IsRequired = true, IsKey = true)]
        public string ModuleName
        {
            get { return (string)base["moduleName"]; }
        }

        [ConfigurationProperty("moduleType", IsRequired = true)]
        public string ModuleType
        {
            get { return (string)base["moduleType"]; }
        }

        [ConfigurationProperty("assemblyFile", IsRequired = false)]
        public string AssemblyFile
        {
            get { return (string)base["assemblyFile"]; }
        }
    }

    /// <summary>Starts the modules of the catalog.</summary>
    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Default module manager: builds each listed module through the container (so a module's
    /// constructor gets its dependencies) and calls its Initialize, in catalog order.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _Catalog;
        private readonly IUnityContainer _Container;

        public ModuleManager(IModuleCatalog catalog, IUnityContainer container)
        {
            if (catalog == null)
                throw new ArgumentNullException("catalog");
            if (container == null)
                throw new ArgumentNullException("container");
            _Catalog = catalog;
            _Container = container;
        }

        public void Run()
        {
            _Catalog.Initialize();
            foreach (ModuleInfo info in _Catalog.Modules)
            {
                Type type = FindType(info);
                IModule module = _Container.Resolve(type) as IModule;
                if (module == null)
                    throw new InvalidOperationException("Module '" + info.ModuleName + "' (" + info.ModuleType + ") does not implement IModule.");
                module.Initialize();
            }
        }

        private static Type FindType(ModuleInfo info)
        {
            Type type = null;
            if (info.AssemblyFile != null)
            {
                string path = info.AssemblyFile;
                if (!Path.IsPathRooted(path))
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                string typeName = info.ModuleType;
                int comma = typeName.IndexOf(',');
                if (comma >= 0)
                    typeName = typeName.Substring(0, comma).Trim();
                type = Assembly.LoadFrom(path).GetType(typeName, false);
            }
            if (type == null)
                type = Type.GetType(info.ModuleType, false);
            if (type == null)
                throw new InvalidOperationException("Module '" + info.ModuleName + "': type '" + info.ModuleType + "' not found.");
            return type;
        }
    }
}
