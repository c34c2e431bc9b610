/*
 * Runs AutoSaveService against the Host's application, with a model and its backups in a new
 * temporary folder, to check the timed save, the reminder for unsaved documents and the moving of
 * backups. Start writes the Revit user settings before it builds the service, so each test
 * configures first and starts second. Documents reaches the service's private per-document state,
 * keyed by the document's hash code, through reflection. The timed tests sleep past the service's
 * periodic check and then raise Idling events by hand. Dispose turns autosave off before the
 * folder the service writes into is deleted.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using LanleTroAPI;
using RenbeRia.Models.Internal;
using RenbeRia.Services.Internal;
using Xunit;

namespace Tests.Revit
{
    [Collection(Host.Collection)]
    public class AutoSaveServiceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "autosave-" + Guid.NewGuid().ToString("N"));
        private AutoSaveService _service;

        public AutoSaveServiceTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            if (_service != null)
                _service.IsEnabledAutosave = false; // stops its thread
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ChangedDocumentIsSavedAfterTheIntervalThroughTheExternalEvent()
        {
            // With interval 0 the test expects a changed document to be due at the service's next
            // check.
            var host = Start(autosave: true, moveBackups: false, interval: 0);

            host.Application.Raise(new DocumentChangedEventArgs(host.Document));
            Thread.Sleep(2500); // the service checks its documents once a second
            host.UiApplication.Raise(new IdlingEventArgs()); // the service asks for the external event
            // Checked between the two Idling events, which shows that the request and the save
            // take separate idle passes.
            Assert.Empty(host.Document.SaveLog);
            host.UiApplication.Raise(new IdlingEventArgs()); // the host runs it

            Assert.Single(host.Document.SaveLog);
            Assert.True(File.Exists(Path.Combine(_folder, "Model.os$")));

            // a failed save waits a minute before the next try
            host.Document.PathName = string.Empty;
            host.Application.Raise(new DocumentChangedEventArgs(host.Document));
            Thread.Sleep(2500);
            host.UiApplication.Raise(new IdlingEventArgs());
            host.UiApplication.Raise(new IdlingEventArgs());
            var info = Documents()[host.Document.GetHashCode()];
            Assert.False(info.NeedSave);
            // More than 50 seconds ahead checks the one-minute wait with slack for the sleeps;
            // Modified stays true because nothing was saved.
            Assert.True(info.Modified && info.JobTime > DateTime.Now.AddSeconds(50));
        }

        [Fact]
        public void NeverSavedDocumentGetsTheReminderAndTheNextOneFifteenMinutesLater()
        {
            var host = Start(autosave: true, moveBackups: false, interval: 0);
            var created = host.Application.Create(new Document("Project2"));
            host.UiApplication.ActiveUIDocument = new UIDocument(created);
            host.Application.Raise(new DocumentChangedEventArgs(created));
            // Read at once after the change: the reminder is about fifteen minutes ahead, and more
            // than fourteen leaves room for the time the test takes.
            var info = Documents()[created.GetHashCode()];
            Assert.True(info.JobTime > DateTime.Now.AddMinutes(14));
            // Bringing JobTime to now makes the reminder due at the next check instead of in
            // fifteen minutes.
            info.JobTime = DateTime.Now;

            Thread.Sleep(2500); // the service checks its documents once a second
            // Read before the Idling event, which is expected to clear the flag once the reminder
            // is handled.
            var due = info.Prompt;
            host.UiApplication.Raise(new IdlingEventArgs());

            Assert.True(due);
            Assert.False(info.Prompt);
            Assert.True(info.JobTime > DateTime.Now.AddMinutes(14));
            Assert.Empty(created.SaveLog);
        }

        [Fact]
        public void BackupsAreMovedToTheChosenFolderKeepingBackupsCount()
        {
            var backups = Directory.CreateDirectory(Path.Combine(_folder, "backups")).FullName;
            UserConfigFile.SetValue("Revit", "AutoSaveBackupDirectory", backups, false);
            UserConfigFile.SetValue("Revit", "BackupsCount", "5", false);
            // Three backups exist before the service starts, and afterOpening expects all three
            // moved once the model opens.
            WriteBackups(1, 3);
            var host = Start(autosave: false, moveBackups: true, interval: 5);
            var afterOpening = Directory.GetFiles(backups).Length;

            WriteBackups(4, 6);
            host.Document.Save();

            Assert.Equal(3, afterOpening);
            // Six backups with BackupsCount 5 leave five names, and Model.0005.rvt holding 6 shows
            // that the newest backup ends under the highest number kept.
            Assert.Equal(new[] { "Model.0001.rvt", "Model.0002.rvt", "Model.0003.rvt", "Model.0004.rvt", "Model.0005.rvt" },
                Directory.GetFiles(backups).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { "Model.rvt" }, Directory.GetFiles(_folder).Select(Path.GetFileName));
            Assert.Equal("6", File.ReadAllText(Path.Combine(backups, "Model.0005.rvt")));
        }

        [Fact]
        public void BackupsOfAnotherModelWhoseNameStartsTheSameStayBesideIt()
        {
            var backups = Directory.CreateDirectory(Path.Combine(_folder, "backups")).FullName;
            UserConfigFile.SetValue("Revit", "AutoSaveBackupDirectory", backups, false);
            UserConfigFile.SetValue("Revit", "BackupsCount", "2", false);
            var host = Start(autosave: false, moveBackups: true, interval: 5);
            WriteBackups(1, 2);
            // Model2 begins with the same letters as Model, so its files test that only the
            // model's own numbered backups are moved.
            File.WriteAllText(Path.Combine(_folder, "Model2.rvt"), "other model");
            File.WriteAllText(Path.Combine(_folder, "Model2.0001.rvt"), "other backup");

            host.Document.Save();

            Assert.Equal(new[] { "1", "2" }, Directory.GetFiles(backups).OrderBy(n => n).Select(File.ReadAllText));
            Assert.Equal("other backup", File.ReadAllText(Path.Combine(_folder, "Model2.0001.rvt")));
        }

        /// <summary>
        /// The service on a host whose model (a file in the test folder) opens once the service runs
        /// </summary>
        private Host Start(bool autosave, bool moveBackups, int interval)
        {
            UserConfigFile.SetValue("Revit", "IsEnabledAutoSaver", autosave.ToString(), false);
            UserConfigFile.SetValue("Revit", "MoveBackupFiles", moveBackups.ToString(), false);
            UserConfigFile.SetValue("Revit", "MoveBackupFolders", "False", false);
            UserConfigFile.SetValue("Revit", "AutoSaveInterval", interval.ToString(), false);
            UserConfigFile.SetValue("Revit", "RemindIfNotSavedDocument", "False", false);
            // The backups tests point this setting into their own folder, which their Dispose
            // deletes; clearing it keeps that stale path out of tests that do not move backups.
            if (!moveBackups)
                UserConfigFile.SetValue("Revit", "AutoSaveBackupDirectory", string.Empty, false);
            var model = Path.Combine(_folder, "Model.rvt");
            File.WriteAllText(model, "model");
            var application = new Autodesk.Revit.ApplicationServices.Application();
            // The service is built before the Host, which opens the model, so it sees the opening;
            // the first backups test counts on that.
            _service = new AutoSaveService(new UIControlledApplication(application));
            return new Host(model, application);
        }

        private ConcurrentDictionary<int, DocInfo> Documents() => (ConcurrentDictionary<int, DocInfo>)typeof(AutoSaveService)
            .GetField("_documents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service);

        private void WriteBackups(int from, int to)
        {
            // With i = 3 this writes Model.0003.rvt containing 3, so each file's content tells
            // which backup it started as.
            for (var i = from; i <= to; i++)
                File.WriteAllText(Path.Combine(_folder, $"Model.{i:D4}.rvt"), i.ToString());
        }
    }
}
