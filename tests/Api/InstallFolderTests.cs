/*
 * Checks that the Language class reads language files from the installation it was copied into. It
 * builds a temporary install folder and copies the library and this test assembly into its
 * Extensions subfolder. It writes a Langs.xml list and language files into a sibling Languages
 * folder, then reads one item through a LanguageReader created in a new AppDomain based on
 * Extensions. The expected text exists only in the files written here.
 */
using System;
using System.IO;
using LanleTroAPI;
using Xunit;

namespace Tests.Api
{
    public class InstallFolderTests
    {
        /// <summary>
        /// Reads a language item in the domain it is created in
        /// </summary>
        public class LanguageReader : MarshalByRefObject
        {
            /// <summary>
            /// The reader derives from MarshalByRefObject, so this call runs in the domain the
            /// reader was created in, and only the resulting string crosses back.
            /// </summary>
            public string GetItem(string name, string id) => Language.GetItem(name, id);
        }

        [Fact]
        public void LibraryLoadedFromExtensionsReadsTheInstallationsLanguages()
        {
            var install = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
            var extensions = Directory.CreateDirectory(Path.Combine(install, "Extensions")).FullName;
            var languages = Directory.CreateDirectory(Path.Combine(install, "Languages")).FullName;
            foreach (var assembly in new[] { typeof(Language).Assembly, typeof(LanguageReader).Assembly })
                File.Copy(assembly.Location, Path.Combine(extensions, Path.GetFileName(assembly.Location)));
            File.WriteAllText(Path.Combine(languages, "Langs.xml"), "<Languages><lang Name=\"ru-RU\" Version=\"1.0.0.0\" /></Languages>");
            // The same file is written for ru-RU, the registry's CurrentLanguage and the machine's
            // UI culture, so whichever of these Language uses, it finds the item; equal names just
            // overwrite the same file.
            foreach (var name in new[] { "ru-RU", rensaRen.Utils.RegistryUtils.GetValue("CurrentLanguage"), System.Globalization.CultureInfo.InstalledUICulture.Name })
                File.WriteAllText(Path.Combine(languages, name + ".xml"), "<Language><Common><accept>Accepted here</accept></Common></Language>");
            // ApplicationBase set to Extensions makes the new domain load the copied assemblies
            // instead of the test run's own.
            var domain = AppDomain.CreateDomain("host", null, new AppDomainSetup { ApplicationBase = extensions });
            try
            {
                var reader = (LanguageReader)domain.CreateInstanceAndUnwrap(typeof(LanguageReader).Assembly.FullName, typeof(LanguageReader).FullName);

                Assert.Equal("Accepted here", reader.GetItem("Common", "accept"));
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, because the copied
                // assemblies stay open while that domain is loaded.
                AppDomain.Unload(domain);
                Directory.Delete(install, true);
            }
        }
    }
}
