using System.Windows;
using SOLRELIO.Common;

namespace DPI.Windows
{
    /// <summary>
    /// The answer a user gave to a DPIMessageBox. OK counts as Yes.
    /// </summary>
    public enum DPIMessageBoxResults
    {
        None,
        Yes,
        No,
        Cancel
    }

    /// <summary>
    /// The button that has the focus when a DPIMessageBox opens.
    /// </summary>
    public enum DPIMessageBoxDefaultButton
    {
        None,
        Yes,
        No,
        Cancel
    }

    /// <summary>
    /// Localised button captions, set by the applications from their language file.
    /// </summary>
    public static class DPIMessageBoxButton
    {
        public static string btn_OK = "OK";
        public static string btn_Yes = "Yes";
        public static string btn_No = "No";
        public static string btn_Cancel = "Cancel";
        public static string btn_Apply = "Apply";
        public static string btn_Discard = "Discard";
    }

    /// <summary>
    /// Modal message box of the WPF applications (shown through System.Windows.MessageBox).
    /// </summary>
    public static class DPIMessageBox
    {
        public static DPIMessageBoxResults Show(string text, string title)
        {
            // Shows a single OK button with no icon and no default button.
            return Show(text, title, DPIMessageBoxButtons.OK, MessageBoxImage.None);
        }

        public static DPIMessageBoxResults Show(string text, string title, DPIMessageBoxButtons buttons, MessageBoxImage image)
        {
            return Show(text, title, buttons, image, DPIMessageBoxDefaultButton.None);
        }

        public static DPIMessageBoxResults Show(string text, string title, DPIMessageBoxButtons buttons, MessageBoxImage image, DPIMessageBoxDefaultButton defaultButton)
        {
            MessageBoxButton button = ToMessageBoxButton(buttons);
            // Which button has the focus is given as a WPF result value, mapped from the default
            // button for the buttons actually shown.
            MessageBoxResult result = MessageBox.Show(text, title, button, image, ToMessageBoxResult(defaultButton, button));
            return ToResult(result);
        }

        private static MessageBoxButton ToMessageBoxButton(DPIMessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case DPIMessageBoxButtons.YesNo:
                    return MessageBoxButton.YesNo;
                case DPIMessageBoxButtons.OKCancel:
                    return MessageBoxButton.OKCancel;
                case DPIMessageBoxButtons.YesNoCancel:
                    return MessageBoxButton.YesNoCancel;
                default:
                    // OK, Ok and Close show a single button.
                    return MessageBoxButton.OK;
            }
        }

        private static MessageBoxResult ToMessageBoxResult(DPIMessageBoxDefaultButton defaultButton, MessageBoxButton button)
        {
            switch (defaultButton)
            {
                case DPIMessageBoxDefaultButton.Yes:
                    // A box of OK or OKCancel has no Yes button, so a Yes default focuses OK. For
                    // example OKCancel with Yes gives MessageBoxResult.OK.
                    return (button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel) ? MessageBoxResult.OK : MessageBoxResult.Yes;
                case DPIMessageBoxDefaultButton.No:
                    return MessageBoxResult.No;
                case DPIMessageBoxDefaultButton.Cancel:
                    return MessageBoxResult.Cancel;
                default:
                    return MessageBoxResult.None;
            }
        }

        private static DPIMessageBoxResults ToResult(MessageBoxResult result)
        {
            switch (result)
            {
                // OK and Yes both become Yes, so callers test one value whatever buttons were
                // shown.
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return DPIMessageBoxResults.Yes;
                case MessageBoxResult.No:
                    return DPIMessageBoxResults.No;
                case MessageBoxResult.Cancel:
                    return DPIMessageBoxResults.Cancel;
                // Any other result, including None, becomes None.
                default:
                    return DPIMessageBoxResults.None;
            }
        }
    }
}
