/*
 * Each test drives Enlace.Services the way the host does and checks the XML strings it answers.
 * Start gives every test a new temporary working folder holding copies of some of the fixture
 * files, and removes the registry key under Software\Enlace. The working folder and that key
 * belong to the whole process. Relative paths such as Catalog.xml, Outbox and Enlace.log resolve
 * against that folder, so tests cannot run side by side and parallel runs are turned off.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Enlace;
using EnlaceExtension;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace EnlaceExtension.Tests
{
	/// <summary>
	/// Each test calls Enlace.Services as the host does, in a new working folder.
	/// </summary>
	public class ServicesTests
	{
		/// <summary>
		/// Exact answer for success; tests that expect it use Assert.Equal, so spacing and
		/// attribute order must match.
		/// </summary>
		const string OK = "<Enlace v=\"1.0\"><Result status=\"ok\"/></Enlace>";
		// "demo123", encrypted as in StartUp.Xml.
		const string Encrypted = "U2FsdGVkX18FC6l+a5zogBwg5z4RvZUykkPvKOFhztI=";
		const string Products = "<Products><Product id=\"A-1\"/><Product id=\"A-2\"/></Products>";
		/// <summary>
		/// Fixture files copied from the test output folder; tests pass fewer of them to reach the
		/// missing-file answers.
		/// </summary>
		static readonly string[] Files = {"StartUp.Xml", "SystemConfig.xml", "ConexionNEL.xml", "Catalog.xml"};

		/// <summary>
		/// Makes a working folder with copies of the given files, clears the window's registry key
		/// and answers a new Services.
		/// </summary>
		static Services Start (params string[] files)
		{
			string folder = Path.Combine (Path.GetTempPath (), "enlace-" + Guid.NewGuid ());
			Directory.CreateDirectory (folder);
			foreach (string file in files)
				File.Copy (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine (folder, file));
			// Setting the current directory here is what points every later relative path at this
			// test's own folder.
			Environment.CurrentDirectory = folder;
			// Passing false means no exception when the key is already absent, as on a first run.
			Registry.CurrentUser.DeleteSubKeyTree (@"Software\Enlace", false);
			return new Services ();
		}

		/// <summary>
		/// The password is the encrypted form, so a decrypted "demo123" later shows the decryption
		/// ran; erp fills the ERP attribute of Additional.
		/// </summary>
		static string SystemStart (string erp)
		{
			return "<SystemStart><Identity user=\"demo\" pwd=\"" + Encrypted + "\"/><Services/><Additional ERP=\"" + erp + "\"/></SystemStart>";
		}

		[Fact]
		public void GetStartUpDecryptsThePasswordOrAnswersTheError ()
		{
			Assert.Contains ("<Identity user=\"demo\" pwd=\"demo123\" />", Start (Files).GetStartUp ());
			// Without StartUp.Xml the error comes back as the answer rather than as an exception.
			Assert.Contains ("Archivo StartUp.xml no existe", Start ().GetStartUp ());
		}

		[Fact]
		public void InitializeExtensionFillsTheProxyOnlyWithConexionNEL ()
		{
			Services services = Start (Files);
			services.InitializeExtension ();
			Assert.Equal ("demo", services.credentials.UserName);
			Assert.Equal ("demo123", services.credentials.Password);
			Assert.Equal ("Server=localhost;Database=NEL;User Id=nel;Password=nel123", services.connectionString);

			// ConexionNEL.xml is left out, so credentials stay null.
			services = Start ("StartUp.Xml", "SystemConfig.xml");
			services.InitializeExtension ();
			Assert.Null (services.credentials);

			// StartUp.Xml's password is encrypted once for every ERP.
			services = Start (Files);
			File.WriteAllText ("StartUp.Xml", File.ReadAllText ("StartUp.Xml").Replace ("SAINT", "OTRO"));
			services.InitializeExtension ();
			Assert.Equal ("demo123", services.credentials.Password);
		}

		[Fact]
		public void InitializeExtensionDecryptsThePasswordForAnotherERP ()
		{
			Services services = Start (Files);
			// The ERP given in the SystemStart document becomes services.Erp, and the password
			// still decrypts.
			services.InitializeExtension (SystemStart ("OTRO"));
			Assert.Equal ("demo123", services.credentials.Password);
			Assert.Equal ("OTRO", services.Erp);
		}

		[Fact]
		public void InitializeOpensTheWindowOrAnswersTheError ()
		{
			Services services = Start ();
			Assert.Equal (OK, services.Initialize ("<SystemStart/>"));
			// The unclosed element makes the document malformed, and the error comes back as text.
			Assert.Contains ("Ha ocurrido un error inicializando el sistema", services.Initialize ("<SystemStart>"));

			// A saved key without the layout entries, as an older save leaves it.
			Registry.CurrentUser.CreateSubKey (@"Software\Enlace").SetValue ("trace", "0");
			// The key holds trace but no layout values, and Initialize must still answer OK.
			Assert.Equal (OK, services.Initialize ("<SystemStart/>"));
		}

		[Fact]
		public void InitializeERPRecordsTheERP ()
		{
			Services services = Start (Files);
			Assert.Equal (OK, services.InitializeERP (SystemStart ("OTRO")));
			Assert.Equal ("OTRO", services.Erp);
			// With no argument, Erp comes from the value in the copied StartUp.Xml.
			Assert.Equal (OK, services.InitializeERP ());
			Assert.Equal ("SAINT", services.Erp);
		}

		[Fact]
		public void CloseSavesThePreferencesForTheNextStartAndClosesTheLog ()
		{
			// Attributes are in the order GetSystemSettings writes them, so the round trip can be
			// compared verbatim.
			string settings = "<SystemSettings trace=\"1\" sound=\"1\" popup=\"0\" resetLog=\"1\" timeSync=\"30\"/>";
			Services services = Start (Files);
			services.Initialize ("<SystemStart/>");
			services.SetSystemSettings (settings);
			services.Close ();

			// Start is not called again: the same folder and registry key hold what Close saved.
			services = new Services ();
			services.Initialize ("<SystemStart/>");
			Assert.Equal (settings, services.GetSystemSettings ());
			services.InitializeExtension ();
			services.Close ();
			// trace="1" came back from the saved settings, so the log file exists; it is read only
			// after Close.
			Assert.Contains ("System Proxy initialization complete", File.ReadAllText ("Enlace.log"));
		}

		[Fact]
		public void SetModeAndShow ()
		{
			Services services = Start ();
			services.Initialize ("<SystemStart/>");
			services.SetMode (false);
			Assert.False (services.GetMode ());
			Assert.Equal (OK, services.Show ());
			services.Close ();
		}

		[Fact]
		public void UpdateStockShowsInPrices ()
		{
			Services services = Start (Files);
			Assert.Contains ("status=\"ok\"", services.UpdateStock ("<Stock><Product id=\"A-1\" stock=\"7\"/><Product id=\"A-2\" stock=\"0\"/></Stock>"));
			string prices = services.GetPrices (Products, "demo", "demo123");
			// Prices come from the fixture catalog; each product is copied with its attributes
			// only, in catalog order.
			Assert.Equal ("<Prices><Product id=\"A-1\" stock=\"7\" price=\"5.00\" /><Product id=\"A-2\" stock=\"0\" price=\"12.50\" /></Prices>", prices);
			// Without a user and password the answer is the same.
			Assert.Equal (prices, services.GetPricesforOC (Products));
		}

		[Fact]
		public void PublishedPricesAndTaxes ()
		{
			Services services = Start (Files);
			Assert.Contains ("Se publicaron los precios", services.UpdatePublishedPrice ("<Products user=\"demo\" pwd=\"demo123\"><Product id=\"A-1\" price=\"6.50\"/></Products>"));
			Assert.Contains ("Se publicaron los precios", services.UpdatePublishedPriceERP ("<Products user=\"demo\" pwd=\"demo123\"><Product id=\"A-2\" price=\"9.00\"/></Products>"));
			// Stock values 10 and 3 are the fixture's and are untouched by publishing.
			Assert.Contains ("<Product id=\"A-1\" stock=\"10\" price=\"6.50\" /><Product id=\"A-2\" stock=\"3\" price=\"9.00\" />", services.GetPricesforOC (Products));
			Assert.Contains ("Se actualizaron los impuestos globales", services.SetGlobalTaxes ());
			// SetGlobalTaxes copies published into global: 16 becomes 16.
			Assert.Contains ("<Taxes published=\"16\" global=\"16\" />", File.ReadAllText ("Catalog.xml"));
		}

		[Fact]
		public void GetStoreIDOfKnownAndUnknownDeposits ()
		{
			Services services = Start (Files);
			Assert.Contains ("<Result status=\"ok\" code=\"T-100\">", services.GetStoreID ("01"));
			// Deposit 99 is not in the catalog, so the lookup throws and the answer is the display
			// message.
			Assert.Contains ("<DisplayMessage>Error en GetStoreID</DisplayMessage>", services.GetStoreID ("99"));
		}

		[Fact]
		public void CreateTradeDocSendsToTheSalesModule ()
		{
			string doc = "<Trade docType=\"InvoiceSale\" from=\"A\" to=\"B\" number=\"7\"><Line product=\"A-1\" /></Trade>";
			Services services = Start (Files);
			// The sent document is echoed inside Result with its angle brackets escaped; its
			// quotes stay as they are.
			Assert.Contains ("<Result status=\"ok\">" + doc.Replace (">", "&gt;").Replace ("<", "&lt;") + "</Result>", services.CreateTradeDoc (doc));
			Assert.Single (Directory.GetFiles ("Outbox", "Sales.Invoice.Sale-*"));

			Directory.Delete ("Outbox", true);
			// Outbox is cleared so the single file read next is this send; passing true swaps from
			// and to, and number and Line stay as they were.
			services.CreateTradeDocWithChange (doc, true);
			XmlDocument sent = new XmlDocument ();
			sent.Load (Directory.GetFiles ("Outbox")[0]);
			Assert.Equal ("<Trade docType=\"InvoiceSale\" from=\"B\" to=\"A\" number=\"7\"><Line product=\"A-1\" /></Trade>", sent.DocumentElement.OuterXml);

			Assert.Contains ("status=\"ok\"", services.CreateTradeDocforZalsatixDll (doc, false));
			// The file name starts with the full name of the derived Sale type, which tells the
			// two senders apart.
			Assert.Single (Directory.GetFiles ("Outbox", "Sales.Invoice.Zalsatix.Sale-*"));
		}

		[Fact]
		public void CreateTradeDocAnswersTheMessageWhenItCannotBeCreated ()
		{
			Services services = Start (Files);
			string message = "<DisplayMessage>No se pudo crear el documento comercial.";
			Assert.Contains (message, services.CreateTradeDoc ("<Trade docType=\"InvoiceSale\" from=\"A\"/>"));
			// The first document lacks to; the second uses docType Sale. Both give the same
			// message.
			Assert.Contains (message, services.CreateTradeDoc ("<Trade docType=\"Sale\" from=\"A\" to=\"B\"/>"));
		}

		[Fact]
		public void SendNotificationsToCommunities ()
		{
			Services services = Start ();
			// code is the number of communities, two here, and each gets its own file.
			Assert.Equal ("<Enlace v=\"1.0\"><Result status=\"ok\" code=\"2\"/></Enlace>", services.SendNotifications ("10,20", "Aviso", "Nuevos precios"));
			Assert.Equal (2, Directory.GetFiles ("Outbox").Length);
			// An empty list is refused and answered as a message.
			Assert.Contains ("<DisplayMessage>Error tratando de envíar notificaciones a las comunidades</DisplayMessage>", services.SendNotifications ("", "Aviso", "Nuevos precios"));
		}

		[Fact]
		public void ComboBoxListsItemsByName ()
		{
			ComboBox combo = new ComboBox ();
			combo.Items.Add (new cmbItem ("01", "Caracas"));
			// The text shown for an item is its second argument.
			Assert.Equal ("Caracas", combo.GetItemText (combo.Items[0]));
		}
	}
}
