// Stand-in for the host's emulator core (RTCV.CorruptCore): named memory domains over byte arrays,
// the intensity value and the step events, which a host raises with StepActions.Step.
using System;
using System.Collections.Generic;

namespace RTCV.CorruptCore
{
    public abstract class MemoryInterface
    {
        public abstract string Name { get; }
        public abstract long Size { get; }
        public abstract byte PeekByte(long address);
        public abstract void PokeByte(long address, byte value);

        /// <summary>The end address is exclusive.</summary>
        public byte[] PeekBytes(long startAddress, long endAddress, bool raw)
        {
            var bytes = new byte[endAddress - startAddress];
            for (long i = 0; i < bytes.Length; i++)
                bytes[i] = PeekByte(startAddress + i);
            return bytes;
        }

        public void PokeBytes(long address, byte[] data, bool raw)
        {
            for (long i = 0; i < data.Length; i++)
                PokeByte(address + i, data[i]);
        }
    }

    public class MemoryDomainProxy : MemoryInterface
    {
        private readonly string name;
        private readonly byte[] memory;

        public MemoryDomainProxy(string name, byte[] memory)
        {
            this.name = name;
            this.memory = memory;
        }

        public override string Name => name;
        public override long Size => memory.LongLength;
        public override byte PeekByte(long address) => memory[address];
        public override void PokeByte(long address, byte value) => memory[address] = value;
    }

    public class VirtualMemoryDomain : MemoryDomainProxy
    {
        public VirtualMemoryDomain(string name, byte[] memory) : base(name, memory) { }
    }

    public static class MemoryDomains
    {
        private static readonly Dictionary<string, MemoryInterface> domains = new Dictionary<string, MemoryInterface>();

        public static void Register(MemoryInterface domain) => domains[domain.Name] = domain;

        public static MemoryInterface GetInterface(string name) => name != null && domains.TryGetValue(name, out var domain) ? domain : null;
    }

    public static class RtcCore
    {
        public static long Intensity { get; set; }
    }

    public static class StepActions
    {
        public static event EventHandler StepStart;
        public static event EventHandler StepEnd;

        /// <summary>One emulated step: StepStart, then StepEnd.</summary>
        public static void Step()
        {
            StepStart?.Invoke(null, EventArgs.Empty);
            StepEnd?.Invoke(null, EventArgs.Empty);
        }
    }

    public class BlastUnit { }

    public class BlastLayer { }

    public class SaveStateKey { }
}
