using System.Xml.Serialization;

/// <summary>
/// The root of SystemConfig.xml, in the namespace that SystemConfigSettings names.
/// </summary>
[XmlRootAttribute(Namespace="http://symetix.net.ve/SystemConfig.xsd")]
public class SystemConfig {
    
	/// <remarks/>
    public SystemConfigSettings Settings;
}
