/*
 * Parses an XML string once into a read-only XPath document and answers single-value lookups.
 * Fragment conformance lets the text hold several top-level elements. GetString returns an
 * attribute value or the text of the first node an XPath selects, or an empty string.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace SOLRELIO.Core
{
    public class XmlParser 
    {
        //Variables
        private XPathNavigator _XPathNavigator;

        #region Constructor

        public XmlParser(string xmlData)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            XPathDocument doc = new XPathDocument(XmlReader.Create(new StringReader(xmlData), settings));
            _XPathNavigator = doc.CreateNavigator();

        }
        #endregion

        #region Public Methods       

        public string GetString(string xPath, string xPathAttr = "")
        {
            if (_XPathNavigator == null)
                return string.Empty;

            // A path matching no node leaves _node null, and the result is then empty.
            XPathNavigator _node = _XPathNavigator.SelectSingleNode(xPath);
            if (_node == null)
                return string.Empty;

            // A node that has attributes gives an empty string unless an attribute is named.
            if (_node.HasAttributes && xPathAttr == string.Empty)
                return string.Empty;

            // GetAttribute gives an empty string when the node lacks that attribute.
            if (_node.HasAttributes && xPathAttr != string.Empty)
                return _node.GetAttribute(xPathAttr, string.Empty);

            // A node without attributes gives its text value, which joins all descendant text:
            // <a><b>x</b><c>y</c></a> gives "xy".
            if (!_node.HasAttributes)
                return _XPathNavigator.SelectSingleNode(xPath).Value;

            return string.Empty;
        }
      
       
        #endregion


    }
}
