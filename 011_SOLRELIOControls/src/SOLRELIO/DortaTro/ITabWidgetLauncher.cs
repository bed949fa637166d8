using System.Collections.Generic;
using System.Windows.Controls;
using SOLRELIO.UI;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// A launcher for tabbed widgets. Initialize must run before GetWidgets is used.
    /// </summary>
    public interface ITabWidgetLauncher : IWidgetLauncher
    {
        /// <summary>
        /// Called once the tab widgets have been contructed. Should 
        /// call WidgetCreated on the IWidgetLoader for each of the tab
        /// widgets.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets the widget that is currently displayed
        /// </summary>
        /// <returns></returns>
        IWidget GetActiveWidget();

        /// <summary>
        /// Gets the list of all widgets. This should only be called
        /// after Initialize has been called.
        /// </summary>
        /// <returns></returns>
        List<IWidget> GetWidgets();

        /// <summary>
        /// If the WebBrowserWidget has set the tab header to display
        /// a different style (image/color/text color/font), this will
        /// clear the style and return it to the default style set in
        /// the HDR control.
        /// </summary>
        void ClearHotItemTabStyle();

        /// <summary>
        /// Ideally, this would be called IsApplicationDirty, but 
        /// since the interface is in C#, this refers to the 
        /// application state as compared to declaring this in C++
        /// where the object "applicationLaunchHelper" is declared
        /// and then the bool "dirty" is compared to 
        /// isApplicationDirty() where it's defined as
        /// "applicationLaunchHelper.dirty.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Raised when the selected tab changes, using the WPF SelectionChanged signature.
        /// </summary>
        event SelectionChangedEventHandler SelectionChanged;
    }
}
