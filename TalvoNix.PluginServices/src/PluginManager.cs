/*
 * Finds plugins by loading every DLL in the plugin folder under the install path, running IPlugin
 * types and collecting request consumers from IPluginRequestConsumer types. While the scan runs,
 * an assembly-resolve handler lets plugin dependencies load from the same folder, and it is
 * detached afterwards even if the scan throws. A failure in one DLL is logged and the scan moves
 * on to the next file. PostLoadPlugins fires after the scan, even when the folder is absent, and
 * the collected consumers are returned as an array.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml.Serialization;
using TalvoNix.UtilityServices.Configuration;
using System.Reflection;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.PluginServices
{
	public class PluginManager
	{
		private const string PluginFilter = "*.dll";
		private static string mPluginFolder = "Plugins";

		public static event EventHandler PostLoadPlugins;
		

		public static string PluginFolder
		{
			get
			{
				return mPluginFolder;
			}
			set 
			{
				mPluginFolder = value;
			}
		}

		/// <summary>
		/// The two strings are joined directly with no separator added, so the result depends on
		/// whether InstallPath ends with one.
		/// </summary>
		public static string FullPluginFolderPath
		{
			get
			{
			return UtilityServices.Configuration.AppConfiguration.Instance.InstallPath + PluginFolder;
			}

		}   

		public static IRequestConsumer[] LoadPlugins()
		{
			ArrayList pluginList = new ArrayList();

			string pluginInterfaceName = typeof(IPlugin).Name;
			string pluginRequestConsumerInterfaceName = typeof(IPluginRequestConsumer).Name;
			string pluginFolderPath = FullPluginFolderPath;

			
			if (System.IO.Directory.Exists(pluginFolderPath))
			{
				try
				{
					AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

					foreach (string pluginFile in System.IO.Directory.GetFiles(pluginFolderPath, PluginManager.PluginFilter))
					{
						try
						{
							Assembly pluginAssembly = Assembly.LoadFrom(new FileInfo(pluginFile).FullName);
							if (pluginAssembly != null)
							{
								foreach (Type type in pluginAssembly.GetTypes())
								{
									if (type.GetInterface(pluginInterfaceName) != null && !type.IsAbstract)
									{
										IPlugin plugin = (IPlugin)Activator.CreateInstance(type);

										plugin.Load();
									}

									// This check is separate from the IPlugin check, so a type
									// that implements both interfaces is instantiated twice, once
									// for each interface.
									if (type.GetInterface(pluginRequestConsumerInterfaceName) != null && !type.IsAbstract)
									{
										IPluginRequestConsumer plugin = (IPluginRequestConsumer)Activator.CreateInstance(type);

										IRequestConsumer[] consumers = plugin.Load();
										// A null result adds nothing to the list instead of
										// failing the file.
										if (consumers != null)
										{
											pluginList.AddRange(consumers);
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							LogManager.Log(Level.Error, "Failed to load plugin '{0}':", pluginFile);
							LogManager.Log(ex);
						}
					}
				}
				finally
				{
					AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				}
			}
				
			// Raised with a null sender whether or not any plugin loaded.
			if (PluginManager.PostLoadPlugins != null)
			{
				PluginManager.PostLoadPlugins(null, EventArgs.Empty);
			}

			CommonLogging.SharedTimer.Step("PluginManager.LoadPlugins");
			return (IRequestConsumer[])pluginList.ToArray(typeof(IRequestConsumer));
		}

		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				string assemblyName = args.Name;
				int commaIndex = assemblyName.IndexOf(",");
				if (commaIndex > -1)
				{
					assemblyName = assemblyName.Substring(0, commaIndex).Trim();
				}

				FileInfo probePath = new FileInfo(string.Format("{0}{1}{2}.dll", FullPluginFolderPath, Path.DirectorySeparatorChar, assemblyName));
				if (probePath.Exists)
				{
					return Assembly.LoadFrom(probePath.FullName);
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Error, "PluginManager failed to resolve assembly {0}.", args.Name);
				LogManager.Log(ex);
			}

			// Returning null tells the runtime this handler cannot supply the assembly, so the
			// normal load failure follows.
			return null;
		}

	}
}
