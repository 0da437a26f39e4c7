// Stand-in for LunarBind, a binding layer between C# and MoonSharp that no registry serves:
// written from the plugin's calls, it hands the Lua work on to MoonSharp.
using System;

namespace LunarBind
{
    /// <summary>Binds a static method; a null name takes the method's name after the class's prefix.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LunarBindFunctionAttribute : Attribute
    {
        public string Name { get; }
        public bool AutoYield { get; }

        public LunarBindFunctionAttribute(string name = null, bool autoYield = true)
        {
            Name = name;
            AutoYield = autoYield;
        }
    }

    /// <summary>Binds an enum as a table of its names and numbers.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class LunarBindEnumAttribute : Attribute
    {
        public string Name { get; }

        public LunarBindEnumAttribute(string name) => Name = name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LunarBindPrefixAttribute : Attribute
    {
        public string Prefix { get; }

        public LunarBindPrefixAttribute(string prefix) => Prefix = prefix;
    }

    /// <summary>Leaves a class out of GlobalScriptBindings.BindAssemblies.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LunarBindIgnoreAssemblyAddAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class LunarBindDocumentationAttribute : Attribute
    {
        public string Data { get; }

        public LunarBindDocumentationAttribute(string data) => Data = data;
    }
}
