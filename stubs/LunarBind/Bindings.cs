// Stand-in for LunarBind (see Attributes.cs): bindings kept as dotted paths, written into a
// MoonSharp script's globals as nested tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;

namespace LunarBind
{
    /// <summary>One bound item: a static method, an enum type or a plain value, at a dotted path.</summary>
    internal class Binding
    {
        public readonly string Path;
        public readonly object Target;

        public Binding(string path, object target)
        {
            Path = path;
            Target = target;
        }

        /// <summary>Every static method of the type with LunarBindFunction, internal ones too.</summary>
        public static void AddFunctions(List<Binding> bindings, Type type)
        {
            var prefix = type.GetCustomAttribute<LunarBindPrefixAttribute>()?.Prefix;
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = method.GetCustomAttribute<LunarBindFunctionAttribute>();
                if (attribute != null)
                    bindings.Add(new Binding(attribute.Name ?? (prefix == null ? "" : prefix + ".") + method.Name, method));
            }
        }

        public void Apply(Script script)
        {
            var parts = Path.Split('.');
            var table = script.Globals;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                var next = table.Get(part);
                if (next.Type != DataType.Table)
                    table.Set(part, next = DynValue.NewTable(script));
                table = next.Table;
            }
            table.Set(parts.Last(), ToDynValue(script));
        }

        private DynValue ToDynValue(Script script)
        {
            switch (Target)
            {
                case MethodInfo method:
                    return DynValue.NewCallback(CallbackFunction.FromMethodInfo(script, method, null, InteropAccessMode.Preoptimized));
                case Type enumType when enumType.IsEnum:
                    var table = new Table(script);
                    foreach (var name in Enum.GetNames(enumType))
                        table.Set(name, DynValue.NewNumber(Convert.ToDouble(Enum.Parse(enumType, name))));
                    return DynValue.NewTable(table);
                default:
                    return DynValue.FromObject(script, Target);
            }
        }
    }

    public static class GlobalScriptBindings
    {
        internal static readonly List<Binding> Bindings = new List<Binding>();
        private static readonly List<Script> scripts = new List<Script>();

        public static void BindAssemblies(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                if (type.GetCustomAttribute<LunarBindIgnoreAssemblyAddAttribute>() != null)
                    continue;
                var enumAttribute = type.GetCustomAttribute<LunarBindEnumAttribute>();
                if (type.IsEnum && enumAttribute != null)
                    Bindings.Add(new Binding(enumAttribute.Name, type));
                else
                    Binding.AddFunctions(Bindings, type);
            }
        }

        public static void RegisterUserDataType(Type type) => UserData.RegisterType(type);

        /// <summary>Also reaches the runners that were initialized before.</summary>
        public static void AddGlobalObject(string path, object value)
        {
            var binding = new Binding(path, value);
            Bindings.Add(binding);
            scripts.ForEach(binding.Apply);
        }

        internal static void Initialize(Script script)
        {
            scripts.Add(script);
            Bindings.ForEach(b => b.Apply(script));
        }
    }

    public class ScriptBindings
    {
        internal readonly List<Binding> Bindings = new List<Binding>();

        public void BindTypeFuncs(params Type[] types)
        {
            foreach (var type in types)
                Binding.AddFunctions(Bindings, type);
        }

        /// <summary>The runner's script gets the global bindings and this instance's.</summary>
        public void InitializeRunner(BasicScriptRunner runner)
        {
            GlobalScriptBindings.Initialize(runner.Lua);
            Bindings.ForEach(b => b.Apply(runner.Lua));
        }
    }

    public class BasicScriptRunner
    {
        public Script Lua { get; }

        public BasicScriptRunner(CoreModules modules) => Lua = new Script(modules);

        /// <summary>Errors go to the caller.</summary>
        public DynValue Run(string code, string chunkName) => Lua.DoString(code, null, chunkName);
    }
}
