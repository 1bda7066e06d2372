/*
 * Saves a main form's option flags, its normal-state bounds, each child control's bounds, two
 * splitter positions and its window state under a per-user registry key, and restores them later.
 * Setting Parent hooks the form's Resize and Move events, so the restore bounds are tracked while
 * the user works. Parent, RegistryPath, s1 and s2 must all be set before SaveState or LoadState is
 * called. Flags are stored as "1" or "0" strings, and geometry as integers.
 */
namespace Enlace
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Microsoft.Win32;

    internal class PersistWindowState : Component
	{
		public System.Windows.Forms.Splitter s1;
		public System.Windows.Forms.Splitter s2;

		/// <summary>
		/// Form whose settings are persisted; assigned through Parent.
		/// </summary>
		private MainForm m_parent;
		private string m_regPath;
		/// <summary>
		/// Bounds last seen while the form was Normal, so a maximized window still saves the size
		/// it restores to.
		/// </summary>
		private int m_normalLeft;
		private int m_normalTop;
		private int m_normalWidth;
		private int m_normalHeight;
        /// <summary>
        /// Updated only in OnMove, not in OnResize.
        /// </summary>
        private FormWindowState m_windowState;
        /// <summary>
        /// When false, SaveState writes a Minimized state as Normal.
        /// </summary>
        private bool m_allowSaveMinimized = false;

        public PersistWindowState()
		{
		}

		public void SaveState()
		{
			// CreateSubKey opens the key under HKEY_CURRENT_USER, or creates it if it does not
			// exist.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_regPath);

            key.SetValue("trace", (m_parent.trace)?"1":"0");
            key.SetValue("sound", (m_parent.sound) ? "1" : "0");
            key.SetValue("popup", (m_parent.popup) ? "1" : "0");
            key.SetValue("resetLog", (m_parent.resetLog) ? "1" : "0");
            key.SetValue("timeSync", m_parent.timeSync);

            key.SetValue("Left", m_normalLeft);
			key.SetValue("Top", m_normalTop);
			key.SetValue("Width", m_normalWidth);
			key.SetValue("Height", m_normalHeight);

			foreach(Control ctl in m_parent.Controls)
			{
				// Values are keyed by control name plus a suffix, so a control named "tree" gets
				// "treeWidth". Controls that share a name write to the same values.
				key.SetValue( ctl.Name + "Width", ctl.Width );
				key.SetValue( ctl.Name + "Height", ctl.Height );
				key.SetValue( ctl.Name + "Top", ctl.Top );
				key.SetValue( ctl.Name + "Left", ctl.Left );
			}

			key.SetValue("S1", s1.SplitPosition);
			key.SetValue("S2", s2.SplitPosition);

            // Writing Normal here keeps the next LoadState from reopening the window minimized.
            if (!m_allowSaveMinimized && m_windowState == FormWindowState.Minimized)
                m_windowState = FormWindowState.Normal;
			key.SetValue("WindowState", (int)m_windowState);
			key.Close();
		}

		public MainForm Parent
		{
			get
			{
				return m_parent;
			}
			// Left and top stay zero until the first Move event after this point.
			set
			{
				m_parent = value;
				m_parent.Resize += new System.EventHandler(OnResize);
				m_parent.Move += new System.EventHandler(OnMove);
				m_normalWidth = m_parent.Width;
				m_normalHeight = m_parent.Height;
			}
		}

		public string RegistryPath
		{
			get
			{
				return m_regPath;
			}
			set
			{
				m_regPath = value;
			}
		}

        public bool AllowSaveMinimized
        {
            set
            {
                m_allowSaveMinimized = value;
            }
        }

		private void OnResize(object sender, System.EventArgs e)
		{
			// Only Normal bounds are recorded, so maximizing does not overwrite the restore size.
			if(m_parent.WindowState == FormWindowState.Normal)
			{
				m_normalWidth = m_parent.Width;
				m_normalHeight = m_parent.Height;
			}
		}

		private void OnMove(object sender, System.EventArgs e)
		{
			if(m_parent.WindowState == FormWindowState.Normal)
			{
				m_normalLeft = m_parent.Left;
				m_normalTop = m_parent.Top;
			}
			m_windowState = m_parent.WindowState;
		}

		public void LoadState()
		{
			// OpenSubKey returns null when the key is missing, as on first run, and the form is
			// then left unchanged.
			RegistryKey key = Registry.CurrentUser.OpenSubKey ( m_regPath );
			if ( null != key )
            {
                object o = key.GetValue("popup");
                // Only the string "1" sets a flag true; any other string sets it false.
                if (o != null) m_parent.popup = ((string)o == "1");
                o = key.GetValue("sound");
                if (o != null) m_parent.sound = ((string)o == "1");
                o = key.GetValue("trace");
                if (o != null) m_parent.trace = ((string)o == "1");
                o = key.GetValue("resetLog");
                if (o != null) m_parent.resetLog = ((string)o == "1");
                o = key.GetValue("timeSync");
                // A missing or empty value falls back to "15".
                if (o != null && o.ToString() != "") m_parent.timeSync = (o.ToString ());
                else m_parent.timeSync = "15";

                // Each default is the form's current value, so a missing entry leaves that
                // property unchanged. The cast to int expects the integer values that SaveState
                // writes.
                int left = (int)key.GetValue("Left", m_parent.Left);
                int top = (int)key.GetValue("Top", m_parent.Top);
                int width = (int)key.GetValue("Width", m_parent.Width);
                int height = (int)key.GetValue("Height", m_parent.Height);
                FormWindowState state = (FormWindowState)key.GetValue("WindowState", (int)m_parent.WindowState);

                m_parent.Location = new Point(left, top);
                m_parent.Size = new Size(width, height);
                // Have to set state after size/position has been set
                m_parent.WindowState = state;

                foreach(Control ctl in m_parent.Controls)
                {
                    // A control with no saved entries keeps its current bounds.
                    ctl.Width = (int)key.GetValue( ctl.Name + "Width", ctl.Width );
                    ctl.Height = (int)key.GetValue( ctl.Name + "Height", ctl.Height );
                    ctl.Top = (int)key.GetValue( ctl.Name + "Top", ctl.Top );
                    ctl.Left = (int)key.GetValue( ctl.Name + "Left", ctl.Left );
                }

                s1.SplitPosition = (int)key.GetValue("S1", s1.SplitPosition);
				s2.SplitPosition = (int)key.GetValue("S2", s2.SplitPosition);
				key.Close();
			}
		}
	}
}
