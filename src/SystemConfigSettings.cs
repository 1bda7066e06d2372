/*
 * Serializable settings type whose three fields map to XML attributes in the SystemConfig
 * namespace; InitializeExtension creates one and fills only connectionString.
 */
using System.Xml.Serialization;

[XmlTypeAttribute(Namespace="http://symetix.net.ve/SystemConfig.xsd")]
public class SystemConfigSettings {
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string connectionString;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string server;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ktkserver;
}
