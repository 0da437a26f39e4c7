// The example host: does the plugin host's part (finds the plugin with MEF, starts it, sends it a
// script, raises steps) and shows the plugin's documentation window and editor control.
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Lua;
using Lua.UI;
using MoonSharp.Interpreter;
using RTCV.Common;
using RTCV.CorruptCore;
using RTCV.NetCore;
using RTCV.PluginHost;
using RTCV.UI;

static class Program
{
    private static CompositionContainer container;

    [STAThread]
    private static int Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            case "emu" when args.Length > 1:
                return RunScript(RTCSide.Client, "Lua_EMU", args);
            case "rtc" when args.Length > 1:
                return RunScript(RTCSide.Server, "Lua_RTC", args);
            case "docs":
                StartPlugin(RTCSide.Client);
                ShowDocumentation();
                return 0;
            case "editor":
                var editor = new ScriptSyntaxTextbox { Dock = DockStyle.Fill, Text = args.Length > 1 ? File.ReadAllText(args[1]) : "" };
                Application.Run(new Form { Text = "Lua editor", ClientSize = new System.Drawing.Size(640, 400), Controls = { editor } });
                return 0;
            default:
                Console.Error.WriteLine("usage: LuaHost.exe emu|rtc SCRIPT.lua [STEPS] | docs | editor [FILE.lua]");
                return 2;
        }
    }

    /// <summary>Finds the plugins in this program's folder, as a plugin host does, and starts them.</summary>
    private static void StartPlugin(RTCSide side)
    {
        var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory);
        // Mono reads the signature of every member that MEF looks at, so each assembly's module
        // initializer (Lua.dll's attaches its loader of embedded dependencies) runs first.
        foreach (var file in catalog.LoadedFiles)
            RuntimeHelpers.RunModuleConstructor(Assembly.LoadFrom(file).ManifestModule.ModuleHandle);
        container = new CompositionContainer(catalog);
        foreach (var plugin in container.GetExportedValues<IPlugin>())
            plugin.Start(side);
    }

    private static int RunScript(RTCSide side, string endpoint, string[] args)
    {
        StartPlugin(side);
        MemoryDomains.Register(new MemoryDomainProxy("RAM", new byte[256]));
        try
        {
            LocalNetCoreRouter.Route(endpoint, "Lua_EXECUTE", File.ReadAllText(args[1]), true);
            for (int step = 0, steps = args.Length > 2 ? int.Parse(args[2]) : 0; step < steps; step++)
                StepActions.Step();
        }
        catch (Exception e)
        {
            Console.WriteLine(((e as InterpreterException)?.DecoratedMessage ?? e.Message).Replace(Environment.NewLine, " "));
            return 1;
        }
        if (side == RTCSide.Server)
            Console.WriteLine("Intensity control: " + S.GET<GlitchHarvesterIntensityForm>().multiTB_Intensity.Value);
        return 0;
    }

    /// <summary>A method of its own: LunarBind's types resolve once the plugin has started.</summary>
    private static void ShowDocumentation()
    {
        var form = new LuaDocumentationForm();
        form.AddDocumentation();
        form.AddDocumentation("Emulator", LuaManager.EmulatorOnlyBindings);
        Application.Run(form);
    }
}
