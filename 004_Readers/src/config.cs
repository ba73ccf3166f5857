/*
 * A static settings store. init resolves the executable's directory, derives the config, history,
 * readers, preview and shared file paths from it, and loads config.ini into an in-memory
 * XmlDocument. Getters and SetData take backslash-separated paths, which verify maps onto nested
 * XML elements, reloading the file on each call; init must therefore run first. Outside runtime
 * mode reads return null, so the typed getters fall back to their defaults, and writes are
 * ignored. CodeFullName and DecodeFullName swap the executable directory prefix for a leading "?".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace Readers
{
	public static class config
	{
		static config() { }

		public static string ExeDir, ExeFile;

		public static SynchronizationContext context;

		public static double Space { get; set; }

		public static Action DoEvents { get; set; }

		/// <summary>
		/// Returns ConfigDir\Temp, creating the folder on first access; yields null if it cannot be
		/// created.
		/// </summary>
		public static string TempDir
			{
			get
				{
					string AttachDir = ConfigDir + @"\Temp";

					if (!Directory.Exists(AttachDir))
					{
						try { Directory.CreateDirectory(AttachDir); }
						catch { return null; }
					}

					return AttachDir;
				}
			}

		public static string sharedFileName { get; private set; }

        public static string configFile { get; set; }

		public static string ConfigDir { get; set; }

		public static bool IsLoading { get; set; }

		public static bool IsExternalOpened { get; set; }

		public static string AccessMode { get; set; }

        public static string AccessModeString

            {
            get
                {
                    // Any value other than "A", including null, reads as Guest.
                    return AccessMode == "A" ? "Admin" : "Guest";
                }
            }

        public static string historyFile;

        public static string readersFile;

        public static string previewBody;

        private static XmlElement root { get; set; }

		private static XmlDocument doc { get; set; } = new XmlDocument();

		public static ObservableCollection<object> converterList { get; set; }

		public static ObservableCollection<object> converterAllList { get; set; }

		/// <summary>
		/// Gates reading, writing and file creation, so it must be set before init for the config
		/// folder and file to be created.
		/// </summary>
		public static bool IsRuntimeMode = false;

		public static void init()
		{
			ExeFile = Assembly.GetExecutingAssembly().Location.Trim();

			// If the assembly location gives no directory, init falls back to the first
			// command-line argument, then to the assembly's CodeBase; it only fails when all three
			// throw.
			try
			{
				ExeDir = Path.GetDirectoryName(ExeFile);
			}
			catch
			{
				try { ExeDir = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0].Trim()); }
				catch
				{
					try { ExeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase); }
					catch
					{
						throw new Exception("MainDirectory not located");
					}
				}
			}

			// A resolved but missing directory shows a message box before throwing.
			if (!Directory.Exists(ExeDir))
			{
				showError();

				throw new Exception("Environment.GetCommandLinesArgs()[0]\r\nПолучена ошибка.");
            }

			ConfigDir = ExeDir + @"\config\readers";

			configFile = ConfigDir + @"\config.ini";

			historyFile = ConfigDir + @"\history.xml";

			readersFile = ConfigDir + @"\readers.ini";

			previewBody = ExeDir + @"\config\preview.body";

			sharedFileName = ConfigDir + @"\shared.txt";

			// Only runtime mode creates the folder and an empty config.ini; failures are
			// swallowed, leaving the later Load to fail and fall back.
			if (IsRuntimeMode)
			{
				try { if (!Directory.Exists(ConfigDir))
						Directory.CreateDirectory(ConfigDir); } catch { }

				try { if (!File.Exists(configFile))
						File.Create(configFile).Close(); } catch { }
			}

			// readers.ini is seeded with an empty readers root in every mode, provided its folder
			// exists.
			if (!File.Exists(readersFile))
			{
				try
				{
					var x = new XmlDocument();

					x.AppendChild(x.CreateElement("readers"));

					x.Save(readersFile);
				}
				catch { }
			}

			// An empty or malformed config.ini, such as the zero-byte one just created, makes Load
			// throw, so doc gets a bare config root, which is saved only in runtime mode.
			try { doc.Load(configFile); }
			catch ( Exception )
			{
				doc.AppendChild(doc.CreateElement("config"));

				if (IsRuntimeMode)
					Save();
			}

			root = doc.DocumentElement;
		}


		// Apart from init, so that init runs where WPF can't be loaded (the tests).
		static void showError()
		{
			MessageBox.Show(ExeDir+"\r\nТакой папки нет.\r\nОшибка при запуске.", "Directory not exists");
		}

		public static void Save()
		{
			// Save only overwrites an existing file and never creates config.ini itself.
			if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
			{
				try { doc.Save(configFile); } catch { }
			}
		}
		
		/// <summary>
		/// Reloads config.ini on each call, dropping unsaved in-memory changes, then walks one
		/// element per path segment. For example, "Window\Left" resolves config/Window/Left,
		/// creating any missing elements and saving if it added one. Returns null on a load
		/// failure, a missing root, or an empty path.
		/// </summary>
		private static XmlElement verify(string path)
		{
			try { doc.Load(configFile); } catch ( Exception ) { return null; }

			root = doc.DocumentElement;

			if (root == null) return null;

			if (string.IsNullOrEmpty(path)) return null;

			// RemoveEmptyEntries drops empty segments, so "A\\B" resolves like "A\B", and a path
			// of only backslashes returns null.
			List<string> list = path.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries).ToList();

			XmlElement rootParent = root;

			XmlElement child = null;

			bool isAdded = false;

			foreach( string x in list)
			{
				child = (XmlElement)rootParent[x];

				if (child == null)
				{
					child =  doc.CreateElement(x);

					rootParent.AppendChild(child);

					isAdded = true;
				}

				rootParent = child;
			}

			if (isAdded)
				Save();

			return child;
		}

		public static void SetData(string path, object value)
		{
			if (!IsRuntimeMode) return;

			XmlElement x = verify(path);

			if (x is null)
			  return;

			x.InnerText = (value != null ? value.ToString() : null);

			Save();
		}

		public static string GetString(string path)
		{
			if (!IsRuntimeMode) return null;

			XmlElement x = verify(path);

			return x == null ? null : x.InnerText;
		}


		public static double GetDouble(string path, double def = double.NaN)
		{
			if (double.TryParse(GetString(path), out double result))
				return result;
			else
				return def;
		}

		/// <summary>
		/// A missing or unparseable value gives a star width of 0.12.
		/// </summary>
		public static GridLength GetDoubleGrid(string path)
		{
			if (double.TryParse(GetString(path), out double result))
				return new GridLength(result, GridUnitType.Star);
			else
				return new GridLength(.12, GridUnitType.Star);
		}

		public static int GetInt(string path, int def = 0)
		{
			if (int.TryParse(GetString(path), out int result))
				return result;
			else
				return def;
		}

		/// <summary>
		/// bool.TryParse accepts "true" or "false" in any letter case; anything else returns def.
		/// </summary>
		public static bool? GetBool(string path, bool? def = null)
		{
			if (bool.TryParse(GetString(path), out bool result))
				return result;
			else
				return def;
		}

		public static Point GetPoint(string path)
		{
			string data = GetString(path);

			Point result = default;

			// A missing or malformed value yields (0,0) rather than an error. SetData writes a point in
			// the current culture ("1,5;2,5" where the decimal separator is a comma); Point.Parse reads
			// the invariant form.
			bool comma = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",";
			try { result = Point.Parse(comma ? data.Replace(',', '.').Replace(';', ',') : data); } catch { }

			return result;
		}

		public static string DecodeFullName(string fname)
		{
			// Expands a coded name, e.g. "?data\x.txt" becomes ExeDir + "\data\x.txt".
			if (!string.IsNullOrWhiteSpace(fname))
                if (fname.StartsWith("?"))
					fname = fname.Replace("?", ExeDir+@"\");

			return fname;
		}

		public static string CodeFullName(string fname)
		{
			// Inverse of DecodeFullName: ExeDir + "\data\x.txt" becomes "?data\x.txt". A name
			// equal to ExeDir with no trailing backslash is returned unchanged.
			if (!string.IsNullOrWhiteSpace(fname))
                if( fname.StartsWith(ExeDir) )
					fname = fname.Replace(ExeDir+@"\", "?");

			return fname;
		}
	}
}
