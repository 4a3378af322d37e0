/*
 * Writes and reads single child elements holding text or booleans, with a default when the child
 * is absent.
 */
using System.Xml;

namespace Ralvalin.Picturethrill
{
    internal class XmlUtilities
    {
        public static void AddChild(XmlNode xmlNode, string nodeName, string nodeValue)
        {
            var child = xmlNode.OwnerDocument.CreateElement(nodeName);
            child.InnerText = nodeValue;
            xmlNode.AppendChild(child);
        }

        public static void AddChild(XmlNode xmlNode, string nodeName, bool nodeValue)
        {
            // bool.ToString writes "True" or "False", which the bool GetValue reads back with
            // bool.Parse.
            AddChild(xmlNode, nodeName, nodeValue.ToString());
        }


        public static bool GetValue(XmlNode xmlNode, string nodeName, bool defaultValue)
        {
            bool nodeValue = defaultValue;

            // nodeName is an XPath relative to xmlNode; any text other than true or false, in any
            // case, makes bool.Parse throw FormatException.
            var node = (XmlElement)xmlNode.SelectSingleNode(nodeName);
            if (node != null)
            {
                nodeValue = bool.Parse(node.InnerText);
            }

            return nodeValue;
        }

        public static string GetValue(XmlNode xmlNode, string nodeName, string defaultValue)
        {
            string nodeValue = defaultValue;

            var node = (XmlElement)xmlNode.SelectSingleNode(nodeName);
            if (node != null)
            {
                nodeValue = node.InnerText;
            }

            return nodeValue;
        }
    }
}
