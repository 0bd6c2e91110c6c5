/*
 * Resolves assemblies that the default load context cannot find by loading them from resources
 * embedded in this assembly. The module initializer calls Attach, which hooks ResolveAssembly onto
 * the default context's Resolving event. For each request, ResolveAssembly first checks a cache of
 * names that earlier failed to resolve. It then checks assemblies already loaded in the process,
 * and only then reads the embedded bytes. Resources ending in ".compressed" are inflated with
 * Deflate, and a matching symbol resource is loaded alongside the assembly when one exists. The
 * lookup tables are filled once in the static constructor and only read afterwards.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because Resolving can be raised from several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Holds requested names that had no embedded resource, so later requests return null
        /// without searching again. Only key presence matters; the value is always true, and keys
        /// keep their original casing.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lowercase assembly name, prefixed by its culture for satellite assemblies, to a
        /// manifest resource name. symbolNames uses the same keys for symbol resources, so both
        /// tables must agree on spelling.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            
            assemblyNames.Add("communitytoolkit.mvvm", "costura.communitytoolkit.mvvm.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            symbolNames.Add("log4net", "costura.log4net.pdb.compressed");
            assemblyNames.Add("microsoft.extensions.dependencyinjection.abstractions", "costura.microsoft.extensions.dependencyinjection.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.dependencyinjection", "costura.microsoft.extensions.dependencyinjection.dll.compressed");
            assemblyNames.Add("microsoft.windows.sdk.net", "costura.microsoft.windows.sdk.net.dll.compressed");
            // This resource name does not end in ".compressed", so LoadStream returns the resource
            // stream as it is, without inflating it.
            assemblyNames.Add("mirador_installer_v.dll", "costura.mirador_installer_v.dll.config");
            assemblyNames.Add("telerik.licensing.runtime", "costura.telerik.licensing.runtime.dll.compressed");
            assemblyNames.Add("telerik.windows.controls", "costura.telerik.windows.controls.dll.compressed");
            assemblyNames.Add("winrt.runtime", "costura.winrt.runtime.dll.compressed");

        }

        static string CultureToString(CultureInfo culture)
        {
            // The invariant culture's Name is also empty, so a null culture and the invariant
            // culture compare as equal.
            if (culture == null)
            {
                return string.Empty;
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();
                // Matches on simple name and culture only, ignoring version and public key token,
                // so any loaded version satisfies the request.
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    var context = AssemblyLoadContext.GetLoadContext(assembly);
                    var isDefaultContext = context == AssemblyLoadContext.Default;
                    // Assemblies in custom load contexts are skipped. Those in an
                    // IndividualAssemblyLoadContext are kept, since that is where
                    // Assembly.Load(byte[]) places them, and this lets previously embedded loads
                    // be reused.
                    if (!isDefaultContext)
                    {
                        var isIndividualContext = "System.Runtime.Loader.IndividualAssemblyLoadContext" == context.GetType().FullName;
                        if (!isIndividualContext)
                        {
                            continue;
                        }
                    }

                    return assembly;
                }
            }

            return null;
        }

        static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null &&
                !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                // For example, a request for "Foo.Resources" with culture "de-DE" becomes the key
                // "de-de.foo.resources".
                name = (CultureToString(requestedAssemblyName.CultureInfo) + "." + name).ToLowerInvariant();
            }
            return name;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            // Reads in 81920-byte chunks until Read returns 0, which marks the end of the source
            // stream.
            byte[] buffer = new byte[81920];
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, count);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                // Only the resource and Deflate streams are disposed here. The returned
                // MemoryStream outlives them, and its Position is reset so the caller reads from
                // the start.
                using (var resourceStream = executingAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new System.IO.Compression.DeflateStream(resourceStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }

            // Returns null when no resource has this name.
            return executingAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            // A null result means the name is not embedded; callers treat it as "not found", not
            // as an error.
            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var resourceName = GetAssemblyResourceName(requestedAssemblyName);
            byte[] assemblyRawBytes;
            // A null stream is allowed in a using statement, so the check inside handles the
            // missing case.
            using (var stream = LoadStream(assemblyNames, resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyRawBytes = ReadStream(stream);
            }

            // Symbols are looked up with the same key as the assembly. If none exist, the bytes
            // are loaded without symbols below.
            using (var store = LoadStream(symbolNames, resourceName))
            {
                if (store != null)
                {
                    var symbolsRawBytes = ReadStream(store);
                    return Assembly.Load(assemblyRawBytes, symbolsRawBytes);
                }
            }

            return Assembly.Load(assemblyRawBytes);
        }

        public static Assembly ResolveAssembly(AssemblyLoadContext assemblyLoadContext, AssemblyName assemblyName)
        {
            var name = assemblyName.Name;
            lock (nullCacheLock)
            {
                // A name that missed before returns null at once and skips both searches.
                if (nullCache.ContainsKey(name))
                {
                    return null;
                }
            }
            
            // Reusing an already loaded assembly avoids loading a second copy of the same bytes.
            var existing = ReadExistingAssembly(assemblyName);
            if (existing != null)
            {
                return existing;
            }
            
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The miss is recorded even when the retargetable fallback below succeeds.
                    nullCache[name] = true;
                }

                // Retargetable references fall back to a normal load by the original name.
                if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(assemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Starts at 0. Interlocked.Exchange lets only the first Attach call proceed, even under
        /// races. Later calls return early whatever subscribe says.
        /// </summary>
        static int isAttached;
        public static void Attach(bool subscribe)
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            if (subscribe)
            {
                AssemblyLoadContext.Default.Resolving += ResolveAssembly;
            }
        }

        /// <summary>
        /// Attaches the loader when the module loads, before anything else in the assembly runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Attach(true);
        }
    }
}

#pragma warning restore 1591
