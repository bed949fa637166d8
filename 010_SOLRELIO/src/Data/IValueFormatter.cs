using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Formats device values for display; built by type name from the configuration's
    /// formatterSection and looked up with IDevice.GetFormatter(name).
    /// </summary>
    public interface IValueFormatter : IDisposable
    {
        IDevice Device { get; set; }

        FormatterDefinition Definition { get; set; }

        void Initialize();

        string Format(object value, string format);
    }
}
