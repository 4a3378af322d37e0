/*
 * Writes and reads named child elements whose text is the value, converting booleans with ToString
 * on write and bool.Parse on read. Each GetValue overload returns its default only when no direct
 * child element of that name exists.
 */
namespace Velvibex.Picturethrill {
    using System.Xml;
    
    internal class XmlUtilities {
        
        public static void AddChild(XmlNode xmlNode, string nodeName, string nodeValue) {
            // The element is created by the parent's owner document, since nodes from another
            // document cannot be appended; a document node itself would have a null OwnerDocument.
            System.Xml.XmlNode xmlChild = xmlNode.OwnerDocument.CreateElement(nodeName);
            xmlChild.InnerText = nodeValue;
            xmlNode.AppendChild(xmlChild);
        }
        
        public static void AddChild(XmlNode xmlNode, string nodeName, bool nodeValue) {
            AddChild(xmlNode, nodeName, nodeValue.ToString());
        }
        
        public static bool GetValue(XmlNode xmlNode, string nodeName, bool defaultValue) {
            bool returnValue = defaultValue;
            System.Xml.XmlElement xmlElement = ((System.Xml.XmlElement)(xmlNode.SelectSingleNode(nodeName)));
            if ((xmlElement != null)) {
                // bool.Parse ignores case and surrounding whitespace, e.g. "true" or " False ",
                // but throws a FormatException for text such as "1" or an empty element.
                returnValue = bool.Parse(xmlElement.InnerText);
            }
            return returnValue;
        }
        
        public static string GetValue(XmlNode xmlNode, string nodeName, string defaultValue) {
            string returnValue = defaultValue;
            System.Xml.XmlElement xmlElement = ((System.Xml.XmlElement)(xmlNode.SelectSingleNode(nodeName)));
            if ((xmlElement != null)) {
                // An element that exists but is empty returns the empty string, not the default.
                returnValue = xmlElement.InnerText;
            }
            return returnValue;
        }
    }
}
