/*
 * Registers a few general helpers for Lua under explicit dotted names. They cover memory-domain
 * lookup, reading and setting the core intensity, sending arbitrary NetCore commands, and 32-bit
 * integer bit operations.
 */
namespace Lua.Bindings
{
    using LunarBind;
    using MoonSharp.Interpreter;
    using RTCV.CorruptCore;
    using RTCV.NetCore;
    using System;

    public static class SharedBindings
    {
        [LunarBindFunction("MemoryDomains.GetInterface", true)]
        public static MemoryInterface GetMemoryInterface(string domain) => MemoryDomains.GetInterface(domain);

        /// <summary>
        /// Stores the new intensity in RtcCore, then routes UPDATE_INTENSITY to the RTC side. The
        /// change is announced only after the value is set.
        /// </summary>
        [LunarBindFunction("RtcCore.SetIntensity", true)]
        internal static void SetIntensity(long intensity)
        {
            RtcCore.Intensity = intensity;
            LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.UPDATE_INTENSITY, true);
        }

        [LunarBindFunction("RtcCore.GetIntensity", true)]
        internal static long GetIntensity() => RtcCore.Intensity;

        /// <summary>
        /// Forwards an endpoint, a command and optional data to LocalNetCoreRouter. A MoonSharp
        /// InterpreterException is rewrapped as a plain Exception. That wrapper carries the
        /// exception's DecoratedMessage and keeps the original as its inner exception.
        /// </summary>
        [LunarBindFunction("NetCore.Route", true)]
        internal static void NetcoreCommand(string endpoint, string command, object data = null)
        {
            try
            {
                LocalNetCoreRouter.Route(endpoint, command, data, true);
            }
            catch (Exception ex)
            {
                if (ex is InterpreterException interpreterException)
                {
                    throw new Exception(interpreterException.DecoratedMessage, ex);
                }

                throw ex;
            }
        }
        /// <summary>
        /// The bit helpers work on 32-bit ints. For example, BitAnd(6, 3) is 2, BitOr(6, 3) is 7
        /// and BitXor(6, 3) is 5.
        /// </summary>
        [LunarBindFunction("Bit.And", true)]
        internal static int BitAnd(int a, int b) => a & b;

        [LunarBindFunction("Bit.Or", true)]
        internal static int BitOr(int a, int b) => a | b;

        [LunarBindFunction("Bit.Xor", true)]
        internal static int BitXor(int a, int b) => a ^ b;
    }
}
