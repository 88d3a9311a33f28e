/*
 * Resolves managed assemblies that the AppDomain cannot find on its own, and loads native
 * libraries that are shipped as embedded resources. Attach runs once per process. It fills in the
 * domain's TargetFrameworkName if that is missing, and sets tempBasePath to a folder under the
 * user temp path named by a fixed hash. Under a named mutex it extracts the native libraries for
 * the current bitness, checking them by SHA-1, and loads them. It registers ResolveAssembly last.
 * ResolveAssembly tries, in order, already-loaded assemblies, files in tempBasePath, and then
 * embedded resources. Names that none of these satisfy are remembered in nullCache. The lookup
 * tables are filled by the static constructor before any of this runs.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Runtime.Versioning;
    using System.Globalization;
    using System.IO.Compression;
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static object nullCacheLock = new object();

        /// <summary>
        /// Keyed by the full requested name from ResolveEventArgs.Name; only whether a key is
        /// present matters, and the bool value is never read.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Set once by Attach before the resolver is registered; ReadFromDiskCache reads it as the
        /// root of the extraction folder.
        /// </summary>
        private static string tempBasePath;

        /// <summary>
        /// Maps a lowercase short name, prefixed with the culture name when the request carries
        /// one, to the manifest resource that holds the assembly.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        /// <summary>
        /// Uses the same keys as assemblyNames, but only some assemblies have an entry; a missing
        /// entry means the assembly is loaded without symbols.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Resource names of the native libraries that Attach extracts and loads, with one list for
        /// each process bitness.
        /// </summary>
        private static List<string> preload32List = new List<string>();
        private static List<string> preload64List = new List<string>();

        /// <summary>
        /// Expected uppercase SHA-1 hex digests, keyed by resource name, compared with
        /// CalculateChecksum. A file on disk that does not match is deleted and extracted again.
        /// </summary>
        private static Dictionary<string, string> checksums = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            checksums.Add("costura32.sqlite.interop.dll", "6D92350B14AA5CCCCB321924215B135D2595FAE9");
            checksums.Add("costura64.sqlite.interop.dll", "73F18E6B4D1F638E7CE2A7AD36635018482F2C55");

            assemblyNames.Add("autoupdater.net", "costura.autoupdater.net.dll");
            symbolNames.Add("autoupdater.net", "costura.autoupdater.net.pdb");
            assemblyNames.Add("costura", "costura.costura.dll");
            symbolNames.Add("costura", "costura.costura.pdb");
            assemblyNames.Add("discordrpc", "costura.discordrpc.dll");
            assemblyNames.Add("dotnetzip", "costura.dotnetzip.dll");
            symbolNames.Add("dotnetzip", "costura.dotnetzip.pdb");
            assemblyNames.Add("entityframework", "costura.entityframework.dll");
            assemblyNames.Add("entityframework.sqlserver", "costura.entityframework.sqlserver.dll");
            assemblyNames.Add("hardcodet.notifyicon.wpf", "costura.hardcodet.notifyicon.wpf.dll");
            assemblyNames.Add("microsoft.web.webview2.core", "costura.microsoft.web.webview2.core.dll");
            assemblyNames.Add("microsoft.web.webview2.winforms", "costura.microsoft.web.webview2.winforms.dll");
            assemblyNames.Add("microsoft.web.webview2.wpf", "costura.microsoft.web.webview2.wpf.dll");
            assemblyNames.Add("microsoft.win32.primitives", "costura.microsoft.win32.primitives.dll");
            assemblyNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.dll");
            symbolNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.pdb");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll");
            assemblyNames.Add("system.appcontext", "costura.system.appcontext.dll");
            assemblyNames.Add("system.console", "costura.system.console.dll");
            assemblyNames.Add("system.data.sqlite", "costura.system.data.sqlite.dll");
            assemblyNames.Add("system.data.sqlite.ef6", "costura.system.data.sqlite.ef6.dll");
            assemblyNames.Add("system.data.sqlite.linq", "costura.system.data.sqlite.linq.dll");
            assemblyNames.Add("system.globalization.calendars", "costura.system.globalization.calendars.dll");
            assemblyNames.Add("system.io.compression.zipfile", "costura.system.io.compression.zipfile.dll");
            assemblyNames.Add("system.io.filesystem", "costura.system.io.filesystem.dll");
            assemblyNames.Add("system.io.filesystem.primitives", "costura.system.io.filesystem.primitives.dll");
            assemblyNames.Add("system.net.http.formatting", "costura.system.net.http.formatting.dll");
            assemblyNames.Add("system.net.sockets", "costura.system.net.sockets.dll");
            assemblyNames.Add("system.runtime.interopservices.runtimeinformation", "costura.system.runtime.interopservices.runtimeinformation.dll");
            assemblyNames.Add("system.security.cryptography.algorithms", "costura.system.security.cryptography.algorithms.dll");
            assemblyNames.Add("system.security.cryptography.encoding", "costura.system.security.cryptography.encoding.dll");
            assemblyNames.Add("system.security.cryptography.primitives", "costura.system.security.cryptography.primitives.dll");
            assemblyNames.Add("system.security.cryptography.x509certificates", "costura.system.security.cryptography.x509certificates.dll");

            preload32List.Add("costura32.sqlite.interop.dll");
            preload64List.Add("costura64.sqlite.interop.dll");
        }


        [DllImport("kernel32.dll")]
        private static extern uint SetErrorMode(uint uMode);

        /// <summary>
        /// Loads a native library by its full path; the caller discards the handle and never frees
        /// it, so the library stays loaded for the life of the process.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

        /// <summary>
        /// Maps a null culture to "", so a null culture and the invariant culture (whose Name is
        /// "") compare as equal.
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
        /// Linear scan of the loaded assemblies that matches only the name and the culture, both
        /// case-insensitively. Version and public key are ignored, so any loaded copy of
        /// "Newtonsoft.Json" satisfies a request for any version of it.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Probes four paths in order and loads the first that exists. For a neutral
        /// "Newtonsoft.Json" in a 64-bit process these are base\newtonsoft.json.dll,
        /// base\newtonsoft.json.exe, base\64\newtonsoft.json.dll and base\64\newtonsoft.json.exe.
        /// The short name is lowercased but the culture prefix is not, giving for example
        /// "fr-FR.foo".
        /// </summary>
        private static Assembly ReadFromDiskCache(string tempBasePath, AssemblyName requestedAssemblyName)
        {
            var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyShortName = requestedAssemblyName.CultureInfo.Name + "." + assemblyShortName;
            }

            // Used only by the bitness-specific fallback below; IntPtr.Size is 8 in a 64-bit
            // process.
            string processType = IntPtr.Size == 8 ? "64" : "32";

            var assemblyPath = Path.Combine(tempBasePath, assemblyShortName + ".dll");
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }

            assemblyPath = Path.ChangeExtension(assemblyPath, "exe");
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }

            // Fallback to 32/64-specific DLLs.

            assemblyPath = Path.Combine(Path.Combine(tempBasePath, processType), assemblyShortName + ".dll");
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }

            assemblyPath = Path.ChangeExtension(assemblyPath, "exe");
            if (File.Exists(assemblyPath))
            {
                return Assembly.LoadFile(assemblyPath);
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which is the only end-of-stream signal
        /// the loop uses.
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
        /// A name ending in ".compressed" is fully inflated into a MemoryStream that the caller
        /// owns. Any other name returns the raw manifest stream, which is null when no such
        /// resource exists.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // Rewinds the stream so that ReadStream, which sizes its buffer from Length
                    // and reads from the current position, gets the whole payload.
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no table entry, which the caller treats as "not
        /// embedded".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return AssemblyLoader.LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must be seekable: a MemoryStream or a
        /// manifest resource stream.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        /// <summary>
        /// Builds the key the same way as ReadFromDiskCache and then loads from bytes. For
        /// "DotNetZip" the key is "dotnetzip", the assembly comes from "costura.dotnetzip.dll" and
        /// the symbols from "costura.dotnetzip.pdb". None of the table values end in ".compressed",
        /// so LoadStream returns their raw streams.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyShortName = requestedAssemblyName.CultureInfo.Name + "." + assemblyShortName;
            }

            byte[] assemblyData;
            using (Stream assemblyStream = LoadStream(assemblyNames, assemblyShortName))
            {
                // No embedded resource for this name, so the caller records a miss.
                if (assemblyStream == null) return null;
                assemblyData = ReadStream(assemblyStream);
            }
            using (Stream symbolStream = LoadStream(symbolNames, assemblyShortName))
            {
                if (symbolStream != null)
                {
                    byte[] symbolData = ReadStream(symbolStream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// The lock covers only reads and writes of nullCache; the actual lookup runs outside it.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (AssemblyLoader.nullCacheLock)
            {
                // A name that failed before returns null at once, without probing the disk or the
                // resources again.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            var requestedAssemblyName = new AssemblyName(e.Name);
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            // Returning the assembly that is already loaded avoids loading a second copy of it.
            if (existingAssembly != null) return existingAssembly;
            var diskCacheAssembly = ReadFromDiskCache(tempBasePath, requestedAssemblyName);
            if (diskCacheAssembly != null) return diskCacheAssembly;

            var embeddedAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (embeddedAssembly == null)
            {
                lock (AssemblyLoader.nullCacheLock)
                {
                    // The miss is recorded before the Assembly.Load fallback below. If that load
                    // raises AssemblyResolve again for the same name, the nested call returns null
                    // at once.
                    nullCache[e.Name] = true;
                }

                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    return Assembly.Load(requestedAssemblyName);
                }

                return null;
            }


            return embeddedAssembly;
        }


        private static void CreateDirectory(string tempBasePath)
        {
            if (!Directory.Exists(tempBasePath))
                Directory.CreateDirectory(tempBasePath);
        }

        /// <summary>
        /// Turns a resource name into a path relative to tempBasePath. In a 64-bit process
        /// "costura64.sqlite.interop.dll" drops its 10-character prefix and becomes
        /// 64\sqlite.interop.dll. A "costura." name drops 8 characters. A trailing ".compressed"
        /// (11 characters) is cut off. In a 32-bit process a "costura64." name matches neither
        /// prefix and is returned unchanged.
        /// </summary>
        private static string ResourceNameToPath(string lib)
        {
            string processType = IntPtr.Size == 8 ? "64" : "32";
            string tLib = lib;

            if (lib.StartsWith("costura" + processType + "."))
            {
                tLib = Path.Combine(processType, lib.Substring(10));
            }
            else if (lib.StartsWith("costura."))
            {
                tLib = lib.Substring(8);
            }

            if (tLib.EndsWith(".compressed"))
            {
                tLib = tLib.Substring(0, tLib.Length - 11);
            }

            return tLib;
        }


        /// <summary>
        /// Produces 40 uppercase hex characters, two per SHA-1 byte, in the same format as the
        /// checksums table. The share flags let other processes write or delete the file while it
        /// is read.
        /// </summary>
        private static string CalculateChecksum(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                using (BufferedStream bs = new BufferedStream(fs))
                {
                    using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                    {
                        byte[] hash = sha1.ComputeHash(bs);
                        StringBuilder formatted = new StringBuilder(2 * hash.Length);

                        foreach (byte b in hash)
                        {
                            formatted.AppendFormat("{0:X2}", b);
                        }

                        return formatted.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two passes, so every file is on disk before any of them is loaded.
        /// </summary>
        private static void InternalPreloadUnmanagedLibraries(string tempBasePath, IList<string> libs, Dictionary<string, string> checksums)
        {
            string resourceName;
            string relativePath;
            string targetFile;
            uint prevMode;

            foreach (var lib in libs)
            {
                resourceName = lib;
                relativePath = ResourceNameToPath(resourceName);
                targetFile = Path.Combine(tempBasePath, relativePath);

                // A file with a mismatching digest, such as a stale or truncated one, is deleted
                // here so that the next block extracts it again.
                if (File.Exists(targetFile))
                {
                    string checkSum = CalculateChecksum(targetFile);
                    if (checkSum != checksums[lib])
                        File.Delete(targetFile);
                }

                // Reached only when the file is absent or was just deleted, so OpenWrite starts
                // from an empty file.
                if (!File.Exists(targetFile))
                {
                    using (Stream s = LoadStream(resourceName))
                    using (FileStream fs = File.OpenWrite(targetFile))
                    {
                        CopyTo(s, fs);
                    }
                }
            }

            // The process error mode is changed only for the loading loop and is restored to its
            // previous value once the loop finishes.
            prevMode = SetErrorMode(0x8003);
            foreach (var lib in libs)
            {
                relativePath = ResourceNameToPath(lib);

                // Only ".dll" entries are loaded; any other extracted file is only written to
                // disk.
                if (relativePath.EndsWith(".dll"))
                {
                    targetFile = Path.Combine(tempBasePath, relativePath);
                    LoadLibraryEx(targetFile, IntPtr.Zero, 8);
                }
            }
            SetErrorMode(prevMode);
        }

        /// <summary>
        /// The mutex name is derived from the same hash as the folder, so processes that share the
        /// extraction folder take turns. Waiting longer than 60000 ms throws a TimeoutException.
        /// </summary>
        private static void PreloadUnmanagedLibraries(string hash, string tempBasePath, List<string> libs, Dictionary<string, string> checksums)
        {
            var mutexId = string.Format("Costura{0}", hash);
            using (var mutex = new Mutex(false, mutexId))
            {
                var hasHandle = false;
                try
                {
                    try
                    {
                        hasHandle = mutex.WaitOne(60000, false);
                        if (!hasHandle)
                            throw new TimeoutException("Timeout waiting for exclusive access");
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex is still acquired by this wait, so the handle is
                        // owned and must be released in the finally block.
                        hasHandle = true;
                    }

                    string isb = IntPtr.Size == 8 ? "64" : "32";
                    // Creates base\32 or base\64; Directory.CreateDirectory also creates the
                    // missing base folder above it.
                    CreateDirectory(Path.Combine(tempBasePath, isb));
                    InternalPreloadUnmanagedLibraries(tempBasePath, libs, checksums);
                }
                finally
                {
                    // The mutex is released only when it was acquired, because releasing a mutex
                    // that is not owned throws.
                    if (hasHandle)
                        mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// 0 until the first Attach call; Interlocked.Exchange lets exactly one caller see 0 and
        /// proceed, and every later caller returns.
        /// </summary>
        private static int isAttached = 0;

        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            var currentDomain = AppDomain.CurrentDomain;

            // Reads SetupInformation.TargetFrameworkName through reflection, and each
            // null-conditional step skips the block when a member does not exist.
            var setupInformationObject = currentDomain?.GetType()?.GetProperty("SetupInformation")?.GetValue(currentDomain);
            var targetFrameworkNameProperty = setupInformationObject?.GetType()?.GetProperty("TargetFrameworkName");

            // Fills in the value only when the property exists and is null. The value comes from
            // the calling assembly's TargetFrameworkAttribute.
            if (targetFrameworkNameProperty != null && targetFrameworkNameProperty.GetValue(setupInformationObject) == null)
            {
                var frameworkName = (Assembly.GetCallingAssembly()?.GetCustomAttribute(typeof(TargetFrameworkAttribute)) as TargetFrameworkAttribute)?.FrameworkName;
                if (frameworkName != null)
                    currentDomain.SetData("TargetFrameworkName", frameworkName);
            }

            // Names both the cache folder and the mutex, so a different value gives a separate
            // folder and a separate lock.
            var hash = "422DD57BC634AE4C05D27025EC5DF734";
            var costuraFolder = Path.Combine(Path.GetTempPath(), "Costura");
            tempBasePath = Path.Combine(costuraFolder, hash);

            List<string> preloadList;
            preloadList = (IntPtr.Size == 8) ? preload64List : preload32List;

            if (preloadList.Count > 0)
            {
                PreloadUnmanagedLibraries(hash, tempBasePath, preloadList, checksums);
            }

            // Registered last, so tempBasePath and the native libraries are in place before
            // ResolveAssembly can run.
            currentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
