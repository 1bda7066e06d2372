using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// A trade document. Whatever else the document holds is kept in Any and AnyAttr, so a round
/// trip changes only from and to.
/// </summary>
public class Trade {
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string docType;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string from;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string to;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public XmlElement[] Any;
    
	/// <remarks/>
    [System.Xml.Serialization.XmlAnyAttributeAttribute()]
    public XmlAttribute[] AnyAttr;
}
