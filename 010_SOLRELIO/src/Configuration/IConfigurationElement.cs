namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A named node of a loaded configuration with its child nodes.
    /// </summary>
    public interface IConfigurationElement
    {
        string Name { get; }

        ReadOnlyObservableConfigurationElementCollection Children { get; }
    }
}
