using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using rensaRen;

namespace Tests.Tray
{
    /// <summary>
    /// The tray program's state around a test: its folder (CurDir, one for the run inside the stand-in's data
    /// folder, emptied before and after each test: the language folder is fixed at the first use of Language), an
    /// empty language, and the registry keys it writes saved and put back. The stand-in's update API and storage hosts are the ones the code names.
    /// </summary>
    public abstract class TrayTest : IDisposable
    {
        protected const string UpdateHost = "update.cadtools.example";
        protected const string StorageHost = "storage.cadtools.example";
        private static string _folder;
        private readonly List<Action> _restore;

        protected TrayTest(StandIn standIn)
        {
            StandIn = standIn;
            _folder = _folder ?? Path.Combine(standIn.Data, "program");
            _restore = new[] { @"Software\LanleTro", @"Software\ModPlus", "LanleTro", "ModPlus" }.Select(Snapshot).ToList();
            Empty(_folder);
            UpdaterSettings.CurDir = _folder;
            EmptyLanguage();
            standIn.Write("cadtools.example/ApiUrls/update.txt", $"https://{UpdateHost}/");
        }

        protected StandIn StandIn { get; }

        protected static string CurDir => _folder;

        /// <summary>
        /// A library with the given assembly and file version
        /// </summary>
        public static void WriteLibrary(string path, string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(path) + "_" + Guid.NewGuid().ToString("N")) { Version = new Version(version) };
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(path));
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
            assembly.DefineVersionInfoResource();
            assembly.DefineDynamicModule(Path.GetFileName(path), Path.GetFileName(path));
            assembly.Save(Path.GetFileName(path));
        }

        /// <summary>
        /// A zip (an .mpif) of entries: entry name and file whose bytes it holds
        /// </summary>
        public static byte[] Zip(params (string Entry, string File)[] entries)
        {
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (var (entry, file) in entries)
                    {
                        using (var stream = archive.CreateEntry(entry).Open())
                            stream.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                    }
                }

                return memory.ToArray();
            }
        }

        /// <summary>
        /// Not inlined: Language's folder is fixed when the class is first touched, which must be after CurDir is set
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EmptyLanguage() => Language.CurrentLanguageDocument = XDocument.Parse("<ModPlus />");

        protected void WriteJson(string path, object value) => StandIn.Write(path, JsonConvert.SerializeObject(value));

        protected void WriteBytes(string path, byte[] bytes)
        {
            var file = Path.Combine(StandIn.Data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
        }

        protected static string FileVersion(string path) => System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;

        /// <summary>
        /// Waits up to 30 s for the condition
        /// </summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(100);
            }

            return false;
        }

        public void Dispose()
        {
            _restore.ForEach(r => r());
            Empty(_folder);
        }

        private static void Empty(string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Saves a key of HKCU; the action puts it back as it was (or deletes it when it wasn't there)
        /// </summary>
        private static Action Snapshot(string key)
        {
            XElement Save(RegistryKey k) => new XElement("key",
                k.GetValueNames().Select(n => new XElement("value", new XAttribute("name", n), new XAttribute("kind", k.GetValueKind(n)),
                    JsonConvert.SerializeObject(k.GetValue(n)))),
                k.GetSubKeyNames().Select(n =>
                {
                    using (var sub = k.OpenSubKey(n))
                        return new XElement("sub", new XAttribute("name", n), Save(sub).Elements());
                }));

            void Load(RegistryKey k, XElement saved)
            {
                foreach (var value in saved.Elements("value"))
                {
                    var kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), value.Attribute("kind").Value);
                    var type = kind == RegistryValueKind.DWord ? typeof(int) : kind == RegistryValueKind.QWord ? typeof(long) : kind == RegistryValueKind.MultiString ? typeof(string[]) : kind == RegistryValueKind.Binary ? typeof(byte[]) : typeof(string);
                    k.SetValue(value.Attribute("name").Value, JsonConvert.DeserializeObject(value.Value, type), kind);
                }

                foreach (var sub in saved.Elements("sub"))
                {
                    using (var subKey = k.CreateSubKey(sub.Attribute("name").Value))
                        Load(subKey, sub);
                }
            }

            XElement snapshot;
            using (var existing = Registry.CurrentUser.OpenSubKey(key))
                snapshot = existing == null ? null : Save(existing);
            return () =>
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
                if (snapshot == null)
                    return;
                using (var restored = Registry.CurrentUser.CreateSubKey(key))
                    Load(restored, snapshot);
            };
        }
    }
}
