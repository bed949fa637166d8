using System;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// A set of named sections loaded from configuration XML files (implemented by Configuration).
    /// </summary>
    public interface IConfiguration : IDisposable
    {
        bool Load(string configurationFilePath);

        Section GetSection(string sectionName);

        bool HasSection(string sectionName);
    }
}
