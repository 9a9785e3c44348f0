using System;
using System.Collections.Generic;
using SelbeBex.Statics;

namespace ZalbeTro
{
    /// <summary>
    /// A scale plug-in found in the plug-in folder, with an instance of its scale.
    /// </summary>
    public class AvailableScalePlugin
    {
        public AvailableScalePlugin(PluginServices.AvailablePlugin pPlugin, VScale pScale)
        {
            Plugin = pPlugin;
            Scale = pScale;
        }

        public PluginServices.AvailablePlugin Plugin { get; private set; }

        public VScale Scale { get; private set; }
    }

    /// <summary>
    /// Lists the serial scale plug-ins (classes implementing IVSerialScale) of the dlls in PluginPath.
    /// </summary>
    public class SerialScalePluginSelector
    {
        public string PluginPath { get; set; } = "";

        public List<AvailableScalePlugin> GetAvailableScales()
        {
            List<AvailableScalePlugin> myReturn = new List<AvailableScalePlugin>();
            foreach (PluginServices.AvailablePlugin plugin in PluginServices.findPlugins(PluginPath, typeof(IVSerialScale).Name))
            {
                VScale scale = PluginServices.createInstance(plugin) as VScale;
                if (scale != null)
                    myReturn.Add(new AvailableScalePlugin(plugin, scale));
            }
            return myReturn;
        }
    }
}
