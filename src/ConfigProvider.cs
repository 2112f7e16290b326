using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections;


namespace UiSmartphone
{
	/// <summary>
	/// Process-wide settings loaded once, when the type is first used, from SecureID.Config next to
	/// the assembly.
	/// </summary>
	internal class ConfigProvider
	{
		private static readonly ConfigProvider instance = new ConfigProvider();

		private Hashtable appSettings = new Hashtable();

		private ConfigProvider()
		{
			LoadConfig();
		}

		internal static ConfigProvider Instance
		{
			get { return instance; }
		}

		private void LoadConfig()
		{
			// Load Config.
			XmlTextReader xr = null;
			try
			{
				// find working directory, ie. application path and name
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string configFile = path + "\\SecureID.Config";
				xr = new XmlTextReader(configFile);
				// Clearing the resolver stops external entities and DTDs from being fetched while
				// the file is read.
				xr.XmlResolver = null;
				while (xr.Read())
				{
					if (xr.NodeType == XmlNodeType.Element && xr.Name == "add")
					{
						xr.MoveToAttribute("key");
						string key = xr.Value;
						xr.MoveToAttribute("value");
						string val = xr.Value;
						// A duplicate key throws here and ends the read loop through the empty
						// catch below. Settings already added are kept and the rest of the file is
						// skipped.
						appSettings.Add(key, val);
					}
				}
			}
			catch (Exception)
			{

			}
			finally
			{
				// The file is released whether the read finished or stopped early.
				if (xr != null)
					xr.Close();
			}
			// Sets isSmartphone from the platform name reported by the system, replacing any value
			// the config file gave. If the call returns 0, the key is left as the file had it (or
			// missing, so IsSmartphone falls back to false). If the call throws, the platform is
			// assumed to be a Smartphone.
			try
			{
				StringBuilder platformName = new StringBuilder(256);
				if (Win32.SysParamAsString(257, platformName.Capacity, platformName, 0) != 0)
				{
					if (platformName.ToString() == "SmartPhone")
					{
						appSettings["isSmartphone"] = "true";
					}
					else
					{
						appSettings["isSmartphone"] = "false";
					}
				}
			}
			catch
			{
				appSettings["isSmartphone"] = "true";
			}
		}

		/// <summary>
		/// Accepts "1"/"true" and "0"/"false" case-insensitively. Missing keys and any other text
		/// return bDefault.
		/// </summary>
		private bool getBoolean(string key, bool bDefault)
		{
			try
			{
				string s = appSettings[key].ToString();
				s = s.ToLower();
				if ((s.Equals("1")) || (s.Equals("true")))
				{
					return true;
				}
				if ((s.Equals("0")) || (s.Equals("false")))
				{
					return false;
				}
				return bDefault;
			}
			catch (Exception)
			{
			}
			return bDefault;
		}


		internal bool IsSmartphone
		{
			get { return getBoolean("isSmartphone", false); }
		}

		/// <summary>
		/// Returns true when running on PocketPC.
		/// </summary>
		public bool IsPocketPc
		{
			get { return !IsSmartphone; }
		}

		internal bool ManualURL
		{
			get { return getBoolean("manualURLsAllowed", true); }
		}

		internal bool TsfAllowed
		{
			get { return getBoolean("numericinput", true); }
		}
		internal bool FileAllowed
		{
			get { return getBoolean("fileimport", true); }
		}
		internal bool CtkipAllowed
		{
			get { return getBoolean("webdownload", true); }
		}
		internal bool DemoEnabled
		{
			get { return getBoolean("enabledemo", false); }
		}
		internal bool CopyEnabled
		{
			// Copy is always off on Smartphone, whatever the file says.
			get { return getBoolean("copyenable", true) && !IsSmartphone; }
		}

		internal bool InstallAllowed
		{
			get { return this.FileAllowed || this.TsfAllowed || this.CtkipAllowed; }
		}

		internal string ctkipURL
		{
			get
			{
				// Used when webdownloadurl is absent from the settings.
				string returnValue = "https://";
				if (appSettings.Contains("webdownloadurl"))
				{
					returnValue = appSettings["webdownloadurl"].ToString();
				}
				return returnValue;
			}
		}

	}
}
