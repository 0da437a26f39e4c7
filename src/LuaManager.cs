/*
 * Sets up one shared MoonSharp runner, once per process, and runs Lua code on it, either locally
 * or by routing it to the other RTC side. Initialize binds a set of functions chosen by side:
 * Client is the emulator side and Server the UI side. It also publishes NetCore endpoint names and
 * command constants as Lua globals, and hooks StepActions so that queued coroutines run at each
 * step start and end. The connectors that receive routed messages call back into Execute and the
 * string-only AddCoroutine methods. Those methods use sharedRunner, which stays null until
 * Initialize has run.
 */
using Lua.Bindings;
using LunarBind;
using LunarBind.Standards;
using MoonSharp.Interpreter;
using RTCV.CorruptCore;
using RTCV.NetCore;
using RTCV.PluginHost;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Lua
{
    public static class LuaManager
    {
        private static BasicScriptRunner sharedRunner = null;

        /// <summary>
        /// Queued coroutines for step end and step start; each step event prunes the entries whose
        /// state has become Dead.
        /// </summary>
        private static List<ScriptFunction> coroutinesEnd = new List<ScriptFunction>();
        private static List<ScriptFunction> coroutinesStart = new List<ScriptFunction>();

        internal static BindingList<SaveStateKey> Savestates { get; private set; } = null;

        public static ScriptBindings EmulatorOnlyBindings { get; private set; }

        public static ScriptBindings UIOnlyBindings { get; private set; }
        /// <summary>
        /// Set only as the last step of Initialize, after all bindings and event hooks are in
        /// place.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Public entry point to the internal Initialize; once the first run has finished, later
        /// calls return at once.
        /// </summary>
        public static void EnsureInitialized()
        {
            Initialize();
        }

        internal static void Initialize()
        {
            if (initialized)
                return;
            //Register globals

            UserData.DefaultAccessMode = InteropAccessMode.BackgroundOptimized;
            RegisterUserData();

            GlobalScriptBindings.BindAssemblies(Assembly.GetExecutingAssembly());
            UIOnlyBindings = new ScriptBindings();
            EmulatorOnlyBindings = new ScriptBindings();
            // Only EmulatorBindings' functions are bound here; UIOnlyBindings gets no types in
            // this method.
            EmulatorOnlyBindings.BindTypeFuncs(typeof(EmulatorBindings));

            // The runner loads only the listed core modules, so any MoonSharp module not named
            // here is not available to scripts.
            sharedRunner = new BasicScriptRunner(CoreModules.Basic
                                                    | CoreModules.GlobalConsts
                                                    | CoreModules.TableIterators
                                                    | CoreModules.String
                                                    | CoreModules.Table
                                                    | CoreModules.Math
                                                    | CoreModules.Coroutine
                                                    | CoreModules.Bit32
                                                    | CoreModules.OS_Time);
            // Only one binding set is attached to the runner, chosen by which side this process
            // is.
            if (PluginCore.CurrentSide == RTCSide.Client)
                EmulatorOnlyBindings.InitializeRunner(sharedRunner);
            else
                UIOnlyBindings.InitializeRunner(sharedRunner);

            // Endpoint names are plain strings; for example, scripts read
            // NetCore.Endpoints.Vanguard and get "VANGUARD".
            GlobalScriptBindings.AddGlobalObject("NetCore.Endpoints.Default", "DEFAULT");
            GlobalScriptBindings.AddGlobalObject("NetCore.Endpoints.CorruptCore", "CORRUPTCORE");
            GlobalScriptBindings.AddGlobalObject("NetCore.Endpoints.Vanguard", "VANGUARD");
            AddGlobalConstants("NetCore.Commands.Basic", typeof(RTCV.NetCore.Commands.Basic));
            AddGlobalConstants("NetCore.Commands.Emulator", typeof(RTCV.NetCore.Commands.Emulator));
            AddGlobalConstants("NetCore.Commands.Remote", typeof(RTCV.NetCore.Commands.Remote));
            // Hooked once, because the initialized guard stops later calls from reaching this
            // point.
            StepActions.StepStart += StepActions_StepStart;
            StepActions.StepEnd += StepActions_StepEnd;
            initialized = true;
        }

        private static void RegisterUserData()
        {
            GlobalScriptBindings.RegisterUserDataType(typeof(MemoryInterface));
            GlobalScriptBindings.RegisterUserDataType(typeof(MemoryDomainProxy));
            GlobalScriptBindings.RegisterUserDataType(typeof(VirtualMemoryDomain));
            GlobalScriptBindings.RegisterUserDataType(typeof(BlastUnit));
            GlobalScriptBindings.RegisterUserDataType(typeof(BlastLayer));
        }

        /// <summary>
        /// Publishes each public static field of t as a global named path plus "." plus the field
        /// name, using the value the field holds now. GetValue takes null because the fields are
        /// static.
        /// </summary>
        private static void AddGlobalConstants(string path, Type t)
        {
            var fields = t.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var field in fields)
            {
                GlobalScriptBindings.AddGlobalObject(path + "." + field.Name, field.GetValue(null));
            }
        }

        /// <summary>
        /// Executes every queued start coroutine once, then removes those whose state is Dead. Any
        /// coroutine that is not yet Dead stays queued for the next StepStart.
        /// </summary>
        private static void StepActions_StepStart(object sender, EventArgs e)
        {
            foreach (var s in coroutinesStart)
                s.Execute();
            if (coroutinesStart.Count > 0)
                coroutinesStart.RemoveAll(x => x.CoroutineState == CoroutineState.Dead);
        }

        private static void StepActions_StepEnd(object sender, EventArgs e)
        {
            foreach (var s in coroutinesEnd)
                s.Execute();
            if (coroutinesEnd.Count > 0)
                coroutinesEnd.RemoveAll(x => x.CoroutineState == CoroutineState.Dead);
        }

        /// <summary>
        /// Exposed to Lua as StepActions.AddCoroutineStart. The code is loaded as a function in the
        /// shared script at queue time and wrapped as a single-use coroutine.
        /// </summary>
        [LunarBindDocumentation("Adds a single run coroutine that will execute on StepActions.StepStart")]
        [LunarBindFunction("StepActions.AddCoroutineStart", true)]
        public static void AddCoroutineStart(string code)
        {
            var func = sharedRunner.Lua.LoadFunction(code, null, null);
            var funcObj = new ScriptFunction(sharedRunner.Lua, func, LuaFuncType.SingleUseCoroutine);
            coroutinesStart.Add(funcObj);
        }

        [LunarBindDocumentation("Adds a single run coroutine that will execute on StepActions.StepEnd")]
        [LunarBindFunction("StepActions.AddCoroutineEnd", true)]
        public static void AddCoroutineEnd(string code)
        {
            var func = sharedRunner.Lua.LoadFunction(code, null, null);
            var funcObj = new ScriptFunction(sharedRunner.Lua, func, LuaFuncType.SingleUseCoroutine);
            coroutinesEnd.Add(funcObj);
        }

        /// <summary>
        /// Side-aware overload: it queues nothing locally but routes the code to an endpoint.
        /// Server goes to RTC_SIDE, Client to EMU_SIDE, and Both to both. Any other side value does
        /// nothing.
        /// </summary>
        public static void AddCoroutineStart(RTCSide side, string code)
        {
            switch (side)
            {
                case RTCSide.Server:
                    LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.CREATE_COROUTINE_STEPSTART, code, true);
                    break;
                case RTCSide.Client:
                    LocalNetCoreRouter.Route(Routing.Endpoints.EMU_SIDE, Routing.Commands.CREATE_COROUTINE_STEPSTART, code, true);
                    break;
                case RTCSide.Both:
                    LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.CREATE_COROUTINE_STEPSTART, code, true);
                    LocalNetCoreRouter.Route(Routing.Endpoints.EMU_SIDE, Routing.Commands.CREATE_COROUTINE_STEPSTART, code, true);
                    break;
            }
        }

        /// <summary>
        /// Same routing as the start version, but sends the step-end command.
        /// </summary>
        public static void AddCoroutineEnd(RTCSide side, string code)
        {
            switch (side)
            {
                case RTCSide.Server:
                    LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.CREATE_COROUTINE_STEPEND, code, true);
                    break;
                case RTCSide.Client:
                    LocalNetCoreRouter.Route(Routing.Endpoints.EMU_SIDE, Routing.Commands.CREATE_COROUTINE_STEPEND, code, true);
                    break;
                case RTCSide.Both:
                    LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.CREATE_COROUTINE_STEPEND, code, true);
                    LocalNetCoreRouter.Route(Routing.Endpoints.EMU_SIDE, Routing.Commands.CREATE_COROUTINE_STEPEND, code, true);
                    break;
            }
        }

        /// <summary>
        /// Runs the code on the shared runner with the chunk name "User Code".
        /// </summary>
        public static void Execute(string code)
        {
            sharedRunner.Run(code, "User Code");
        }

        /// <summary>
        /// Client is the emulator side, so the code runs in this process there; on any other side
        /// it is routed to EMU_SIDE.
        /// </summary>
        public static void ExecuteOnEmulator(string code)
        {
            if (PluginCore.CurrentSide == RTCSide.Client)
            {
                Execute(code);
            }
            else
            {
                LocalNetCoreRouter.Route(Routing.Endpoints.EMU_SIDE, Routing.Commands.EXECUTE, code, true);
            }
        }

        public static void ExecuteOnUI(string code)
        {
            // Server is the UI side, so the code runs locally there; otherwise it is routed to
            // RTC_SIDE.
            if (PluginCore.CurrentSide == RTCSide.Server)
            {
                Execute(code);
            }
            else
            {
                LocalNetCoreRouter.Route(Routing.Endpoints.RTC_SIDE, Routing.Commands.EXECUTE, code, true);
            }
        }
    }
}
