/*
 * Exposes emulator memory access to Lua scripts through LunarBind: reading and writing bytes,
 * reading 32- and 64-bit integers, and comparing byte arrays. Each memory method looks up a
 * MemoryInterface by domain name. It then calls Checks.MemoryInterfaceAccessCheck with the address
 * and, where more than one byte is involved, the byte count. Only after that does it read from or
 * write to the interface. CompareBytes and BytesAreEqual work only on arrays passed in by the
 * script and never touch a domain.
 */
namespace Lua.Bindings
{
    using RTCV.CorruptCore;
    using LunarBind;
    using MoonSharp.Interpreter;
    using System;

    [LunarBindIgnoreAssemblyAdd]
    [LunarBindPrefix("Emulator")]
    public static class EmulatorBindings
    {
        /// <summary>
        /// Reads numberOfBytes bytes. The interface is given a start address and an end address of
        /// address + numberOfBytes. For example, address 0x100 with 4 bytes passes 0x100 and 0x104.
        /// The raw flag is forwarded unchanged.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Gets the bytes at a specified address")]
        public static byte[] PeekBytes(string domainName, long address, int numberOfBytes, bool raw = true)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            // The byte count is passed to the check, so the whole range is checked, not just the
            // first address.
            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, numberOfBytes, nameof(PeekBytes));
            return memoryInterface.PeekBytes(address, address + numberOfBytes, raw);
        }

        /// <summary>
        /// Single-byte read. It uses the check overload that takes no count.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Gets the byte at a specified address")]
        public static byte PeekByte(string domainName, long address)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, nameof(PeekByte));
            return memoryInterface.PeekByte(address);
        }

        /// <summary>
        /// Writes the whole array starting at address. The raw flag is forwarded to the interface
        /// unchanged.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Sets the bytes at a specified address")]
        public static void PokeBytes(string domainName, long address, byte[] bytes, bool raw = true)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            // The null test has to come before the access check, because the check reads
            // bytes.Length. A null array is reported to the script as a MoonSharp bad-argument
            // error, which surfaces as a Lua error.
            if (bytes == null)
            {
                throw ScriptRuntimeException.BadArgument(2, nameof(PokeBytes), Checks.CreateMessageString(nameof(PokeBytes), "Argument bytes was null.", true));
            }

            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, bytes.Length, nameof(PokeBytes));
            memoryInterface.PokeBytes(address, bytes, raw);
        }

        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Sets the byte at a specified address")]
        public static void PokeByte(string domainName, long address, byte value)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, nameof(PokeByte));
            memoryInterface.PokeByte(address, value);
        }

        /// <summary>
        /// BitConverter reads the 4 bytes in the host's byte order. On a little-endian host, bytes
        /// 78 56 34 12 at the address give 0x12345678.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Gets the 4 bytes starting at the specified address as a 32 bit integer")]
        public static uint Get32(string domainName, long address, bool raw = true)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, 4, nameof(Get32));
            return BitConverter.ToUInt32(memoryInterface.PeekBytes(address, address + 4, raw), 0);
        }

        /// <summary>
        /// Same as Get32, but reads 8 bytes and returns a ulong in the host's byte order.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Gets the 8 bytes starting at the specified address as a 64 bit integer")]
        public static ulong Get64(string domainName, long address, bool raw = true)
        {
            MemoryInterface memoryInterface = MemoryDomains.GetInterface(domainName);
            Checks.MemoryInterfaceAccessCheck(memoryInterface, domainName, address, 8, nameof(Get64));
            return BitConverter.ToUInt64(memoryInterface.PeekBytes(address, address + 8, raw), 0);
        }

        /// <summary>
        /// Returns 1 when bytesA ranks higher, -1 when bytesB ranks higher, and 0 otherwise. A null
        /// array raises a script error before any comparison.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Compares two arrays of bytes as integer-like values")]
        public static int CompareBytes(byte[] bytesA, byte[] bytesB, bool rightToLeft = true)
        {
            if (bytesA == null)
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(CompareBytes), Checks.CreateMessageString(nameof(CompareBytes), "bytesA was null", true));
            }

            if (bytesB == null)
            {
                throw ScriptRuntimeException.BadArgument(0, nameof(CompareBytes), Checks.CreateMessageString(nameof(CompareBytes), "bytesB was null", true));
            }

            int aLen = bytesA.Length;
            int bLen = bytesB.Length;
            //take bytes with greater length for easier comparison
            byte[] trailingBytes = aLen > bLen ? bytesA : aLen == bLen ? null : bytesB;
            bool aBigger = trailingBytes == bytesA;
            int minLength = Math.Min(bytesA.Length, bytesB.Length);
            int maxLength = Math.Max(bytesA.Length, bytesB.Length); //unimplemented (sign?)
            int returned = 0;

            //if A is too big, if first bytes are over 0, it's bigger
            if (trailingBytes != null && rightToLeft)
            {
                for (int i = 0; i < (trailingBytes.Length - minLength); i++)
                {
                    if (trailingBytes[i] > 0)
                    {
                        if (aBigger)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
            }

            // Walks the overlapping bytes from each array's right end toward the left. Every
            // differing pair overwrites returned, so the last difference visited, which is the
            // leftmost in the overlap, sets the result. Example: A = {1, 0}, B = {0, 5}. The first
            // pair visited, 0 against 5, sets -1. The next pair, 1 against 0, sets 1, which is
            // what the method returns.
            for (int i = 0; i < minLength; i++)
            {
                //grab right to left
                if (rightToLeft)
                {
                    byte a = bytesA[bytesA.Length - 1 - i];
                    byte b = bytesB[bytesB.Length - 1 - i];

                    //easier comparison since both numbers are absolute
                    if (a == 0 || b == 0)
                    {
                        if (a > b)
                        {
                            returned = 1;
                        }
                        else if (b > a)
                        {
                            returned = -1;
                        }
                    }

                    if (a > b)
                    {
                        returned = 1;
                    }
                    else if (b > a)
                    {
                        returned = -1;
                    }
                }
            }

            return returned;
        }

        /// <summary>
        /// Two null arrays, or arrays of different length, give false. Two empty arrays give true.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Compares if two arrays of bytes are equal")]
        public static bool BytesAreEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }

            //most common/easiest shortcuts out of the way, now brute force away
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads exactly bytes.Length bytes from the domain at address and compares them to bytes
        /// one by one. The first mismatch returns false. An empty array reads nothing and returns
        /// true once the access check passes.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Compares an array of bytes with bytes of the same length from a specified address")]
        public static bool DomainBytesAreEqual(string domainName, long address, byte[] bytes, bool raw = true)
        {
            MemoryInterface domain = MemoryDomains.GetInterface(domainName);

            if (bytes == null)
            {
                throw ScriptRuntimeException.BadArgument(2, nameof(BytesAreEqual), Checks.CreateMessageString(nameof(BytesAreEqual), "Argument bytes was null.", true));
            }

            Checks.MemoryInterfaceAccessCheck(domain, domainName, address, bytes.Length, nameof(DomainBytesAreEqual));
            byte[] domainBytes = domain.PeekBytes(address, address + bytes.Length, raw);
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != domainBytes[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one byte from the domain and compares it with value, after the single-byte access
        /// check.
        /// </summary>
        [LunarBindFunction(null, true)]
        [LunarBindDocumentation("Compares an array of bytes with bytes of the same length from a specified address")]
        public static bool DomainByteIsEqual(string domainName, long address, byte value)
        {
            MemoryInterface domain = MemoryDomains.GetInterface(domainName);
            Checks.MemoryInterfaceAccessCheck(domain, domainName, address, nameof(DomainByteIsEqual));
            return value == domain.PeekByte(address);
        }
    }
}
