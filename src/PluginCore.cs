/*
 * Plugin entry point exported through MEF to the RTCV plugin host. Start creates the connector for
 * the side it is given, stores that side in static fields shared with the rest of the plugin, then
 * initializes LuaManager.
 */
using RTCV.CorruptCore;
using System;
using System.ComponentModel.Composition;

namespace Lua
{
    [Export(typeof(RTCV.PluginHost.IPlugin))]
    public class PluginCore : RTCV.PluginHost.IPlugin, IDisposable
    {
        public string Name => "Lua";

        public string Description => "Shared Lua Backend";

        public string Author => "ExampleAuthor";

        public Version Version => new Version(1, 0, 0);

        public RTCV.PluginHost.RTCSide SupportedSide => RTCV.PluginHost.RTCSide.Both;

        /// <summary>
        /// Holds Both until Start records the real side.
        /// </summary>
        internal static RTCV.PluginHost.RTCSide CurrentSide = RTCV.PluginHost.RTCSide.Both; //default side when created.

        /// <summary>
        /// Start sets at most one of these, and the other stays null.
        /// </summary>
        internal static PluginConnectorEMU connectorEMU = null;
        internal static PluginConnectorRTC connectorRTC = null;

        public void Dispose()
        {

        }

        /// <summary>
        /// Client creates the emulator connector and Server the RTC one; any other side creates
        /// neither. CurrentSide is set before LuaManager.Initialize runs. Returns true in every
        /// case.
        /// </summary>
        public bool Start(RTCV.PluginHost.RTCSide side)
        {
            switch(side)
            {
                case RTCV.PluginHost.RTCSide.Client:
                    connectorEMU = new PluginConnectorEMU();
                    break;
                case RTCV.PluginHost.RTCSide.Server:
                    connectorRTC = new PluginConnectorRTC();
                    break;
            }

            CurrentSide = side;

            LuaManager.Initialize();
            return true;
        }

        /// <summary>
        /// Reports success without clearing the connectors or CurrentSide.
        /// </summary>
        public bool StopPlugin()
        {
            return true;
        }
    }
}
