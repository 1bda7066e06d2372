/*
 * Exposes a COM-visible serviced component that a host calls to start a MainForm-based system and
 * to forward catalog, sales and community operations to components created by name at run time.
 * Startup XML comes either from the caller or from StartUp.Xml beside the program, and its
 * encrypted pwd attribute is decrypted with the class key before use. Many public methods report
 * failures as an Enlace result document with status error instead of throwing. Initialize or
 * InitializeERP must succeed before Close and the settings and mode accessors, which all call
 * through the main field. InitializeExtension separately fills credentials, cookieJar,
 * connectionString and Erp, and writes its progress through Log to Trace.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization; 
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.EnterpriseServices;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using EncDec = Encryption.Encryption;

namespace Enlace
{
	/// <summary>
	/// COM component for communicating with System
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("E5DE9794-2793-4778-B07E-59A5B962B828")]
	public class Services:ServicedComponent
	{
		/// <summary>
		/// Stays empty until an InitializeExtension overload gets through every step. It is then
		/// set to the decrypted value of the Setting with id NEL in ConexionNEL.xml.
		/// </summary>
		public string connectionString = "";
		/// <summary>
		/// Holds the ERP attribute of /SystemStart/Additional. ModifierStartUp changes it only when
		/// that attribute is present and non-empty, so an older value can survive. Both
		/// InitializeExtension overloads always overwrite it, using empty when the attribute is
		/// missing.
		/// </summary>
		public string Erp = "";
		/// <summary>
		/// Key passed to every EncDec.Decrypt call in this class, both for the startup pwd
		/// attribute and for the ConexionNEL.xml connection string.
		/// </summary>
		private string pwd = "<encryption-key>";
		/// <summary>
		/// Fixed success document returned by Initialize, InitializeERP and Show. The other methods
		/// build their own ok documents, most of them with an iso-8859-1 XML declaration in front.
		/// </summary>
		private const string OK = "<Enlace v=\"1.0\"><Result status=\"ok\"/></Enlace>";

		/// <summary>
		/// Set by Initialize or InitializeERP and replaced on each successful call. It is null
		/// before that, so Close and the settings and mode methods need a prior successful
		/// initialization.
		/// </summary>
		private MainForm main;

		/// <summary>
		/// Built by InitializeExtension from the startup user and password, and only when both are
		/// non-empty.
		/// </summary>
		public NetworkCredential credentials;
		/// <summary>
		/// A new, empty container is created on every successful InitializeExtension run, so
		/// cookies from an earlier run are dropped.
		/// </summary>
		public CookieContainer cookieJar;

		/// <summary>
		/// Builds the error result: the exception message goes into the code attribute, the
		/// friendly text into DisplayMessage and the stack trace into SupportMessage, all escaped
		/// for XML.
		/// </summary>
		private string MakeDoc (string friendly, Exception ex)
		{
			return @"<Enlace v=""1.0""><Result status=""error"" code=""" + SecurityElement.Escape (ex.Message) + @"""><DisplayMessage>" + SecurityElement.Escape (friendly) + @"</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) + @"</SupportMessage></Result></Enlace>";
		}

		/// <summary>
		/// Create and initialize System MainForm
		/// </summary>
		/// <param name="systemStart">system start parameters XML document</param>
		/// <returns>Status result doc</returns>
		public string Initialize (string systemStart)
		{
			// The caller's XML goes to MainForm unchanged, so pwd arrives still encrypted.
			// InitializeERP decrypts it first. Any exception becomes an error document whose
			// display text also carries the exception message.
			try
			{
				this.main = new MainForm (systemStart);
				if (this.main == null)
					throw new Exception ("Could not create main form");
				return OK;
			}
			catch (Exception ex)
			{
				return MakeDoc ("Ha ocurrido un error inicializando el sistema.\n\nError: " +
					ex.Message, ex);
			}
		}

		/// <summary>
		/// Parses the startup XML, copies a non-empty ERP attribute into Erp and, when decriptPwd
		/// is true, replaces the pwd attribute text with its decrypted form. Malformed XML throws,
		/// and so does a missing pwd attribute when decryption is requested, because
		/// SelectSingleNode then returns null.
		/// </summary>
		private void ModifierStartUp(ref string systemStart, bool decriptPwd)
		{	
			XmlDocument doc = new XmlDocument();
			doc.LoadXml (systemStart);

			if (doc.SelectSingleNode("/SystemStart/Additional/@ERP") != null && doc.SelectSingleNode("/SystemStart/Additional/@ERP").InnerText != "")
				Erp = doc.SelectSingleNode("/SystemStart/Additional/@ERP").InnerText ;
			if (decriptPwd)
				doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText = EncDec.Decrypt(doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ,pwd );
			
			// Writing the reserialized document back through the ref parameter is what lets the
			// caller hand the decrypted password to MainForm.
			systemStart = doc.OuterXml;
		}


		public string InitializeERP ()
		{
			// XmlStartUp runs as an argument, outside the overload's try block. A missing or
			// malformed StartUp.Xml therefore throws to the caller instead of returning an error
			// document.
			return InitializeERP (XmlStartUp ());
		}


		/// <summary>
		/// Loads StartUp.Xml from the program directory and returns it with pwd still encrypted.
		/// Load failures are not caught here.
		/// </summary>
		public string XmlStartUp()
		{			
			string file = GetPathApp() + "StartUp.Xml";
			XmlDocument doc = new XmlDocument ();
			doc.Load (file);
			return doc.OuterXml;
		}


		/// <summary>
		/// Reads the same file as XmlStartUp but returns it with pwd decrypted. Any failure,
		/// including a missing pwd attribute or a decryption error, yields an error document that
		/// asks the user to check and save the credentials in the configurator.
		/// </summary>
		public string GetStartUp()
		{
			try
			{
				string file = GetPathApp() + "StartUp.Xml";
				XmlDocument doc = new XmlDocument ();
				doc.Load (file);
				doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText = EncDec.Decrypt(doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ,pwd );
				return doc.OuterXml;
			}
			catch (Exception ex)
			{
				return MakeDoc ("Archivo StartUp.xml no existe o no contiene un documento Xml bien formado.\n\nPor favor, ejecute NEL configurador para verificar las " +
					"credenciales y pulse el boton de Guardar", ex );
			}
		}


		/// <summary>
		/// Takes the program's path, the first command-line argument, with its quotes removed and
		/// keeps everything up to and including the last backslash. For example, C:\App\host.exe
		/// gives C:\App\. With no backslash, LastIndexOf returns -1, the result is an empty string,
		/// and the file names are then resolved against the current directory.
		/// </summary>
		private string GetPathApp()
		{
			string command=Environment.GetCommandLineArgs()[0];
			command=command.Replace("\"","");
			int i=command.ToLower().LastIndexOf("\\");
			return command.Substring(0,i+1);
		}

		/// <summary>
		/// Create and initialize System MainForm
		/// </summary>
		/// <param name="systemStart">system start parameters XML document</param>
		/// <returns>Status result doc</returns>
		public string InitializeERP (string systemStart)
		{
			try
			{
				// Runs before MainForm is built, so MainForm receives the plaintext password and
				// Erp is already set. If this step throws, main keeps its previous value and an
				// error document is returned.
				ModifierStartUp(ref systemStart, true);
			
				this.main = new MainForm (systemStart);
				if (this.main == null)
					throw new Exception ("Could not create main form");
				return OK;
			}
			catch (Exception ex)
			{
				return MakeDoc ("Ha ocurrido un error inicializando el sistema.\n\nError: " +
					ex.Message, ex);
			}
		}

		/// <summary>
		/// Reads StartUp.Xml and decrypts pwd, deserializes SystemConfig.xml, then decrypts the NEL
		/// connection string from ConexionNEL.xml, and only after all that sets credentials,
		/// cookieJar and connectionString. A missing ConexionNEL.xml or a blank user or password
		/// logs a message and returns early with those fields unchanged. Any other exception is
		/// logged with its stack trace. The XmlStartUp call on the next line sits outside the try
		/// block, so its failures reach the caller.
		/// </summary>
		public void InitializeExtension()
		{
			string systemStart = XmlStartUp () ;
			XmlDocument doc ;
			try
			{
				doc  = new XmlDocument ();
				
				doc.LoadXml(systemStart);
                						

				//Va a tomar los datos del archivo desencriptado para pasarle los datos de al proxy
				doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText = EncDec.Decrypt(doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ,pwd );
				
				Log ("");
				Log ("**************************** System Proxy starting *************************************");
				Log ("Reading systemconfig.xml for system Proxy");

				XmlDocument systemConfigDoc = new XmlDocument ();
				// A missing or malformed SystemConfig.xml throws here and jumps to the outer
				// catch, which only logs it.
				systemConfigDoc.Load ("SystemConfig.xml");
				
				XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager (systemConfigDoc.NameTable);
				nameSpaceManager.AddNamespace ("def", "http://symetix.net.ve/SystemConfig.xsd");					

				TextReader reader = new StreamReader ("Systemconfig.xml");
				XmlTextReader xmlReader = new XmlTextReader (reader);
				XmlSerializer serializer = new XmlSerializer (System.Type.GetType ("SystemConfig"));

				Log ("Deserializing systemconfig ");
				SystemConfig  configInfo;
				try
				{
					// Deserialization runs inside try/finally so the reader is closed even when
					// the XML does not match SystemConfig.
					configInfo = (SystemConfig )serializer.Deserialize (xmlReader);
				}
				finally
				{
					reader.Close ();
				}

				//Leemos el connection del NEL del archivo base
				Log ("Reading ConexionNEL.xml");
				XmlDocument docconex  = new XmlDocument ();
				try 
				{
					docconex.Load("ConexionNEL.xml");												
					
					// A new SystemConfigSettings replaces whatever Settings came from
					// deserialization. Only connectionString is filled afterwards, so server and
					// ktkserver end up null on this object.
					configInfo.Settings = new SystemConfigSettings();	
					// Needs a Setting element with id NEL and a value attribute. A missing node or
					// attribute throws NullReferenceException, which the catch below reports as a
					// missing file.
					configInfo.Settings.connectionString  = EncDec.Decrypt(docconex.SelectSingleNode("Settings/Setting[@id='NEL']").Attributes.GetNamedItem("value").Value  ,pwd );										
				} 
				catch
				{
					Log ("Archivo ConexionNEL.Xml no existe");
					return ;
				}

				Log ("Loading user from SystemStart");
				// A missing user attribute throws NullReferenceException and ends in the outer
				// catch.
				string user=doc.SelectSingleNode("/SystemStart/Identity/@user").InnerText;
                
				
				// A missing ERP attribute makes SelectSingleNode return null, the InnerText access
				// throws, and the catch sets Erp to empty.
				try 
				{
					Erp = doc.SelectSingleNode("/SystemStart/Additional/@ERP").InnerText ;
				}
				catch 
				{
					Erp = "";
				}	

				Log ("Loading password from SystemStart");
				// The pwd attribute was decrypted above, so every ERP uses it as it stands.
				string password=doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ;
				

				// Only exact empty strings are rejected; a password made only of spaces passes.
				if (user == "" || password == "")
				{
					Log ("No se encuentran configuradas las credenciales para Negocios en Línea.\nPor favor, revise la configuración");
					return ;
				}

				Log ("Creating network credentials for " + user);
				this.credentials = new NetworkCredential (user, password);
				this.cookieJar = new CookieContainer();

				// Assigned only after the credential checks, so connectionString is updated only
				// when credentials are too.
				connectionString = configInfo.Settings.connectionString;
				Log ("System Proxy initialization complete");
				Log ("");

			}
			catch(Exception exc)
			{
				Log ("MainForm: Error initializing system proxy:"+ exc.Message);
				// The indent applies to the Trace listeners, so the stack trace lines appear
				// shifted under the error message.
				Trace.Indent();
				Log(exc.StackTrace);
				Trace.Unindent();
			}
		}


		/// <summary>
		/// Follows the same steps as the parameterless overload, but takes the startup XML from the
		/// caller and does not decrypt pwd up front. It first appends an empty RemoteConfig element
		/// under SystemStart/Services in its own parsed copy; if there is no Services element,
		/// rootNode is null and the outer catch logs the failure.
		/// </summary>
		public void InitializeExtension(string systemStart)
		{
			try
			{
				XmlDocument doc  = new XmlDocument ();
				
				doc.LoadXml(systemStart);

				XmlNode node;
				node = doc.CreateNode(XmlNodeType.Element, "RemoteConfig", "");

				XmlNode rootNode = doc.SelectSingleNode("SystemStart/Services");
				// A null reference node makes InsertBefore add the new element as the last child
				// of Services.
				rootNode.InsertBefore(node,null);
								
				Log ("");
				Log ("**************************** System Proxy starting *************************************");
				Log ("Reading systemconfig.xml for system Proxy");

				XmlDocument systemConfigDoc = new XmlDocument ();
				systemConfigDoc.Load ("SystemConfig.xml");
				
				XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager (systemConfigDoc.NameTable);
				nameSpaceManager.AddNamespace ("def", "http://symetix.net.ve/SystemConfig.xsd");					

				TextReader reader = new StreamReader ("Systemconfig.xml");
				XmlTextReader xmlReader = new XmlTextReader (reader);
				XmlSerializer serializer = new XmlSerializer (System.Type.GetType ("SystemConfig"));

				Log ("Deserializing systemconfig ");
				SystemConfig  configInfo;
				try
				{
					configInfo = (SystemConfig )serializer.Deserialize (xmlReader);
				}
				finally
				{
					reader.Close ();
				}

				//Leemos el connection del NEL del archivo base
				Log ("Reading ConexionNEL.xml");
				XmlDocument docconex  = new XmlDocument ();
				try 
				{
					docconex.Load("ConexionNEL.xml");												
					
					configInfo.Settings = new SystemConfigSettings();	
					configInfo.Settings.connectionString  = EncDec.Decrypt(docconex.SelectSingleNode("Settings/Setting[@id='NEL']").Attributes.GetNamedItem("value").Value  ,pwd );										
				} 
				catch
				{
					Log ("Archivo ConexionNEL.Xml no existe");
					return ;
				}
				
				
				Log ("Loading user from SystemStart");
				string user=doc.SelectSingleNode("/SystemStart/Identity/@user").InnerText;
				
				try
				{
					Erp = doc.SelectSingleNode("/SystemStart/Additional/@ERP").InnerText ;
				}
				catch 
				{
					Erp = "";
				}

				Log ("Loading password from SystemStart");
				string password ="";
				// Erp decides the password form. When it is empty or equals the literal tested
				// here, pwd is used as given. Any other value, for example a different ERP name,
				// is decrypted with the class key first.
				if (Erp == "SAINT" || Erp == "") 
					password=doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ;
				else	
					password=EncDec.Decrypt(doc.SelectSingleNode("/SystemStart/Identity/@pwd").InnerText ,pwd );
				
				if (user == "" || password == "")
				{
					Log ("No se encuentran configuradas las credenciales para Negocios en Línea.\nPor favor, revise la configuración");
 					return ;
				}

				Log ("Creating network credentials for " + user);
				this.credentials = new NetworkCredential (user, password);
				this.cookieJar = new CookieContainer();

				connectionString = configInfo.Settings.connectionString;
				Log ("System Proxy initialization complete");
				Log ("");

			}
			catch(Exception exc)
			{
				Log ("MainForm: Error initializing system proxy:"+ exc.Message);
				Trace.Indent();
				Log(exc.StackTrace);
				Trace.Unindent();
			}
		}

		/// <summary>
		/// Publish any last minute changes to the system and end the application
		/// </summary>
		public void Close ()
		{
			// Shutdown runs before SaveState. Calling this before a successful initialization
			// throws, because main is null.
			this.main.Shutdown ();
			this.main.SaveState ();
            
			// Closes only the first registered trace listener; any other listeners stay open.
			Trace.Listeners[0].Close();	//Se cierra el log
		}

		/// <summary>
		/// Gets the system settings from the main form.
		/// </summary>
		/// <returns>System settings</returns>
		public string GetSystemSettings()
		{
			return this.main.GetSystemSettings ();
		}

		/// <summary>
		/// Sets the system settings on the main form.
		/// </summary>
		/// <param name="settings">System settings</param>
		public void SetSystemSettings (string settings)
		{
			this.main.SetSystemSettings (settings);
		}

		/// <summary>
		/// Get app mode (online, offline).  
		/// </summary>
		/// <returns>Online status</returns>
		public bool GetMode() 
		{
			return this.main.GetMode();
		} 

		/// <summary>
		/// Set app mode (online, offline).  Online requires network access
		/// </summary>
		/// <param name="online">Online status</param>
		public void SetMode (bool online) 
		{
			this.main.SetMode (online);
		}

		/// <summary>
		/// Show the main form and bring it to the front.
		/// </summary>
		/// <returns>Status result doc</returns>
		public string Show()
		{
			try
			{
				// Errors are caught here, including the null main field before initialization, and
				// returned as an error document.
				this.main.Show ();
				return OK;
			}
			catch (Exception ex)
			{
				return MakeDoc ("Ha ocurrido un error", ex);
			}
		}

		
		/// <summary>
		/// Updates the current stock for a deposit on the ERP to reflect the level in Symetix's inventory
		/// </summary>
		/// <param name="XmlDoc">XML document specifying products and their stock levels</param>
		/// <returns>OK, or error with message</returns>
		public string UpdateStock(string XmlDoc)
		{
			
			try
			{
			  
				// Activator.CreateInstance(assembly, type) returns a handle; Unwrap gives an
				// instance whose Type is then used to create a second instance for the call. The
				// method is resolved by name at run time, so a wrong name or argument list shows
				// up only as an exception.
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				catalog.InvokeMember("UpdateStock", BindingFlags.InvokeMethod, null, unknown, new object[]{XmlDoc});
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" + "<Enlace v=\"1.0\"><Result status=\"ok\"></Result></Enlace>" ;
			}
			catch (Exception ex)
			{
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>Error en UpdateStock</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.InnerException != null ? ex.InnerException.Message : ex.Message) +
					"</SupportMessage></Result></Enlace>"; 
			}
		}

	
		/// <summary>
		/// Creates a trade document on the ERP's database
		/// </summary>
		/// <param name="TradeDoc">Trade document to process</param>
		/// <returns>OK, or error with message</returns>
		public string CreateTradeDoc (string TradeDoc)
		{
			// Always routes through CreateTradeDocforSaintDll with bIgnoreFromTo set to false.
			return CreateTradeDocforSaintDll (TradeDoc, false);
		}

		public string CreateTradeDocWithChange (string TradeDoc, bool bChangeFromTo)
		{
			// When the flag is set, the document is parsed into a Trade, from and to are swapped
			// and the XML is rebuilt. For example, from A and to B becomes from B and to A. This
			// parsing is outside any try block, so malformed input throws to the caller.
			if (bChangeFromTo)
			{
				string oldTo;
				Trade trade = (Trade) Schema.GetClass(TradeDoc,typeof(Trade));

				oldTo = trade.to;
				trade.to = trade.from;
				trade.from = oldTo;
				TradeDoc = Schema.GetXml (trade);
			}
			return CreateTradeDocforSaintDll (TradeDoc, false);
		}

		public string CreateTradeDocforSaintDll (string TradeDoc, bool bIgnoreFromTo)
		{	
			Trade trade;
			string DocType;
				
			try
			{			
				trade = (Trade) Schema.GetClass(TradeDoc,typeof(Trade));
				// Splits docType after its seventh character. For example, AbcdefgXyz gives
				// Sales.Abcdefg.Xyz. A docType shorter than seven characters makes Insert throw
				// ArgumentOutOfRangeException, which the catch reports.
				DocType = "Sales." + trade.docType.Insert (7, ".");

				Type sales = Activator.CreateInstance("Sales", DocType).Unwrap().GetType();
				object unknown = Activator.CreateInstance (sales);

				// The target receives the caller's original XML string, not a reserialized Trade.
				sales.InvokeMember("SendMessageToEnlace", BindingFlags.InvokeMethod, null, unknown, new object[]{TradeDoc, bIgnoreFromTo});
				// The processed trade document is echoed inside Result with its angle brackets
				// turned into entities, so it reads as text rather than as child elements.
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
				"<Enlace v=\"1.0\"><Result status=\"ok\">" + TradeDoc.Replace (">","&gt;").Replace ("<","&lt;") + "</Result></Enlace>";
			}
			catch (Exception ex)
			{
				System.Resources.ResourceManager resManager = new System.Resources.ResourceManager ("EnlaceExtension.Messages", System.Reflection.Assembly.GetExecutingAssembly ());
				// The display text comes from the EnlaceExtension.Messages resources of this
				// assembly, under the key msgErrorCreationTradeoc.
				string strFriendly = resManager.GetString ("msgErrorCreationTradeoc"); 
				resManager = null;

								
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>" + strFriendly + "</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
		}

		/// <summary>
		/// Differs from CreateTradeDocforSaintDll only in the type name built from docType.
		/// Arguments, the result and error documents are the same.
		/// </summary>
		public string CreateTradeDocforZalsatixDll (string TradeDoc, bool bIgnoreFromTo)
		{	
			Trade trade;
			string DocType;
				
			try
			{			
				trade = (Trade) Schema.GetClass(TradeDoc,typeof(Trade));
				// Same derivation as the SAINT variant, but with .Zalsatix. inserted. For example,
				// AbcdefgXyz becomes Sales.Abcdefg.Zalsatix.Xyz.
				DocType = "Sales." + trade.docType.Insert (7, ".Zalsatix.");

				Type sales = Activator.CreateInstance("Sales", DocType).Unwrap().GetType();
				object unknown = Activator.CreateInstance (sales);

				sales.InvokeMember("SendMessageToEnlace", BindingFlags.InvokeMethod, null, unknown, new object[]{TradeDoc, bIgnoreFromTo});
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
				"<Enlace v=\"1.0\"><Result status=\"ok\">" + TradeDoc.Replace (">","&gt;").Replace ("<","&lt;") + "</Result></Enlace>";
			}
			catch (Exception ex)
			{
				System.Resources.ResourceManager resManager = new System.Resources.ResourceManager ("EnlaceExtension.Messages", System.Reflection.Assembly.GetExecutingAssembly ());
				string strFriendly = resManager.GetString ("msgErrorCreationTradeoc"); 
				resManager = null;

				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>" + strFriendly + "</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
		}

		/// <summary>
		/// Calls the one-argument GetPrices on the catalog component and returns its text as is,
		/// without an Enlace wrapper. A null return makes ToString throw, which becomes an error
		/// document.
		/// </summary>
		public string GetPricesforOC (string xml)
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				result = catalog.InvokeMember("GetPrices", BindingFlags.InvokeMethod, null, unknown, new object[]{xml}).ToString ();
			}
			catch (Exception ex)
			{
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>Error en GetPrices</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
			return result;
		}

		/// <summary>
		/// Gets the stock level and price list for a set of products.
		/// </summary>
		/// <param name="xml">The XML document specifying the products to look for</param>
		/// <returns>An XML document containing the information, or an error</returns>
		public string GetPrices (string xml, string user, string password)
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				// The three-element argument array makes reflection pick a GetPrices overload that
				// takes three parameters.
				result = catalog.InvokeMember("GetPrices", BindingFlags.InvokeMethod, null, unknown, new object[]{xml, user, password}).ToString ();
			}
			catch (Exception ex)
			{
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>Error en GetPrices</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
			return result;
		}

		public string GetStoreID (string depositID)
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				// On success, the returned ID is placed in the code attribute of an ok document
				// with the display text Operación Realizada.
				result = catalog.InvokeMember("GetStoreIDFromDepositID", BindingFlags.InvokeMethod, null, unknown, new object[]{depositID}).ToString ();
			}
			catch (Exception ex)
			{
				// Reports the inner exception first. When InnerException is null, reading it
				// throws inside this try, and the nested catch falls back to the outer exception's
				// message and stack trace.
				try
				{
					return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.InnerException.Message) +
						"\"><DisplayMessage>Error en GetStoreID</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.InnerException.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
				catch
				{
					return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
						"\"><DisplayMessage>Error en GetStoreID</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
			}
			return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" + 
				 "<Enlace v=\"1.0\"><Result status=\"ok\" code=\"" + result + "\"><DisplayMessage>Operación Realizada</DisplayMessage></Result></Enlace>";
		}

		/// <summary>
		/// Publish prices
		/// </summary>
		/// <param name="productDoc">The XML document providing the products IDs, the user name, password and their new prices</param>
		/// <returns>An XML document testifying to the validity of the update, or providing error information</returns>
		public string UpdatePublishedPrice (string productDoc)
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				// The target's return value is only converted to text, so a null return throws and
				// becomes an error. It is then replaced by a fixed success document without an XML
				// declaration.
				result = catalog.InvokeMember("UpdatePublishedPrice", BindingFlags.InvokeMethod, null, unknown, new object[]{productDoc}).ToString ();
				result = "<Enlace v=\"1.0\"><Result status=\"ok\" code=\"\"><DisplayMessage>Se publicaron los precios</DisplayMessage></Result></Enlace>";
			}
			catch (Exception ex)
			{
				// Uses the same fallback as GetStoreID: inner exception details when present,
				// otherwise the outer exception's.
				try
				{
					result = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.InnerException.Message) +
						"\"><DisplayMessage>Error en UpdatePublishedPrice</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.InnerException.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
				catch
				{
					result = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
						"\"><DisplayMessage>Error en UpdatePublishedPrice</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
			}
			return result;
		}

		/// <summary>
		/// Publish prices
		/// </summary>
		/// <param name="productDoc">The XML document providing the products IDs, the user name, password and their new prices</param>
		/// <returns>An XML document testifying to the validity of the update, or providing error information</returns>
		public string UpdatePublishedPriceERP (string productDoc)
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				
				// Same flow as UpdatePublishedPrice but calls UpdatePublishedPriceERP. The error
				// display text is the same for both.
				result = catalog.InvokeMember("UpdatePublishedPriceERP", BindingFlags.InvokeMethod, null, unknown, new object[]{productDoc}).ToString ();
				result = "<Enlace v=\"1.0\"><Result status=\"ok\" code=\"\"><DisplayMessage>Se publicaron los precios</DisplayMessage></Result></Enlace>";
			}
			catch (Exception ex)
			{
				try
				{
					result = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.InnerException.Message) +
						"\"><DisplayMessage>Error en UpdatePublishedPrice</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.InnerException.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
				catch
				{
					result = "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
						"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
						"\"><DisplayMessage>Error en UpdatePublishedPrice</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
						"</SupportMessage></Result></Enlace>"; 
				}
			}
			return result;
		}

		/// <summary>
		/// Update Global Taxes from publicate changes
		/// </summary>
		/// <returns>Error if has error</returns>
		public string SetGlobalTaxes()
		{
			string result = "";
			try
			{
				Type catalog = Activator.CreateInstance("Catalog", "Catalog.Publications").Unwrap().GetType();
				object unknown = Activator.CreateInstance (catalog);
				// A null argument array invokes the parameterless SetGlobalTaxes, and whatever it
				// returns is ignored.
				catalog.InvokeMember("SetGlobalTaxes", BindingFlags.InvokeMethod, null, unknown, null);
				result = "<Enlace v=\"1.0\"><Result status=\"ok\" code=\"\"><DisplayMessage>Se actualizaron los impuestos globales</DisplayMessage></Result></Enlace>";
			}
			catch (Exception ex)
			{
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>Error en SetGlobalTaxes</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
			return result;
		}
		/// <summary>
		/// Send a notification to the given communities
		/// </summary>
		/// <param name="Communities">A list of IDs separated by commas</param>
		/// <param name="Subject">The subject of the email</param>
		/// <param name="Msg">The body of the email</param>
		/// <returns>A result document</returns>
		public string SendNotifications (string Communities, string Subject, string Msg)
		{
			try
			{
				Type communities = Activator.CreateInstance("Communities", "Communities.Global").Unwrap().GetType();
				object unknown = Activator.CreateInstance (communities);
				// The target's return value is cast to string and returned as is; a non-string
				// result throws InvalidCastException, which the catch turns into an error
				// document.
				return (string) communities.InvokeMember("SendNotifications", BindingFlags.InvokeMethod, null, unknown, new object[]{Communities, Subject, Msg});
			}
			catch (Exception ex)
			{
				return "<?xml version=\"1.0\" encoding=\"iso-8859-1\" ?>" +
					"<Enlace v=\"1.0\"><Result status=\"error\" code=\"" + SecurityElement.Escape (ex.Message) +
					"\"><DisplayMessage>Error tratando de envíar notificaciones a las comunidades</DisplayMessage><SupportMessage>" + SecurityElement.Escape (ex.InnerException != null ? ex.InnerException.StackTrace : ex.StackTrace) +
					"</SupportMessage></Result></Enlace>"; 
			}
		}


		/// <summary>
		/// Non-empty messages get a bracketed local timestamp in the current culture's format. An
		/// empty message writes a bare blank line, which InitializeExtension uses as a separator.
		/// </summary>
		private void Log(string message)
		{
			if (message != "")
				Trace.WriteLine("[" + DateTime.Now.ToString() + "] " + message);
			else
				Trace.WriteLine("");
		}

	}
}
