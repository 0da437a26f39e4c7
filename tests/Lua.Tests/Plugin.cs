using Lua;
using RTCV.CorruptCore;
using RTCV.NetCore;
using RTCV.PluginHost;
using Xunit;

// LuaManager and PluginCore keep process-wide state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lua.Tests
{
    /// <summary>Does the host's part: both sides started in this process, the emulator side current.</summary>
    internal static class Plugin
    {
        public static byte[] Start()
        {
            foreach (var side in new[] { RTCSide.Client, RTCSide.Server, RTCSide.Client })
                new PluginCore().Start(side);
            var ram = new byte[256];
            MemoryDomains.Register(new MemoryDomainProxy("RAM", ram));
            return ram;
        }

        public static object Send(string endpoint, string command, string code) => LocalNetCoreRouter.Route(endpoint, command, code, true);

        public static void Run(string code) => Send("Lua_EMU", "Lua_EXECUTE", code);
    }
}
