// Stand-in for the plugin host's own types (RTCV.*), which no registry serves: a plain stand-in
// that lets the plugin run in one process. Only the members the plugin calls, plus the few calls
// a host makes (MemoryDomains.Register, StepActions.Step).
using System;

namespace RTCV.PluginHost
{
    public enum RTCSide { Client, Server, Both }

    public interface IPlugin
    {
        string Name { get; }
        string Description { get; }
        string Author { get; }
        Version Version { get; }
        RTCSide SupportedSide { get; }
        bool Start(RTCSide side);
        bool StopPlugin();
    }
}

namespace RTCV.Common
{
    using System.Collections.Generic;

    /// <summary>The one instance of each type, made on first use.</summary>
    public static class S
    {
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T GET<T>() where T : new()
        {
            if (!instances.TryGetValue(typeof(T), out var instance))
                instances[typeof(T)] = instance = new T();
            return (T)instance;
        }
    }

    public static class SyncObjectSingleton
    {
        /// <summary>The host runs this on its form thread; the stand-in has one thread.</summary>
        public static void FormExecute(Action action) => action();
    }
}

namespace RTCV.UI
{
    using System.Windows.Forms;

    public class GlitchHarvesterIntensityForm : Form
    {
        public NumericUpDown multiTB_Intensity = new NumericUpDown { Maximum = decimal.MaxValue };

        public GlitchHarvesterIntensityForm()
        {
            Controls.Add(multiTB_Intensity);
        }
    }
}
