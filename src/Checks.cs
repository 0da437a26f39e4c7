/*
 * Builds the error text that C# functions hand back to Lua scripts, and checks memory-domain
 * accesses before they happen. A failed check throws MoonSharp's
 * ScriptRuntimeException.BadArgument. The argument index it passes is 0 for a missing domain, 1
 * for a bad start address and 2 for a range that runs past the end. CallerMemberName fills in the
 * calling method's name, so every message names the function the script called.
 */
using LunarBind;
using MoonSharp.Interpreter;
using RTCV.CorruptCore;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Lua
{
    public static class Checks
    {
        public const string CsharpExceptionPrefixString = "Lua Exception: Exception occured in C# function";
        public const string CsharpExceptionUnexpectedString = " Please contact the devs if you see this error.";

        /// <summary>
        /// Joins the fixed prefix, the function name and the message. For example, functionName
        /// "ReadByte" with message "bad" gives the prefix, then " ReadByte: bad". When expected is
        /// false, the request to contact the devs is added at the end.
        /// </summary>
        public static string CreateMessageString(string functionName, string message = "", bool expected = true)
        {
            return CsharpExceptionPrefixString
                   + " "
                   + functionName
                   + ": "
                   + message
                   + (expected ? "" : CsharpExceptionUnexpectedString);
        }

        /// <summary>
        /// Pads odd-length hex with one leading zero so bytes line up in messages; "ABC" becomes
        /// "0ABC", while "AB" is returned as is.
        /// </summary>
        private static string PatchHexRep(string hex)
        {
            if (hex.Length % 2 == 0)
                return hex;
            return hex.PadLeft(hex.Length + 1, '0');
        }

        /// <summary>
        /// Range form: the start must lie in 0..Size and the end (addr + range) must not pass Size.
        /// With Size 0x100, addr 0xFF and range 2, the end 0x101 fails the second check, which
        /// reports argument index 2.
        /// </summary>
        public static void MemoryInterfaceAccessCheck(MemoryInterface mi,
            string miName,
            long addr,
            int range,
            [CallerMemberName] string callerName = "")
        {
            //This is a bit of a mess, but it only checks for errors sooo where's the harm.
            if (mi == null)
                throw ScriptRuntimeException.BadArgument(0,
                    callerName,
                    Checks.CreateMessageString(callerName, "Memory Domain [" + miName + "] does not exist."));

            // Allows addr == Size, unlike the single-address form, so a zero-length range that
            // ends exactly at the domain's end passes.
            if (addr < 0 || addr > mi.Size)
                throw ScriptRuntimeException.BadArgument(1,
                    callerName,
                    Checks.CreateMessageString(callerName,
                        $"Attempted to access of out-of-bounds address range {addr}-" +
                        $"{addr + range} ( 0x{PatchHexRep(addr.ToString("X"))} - 0x{PatchHexRep((addr + range).ToString("X"))} )." + Environment.NewLine
                        + $"Domain [{mi.Name}]'s max size is {mi.Size} ( 0x{PatchHexRep(mi.Size.ToString("X"))} )"));

            if (addr + range > mi.Size)
                throw ScriptRuntimeException.BadArgument(2,
                    callerName,
                    Checks.CreateMessageString(callerName,
                        $"Attempted to access of out-of-bounds address range {addr}-" +
                        $"{addr + range} ( 0x{PatchHexRep(addr.ToString("X"))} - 0x{PatchHexRep((addr + range).ToString("X"))} )." + Environment.NewLine
                        + $"Domain [{mi.Name}]'s max size is {mi.Size} ( 0x{PatchHexRep(mi.Size.ToString("X"))} )"));
        }

        /// <summary>
        /// The single-address form accepts addresses 0 to Size - 1.
        /// </summary>
        public static void MemoryInterfaceAccessCheck(MemoryInterface mi,
            string miName,
            long addr,
            [CallerMemberName] string callerName = "")
        {
            //This is a bit of a mess, but it only checks for errors sooo where's the harm.
            if (mi == null)
                throw ScriptRuntimeException.BadArgument(0,
                    callerName,
                    Checks.CreateMessageString(callerName, "Memory Domain [" + miName + "] does not exist."));

            // A single address must name an existing byte, so Size itself is rejected here; the
            // range form accepts it.
            if (addr < 0 || addr >= mi.Size)
                throw ScriptRuntimeException.BadArgument(1,
                    callerName,
                    Checks.CreateMessageString(callerName,
                        $"Attempted to access of out-of-bounds address {addr} ( 0x{PatchHexRep(addr.ToString("X"))} )." + Environment.NewLine
                        + $"Domain [{mi.Name}]'s max size is {mi.Size} ( 0x{PatchHexRep(mi.Size.ToString("X"))} )"));
        }
    }
}
