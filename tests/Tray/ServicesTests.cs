using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using rensaRen;
using rensaRen.Utils;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using Server;
using Xunit;

namespace Tests.Tray
{
    /// <summary>
    /// Languages, statistics and the error report on the stand-ins
    /// </summary>
    [Collection(nameof(StandIn))]
    public class ServicesTests : TrayTest
    {
        /// <summary>
        /// Path prefix that StandIn.Write uses for the language index and files; file names such as
        /// "Langs.xml" are appended to it directly.
        /// </summary>
        private const string Languages = "storage.updates.example/Languages/";

        public ServicesTests(StandIn standIn)
            : base(standIn)
        {
        }

        [Fact]
        public void LanguagesAreDownloadedWhenNewerAndRead()
        {
            // a version that does not parse, on the server (de-DE) and in a local file (aa-AA), leaves the rest to run
            StandIn.Write(Languages + "Langs.xml", "<Languages><lang Name=\"de-DE\" Version=\"new\" /><lang Name=\"en-US\" Version=\"2.0.0.0\" /><lang Name=\"ru-RU\" Version=\"1.0.0.0\" /></Languages>");
            StandIn.Write(Languages + "en-US.xml", LanguageFile("en-US", "2.0.0.0", "Update error"));
            StandIn.Write(Languages + "ru-RU.xml", LanguageFile("ru-RU", "1.0.0.0", "Ошибка обновления"));
            Directory.CreateDirectory(Path.Combine(CurDir, "Languages"));
            File.WriteAllText(Path.Combine(CurDir, "Languages", "aa-AA.xml"), LanguageFile("aa-AA", "x", "Broken"));
            File.WriteAllText(Path.Combine(CurDir, "Languages", "de-DE.xml"), LanguageFile("de-DE", "1.0.0.0", "Alt"));
            File.WriteAllText(Path.Combine(CurDir, "Languages", "en-US.xml"), LanguageFile("en-US", "1.0.0.0", "Old text"));
            RegistryUtils.SetValue("CurrentLanguage", "en-US");

            Assert.True(Language.Initialize());

            Assert.Equal("en-US", Language.CurrentLanguageName);
            Assert.Equal("Update error", Language.GetItem("AutoUpdater", "h32"));
            // ru-RU is missing locally and is fetched too, although it is not the current
            // language.
            Assert.True(File.Exists(Path.Combine(CurDir, "Languages", "ru-RU.xml")));
            // nothing newer on the server: nothing is downloaded, the local files are there
            Assert.False(Language.DownloadLanguages(out var hasLocalFiles));
            Assert.True(hasLocalFiles);
        }

        [Fact]
        public void StartOfTheProgramReachesTheStatistics()
        {
            Statistic.SendUpdaterStarting();

            var file = Path.Combine(StandIn.Data, StandIn.ApiHost, "statistic", "statistics.jsonl");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllLines(file)
                .Select(JsonConvert.DeserializeObject<StatisticItemDto>)
                .Any(s => s.ComponentName == "Quavevex" && s.Event == Event.ComponentStart)));
        }

        [Fact]
        public void ErrorReportIsMailedWithTheServersSettings()
        {
            var certificates = TestCertificates.Create();
            var mailFile = Path.Combine(StandIn.Data, "mail.txt");
            var port = StandIn.FreePort();
            using (var smtp = new SmtpStandIn(port, mailFile, certificates.Server))
            {
                smtp.Start();
                StandIn.Write(StandIn.ApiHost + "/home/feedbackEmailSettings", JsonConvert.SerializeObject(new EmailSettingsDto
                {
                    Address = "errors@test.example", Host = "localhost", Port = port, UserName = "reporter", Password = "secret"
                }));
                // A fresh marker tells this report apart from any other mail in the file.
                var marker = Guid.NewGuid().ToString("N");
                try
                {
                    ErrorsLogger.AddExceptionToLog(new InvalidOperationException("tray test " + marker));
                    ErrorsLogger.SendLog();

                    Assert.True(WaitFor(() => File.Exists(mailFile) && File.ReadAllText(mailFile).Contains(marker)));
                }
                finally
                {
                    certificates.Dispose();
                }

                // The recorded dialogue shows the recipient taken from the settings and the fixed
                // subject line.
                var mail = File.ReadAllText(mailFile);
                Assert.Contains("RCPT TO:<errors@test.example>", mail);
                Assert.Contains("Subject: AutoUpdater error report", mail);
            }
        }

        /// <summary>
        /// Smallest language document that works here: the root carries Name and Version, and the
        /// single h32 item sits under AutoUpdater, which is what GetItem("AutoUpdater", "h32")
        /// reads.
        /// </summary>
        private static string LanguageFile(string name, string version, string text) =>
            $"<ModPlus Name=\"{name}\" Version=\"{version}\"><AutoUpdater><h32>{text}</h32></AutoUpdater></ModPlus>";
    }
}
