// Replaces the module part of Prism v2 (namespace Microsoft.Practices.Composite.Modularity) at the
// members 003/005 Bootstrapper.cs call: GetModuleCatalog returns `new ConfigurationModuleCatalog()`.
// No configuration of this project has a modules section and no type is a module, so the catalog
// lists nothing and no module loader is needed.
namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>The list of modules the bootstrapper starts.</summary>
    public interface IModuleCatalog
    {
    }

    /// <summary>Catalog of the application configuration's modules section (none here: empty).</summary>
    public class ConfigurationModuleCatalog : IModuleCatalog
    {
    }
}
