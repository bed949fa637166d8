using System;
using DPI.Localization;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.UI;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A device as the application, the widgets and the data items see it: its identity and
    /// configurations, item reads and writes through its data source, feature rules and widgets
    /// (implemented by ClientFDADevice on top of Device).
    /// </summary>
    public interface IDevice
    {
        DeviceIdentity Identity { get; }
        string DeviceID { get; }
        string DeviceName { get; }
        IResourceProvider ResourceProvider { get; }
        IDataSource DataSource { get; }
        IControlFactory ControlFactory { get; set; }
        FDADeviceConfiguration FDADeviceConfiguration { get; }
        string FDADeviceConfigurationPath { get; set; }
        DeviceConfiguration DeviceConfiguration { get; set; }
        string DeviceConfigurationPath { get; set; }
        bool IsSMVReportExported { get; set; }

        /// <summary>
        /// Loads the configurations from their paths and starts the device's workers.
        /// </summary>
        void Initialize();
        void Stop();
        void Disconnect();

        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo);
        StatusCode Read(string FDAName, out object value);

        /// <summary>
        /// Reads the items and returns their results; the status is not returned.
        /// </summary>
        ItemValueResultCollection ReadSync(OperationContext context, ItemCollection itemsToRead, out DiagnosticInfoCollection diagnosticInfoCollection);
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);
        T ReadValue<T>(string itemName) where T : IConvertible;

        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);
        StatusCode Write(string FDAName, object value);
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback);

        /// <summary>
        /// Cancels the session's queued reads and writes.
        /// </summary>
        void CancelRequests(Guid sessionID);

        bool IsFeatureEnabled(string name);
        bool IsFeatureSetMatch(string expressionString);
        bool IsConditionValid(string name);

        VariableDefinition GetVariableDefinition(string name);
        EnumerationDefinition GetEnumeration(string name);
        IValueFormatter GetFormatter(string name);

        IWidgetController GetWidget(string name);
        void RemoveWidget(IWidgetController widget);

        /// <summary>
        /// Records the control under each feature its EnableIf, VisibleIf and IncludeIf rules name,
        /// so a feature change re-evaluates it.
        /// </summary>
        void RegisterControlWithRule(IControl control);
        void RemoveControl(IControl control);
    }
}
