namespace System.Runtime.CompilerServices
{
    /// <summary>net48 lacks this attribute; the C# compiler only needs its name.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Costura
{
    internal static class ModuleInitializer
    {
        /// <summary>Runs before any other code of this assembly, so embedded dependencies resolve.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize() => AssemblyLoader.Attach();
    }
}
