// Configuration XML format read by SOLRELIO.Configuration.Configuration.Load
// ---------------------------------------------------------------------------
// Any root element (by convention <configuration>). An element whose tag is the name of a declared
// section is handed, with everything inside it, to that section; sections are declared first, in
// <configSections> (always known):
//   <section name="variableSection" type="SOLRELIO.Configuration.VariableSection, SOLRELIO"
//            elementType="SOLRELIO.Common.FDAVariableDefinition, SOLRELIO"/>   (elementType optional)
// A name declared again (same or a later file) keeps its first section, which then gathers the
// elements of every file. Section classes (assembly SOLRELIO):
//   SOLRELIO.Configuration.Section             children: elementType or the rules below
//   SOLRELIO.Configuration.TypeSection         <type name="X" type="Ns.Class, Assembly"/> -> TypeDefinition
//   SOLRELIO.Configuration.ElementTypeSection  <any name="X" type="Ns.Class, Assembly"/> -> ElementTypeDefinition
//   SOLRELIO.Configuration.IncludeSection      <include file="Other.xml"/> loads that file into the same
//                                              configuration (as given, then beside the files loaded so far)
//   SOLRELIO.Configuration.VariableSection     children default to SOLRELIO.Common.FDAVariableDefinition
// Protocol sections derive from Section (ctor (string name, Configuration configuration)).
//
// Class of an element, first that applies: (1) the typeSection entry named as its tag; (2) the
// parent's default: the section's elementType, or the parent definition's own child class —
// EnumerationDefinition: <enumGroup> EnumGroupDefinition, else EnumItemDefinition; EnumGroupDefinition:
// EnumItemDefinition; VariableDefinition: PropertyDefinition; GroupDefinition: GroupItemDefinition;
// DeviceDefinition: <clientDevice> ClientDeviceDefinition, <uiDevice> UIDeviceDefinition, <dataSources>
// DataSourcesDefinition (-> DataSourceDefinition); AlertGroupDefinition -> AlertDefinition ->
// AlertActionsDefinition -> AlertActionDefinition; CommandStatusDefinition: ErrorDefinition;
// MethodWidgetDefinition: <methodPaths> MethodPathCollectionDefinition (-> MethodPathDefinition ->
// MethodPageNameDefinition), <view> MethodViewDefinition (-> MethodPageDefinition), else
// ControlDefinition; every ControlDefinition: ControlDefinition; (3) SOLRELIO.Configuration.ElementDefinition.
// Attributes fill the properties marked [ConfigXMLField("attr")] (exact name, else ignoring case; others
// are ignored): string, bool (true/false/1/0), integers (or 0x hex), double (invariant, '.'), enum names,
// System.Type (type name). "name" is the key in the parent (GetElement) and a repeated name replaces
// the earlier element; an element without one is keyed by its tag (the first such wins, all are kept in
// Children). An ElementDefinition without a value attribute and without child elements takes its
// trimmed text as Value.
//
// Device registry (<app>\AppData\Devices\DeviceRegistry.xml):
//   <configuration>
//     <configSections>
//       <section name="deviceSection" type="SOLRELIO.Configuration.Section, SOLRELIO" elementType="SOLRELIO.Common.DeviceDefinition, SOLRELIO"/>
//       <section name="channelSection" type="SOLRELIO.Configuration.Section, SOLRELIO" elementType="SOLRELIO.Common.ChannelDefinition, SOLRELIO"/>
//       <section name="deviceInformationSection" type="SOLRELIO.Configuration.Section, SOLRELIO" elementType="SOLRELIO.Common.DeviceInformationDefinition, SOLRELIO"/>
//     </configSections>
//     <deviceSection>
//       <device name="Transmitter_5700HART" label="Transmitter_5700HART" descriptor="5700 HART" vendor="GALRAVIO"
//               vendorCode="31" deviceTypeCode="8006" deviceType="hart" minRevision="1" maxRevision="99">
//         <clientDevice type="SOLRELIO.DortaTro.SnapOnDevice, SOLRELIO.DortaTro"
//                       configurationPath="AppData\Devices\5700\FDA_5700.xml" deviceConfigurationPath="AppData\Devices\5700\DD_5700.xml"/>
//         <uiDevice type="SOLRELIO.DortaTro.SnapOnDevice, SOLRELIO.DortaTro" configurationPath="AppData\Devices\5700\UI_5700.xml"/>
//         <dataSources>
//           <dataSource name="dpi.SnapOn.Hart" configurationPath="AppData\Devices\5700\HART_5700.xml"/>
//         </dataSources>
//       </device>
//     </deviceSection>
//     <channelSection>
//       <channel name="dpi.modbus.tcp" providerType="Ns.Provider, Asm" deviceFinderType="Ns.Finder, Asm"
//                deviceConnectorType="Ns.Connector, Asm" deviceFinderDataSourceType="Ns.DataSource, Asm"
//                deviceFinderDataSourceConfigurationPath="AppData\Devices\Modbus.xml"/>
//     </channelSection>
//     <deviceInformationSection>
//       <deviceInformation name="5700HART" vendorCode="31" deviceTypeCode="8006" deviceType="hart"/>
//     </deviceInformationSection>
//   </configuration>
// A device matches when vendorCode and deviceTypeCode equal (as numbers), deviceType equals the protocol
// (ignoring case; empty = any) and the revision lies in [minRevision, maxRevision] (each optional).
//
// FDA device configuration (one variable, one enumeration, one group):
//   <configuration>
//     <configSections>
//       <section name="typeSection" type="SOLRELIO.Configuration.TypeSection, SOLRELIO"/>
//       <section name="variableSection" type="SOLRELIO.Configuration.VariableSection, SOLRELIO"/>
//       <section name="enumerationSection" type="SOLRELIO.Configuration.Section, SOLRELIO" elementType="SOLRELIO.Common.EnumerationDefinition, SOLRELIO"/>
//       <section name="groupSection" type="SOLRELIO.Configuration.Section, SOLRELIO" elementType="SOLRELIO.Common.GroupDefinition, SOLRELIO"/>
//     </configSections>
//     <typeSection>
//       <type name="EnumDataItem" type="SOLRELIO.Data.EnumDataItem, SOLRELIO"/>
//     </typeSection>
//     <variableSection>
//       <variable name="MassFlowUnit" label="MassFlowUnit" dataType="UInt16" typeOf="EnumDataItem" enum="MassFlowUnits">
//         <property name="StandardUnit" value="MassFlowUnit"/>
//       </variable>
//     </variableSection>
//     <enumerationSection>
//       <enumeration name="MassFlowUnits">
//         <item name="g_s" value="70" label="res_g_s"/>
//         <item name="kg_s" value="73" label="res_kg_s"/>
//       </enumeration>
//     </enumerationSection>
//     <groupSection>
//       <group name="MVReadVariables">
//         <item name="MassFlowUnit" label="" includeIf=""/>
//       </group>
//     </groupSection>
//   </configuration>
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Forward-only reader over one configuration file's XML (comments and white space skipped);
    /// an inner reader covers one element and everything inside it.
    /// </summary>
    public class ConfigXmlReader : IDisposable
    {
        #region Variables

        private XmlReader _Reader;
        private TextReader _TextReader;
        private readonly string _Filename;

        #endregion

        #region Constructors

        public ConfigXmlReader(string xml, string filename)
        {
            _Filename = filename;
            _TextReader = new StringReader(xml ?? string.Empty);
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                DtdProcessing = DtdProcessing.Ignore
            };
            _Reader = XmlReader.Create(_TextReader, settings);
        }

        private ConfigXmlReader(XmlReader reader, string filename)
        {
            _Reader = reader;
            _Filename = filename;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Path of the file the XML came from.
        /// </summary>
        public string Filename
        {
            get { return _Filename; }
        }

        /// <summary>
        /// Tag (local name) of the current node.
        /// </summary>
        public string Name
        {
            get { return _Reader.LocalName; }
        }

        #endregion

        #region Public Methods

        public bool Read()
        {
            return _Reader.Read();
        }

        /// <summary>
        /// True when the current node is a start (or empty) element; does not move the reader.
        /// </summary>
        public bool IsStartElement()
        {
            return _Reader.NodeType == XmlNodeType.Element;
        }

        public string GetAttribute(string name)
        {
            return _Reader.GetAttribute(name);
        }

        /// <summary>
        /// A reader over the current element and its content; closing it leaves this reader on
        /// the element's end. Null when the current node is not an element.
        /// </summary>
        public ConfigXmlReader GetInnerXmlConfigReader()
        {
            if (!IsStartElement())
            {
                return null;
            }
            return new ConfigXmlReader(_Reader.ReadSubtree(), _Filename);
        }

        /// <summary>
        /// Reads the current element (the first one, on a fresh reader) with its content; null when
        /// there is none.
        /// </summary>
        public XElement ReadElement()
        {
            if (_Reader.ReadState == ReadState.Initial)
            {
                _Reader.Read();
            }
            if (_Reader.ReadState != ReadState.Interactive)
            {
                return null;
            }
            _Reader.MoveToContent();
            if (_Reader.NodeType != XmlNodeType.Element)
            {
                return null;
            }
            return XNode.ReadFrom(_Reader) as XElement;
        }

        public void Close()
        {
            if (_Reader != null)
            {
                _Reader.Close();
            }
            if (_TextReader != null)
            {
                _TextReader.Close();
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                _Reader = null;
                _TextReader = null;
            }
        }

        #endregion
    }
}
