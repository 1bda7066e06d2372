using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Enlace
{
	/// <summary>
	/// Turns XML documents into objects and back with XmlSerializer.
	/// </summary>
	public class Schema
	{
		public static object GetClass (string xml, Type type)
		{
			XmlSerializer serializer = new XmlSerializer (type);
			return serializer.Deserialize (new StringReader (xml));
		}

		/// <summary>
		/// Writes the element alone, with no XML declaration and no xsi/xsd namespace declarations.
		/// </summary>
		public static string GetXml (object o)
		{
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces ();
			namespaces.Add ("", "");
			XmlWriterSettings settings = new XmlWriterSettings ();
			settings.OmitXmlDeclaration = true;
			StringWriter text = new StringWriter ();
			using (XmlWriter writer = XmlWriter.Create (text, settings))
				new XmlSerializer (o.GetType ()).Serialize (writer, o, namespaces);
			return text.ToString ();
		}
	}
}
