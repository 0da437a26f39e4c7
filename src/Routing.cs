/*
 * Holds the constant strings used for routing: command identifiers and the two endpoint names,
 * each written as PREFIX plus an underscore.
 */
namespace Lua
{
    public static class Routing
    {
        public const string PREFIX = "Lua";
        public static class Commands
        {
            /// <summary>
            /// These values are literal strings and are not built from PREFIX, so changing PREFIX
            /// leaves every command and endpoint name unchanged.
            /// </summary>
            public const string EXECUTE = "Lua_EXECUTE";
            public const string CREATE_COROUTINE_STEPEND = "Lua_CREATE_COROUTINE_STEPEND";
            public const string CREATE_COROUTINE_STEPSTART = "Lua_CREATE_COROUTINE_STEPSTART";
            public const string UPDATE_INTENSITY = "Lua_UPDATE_INTENSITY";
        }

        public static class Endpoints
        {
            public const string EMU_SIDE = "Lua_EMU";
            public const string RTC_SIDE = "Lua_RTC";
        }
    }
}
