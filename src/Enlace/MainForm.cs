using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Enlace
{
	/// <summary>
	/// The system's main window. PersistWindowState keeps its layout and preferences in the
	/// registry; when trace is set, the log is written to Enlace.log in the working folder.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public bool trace, sound, popup, resetLog;
		public string timeSync = "15";

		private PersistWindowState windowState = new PersistWindowState ();
		private bool online = true;

		public MainForm (string systemStart)
		{
			// A malformed SystemStart document throws here.
			new XmlDocument ().LoadXml (systemStart);

			this.Name = "MainForm";
			this.Text = "Enlace";
			Splitter s1 = Docked (new Splitter (), "s1", DockStyle.Left);
			Splitter s2 = Docked (new Splitter (), "s2", DockStyle.Bottom);
			// Docking runs from the last control added to the first.
			this.Controls.AddRange (new Control[] {Docked (new Panel (), "centerPanel", DockStyle.Fill), s2,
				Docked (new Panel (), "bottomPanel", DockStyle.Bottom), s1, Docked (new Panel (), "leftPanel", DockStyle.Left)});

			windowState.Parent = this;
			windowState.RegistryPath = @"Software\Enlace";
			windowState.s1 = s1;
			windowState.s2 = s2;
			windowState.LoadState ();

			if (trace)
			{
				Trace.Listeners.Insert (0, new TextWriterTraceListener (new StreamWriter ("Enlace.log", !resetLog)));
				Trace.AutoFlush = true;
			}
		}

		/// <summary>
		/// Names the control, since PersistWindowState keys its registry values by control name.
		/// </summary>
		private static T Docked<T> (T control, string name, DockStyle dock) where T : Control
		{
			control.Name = name;
			control.Dock = dock;
			return control;
		}

		public void SaveState ()
		{
			windowState.SaveState ();
		}

		/// <summary>
		/// Hides the window. The form is neither closed nor disposed, because SaveState reads its
		/// controls afterwards.
		/// </summary>
		public void Shutdown ()
		{
			this.Hide ();
		}

		public string GetSystemSettings ()
		{
			return "<SystemSettings trace=\"" + (trace ? "1" : "0") + "\" sound=\"" + (sound ? "1" : "0") +
				"\" popup=\"" + (popup ? "1" : "0") + "\" resetLog=\"" + (resetLog ? "1" : "0") +
				"\" timeSync=\"" + timeSync + "\"/>";
		}

		/// <summary>
		/// Reads the attributes that GetSystemSettings writes; an absent one leaves its field as it is.
		/// </summary>
		public void SetSystemSettings (string settings)
		{
			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (settings);
			XmlElement element = doc.DocumentElement;
			trace = Flag (element, "trace", trace);
			sound = Flag (element, "sound", sound);
			popup = Flag (element, "popup", popup);
			resetLog = Flag (element, "resetLog", resetLog);
			if (element.HasAttribute ("timeSync"))
				timeSync = element.GetAttribute ("timeSync");
		}

		private bool Flag (XmlElement element, string name, bool value)
		{
			return element.HasAttribute (name) ? element.GetAttribute (name) == "1" : value;
		}

		public bool GetMode ()
		{
			return online;
		}

		public void SetMode (bool online)
		{
			this.online = online;
		}
	}
}
