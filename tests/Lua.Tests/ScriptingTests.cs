/*
 * Runs Lua through the plugin's Lua_EMU endpoint and checks the effects in the RAM array. The
 * tests cover memory bindings, per-step coroutines, routing between the UI and emulator sides,
 * comparisons, shared bindings and the intensity setting. Each test gets fresh RAM from
 * Plugin.Start, which leaves the emulator (Client) side current. Some tests switch that side, and
 * LuaManager state is process-wide, which is why parallel runs are disabled.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using RTCV.Common;
using RTCV.CorruptCore;
using RTCV.NetCore;
using RTCV.PluginHost;
using RTCV.UI;
using Xunit;

namespace Lua.Tests
{
    public class ScriptingTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts from a new zeroed
        /// 256-byte domain.
        /// </summary>
        private readonly byte[] ram = Plugin.Start();

        [Fact]
        public void ExecuteRunsCodeAndAScriptErrorReachesTheSender()
        {
            Plugin.Run("Emulator.PokeByte('RAM', 1, 42)");
            Assert.Equal(42, ram[1]);

            // An error raised inside the script comes back to the C# caller as an
            // InterpreterException.
            var error = Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("error('boom')"));
            Assert.Contains("boom", error.Message);
        }

        [Fact]
        public void MemoryBindings()
        {
            // Bytes 8 to 15 hold 1 to 8, so Get32 at 8 is 0x04030201 read little-endian. Likewise,
            // the bytes from 9 are {2,3,...}.
            Plugin.Run(@"
                Emulator.PokeBytes('RAM', 8, {1, 2, 3, 4, 5, 6, 7, 8})
                Emulator.PokeByte('RAM', 16, 9)
                local bytes = Emulator.PeekBytes('RAM', 8, 3)
                assert(#bytes == 3 and bytes[1] == 1 and bytes[3] == 3)
                assert(Emulator.PeekByte('RAM', 16) == 9)
                assert(Emulator.Get32('RAM', 8) == 0x04030201)
                assert(Emulator.Get64('RAM', 8) == 0x0807060504030201)
                assert(Emulator.DomainBytesAreEqual('RAM', 9, {2, 3}))
                assert(not Emulator.DomainBytesAreEqual('RAM', 9, {2, 4}))
                assert(Emulator.DomainByteIsEqual('RAM', 16, 9))
            ");
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new ArraySegment<byte>(ram, 8, 4));

            var missing = Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("Emulator.PeekByte('ROM', 0)"));
            Assert.Contains("Lua Exception: Exception occured in C# function PeekByte: Memory Domain [ROM] does not exist.", missing.Message);
            // Seven bytes from 250 would end at 257, past the end of the domain.
            var outside = Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("Emulator.PokeBytes('RAM', 250, {1, 2, 3, 4, 5, 6, 7})"));
            Assert.Contains("out-of-bounds address range 250-257", outside.Message);
            // A single-byte write reports the address alone rather than a range.
            var pastEnd = Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("Emulator.PokeByte('RAM', 256, 1)"));
            Assert.Contains("out-of-bounds address 256", pastEnd.Message);
        }

        [Fact]
        public void CoroutinesStepOncePerStepAndAreDroppedWhenDead()
        {
            // The start coroutine writes ram[2] before yielding and again after resuming. The end
            // coroutine copies ram[2] into ram[3] and never yields.
            Plugin.Send("Lua_EMU", "Lua_CREATE_COROUTINE_STEPSTART",
                "function() Emulator.PokeByte('RAM', 2, 1) coroutine.yield() Emulator.PokeByte('RAM', 2, 2) end");
            Plugin.Run("StepActions.AddCoroutineEnd(\"function() Emulator.PokeByte('RAM', 3, Emulator.PeekByte('RAM', 2)) end\")");
            Assert.Equal(0, ram[2]);

            StepActions.Step();
            // First step: the start coroutine runs up to its yield, and then the end coroutine
            // copies 1 into ram[3].
            Assert.Equal(new byte[] { 1, 1 }, new ArraySegment<byte>(ram, 2, 2));
            StepActions.Step();
            // Second step: the start coroutine finishes with 2. The end coroutine died after the
            // first step and is gone, so ram[3] stays 1.
            Assert.Equal(new byte[] { 2, 1 }, new ArraySegment<byte>(ram, 2, 2));
            ram[2] = 0;
            // Both coroutines are dead now, so nothing writes ram[2] again.
            StepActions.Step(); // resuming a dead coroutine would throw
            Assert.Equal(0, ram[2]);
        }

        /// <summary>
        /// Stands in for an endpoint and records each message's type and value as one string.
        /// </summary>
        private class Recorder : IRoutable
        {
            public readonly List<string> Received = new List<string>();

            public object OnMessageReceived(object sender, NetCoreEventArgs e)
            {
                var message = (NetCoreAdvancedMessage)e.message;
                Received.Add(message.Type + " " + message.objectValue);
                return null;
            }
        }

        [Fact]
        public void SideRoutingRunsHereOrSendsToTheOtherSide()
        {
            var ui = new Recorder();
            LocalNetCoreRouter.registerEndpoint(ui, "Lua_RTC");
            // With the Client side current, emulator calls run here, while UI and Server calls are
            // sent to Lua_RTC. A Both coroutine runs locally and is also sent.
            LuaManager.ExecuteOnEmulator("Emulator.PokeByte('RAM', 4, 4)");
            LuaManager.ExecuteOnUI("a()");
            LuaManager.AddCoroutineStart(RTCSide.Server, "s");
            LuaManager.AddCoroutineEnd(RTCSide.Both, "function() Emulator.PokeByte('RAM', 5, 5) end");
            StepActions.Step();
            Assert.Equal(new byte[] { 4, 5 }, new ArraySegment<byte>(ram, 4, 2));
            Assert.Equal(new[] { "Lua_EXECUTE a()", "Lua_CREATE_COROUTINE_STEPSTART s",
                "Lua_CREATE_COROUTINE_STEPEND function() Emulator.PokeByte('RAM', 5, 5) end" }, ui.Received);

            // Making Server current reverses the routing: UI calls run here, and emulator and
            // Client calls go to Lua_EMU.
            new PluginCore().Start(RTCSide.Server);
            var emulator = new Recorder();
            LocalNetCoreRouter.registerEndpoint(emulator, "Lua_EMU");
            LuaManager.ExecuteOnUI("Emulator.PokeByte('RAM', 6, 6)");
            LuaManager.ExecuteOnEmulator("e()");
            LuaManager.AddCoroutineStart(RTCSide.Client, "c");
            Assert.Equal(6, ram[6]);
            Assert.Equal(new[] { "Lua_EXECUTE e()", "Lua_CREATE_COROUTINE_STEPSTART c" }, emulator.Received);
        }

        [Fact]
        public void ByteComparisons()
        {
            // {1,0} as a number is 256, which is greater than 255. Before and After are the same
            // values as Less and Greater.
            Plugin.Run(@"
                assert(Emulator.CompareBytes({1, 0}, {0, 255}) == Comparison.Result.Greater)
                assert(Emulator.CompareBytes({0, 1}, {1}) == Comparison.Result.Equal)
                assert(Emulator.CompareBytes({2}, {0, 3}) == Comparison.Result.Less)
                assert(Comparison.Result.Before == -1 and Comparison.Result.After == 1)
                assert(Emulator.BytesAreEqual({1, 2}, {1, 2}) and not Emulator.BytesAreEqual({1, 2}, {1}))
            ");
        }

        [Fact]
        public void SharedBindings()
        {
            ram[6] = 77;
            // The nested Route runs a second script, and that script's write shows up in ram[7].
            Plugin.Run(@"
                local domain = MemoryDomains.GetInterface('RAM')
                assert(domain.Name == 'RAM' and domain:PeekByte(6) == 77)
                assert(Bit.And(12, 10) == 8 and Bit.Or(12, 10) == 14 and Bit.Xor(12, 10) == 6)
                assert(NetCore.Endpoints.Vanguard == 'VANGUARD' and NetCore.Endpoints.CorruptCore == 'CORRUPTCORE')
                assert(NetCore.Commands.Basic.SaveSavestate == 'SAVESAVESTATE')
                NetCore.Route('Lua_EMU', 'Lua_EXECUTE', ""Emulator.PokeByte('RAM', 7, 7)"")
            ");
            Assert.Equal(7, ram[7]);

            // An error in the nested script arrives as a plain Exception, and its message starts
            // with the inner script's location.
            var error = Assert.Throws<Exception>(() => Plugin.Run("NetCore.Route('Lua_EMU', 'Lua_EXECUTE', \"error('inner')\")"));
            Assert.Equal("User Code:(1,5-14): inner", error.Message);
        }

        [Fact]
        public void SetIntensityReachesTheIntensityControl()
        {
            // The setter must update both RtcCore.Intensity and the form's intensity control.
            Plugin.Run("RtcCore.SetIntensity(42) assert(RtcCore.GetIntensity() == 42)");
            Assert.Equal(42, RtcCore.Intensity);
            Assert.Equal(42, S.GET<GlitchHarvesterIntensityForm>().multiTB_Intensity.Value);
        }

        [Fact]
        public void LunarBindIsLoadedFromLuaDll()
        {
            // .NET reports an empty Location for an assembly loaded from bytes rather than from a
            // file.
            var lunarBind = typeof(LunarBind.ScriptBindings).Assembly;
            Assert.Equal("LunarBindNetFramework", lunarBind.GetName().Name);
            Assert.Equal("", lunarBind.Location);
        }
    }
}
