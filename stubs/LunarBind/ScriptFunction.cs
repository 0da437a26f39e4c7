// Stand-in for LunarBind (see Attributes.cs): a Lua function run as a MoonSharp coroutine.
using LunarBind.Standards;
using MoonSharp.Interpreter;

namespace LunarBind.Standards
{
    public enum LuaFuncType { SingleUseCoroutine }
}

namespace LunarBind
{
    public class ScriptFunction
    {
        private readonly Coroutine coroutine;

        public ScriptFunction(Script script, DynValue function, LuaFuncType type)
        {
            coroutine = script.CreateCoroutine(function).Coroutine;
        }

        public CoroutineState CoroutineState => coroutine.State;

        /// <summary>Resumes the coroutine once: up to its next yield, or to its end.</summary>
        public DynValue Execute() => coroutine.Resume();
    }
}
