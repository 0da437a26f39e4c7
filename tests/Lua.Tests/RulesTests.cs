/*
 * Checks how memory access checks and byte comparisons behave at their edges. It calls the C#
 * checks directly and also runs Lua through the plugin against a 256-byte RAM domain. A failed
 * check is a ScriptRuntimeException, and its argument number points at whichever input is at
 * fault: the domain name, the start or the length.
 */
using Lua.Bindings;
using MoonSharp.Interpreter;
using RTCV.CorruptCore;
using Xunit;

namespace Lua.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// A 0x100-byte domain, so the last valid address is 0xFF.
        /// </summary>
        private static readonly MemoryDomainProxy domain = new MemoryDomainProxy("RAM", new byte[0x100]);

        [Fact]
        public void AccessCheckBounds()
        {
            Checks.MemoryInterfaceAccessCheck(domain, "RAM", 0xFF, "Peek");
            // A range from 0xF0 with length 0x10 ends exactly at 0x100, one past the last byte,
            // and is still accepted.
            Checks.MemoryInterfaceAccessCheck(domain, "RAM", 0xF0, 0x10, "Peek");

            // A null domain is blamed on argument #1, the domain name.
            var missing = Assert.Throws<ScriptRuntimeException>(() => Checks.MemoryInterfaceAccessCheck(null, "ROM", 0, "Peek"));
            Assert.Equal("bad argument #1 to 'Peek' (Lua Exception: Exception occured in C# function Peek: Memory Domain [ROM] does not exist.)", missing.Message);
            var start = Assert.Throws<ScriptRuntimeException>(() => Checks.MemoryInterfaceAccessCheck(domain, "RAM", -1, 1, "Peek"));
            Assert.StartsWith("bad argument #2", start.Message);
            // Address 0x100 is one past the end, so a single-address check rejects it.
            Assert.Throws<ScriptRuntimeException>(() => Checks.MemoryInterfaceAccessCheck(domain, "RAM", 0x100, "Peek"));
            // The range from 0xF0 with length 0x20 runs to 0x110 (272), so the length, argument
            // #3, is blamed. The message gives both ends in decimal and in hex.
            var end = Assert.Throws<ScriptRuntimeException>(() => Checks.MemoryInterfaceAccessCheck(domain, "RAM", 0xF0, 0x20, "Peek"));
            Assert.Contains("#3 to 'Peek' (Lua Exception: Exception occured in C# function Peek: Attempted to access of out-of-bounds address range 240-272 ( 0xF0 - 0x0110 ).", end.Message);
            Assert.Contains("Domain [RAM]'s max size is 256 ( 0x0100 )", end.Message);

            Assert.EndsWith(": bad Please contact the devs if you see this error.", Checks.CreateMessageString("Peek", "bad", false));
        }

        [Fact]
        public void CompareBytesBranches()
        {
            // These cases read each array as a big-endian number in which leading zero bytes don't
            // count. For example, {1,0,0} is 0x10000, which is greater than 0x0505, and {0,7}
            // equals {7}.
            Assert.Equal(1, EmulatorBindings.CompareBytes(new byte[] { 1, 0, 0 }, new byte[] { 5, 5 }));
            Assert.Equal(-1, EmulatorBindings.CompareBytes(new byte[] { 5 }, new byte[] { 1, 0 }));
            Assert.Equal(-1, EmulatorBindings.CompareBytes(new byte[] { 0, 0, 4 }, new byte[] { 5 }));
            Assert.Equal(1, EmulatorBindings.CompareBytes(new byte[] { 2, 0 }, new byte[] { 1, 9 }));
            Assert.Equal(0, EmulatorBindings.CompareBytes(new byte[] { 0, 7 }, new byte[] { 7 }));
            Assert.Throws<ScriptRuntimeException>(() => EmulatorBindings.CompareBytes(new byte[0], null));
            // Two nulls are not reported as equal.
            Assert.False(EmulatorBindings.BytesAreEqual(null, null));
        }

        [Fact]
        public void GetReadsFromTheUpperHalfOfADomainButNotPastItsEnd()
        {
            var ram = Plugin.Start();
            ram[200] = 1;
            ram[255] = 2;
            // Get32 reads little-endian, so ram[200]=1 gives 1. Get64 at 248 covers bytes 248 to
            // 255, which puts ram[255]=2 in the top byte.
            Plugin.Run("assert(Emulator.Get32('RAM', 200) == 1) assert(Emulator.Get64('RAM', 248) == 0x0200000000000000)");

            // A 4-byte read from 253 would end at 257, one byte past the 256-byte domain.
            var error = Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("Emulator.Get32('RAM', 253)"));
            Assert.Contains("out-of-bounds address range 253-257", error.Message);
            // Likewise, an 8-byte read from 249 ends at 257.
            Assert.ThrowsAny<InterpreterException>(() => Plugin.Run("Emulator.Get64('RAM', 249)"));
        }
    }
}
