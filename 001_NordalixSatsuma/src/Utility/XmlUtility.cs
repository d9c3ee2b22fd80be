/*
 * Static helpers for reading and writing XML with null-tolerant defaults. The string GetAttribute
 * and GetNodeValue overloads are the base readers. The int and defaulted-string overloads call
 * them and replace empty or unparsable text with the caller's default. The SelectNodes overloads
 * all lead to the XmlNode version, and the string ones first parse the text into a new document;
 * returnEmpty decides whether no match gives an empty list or null. ImportNode copies a node
 * across documents before appending it.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Nordalix.Satsuma.Utility
{
    public static class XmlUtility
    {
        //## PUBLIC METHODS (13) 

        /// <summary>
        /// Creates an XmlDocument from the supplied string xml.
        /// </summary>
        public static XmlDocument CreateDocument(string xml)
        {
            XmlDocument document = new XmlDocument();
            // LoadXml throws XmlException on malformed text, and nothing here catches it.
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Returns the contents of the specified node, as a string.
        /// </summary>
        /// <param name="node">The node to retrieve the attribute from.</param>
        /// <param name="attribute">The name of the attribute to retrieve.</param>
        /// <returns>The attribute value specified.</returns>
        public static string GetAttribute(XmlNode node, string attribute)
        {
            // The cast also covers null: a null node and any non-element node, such as a text or
            // attribute node, both yield an empty string.
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                return string.Empty;
            }
            // Returns an empty string, not null, when the element has no such attribute.
            return element.GetAttribute(attribute);
        }

        /// <summary>
        /// Returns an integer value from an attribute.
        /// </summary>
        /// <param name="node">The XML node to get the attribute from.</param>
        /// <param name="attribute">The name of the attribute to get.</param>
        /// <param name="defaultvalue">the default value if the attribute does not exist.</param>
        /// <returns>An integer value from the specified XML attribute.</returns>
        public static int GetAttribute(XmlNode node, string attribute, int defaultvalue)
        {
            string value = XmlUtility.GetAttribute(node, attribute);
            try
            {
                // An empty string makes Convert.ToInt32 throw, so a missing attribute lands in the
                // catch, and so does text like "4.5" or a number past int range; parsing follows
                // the current culture.
                return Convert.ToInt32(value, CultureInfo.CurrentCulture);
            }
            catch
            {
                return defaultvalue;
            }
        }

        /// <summary>
        /// Returns the contents of the specified node, as a string.
        /// </summary>
        /// <param name="node">The node to retrieve the attribute from.</param>
        /// <param name="attribute">The name of the attribute to retrieve.</param>
        /// <param name="defaultvalue">the default value if the attribute does not exist.</param>
        /// <returns>The attribute value specified.</returns>
        public static string GetAttribute(XmlNode node, string attribute, string defaultvalue)
        {
            string value = XmlUtility.GetAttribute(node, attribute);
            // Both a missing attribute and a present but empty one take the default.
            if (string.IsNullOrEmpty(value))
            {
                value = defaultvalue;
            }

            return value;
        }

        /// <summary>
        /// Returns the value of the first text element of a node.
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="xpath">An XPath to retreive the text element from the node.</param>
        /// <returns>Empty string if the element was not found.</returns>
        public static string GetNodeValue(XmlNode node, string xpath)
        {
            // A null node gives an empty string instead of an exception.
            if (node != null && xpath.Length > 0)
            {
                XmlNode valueNode = node.SelectSingleNode(xpath);
                // Only the first child is read: for <a>12</a> this is the text node holding "12";
                // for <a><b/>12</a> it is the element b, whose Value is null.
                if (valueNode != null && valueNode.FirstChild != null)
                {
                    return valueNode.FirstChild.Value;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the value of the first text element of a node.
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="xpath">An XPath to retreive the text element from the node.</param>
        /// <param name="defaultvalue">the default value if the attribute does not exist.</param>
        public static int GetNodeValue(XmlNode node, string xpath, int defaultvalue)
        {
            string value = XmlUtility.GetNodeValue(node, xpath);
            try
            {
                // The same rules as the int attribute reader apply: empty, unparsable or
                // out-of-range text goes to the catch and returns the default.
                return Convert.ToInt32(value, CultureInfo.CurrentCulture);
            }
            catch
            {
                return defaultvalue;
            }
        }

        /// <summary>
        /// Returns the value of the first text element of a node.
        /// </summary>
        /// <param name="node">The node</param>
        /// <param name="xpath">An XPath to retreive the text element from the node.</param>
        /// <param name="defaultvalue">the default value if the attribute does not exist.</param>
        public static string GetNodeValue(XmlNode node, string xpath, string defaultvalue)
        {
            string value = XmlUtility.GetNodeValue(node, xpath);
            // A null first-child value and a missing node both end up here and take the default.
            if (string.IsNullOrEmpty(value))
            {
                value = defaultvalue;
            }

            return value;
        }

        /// <summary>
        /// Imports a specifed XmlNode to the end of the child nodes of the specified target node.
        /// </summary>
        /// <param name="targetNode">The node to have a new XmlNode attached.</param>
        /// <param name="importNode">The node to import into the target node.</param>
        /// <param name="deep">Specifies if the node should be deep copied or not.</param>
        public static bool ImportNode(XmlNode targetNode, XmlNode importNode, bool deep)
        {
            if (targetNode != null && importNode != null)
            {
                // A node from another document cannot be appended directly, so it is first copied
                // into the target's owner document; deep decides whether children come along.
                XmlNode node = targetNode.OwnerDocument.ImportNode(importNode, deep);
                if (node != null)
                {
                    // The copy, not importNode, is attached, so importNode and its document are
                    // left as they were.
                    targetNode.AppendChild(node);
                    return true;
                }
            }

            // If either argument is null, the method returns false with nothing changed.
            return false;
        }

        /// <summary>
        /// Returns an XmlNodeList from the supplied xml and the given xpath. The list will be empty if the xpath could not find any nodes.
        /// </summary>
        /// <param name="xml">An xml string to search for nodes in.</param>
        public static XmlNodeList SelectNodes(string xml, string xpath)
        {
            // Defaults to returning an empty list rather than null when nothing matches.
            return XmlUtility.SelectNodes(xml, xpath, true);
        }

        /// <summary>
        /// Returns an XmlNodeList from the supplied xml and the given xpath.
        /// </summary>
        /// <param name="xml">An xml string to search for nodes in.</param>
        /// <param name="returnEmpty">Indicates if the method should return an empty list or null if the xpath could not find any nodes.</param>
        public static XmlNodeList SelectNodes(string xml, string xpath, bool returnEmpty)
        {
            XmlDocument document = new XmlDocument();
            // Each call parses the string anew, so repeated queries on the same text pay the parse
            // cost every time.
            document.LoadXml(xml);
            return XmlUtility.SelectNodes(document, xpath, returnEmpty);
        }

        /// <summary>
        /// Returns an XmlNodeList from the supplied node and the given xpath. The list will be empty if the xpath could not find any nodes.
        /// </summary>
        /// <param name="node">The node to search for child nodes in.</param>
        public static XmlNodeList SelectNodes(XmlNode node, string xpath)
        {
            return XmlUtility.SelectNodes(node, xpath, true);
        }

        /// <summary>
        /// Returns an XmlNodeList from the supplied node and the given xpath.
        /// </summary>
        /// <param name="node">The node to search for child nodes in.</param>
        /// <param name="returnEmpty">Indicates if the method should return an empty list or null if the xpath could not find any nodes.</param>
        public static XmlNodeList SelectNodes(XmlNode node, string xpath, bool returnEmpty)
        {
            XmlNodeList nodes = null;
            if (node != null)
            {
                nodes = node.SelectNodes(xpath);
                // An empty result becomes null only when returnEmpty is false; a null node returns
                // null whatever returnEmpty says.
                if (nodes != null && nodes.Count == 0 && !returnEmpty)
                {
                    nodes = null;
                }
            }

            return nodes;
        }

        /// <summary>
        /// Sets the contents of the specified node.
        /// </summary>
        /// <param name="node">The node to set the value for.</param>
        /// <param name="name">The name of an attribute of the specified node.</param>
        /// <param name="value">The value to set.</param>
        public static void SetAttribute(XmlNode node, string name, string value)
        {
            // A null node or an empty attribute name is ignored without error.
            if (node != null && !string.IsNullOrEmpty(name))
            {
                XmlElement element = node as XmlElement;
                element.SetAttribute(name, value);
            }
        }
    }
}
