/*
 * Registers itself as the RTC_SIDE endpoint for code that LuaManager routes to the UI side, and
 * dispatches to the same LuaManager calls as the emulator connector. It also handles one extra
 * command, UPDATE_INTENSITY.
 */
using RTCV.CorruptCore;
using RTCV.UI;
using RTCV.Common;
using RTCV.NetCore;

namespace Lua
{
    class PluginConnectorRTC : IRoutable
    {
        public PluginConnectorRTC()
        {
            LocalNetCoreRouter.registerEndpoint<PluginConnectorRTC>(this, Routing.Endpoints.RTC_SIDE);
        }

        public object OnMessageReceived(object sender, NetCoreEventArgs e)
        {
            NetCoreAdvancedMessage incomingMessage = e.message as NetCoreAdvancedMessage;
            switch (incomingMessage.Type)
            {
                case Routing.Commands.CREATE_COROUTINE_STEPSTART:
                    LuaManager.AddCoroutineStart(incomingMessage.objectValue as string);
                    break;
                case Routing.Commands.CREATE_COROUTINE_STEPEND:
                    LuaManager.AddCoroutineEnd(incomingMessage.objectValue as string);
                    break;
                case Routing.Commands.EXECUTE:
                    LuaManager.Execute(incomingMessage.objectValue as string);
                    break;
                case Routing.Commands.UPDATE_INTENSITY:
                    // Ignores the payload and copies the current RtcCore.Intensity into the Glitch
                    // Harvester intensity control. The assignment runs inside
                    // SyncObjectSingleton.FormExecute.
                    SyncObjectSingleton.FormExecute(() =>
                    {
                        S.GET<GlitchHarvesterIntensityForm>().multiTB_Intensity.Value
                            = RtcCore.Intensity;
                    });
                    break;
            }
            return e.returnMessage;
        }
    }
}
