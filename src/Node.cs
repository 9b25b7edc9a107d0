/*
 * Helpers that add attributes to an XML node, using the node's own prefix and namespace.
 */
using System;
using System.Xml;

namespace LanneZa
{
	public class Node
	{
		public static T SetAttribute<T>(XmlNode xn, string sAttribute, T value)
		{
			XmlAttribute newatt = xn.OwnerDocument.CreateAttribute(xn.Prefix, sAttribute, xn.NamespaceURI);
			// Bools are written as True or False. Appending an attribute whose name already exists
			// replaces the old one.
			newatt.Value = Convert.ToString(value); // Handles bool to string as expected
			xn.Attributes.Append(newatt);

			return (value);
		}

		public static bool SetDisplayFlag(XmlNode xn, bool bFlag)
		{
			return (Node.SetAttribute<bool>(xn, "display", bFlag));
		}
	}
}
