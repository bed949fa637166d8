using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.UI
{
    /// <summary>
    /// A control built from a control definition of a device's UI configuration.
    /// </summary>
    public interface IControl : IDisposable
    {
        ControlDefinition Definition { get; set; }

        IDevice Device { get; set; }

        IWidgetController Controller { get; set; }

        IDPIContainer Container { get; set; }

        bool Enabled { get; set; }

        bool Visible { get; set; }

        void Initialize();

        void Close();
    }

    /// <summary>
    /// A control that holds child controls.
    /// </summary>
    public interface IContainerControl
    {
        void AddControl(ControlDefinition controlDefinition);

        void RemoveControl(string name);
    }

    /// <summary>
    /// A control that keeps its child controls in a ControlCollection.
    /// </summary>
    public interface IControlEx
    {
        ControlCollection ControlList { get; set; }
    }

    /// <summary>
    /// Something that shows localized text and follows a language change.
    /// </summary>
    public interface ILocalizable
    {
        void OnCultureChanged(string culture);
    }
}
