// Stand-in for Catalog.Publications of the larger system, which can't be had here: it keeps the
// catalog in Catalog.xml in the working folder.
using System;
using System.Xml;

namespace Catalog
{
	public class Publications
	{
		private XmlDocument catalog = new XmlDocument ();

		public Publications ()
		{
			catalog.Load ("Catalog.xml");
		}

		/// <summary>
		/// doc: &lt;Stock&gt;&lt;Product id="A-1" stock="7"/&gt;...&lt;/Stock&gt;
		/// </summary>
		public void UpdateStock (string doc)
		{
			foreach (XmlElement item in Items (doc))
				Find ("Product", item.GetAttribute ("id")).SetAttribute ("stock", item.GetAttribute ("stock"));
			catalog.Save ("Catalog.xml");
		}

		/// <summary>
		/// doc: &lt;Products&gt;&lt;Product id="A-1"/&gt;...&lt;/Products&gt;; answers the stock and
		/// price of each product asked for.
		/// </summary>
		public string GetPrices (string doc)
		{
			XmlDocument prices = new XmlDocument ();
			prices.LoadXml ("<Prices/>");
			foreach (XmlElement item in Items (doc))
				prices.DocumentElement.AppendChild (prices.ImportNode (Find ("Product", item.GetAttribute ("id")), false));
			return prices.OuterXml;
		}

		public string GetPrices (string doc, string user, string password)
		{
			return GetPrices (doc);
		}

		public string GetStoreIDFromDepositID (string depositID)
		{
			return Find ("Deposit", depositID).GetAttribute ("store");
		}

		public string UpdatePublishedPrice (string doc)
		{
			return Publish (doc);
		}

		public string UpdatePublishedPriceERP (string doc)
		{
			return Publish (doc);
		}

		public void SetGlobalTaxes ()
		{
			XmlElement taxes = (XmlElement) catalog.SelectSingleNode ("/Catalog/Taxes");
			taxes.SetAttribute ("global", taxes.GetAttribute ("published"));
			catalog.Save ("Catalog.xml");
		}

		/// <summary>
		/// doc: &lt;Products user="..." pwd="..."&gt;&lt;Product id="A-1" price="6.50"/&gt;...&lt;/Products&gt;
		/// </summary>
		private string Publish (string doc)
		{
			foreach (XmlElement item in Items (doc))
				Find ("Product", item.GetAttribute ("id")).SetAttribute ("price", item.GetAttribute ("price"));
			catalog.Save ("Catalog.xml");
			return doc;
		}

		private XmlNodeList Items (string doc)
		{
			XmlDocument items = new XmlDocument ();
			items.LoadXml (doc);
			return items.DocumentElement.SelectNodes ("Product");
		}

		private XmlElement Find (string name, string id)
		{
			foreach (XmlElement element in catalog.DocumentElement.SelectNodes (name))
				if (element.GetAttribute ("id") == id)
					return element;
			throw new ArgumentException ("No existe " + name + " " + id);
		}
	}
}
