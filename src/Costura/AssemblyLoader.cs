/*
 * Loads dependency assemblies that are packed as embedded resources of the executing assembly.
 * Attach hooks ResolveAssembly into the current AppDomain's AssemblyResolve event, at most once.
 * For each request, ResolveAssembly first reuses an already loaded assembly with the same name and
 * culture. Failing that, it looks up the lowercase name, prefixed with the culture when there is
 * one, in the tables the static constructor fills. Resources ending in ".compressed" are inflated
 * with Deflate, and the bytes are loaded together with a matching .pdb resource when one is
 * listed. Names that still cannot be found are recorded in nullCache, so later requests for them
 * return null straight away.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full requested assembly name string. Only the presence of a key matters,
        /// never its value.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercase simple name, optionally prefixed with "culture.", to the manifest
        /// resource name of its assembly. symbolNames maps the same kind of key to a .pdb resource
        /// and lists only some of these assemblies.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// 0 until Attach has run, then 1. It is swapped with Interlocked so that concurrent calls
        /// attach only once.
        /// </summary>
        private static int isAttached;

        /// <summary>
        /// Maps a null culture to "", so a request with no culture matches a loaded assembly whose
        /// culture name is empty.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name and culture only, ignoring case. Version and public key are not
        /// compared, so any loaded assembly of that name is returned.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in chunks until Read returns 0, which marks the end of the source.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// A compressed resource is inflated fully into a MemoryStream and rewound to position 0,
        /// because ReadStream sizes its buffer from Length and reads from the current position. The
        /// source and Deflate streams are disposed here. The caller owns the returned stream. An
        /// uncompressed resource is returned as-is, and GetManifestResourceStream gives null when
        /// the name is absent.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var a = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var sourceStream = a.GetManifestResourceStream(fullName))
                using (var compressionStream = new DeflateStream(sourceStream, CompressionMode.Decompress))
                {
                    var destStream = new MemoryStream();
                    CopyTo(compressionStream, destStream);
                    destStream.Position = 0;
                    return destStream;
                }
            }

            return a.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the key has no table entry, which ReadFromEmbeddedResources treats as
        /// "not embedded".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Allocates the buffer from stream.Length, so the stream must report its length, as
        /// MemoryStream and manifest resource streams do.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        ///   Tries to load the assembly from embedded resources.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the table key. For example, "Foo" with culture "de-DE" becomes "de-DE.foo".
            // Only the simple name is lowercased, not the culture part.
            var name = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }

            byte[] assemblyData;

            // A using block accepts a null stream, so a missing resource reaches the null test
            // without an error at disposal.
            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }

                // 1. Load the bytes
                assemblyData = ReadStream(stream);
            }

            // 2. Check for symbols
            using (var stream = LoadStream(symbolNames, name))
            {
                // Symbols are optional. When a .pdb resource is listed, it is loaded alongside the
                // assembly bytes.
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);

                    return Assembly.Load(assemblyData, symbolData);
                }

                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        ///   Called when the Resolve event is fired in order to load an assembly from embedded resources.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            //Short-circuit a few calls

            lock (nullCacheLock)
            {
                // A name that failed before is answered at once, without scanning loaded
                // assemblies or resources again.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            // Reusing an already loaded assembly avoids loading a second copy of the same name
            // from the embedded bytes.
            var assembly = ReadExistingAssembly(requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The failure is cached before the retargetable fallback, so even a name later
                    // loaded by that fallback is answered with null on any further request.
                    nullCache[e.Name] = true;
                }

                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    // See https://blogs.msdn.microsoft.com/junfeng/2007/04/24/retargetable-assemblies-part-3/
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        public static void Attach()
        {
            // Exchange returns the previous value. Only the first caller sees 0 and subscribes, so
            // ResolveAssembly is added to the event at most once.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Fills both lookup tables. Keys are lowercase to match the lowercased requested names.
        /// Assemblies without a symbolNames entry are loaded without symbols.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("ceras", "costura.ceras.dll.compressed");
            assemblyNames.Add("corruptcore", "costura.corruptcore.dll.compressed");
            symbolNames.Add("corruptcore", "costura.corruptcore.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("lunarbindnetframework", "costura.lunarbindnetframework.dll.compressed");
            symbolNames.Add("lunarbindnetframework", "costura.lunarbindnetframework.pdb.compressed");
            assemblyNames.Add("moonsharp.interpreter", "costura.moonsharp.interpreter.dll.compressed");
            symbolNames.Add("moonsharp.interpreter", "costura.moonsharp.interpreter.pdb.compressed");
            assemblyNames.Add("netcore", "costura.netcore.dll.compressed");
            symbolNames.Add("netcore", "costura.netcore.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
            assemblyNames.Add("nlog.windows.forms", "costura.nlog.windows.forms.dll.compressed");
            assemblyNames.Add("pluginhost", "costura.pluginhost.dll.compressed");
            symbolNames.Add("pluginhost", "costura.pluginhost.pdb.compressed");
            assemblyNames.Add("rtcv.common", "costura.rtcv.common.dll.compressed");
            symbolNames.Add("rtcv.common", "costura.rtcv.common.pdb.compressed");
            assemblyNames.Add("scintillanet", "costura.scintillanet.dll.compressed");
            assemblyNames.Add("sevenzipsharp", "costura.sevenzipsharp.dll.compressed");
            assemblyNames.Add("slimdx", "costura.slimdx.dll.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
            assemblyNames.Add("system.io.compression", "costura.system.io.compression.dll.compressed");
            assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
            assemblyNames.Add("ui", "costura.ui.dll.compressed");
            symbolNames.Add("ui", "costura.ui.pdb.compressed");
        }
    }
}
