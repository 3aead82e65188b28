using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Loads optional extension assemblies and opens the program's .config file.
	/// </summary>
	public static class AssemblyHelper
	{
		/// <summary>
		/// Loads a type from an optional product assembly, named without its "TalvoNix." prefix
		/// (e.g. "DataAccess.AzureExtensions"). Returns null when the assembly or type is not installed.
		/// </summary>
		public static Type LoadTypeFromAssembly(string assemblyName, string typeName)
		{
			foreach (string name in new[] { "TalvoNix." + assemblyName, assemblyName })
			{
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll");
				if (!File.Exists(path))
					continue;
				try
				{
					Type type = Assembly.LoadFrom(path).GetType(typeName, false);
					if (type != null)
						return type;
				}
				catch (Exception ex)
				{
					LogManager.Log(ex, string.Format("Could not load '{0}' from '{1}'.", typeName, path));
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the configuration file of the running program.
		/// </summary>
		public static System.Configuration.Configuration OpenExeConfiguration()
		{
			return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
		}
	}
}
