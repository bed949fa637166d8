using SOLRELIO.Core;

namespace DPI.Localization
{
    /// <summary>
    /// Raised with the language id (the folder name of the loaded file, e.g. "1033") after a
    /// language file is loaded.
    /// </summary>
    public delegate void LanguageChangedDelegate(string culture);

    /// <summary>
    /// The texts of the current language, by key.
    /// </summary>
    public interface IResourceProvider
    {
        /// <summary>
        /// The application package the language files belong to.
        /// </summary>
        IDPIPackage Package { get; set; }

        /// <summary>
        /// Loads a language file, replacing the texts held; false when it cannot be read.
        /// </summary>
        bool Load(string path);

        /// <summary>
        /// The text of key; an empty string when the key is unknown.
        /// </summary>
        string GetString(string key);

        event LanguageChangedDelegate LanguageChanged;
    }
}
