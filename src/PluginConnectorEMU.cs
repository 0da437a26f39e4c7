/*
 * Registers itself as the EMU_SIDE endpoint and receives what LuaManager routes to the emulator
 * side. Coroutine-creation and execute commands are dispatched to LuaManager's local string
 * overloads, with the payload read as a string.
 */
using RTCV.NetCore;

namespace Lua
{
    class PluginConnectorEMU : IRoutable
    {
        public PluginConnectorEMU()
        {
            LocalNetCoreRouter.registerEndpoint<PluginConnectorEMU>(this, Routing.Endpoints.EMU_SIDE);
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
            }
            // Any other message type is ignored, and e.returnMessage is returned unchanged.
            return e.returnMessage;
        }
    }
}
