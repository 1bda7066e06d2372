// Stand-in for the Sales module of the larger system, which can't be had here: it writes each
// trade document to a new file in Outbox/ in the working folder.
using System;
using System.IO;
using System.Xml;

namespace Sales.Invoice
{
	public class Sale
	{
		public void SendMessageToEnlace (string tradeDoc, bool ignoreFromTo)
		{
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (tradeDoc);
			if (!ignoreFromTo && (doc.DocumentElement.GetAttribute ("from") == "" || doc.DocumentElement.GetAttribute ("to") == ""))
				throw new ArgumentException ("El documento no indica from y to");
			Directory.CreateDirectory ("Outbox");
			doc.Save (Path.Combine ("Outbox", GetType ().FullName + "-" + Guid.NewGuid () + ".xml"));
		}
	}
}

namespace Sales.Invoice.Zalsatix
{
	public class Sale : Sales.Invoice.Sale
	{
	}
}
