using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace SelbeBex.Statics 
{
	/// <summary>
	/// Plugin Services, a non managed "plug-in" kind solution for .NET
	/// </summary>
	public static class PluginServices 
    {
        /// <summary>
        /// Class AvailablePlugin, setup of plugins available
        /// </summary>
        public class AvailablePlugin
        {
            public string assemblyPath;
            public string className;

            public string PluginFileName
            {
                get
                {
                    string result = "";
                    try
                    {
                        if (assemblyPath != "")
                        {
                            // A null assemblyPath passes the "" check and throws inside FileInfo,
                            // which ends as "".
                            result = new FileInfo(assemblyPath).Name;
                        }
                    }
                    catch
                    {
                        result = "";
                    }
                    return result;
                }
            }

            public AvailablePlugin()
            {
            }
        }

        /// <summary>
        /// Finds the plugins, finds the collection of plugins inside a specific directory/folder
        /// </summary>
        /// <param name="pStrPath">The STR path.</param>
        /// <param name="pStrInterface">The STR interface.</param>
        /// <returns>An <code>AvailablePlugin</code> list</returns>
        public static List<AvailablePlugin> findPlugins(string pStrPath, string pStrInterface) 
        {
            //Get plugins list
            List<AvailablePlugin> pluginList = new List<AvailablePlugin>();
            // Throws if the folder is missing; unlike a load failure, that error is not caught.
            string[] strDLLs = System.IO.Directory.GetFileSystemEntries(pStrPath, "*.dll");

            //for each dll
            for (int intDLL = 0; intDLL < strDLLs.Length; intDLL++) 
            {
                //(try to) load the assembly
                try 
                {
                    // LoadFrom locks each file, and an assembly that fails to load or to list its
                    // types is skipped.
                    examineAssembly(System.Reflection.Assembly.LoadFrom(strDLLs[intDLL]), pStrInterface, pluginList);
                }
                catch (Exception) 
                {
                    //if something goes wrong, don't add it
                }
            }

            return pluginList;
        }

        /// <summary>
        /// Creates an instance of an object by Assembly path and class name.
        /// </summary>
        /// <param name="pAssemblyPath">The assembly path.</param>
        /// <param name="pClassName">Name of the class.</param>
        /// <returns>An instance of the object</returns>
        public static object createInstance(string pAssemblyPath, string pClassName) 
        {
            AvailablePlugin objPlugin = new AvailablePlugin();
            objPlugin.assemblyPath = pAssemblyPath;
            objPlugin.className = pClassName;
            return (createInstance(objPlugin));
        }

        /// <summary>
        /// Creates an instance of an object by the available plugin structure.
        /// </summary>
        /// <param name="pPluginInfo">The plugin info.</param>
        /// <returns>An instance of the object</returns>
        public static object createInstance(AvailablePlugin pPluginInfo) 
        {

            object newPluginObj;

            //(try to) load the assembly
            try 
            {
                // Returns null both on load failure and when the class is not found, since
                // CreateInstance gives null for an unknown type.
                newPluginObj = System.Reflection.Assembly.LoadFrom(pPluginInfo.assemblyPath).CreateInstance(pPluginInfo.className);
            }
            catch (Exception) 
            {
                return null;
            }

            return newPluginObj;
        }
      
        /// <summary>
        /// Examines the assembly.
        /// </summary>
        /// <param name="pObjDLL">The assembly as an object.</param>
        /// <param name="pStrInterface">The interface or class name.</param>
        /// <param name="pPluginList">The plugin list.</param>
        private static void examineAssembly(Assembly pObjDLL, string pStrInterface, List<AvailablePlugin> pPluginList) 
        {
            Type[] objTypes = pObjDLL.GetTypes();
            for (int intType = 0; intType < objTypes.Length; intType++) 
            {
                // Only public, non-abstract types whose interface name matches, ignoring case, are
                // listed. Interface types themselves count as abstract and are excluded.
                if ((objTypes[intType].IsPublic) && 
                    (objTypes[intType].Attributes & System.Reflection.TypeAttributes.Abstract) != TypeAttributes.Abstract && 
                    ((objTypes[intType].GetInterface(pStrInterface, true) != null))) 
                {
                    AvailablePlugin x = new AvailablePlugin();
                    // Location is the path the assembly was actually loaded from, which can differ
                    // from the scanned file if the same identity was already loaded.
                    x.assemblyPath = pObjDLL.Location;
                    x.className = objTypes[intType].FullName;
                    pPluginList.Add(x);
                }
            }
        }
    }
}
