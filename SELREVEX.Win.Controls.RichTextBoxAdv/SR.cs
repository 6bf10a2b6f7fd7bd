/*
 * Serves localized strings and typed values through one shared ResourceManager held by a lazily
 * created singleton. The manager comes from probing an assembly for a table whose base name joins
 * a namespace with this assembly's simple name. When no probe yields a loadable en-US resource
 * set, it falls back to the built-in Resources table. Every getter goes through GetLoader, so the
 * first lookup fixes the default choice. SetResources can later pick another assembly and replace
 * the manager.
 */
namespace SELREVEX.Win.Controls.RichTextBoxAdv
{
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Resources;
	using System.Windows;

	internal sealed class SR
	{
		/// <summary>
		/// Read by every getter; SetResources may replace it after construction, so lookups see the
		/// latest assignment.
		/// </summary>
		private ResourceManager resources;
		/// <summary>
		/// Single instance, created under the lock on typeof(SR) by whichever GetLoader overload
		/// runs first.
		/// </summary>
		private static SR loader;
		//Constructors

		private  SR()
		{
            Assembly assembly = null;
            string nameSpace = string.Empty;
            // Without a running WPF Application, assembly stays null and CreateLoader goes
            // straight to the built-in table.
            if (Application.Current != null)
            {
                assembly = Application.Current.GetType().Assembly;
                // Splitting FullName at commas keeps only the simple name before the first comma,
                // which serves as the probing namespace.
                nameSpace = assembly.FullName.Split(new char[1]
                {
                ','
                })[0];
            }
            this.CreateLoader(assembly, nameSpace);

        }
		private  SR(Assembly assembly,string nameSpace)
		{
            this.CreateLoader(assembly, nameSpace);
        }

        private void CreateLoader(Assembly assembly, string nameSpace)
        {
            ResourceManager manager = null;
            if (assembly != null)
            {
                // The manifest-checked lookup runs first; the alternate base name is tried only
                // when it yields no loadable table.
                manager = GetLocalizedResourceManager(assembly, nameSpace, false);
                if (manager == null)
                    manager = GetLocalizedResourceManager(assembly, nameSpace, true);
            }

            if (manager == null)
                resources = Resources.SELREVEX_SfRichTextRibbon_WPF.ResourceManager;
            else
                resources = manager;
        }
		//Singleton loader
		private static SR GetLoader()
		{
			// Both overloads share this lock, so only one SR is built and the first caller decides
			// which constructor runs.
			lock (typeof(SR))
			{
				if (loader == null)
					loader = new SR();
				
				return loader;
			}
		}
		//Singleton loader
		private static SR GetLoader(Assembly assembly, string nameSpace)
		{
			lock (typeof(SR))
			{
				if (loader == null)
					loader = new SR(assembly, nameSpace);

				return loader;
			}
		}

        public static void SetResources(Assembly assembly, string nameSpace)
        {
            // If the singleton already exists, these arguments do not rebuild it; the assignment
            // below still replaces its resources.
            SR loader = GetLoader(assembly: assembly, nameSpace: nameSpace);
            ResourceManager manager = GetLocalizedResourceManager(assembly, nameSpace, false);
            if (manager == null)
                manager = GetLocalizedResourceManager(assembly, nameSpace, true);

            if (manager == null)
            {
                // Reached only when the caller's assembly has no table, so the host application's
                // assembly replaces it before the two lookups below.
                assembly = Application.Current.GetType().Assembly;
                nameSpace = assembly.FullName.Split(new char[1] { ',' })[0];
            }

            if (manager == null)
                manager = GetLocalizedResourceManager(assembly, nameSpace, false);

            if (manager == null)
                manager = GetLocalizedResourceManager(assembly, nameSpace, true);

            // Neither assembly produced a loadable table, so the built-in one is used.
            if (manager == null)
                loader.resources = SELREVEX.Win.Controls.RichTextBoxAdv.Resources.SELREVEX_SfRichTextRibbon_WPF.ResourceManager;
            else
                loader.resources = manager;
        }

		/// <summary>
		/// Returns a manager only if it can load an en-US resource set; any exception along the way
		/// yields null.
		/// </summary>
		private static ResourceManager GetLocalizedResourceManager(Assembly assembly, string nameSpace, bool tryDiffBaseName)
		{
			try
			{
				CultureInfo culture = new CultureInfo("en-US");
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				ResourceManager resourceManager = null;

				if (tryDiffBaseName)
				{
					// Base name is the namespace plus this assembly's simple name, e.g. nameSpace
					// "App" and simple name "X" give "App.X".
					resourceManager = new ResourceManager(string.Format("{0}.{1}", nameSpace, executingAssembly.FullName.Split(new char[1] { ',' })[0]), assembly);
				}
				else
				{
					bool findResource = false;
					// Exact, case-sensitive comparison; for the example above it looks for
					// "App.Resources.X.resources".
					foreach (var item in assembly.GetManifestResourceNames())
					{
						if(item.Equals(string.Format("{0}.Resources.{1}.resources",nameSpace,executingAssembly.FullName.Split(new char[1] { ',' })[0])))
						{
							findResource = true;
							break;
						}
					}
					// When the probed assembly lacks the table, this assembly's own table under
					// its fixed namespace is tried instead, so this branch can succeed even for
					// another assembly.
					if (findResource)
					{
						resourceManager = new ResourceManager(string.Format("{0}.Resources.{1}", nameSpace, executingAssembly.FullName.Split(new char[1] { ',' })[0]), assembly);
					}
					else
						resourceManager = new ResourceManager(string.Format("SELREVEX.Win.Controls.RichTextBoxAdv.Resources.{0}", executingAssembly.FullName.Split(new char[1] { ',' })[0]), executingAssembly);
                }
			

				// GetResourceSet with createIfNotExists and tryParents set forces the table to
				// load now, so a base name without a table is rejected here (null set or
				// exception) rather than at lookup time.
				if ((resourceManager != null) && (resourceManager.GetResourceSet(culture, true, true) != null))
					return resourceManager;
			}
			catch
			{
				return null;
			}

			return null;
		}
        public static void ReleaseResources()
        {
            // Reads the field directly rather than calling GetLoader, so a loader must already
            // exist from a prior lookup or SetResources call.
            SR.loader.resources.ReleaseAllResources();
        }
		//Resource Loader
		public static string GetString(CultureInfo culture, string name, params object[] args)
		{
			SR loader = GetLoader();
			if (loader == null)
				return null;
			// A null culture makes ResourceManager use the current UI culture. Formatting happens
			// only for a found string with at least one argument. Any exception, including a
			// format mismatch, returns the key name itself.
			try
			{
				string item = loader.resources.GetString(name, culture);
				if (item != null && args != null && args.Length != 0)
					return string.Format(item, args);
				return item;
			}
			catch
			{
				return name;
			}
		}

		public static string GetString(string name)
		{
			// With two arguments this binds to the non-params GetString(CultureInfo, string),
			// whose failure path differs from the formatting overload.
			return SR.GetString((CultureInfo) null, name);
		}

		public static string GetString(string name, params object[] args)
		{
			return SR.GetString((CultureInfo) null, name, args);
		}

		//Resource Loader
		public static string GetString(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			
			if (loader == null)
				return null;
			
			string returnString = "";
			
			try
			{
				returnString = loader.resources.GetString(name, culture);
			}
			catch
			{
				// On a lookup exception, retries the name against the built-in table with the
				// current UI culture; a name missing there gives null.
				returnString = SELREVEX.Win.Controls.RichTextBoxAdv.Resources.SELREVEX_SfRichTextRibbon_WPF.ResourceManager.GetString(name);
			}
			return returnString;
		}
		//Resource Loader
		public static Object GetObject(CultureInfo culture, string name)
		{
            SR loader = GetLoader();
            if (loader == null)
                return null;

            // Unlike the typed getters, exceptions pass through to the caller, and a missing name
            // returns null.
            return loader.resources.GetObject(name, culture);
		}

		public static object GetObject(string name)
		{
			return SR.GetObject((CultureInfo) null, name);
		}
		//Resource Loader
		public static bool GetBoolean(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			bool returnValue = false;
			
			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);
				
				// The is test needs the exact boxed type; any other stored type or a missing name
				// leaves false.
				if (item is bool)
					returnValue = (bool)item;
			}

			return returnValue;
		}

		public static bool GetBoolean(string name)
		{
			return SR.GetBoolean((CultureInfo) null, name);
		}
		//Resource Loader
		public static byte GetByte(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			byte returnValue = 0;
			
			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);
				
				// A missing name or another stored type returns 0.
				if (item is byte)
					returnValue = (byte)item;
			}

			return returnValue;
		}

		public static byte GetByte(string name)
		{
			return GetByte((CultureInfo) null, name);
		}
		//Resource Loader
		public static char GetChar(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			char returnValue = '\0';
			
			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);
				
				if (item is char)
					returnValue = (char)item;
			}

			return returnValue;
		}

		public static char GetChar(string name)
		{
			return SR.GetChar((CultureInfo) null, name);
		}
		//Resource Loader
		public static double GetDouble(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			double returnValue = 0;
			
			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);
				
				if (item is double)
					returnValue = (double)item;
			}

			return returnValue;
		}

		public static double GetDouble(string name)
		{
			return SR.GetDouble((CultureInfo) null, name);
		}
		//Resource Loader
		public static float GetFloat(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			float returnValue = 0;
			
			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);
				
				if (item is float)
					returnValue = (float)item;
			}

			return returnValue;
		}

		public static float GetFloat(string name)
		{
			return SR.GetFloat((CultureInfo) null, name);
		}

		public static int GetInt(string name)
		{
			return SR.GetInt((CultureInfo) null, name);
		}
		//Resource Loader
		public static int GetInt(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			int returnValue = 0;

			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);

				if (item is int)
					returnValue = (int)item;
			}

			return returnValue;
		}

		public static long GetLong(string name)
		{
			return SR.GetLong((CultureInfo) null, name);
		}
		//Resource Loader
		public static long GetLong(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			long returnValue = 0;

			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);

				// Exact type match: a value stored as int fails the long test and yields 0, not a
				// widened value.
				if (item is long)
					returnValue = (long)item;
			}

			return returnValue;
		}
		//Resource Loader
		public static short GetShort(CultureInfo culture, string name)
		{
			SR loader = GetLoader();
			short returnValue = 0;

			if (loader != null)
			{
				object item = loader.resources.GetObject(name, culture);

				if (item is short)
					returnValue = (short)item;
			}

			return returnValue;
		}

		public static short GetShort(string name)
		{
			return SR.GetShort((CultureInfo) null, name);
		}
	}
}
