// Stand-in for the host's message router (RTCV.NetCore): delivers a message to the endpoint
// registered under its name in this process. The other process is not there, so a message for an
// endpoint that is not registered here is printed and dropped.
using System;
using System.Collections.Generic;

namespace RTCV.NetCore
{
    public interface IRoutable
    {
        object OnMessageReceived(object sender, NetCoreEventArgs e);
    }

    public class NetCoreEventArgs : EventArgs
    {
        public object message;
        public object returnMessage;
    }

    public class NetCoreAdvancedMessage
    {
        public string Type;
        public object objectValue;
    }

    public static class LocalNetCoreRouter
    {
        private static readonly Dictionary<string, IRoutable> endpoints = new Dictionary<string, IRoutable>();

        public static void registerEndpoint<T>(T endpoint, string name) where T : IRoutable => endpoints[name] = endpoint;

        public static object Route(string endpoint, string command, bool synced) => Route(endpoint, command, null, synced);

        public static object Route(string endpoint, string command, object data, bool synced)
        {
            if (!endpoints.TryGetValue(endpoint, out var target))
            {
                Console.WriteLine($"NetCore: {command} to {endpoint} ({data}) not delivered: {endpoint} is in the other process");
                return null;
            }
            var message = new NetCoreAdvancedMessage { Type = command, objectValue = data };
            return target.OnMessageReceived(null, new NetCoreEventArgs { message = message });
        }
    }
}

namespace RTCV.NetCore.Commands
{
    public static class Basic
    {
        public const string SaveSavestate = "SAVESAVESTATE";
        public const string LoadSavestate = "LOADSAVESTATE";
    }

    public static class Emulator
    {
        public const string GetMemoryDomains = "GETMEMORYDOMAINS";
        public const string StepStart = "STEPSTART";
    }

    public static class Remote
    {
        public const string StartGlitchHarvester = "STARTGLITCHHARVESTER";
        public const string KillSwitchPulse = "KILLSWITCHPULSE";
    }
}
