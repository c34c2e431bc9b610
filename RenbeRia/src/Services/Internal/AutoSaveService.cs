/*
 * Keeps open Revit documents saved on a timer and moves their backup files and folders into one
 * backup directory. Settings are read lazily from the user config file, an organization config
 * file can pin them, and any change to the three feature switches goes through ChangeState, which
 * removes every handler and the timer thread and then adds back only what the switches need. Revit
 * document events keep one DocInfo per document in _documents, keyed by the document's hash code.
 * A background thread marks entries as due once their time has passed, and the Idling and
 * ViewActivated handlers then perform the save through _event. Copies with the ".os$" extension
 * are taken at open and at user saves, so a file can be put back when the user declines to save on
 * close.
 */
namespace RenbeRia.Services.Internal
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using Enums;
    using Models.Internal;
    using LanleTroAPI;
    using rensaRen;
    using LanleTroAPI.Enums;
    using LanleTroAPI.Mvvm;
    using LanleTroAPI.Services;
    using LanleTroAPI.Windows;
    using Utils;
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Derives from ObservableObject so each setting property can raise change notifications. The
    /// IsEnabledChange* flags record which settings the organization config file has fixed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AutoSaveService : ObservableObject
    {
        /// <summary>
        /// Section key passed to Language.GetItem for every localized message in this class.
        /// </summary>
        private const string LangItem = "RevitDlls";
        /// <summary>
        /// Runs ThreadLoop while autosave is on. ChangeState creates it and UnsubscribeAll aborts
        /// it and clears the reference.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Collects every log entry written by the AddLog* helpers; ShowLogCommand displays them.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// Every automatic save is wrapped in a delegate and passed to _event.Run rather than
        /// calling Save straight from the event handler.
        /// </summary>
        private readonly AutoSaverEvent _event;
        private readonly UIControlledApplication _application;
        /// <summary>
        /// One entry per tracked document, keyed by Document.GetHashCode. It is a concurrent
        /// dictionary because ThreadLoop reads it on its own thread while Revit event handlers add
        /// and remove entries.
        /// </summary>
        private readonly ConcurrentDictionary<int, DocInfo> _documents;
        /// <summary>
        /// Set by OnDocumentClosing. OnDocumentClosed uses this stored hash to find the entry to
        /// remove, then resets it to zero.
        /// </summary>
        private int _closingDocumentHash;
        /// <summary>
        /// Re-entrancy guard that keeps PromptNotSaved from showing a second reminder while one is
        /// open.
        /// </summary>
        private bool _isPromptMessageShowing;
        private readonly RevitStatusBar _revitStatusBar;
        /// <summary>
        /// Null means the setting has not been read yet. LoadOrganizationSettings may fill it
        /// first, and the getter never re-reads once it holds a value, so an organization value
        /// wins over the user config.
        /// </summary>
        private bool? _isEnabledAutosave;
        private AutosaveDocument? _autosaveDocument;
        private int? _interval;
        private bool? _remindIfNotSavedDocument;
        private bool? _moveBackupFiles;
        private bool? _moveBackupFolders;
        private int? _backupsCount;
        private string _backupDirectory;

        /// <summary>
        /// True between the start and end of a synchronize-with-central. Both backup-moving methods
        /// return early while it is set.
        /// </summary>
        private bool _isAsyncInWork;

        public AutoSaveService(UIControlledApplication application)
        {
            // The constructor reads the user config, applies organization overrides and then
            // subscribes to events, in that order.
            _resultService = new ResultService();

            _application = application;
            _documents = new ConcurrentDictionary<int, DocInfo>();
            _event = new AutoSaverEvent();

            _revitStatusBar = RevitStatusBar.Create();

            // update moveBackupFolders depends from moveBackupFiles
            if (string.IsNullOrEmpty(UserConfigFile.GetValue("Revit", "MoveBackupFolders")))
                _moveBackupFolders = MoveBackupFiles;

            // Organization values are written into the backing fields before ChangeState reads the
            // switches, so pinned settings decide which handlers are attached.
            LoadOrganizationSettings();
            // UiApplication is still null at this point, so this first call skips the document
            // scan and only subscribes. The shown setters pass false, so only this call may warn
            // about a missing backup folder.
            ChangeState(true);
        }

        /// <summary>
        /// Becomes true when any organization key other than BackupDirectory is parsed and applied.
        /// </summary>
        public bool IsVisibleMessageAboutOrganizationSettings { get; private set; }

        public bool IsEnabledAutosave
        {
            get
            {
                // A missing or unparseable value counts as false.
                if (_isEnabledAutosave == null)
                    _isEnabledAutosave = bool.TryParse(UserConfigFile.GetValue("Revit", "IsEnabledAutoSaver"), out var b) && b;
                return _isEnabledAutosave.Value;
            }

            set
            {
                _isEnabledAutosave = value;
                UserConfigFile.SetValue("Revit", "IsEnabledAutoSaver", value.ToString(), true);
                OnPropertyChanged(nameof(IsEnabledAutosave));
                // Re-runs ChangeState so handlers and the timer thread follow the new value at
                // once.
                ChangeState(false);
            }
        }

        public bool IsEnabledChangeIsEnabledAutosave { get; private set; }

        public AutosaveDocument AutosaveDocument
        {
            get
            {
                // Falls back to ProjectAndFamily. The value is checked only when
                // IsApplicableDocument admits a document, so changing it does not drop documents
                // already tracked.
                if (_autosaveDocument == null)
                    _autosaveDocument = Enum.TryParse<AutosaveDocument>(UserConfigFile.GetValue("Revit", nameof(AutosaveDocument)), out var p)
                        ? p
                        : AutosaveDocument.ProjectAndFamily;
                return _autosaveDocument.Value;
            }

            set
            {
                _autosaveDocument = value;
                UserConfigFile.SetValue("Revit", nameof(AutosaveDocument), value.ToString(), true);
                OnPropertyChanged(nameof(AutosaveDocument));
            }
        }

        public bool IsEnabledChangeAutosaveDocument { get; private set; }

        public int Interval
        {
            get
            {
                // Minutes until a modified document is saved. Defaults to 5. OnDocumentChanged
                // reads it when the first change sets JobTime.
                if (_interval == null)
                    _interval = int.TryParse(UserConfigFile.GetValue("Revit", "AutoSaveInterval"), out var j) ? j : 5;
                return _interval.Value;
            }

            set
            {
                UserConfigFile.SetValue("Revit", "AutoSaveInterval", value.ToString(), true);
                _interval = value;
                OnPropertyChanged(nameof(Interval));
            }
        }

        public bool IsEnabledChangeInterval { get; private set; }

        public bool RemindIfNotSavedDocument
        {
            get
            {
                // Unlike the other switches, a missing or unparseable value counts as true, so
                // reminders are on unless the config says otherwise.
                if (_remindIfNotSavedDocument == null)
                    _remindIfNotSavedDocument =
                        !bool.TryParse(UserConfigFile.GetValue("Revit", "RemindIfNotSavedDocument"), out var b) || b;
                return _remindIfNotSavedDocument.Value;
            }

            set
            {
                _remindIfNotSavedDocument = value;
                UserConfigFile.SetValue("Revit", "RemindIfNotSavedDocument", value.ToString(), true);
                OnPropertyChanged(nameof(RemindIfNotSavedDocument));
            }
        }

        public bool IsEnabledChangeRemindIfNotSaveDocument { get; private set; }

        public bool MoveBackupFiles
        {
            get
            {
                if (_moveBackupFiles == null)
                    _moveBackupFiles = bool.TryParse(UserConfigFile.GetValue("Revit", "MoveBackupFiles"), out var b) && b;
                return _moveBackupFiles.Value;
            }

            set
            {
                UserConfigFile.SetValue("Revit", "MoveBackupFiles", value.ToString(), true);
                _moveBackupFiles = value;
                OnPropertyChanged(nameof(MoveBackupFiles));
                ChangeState(false);
            }
        }

        public bool IsEnabledChangeMoveBackupFiles { get; private set; }

        public bool MoveBackupFolders
        {
            get
            {
                // Defaults to false when read here. The constructor copies MoveBackupFiles into
                // the field instead when the user config has no value for this key.
                if (_moveBackupFolders == null)
                    _moveBackupFolders = bool.TryParse(UserConfigFile.GetValue("Revit", "MoveBackupFolders"), out var b) && b;
                return _moveBackupFolders.Value;
            }

            set
            {
                UserConfigFile.SetValue("Revit", "MoveBackupFolders", value.ToString(), true);
                _moveBackupFolders = value;
                OnPropertyChanged(nameof(MoveBackupFolders));
                ChangeState(false);
            }
        }

        public bool IsEnabledChangeMoveBackupFolders { get; private set; }

        public int BackupsCount
        {
            get
            {
                // How many numbered backups MoveBackupFile keeps per file. Defaults to 3.
                if (_backupsCount == null)
                    _backupsCount = int.TryParse(UserConfigFile.GetValue("Revit", "BackupsCount"), out var i) ? i : 3;
                return _backupsCount.Value;
            }

            set
            {
                UserConfigFile.SetValue("Revit", "BackupsCount", value.ToString(), true);
                _backupsCount = value;
                OnPropertyChanged(nameof(BackupsCount));
            }
        }

        public bool IsEnabledChangeBackupsCount { get; private set; }

        public string BackupDirectory
        {
            // Read from the user config once. An empty or missing value means no backup directory:
            // moves are skipped and GetBackupDirectory falls back to the document's own folder.
            get => _backupDirectory ?? (_backupDirectory = UserConfigFile.GetValue("Revit", "AutoSaveBackupDirectory"));
            set
            {
                _backupDirectory = value;
                UserConfigFile.SetValue("Revit", "AutoSaveBackupDirectory", value, true);
                OnPropertyChanged(nameof(BackupDirectory));
                // IsVisibleAlertIcon is derived from this path, so its change notice is raised
                // here too.
                OnPropertyChanged(nameof(IsVisibleAlertIcon));
            }
        }

        /// <summary>
        /// True only when a non-empty path is set and that folder does not exist. A cleared path
        /// shows no alert.
        /// </summary>
        public bool IsVisibleAlertIcon => !Directory.Exists(BackupDirectory) && !string.IsNullOrEmpty(BackupDirectory);

        public ICommand SpecifyBackupDirectory
        {
            get
            {
                // Each read builds a new command. The picker starts in the current backup folder
                // if it exists, otherwise in the temp path. A confirmed choice goes through the
                // setter, so it is persisted and notified.
                return new RelayCommand<System.Windows.Window>(win =>
                {
                    var folderPicker = new FolderPicker
                    {
                        InputPath = Directory.Exists(BackupDirectory) ? BackupDirectory : Path.GetTempPath(),
                        Title = Language.GetItem(LangItem, "s13")
                    };
                    if (folderPicker.ShowDialog(win, true) == true)
                        BackupDirectory = folderPicker.ResultPath;
                });
            }
        }

        public ICommand OpenBackupDirectory
        {
            get
            {
                return new RelayCommand(() => {
                    // The folder is opened only if it exists; otherwise a localized alert is
                    // shown.
                    if (Directory.Exists(BackupDirectory))
                    {
                        Process.Start(BackupDirectory);
                    }
                    else
                    {
                        MessageBox.Show(Language.GetItem(LangItem, "s16"), MessageBoxIcon.Alert);
                    }
                });
            }
        }

        /// <summary>
        /// Sets an empty string, which turns off moving backups and places ".os$" copies next to
        /// each document.
        /// </summary>
        public ICommand RemoveBackupDirectoryCommand => new RelayCommand(() => BackupDirectory = string.Empty);

        /// <summary>
        /// Shows the collected log entries in a view without grouping.
        /// </summary>
        public ICommand ShowLogCommand => new RelayCommand(() => _resultService.ShowWithoutGrouping(null, false));

        /// <summary>
        /// Set by OnIdling from the event sender. ChangeState needs it to enumerate the documents
        /// already open.
        /// </summary>
        public UIApplication UiApplication { get; set; }

        /// <summary>
        /// Rebuilds the whole subscription state. If any of autosave, moving backup files or moving
        /// backup folders is on, it re-attaches handlers and re-scans open documents; otherwise it
        /// forgets all documents and detaches.
        /// </summary>
        private void ChangeState(bool notifyNotFoundBackupFolder)
        {
            if ((IsEnabledAutosave || MoveBackupFiles) || MoveBackupFolders)
            {
                // Removing every handler and aborting the thread first means repeated calls never
                // leave a handler attached twice or two loops running.
                UnsubscribeAll();
                if (UiApplication != null && !UiApplication.Application.Documents.IsEmpty)
                {
                    // Tracking is rebuilt from scratch. Entries made here have Created false, so
                    // they can be autosaved once modified.
                    _documents.Clear();
                    foreach (var document in UiApplication.Application.Documents.OfType<Document>())
                    {
                        if (!IsApplicableDocument(document))
                            continue;
                        _documents.TryAdd(document.GetHashCode(), new DocInfo(document.Title, document.PathName));
                        // Wait blocks the caller until the open-state copy has been written.
                        if (File.Exists(document.PathName))
                            Task.Factory.StartNew(() => SaveOpenStateFile(document.PathName)).Wait();
                    }
                }

                // Only autosave needs the idle, view, dialog and change handlers and the polling
                // thread.
                if (IsEnabledAutosave)
                {
                    _application.Idling += OnIdling;
                    _application.ViewActivated += OnViewActivated;
                    _application.DialogBoxShowing += ApplicationOnDialogBoxShowing;
                    _application.ControlledApplication.DocumentChanged += OnDocumentChanged;
                    _thread = new Thread(ThreadLoop);
                    _thread.Start();
                }

                // Lifecycle handlers are attached whenever any feature is on, because both
                // autosave and the backup moves rely on them.
                _application.ControlledApplication.DocumentCreated += OnDocumentCreated;
                _application.ControlledApplication.DocumentClosing += OnDocumentClosing;
                _application.ControlledApplication.DocumentClosed += OnDocumentClosed;
                _application.ControlledApplication.DocumentOpened += OnDocumentOpened;
                _application.ControlledApplication.DocumentSaved += OnDocumentSaved;
                _application.ControlledApplication.DocumentSavedAs += OnDocumentSavedAs;
                _application.ControlledApplication.DocumentSynchronizingWithCentral += OnDocumentSynchronizingWithCentral;
                _application.ControlledApplication.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;

                // Warns once when a configured backup directory is missing.
                if (notifyNotFoundBackupFolder)
                {
                    if (!string.IsNullOrEmpty(BackupDirectory) && !Directory.Exists(BackupDirectory))
                    {
                        MessageBox.Show(string.Format(Language.GetItem(LangItem, "s29"), BackupDirectory), MessageBoxIcon.Alert);
                    }
                }
            }
            else
            {
                // With every feature off, no document is tracked and no handler or thread remains.
                _documents.Clear();
                UnsubscribeAll();
            }
        }

        /// <summary>
        /// Starts with every setting editable. Each organization key that is present and valid pins
        /// its value by writing the backing field directly and marks the setting as not editable.
        /// If no organization file exists, nothing is pinned.
        /// </summary>
        private void LoadOrganizationSettings()
        {
            IsEnabledChangeIsEnabledAutosave = true;
            IsEnabledChangeAutosaveDocument = true;
            IsEnabledChangeInterval = true;
            IsEnabledChangeRemindIfNotSaveDocument = true;
            IsEnabledChangeMoveBackupFiles = true;
            IsEnabledChangeMoveBackupFolders = true;
            IsEnabledChangeBackupsCount = true;
            if (!OrganizationConfigFile.Exists)
                return;
            var s = OrganizationConfigFile.GetValue("AutoSaveService", "IsEnabledAutosave");
            if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out var b))
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeIsEnabledAutosave = false;
                _isEnabledAutosave = b;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "AutosaveDocument");
            if (!string.IsNullOrEmpty(s) && Enum.TryParse<AutosaveDocument>(s, out var ad))
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeAutosaveDocument = false;
                _autosaveDocument = ad;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "Interval");
            // Accepted only from 5 to 60 minutes inclusive. A value such as 90 is ignored and the
            // user's value is used.
            if (!string.IsNullOrEmpty(s) && int.TryParse(s, out var i) && i >= 5 && i <= 60)
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeInterval = false;
                _interval = i;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "RemindIfNotSavedDocument");
            if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeRemindIfNotSaveDocument = false;
                _remindIfNotSavedDocument = b;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "MoveBackupFiles");
            if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeMoveBackupFiles = false;
                _moveBackupFiles = b;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "MoveBackupFolders");
            if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeMoveBackupFolders = false;
                _moveBackupFolders = b;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "BackupsCount");
            // Accepted only from 1 to 100 inclusive.
            if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i) && i >= 1 && i <= 100)
            {
                IsVisibleMessageAboutOrganizationSettings = true;
                IsEnabledChangeBackupsCount = false;
                _backupsCount = i;
            }

            s = OrganizationConfigFile.GetValue("AutoSaveService", "BackupDirectory");
            if (!string.IsNullOrEmpty(s))
            {
                // Environment variables are expanded only when the value contains a percent sign;
                // for example "%TEMP%\Backups" becomes the full temp path.
                if (s.Contains("%"))
                    s = Environment.ExpandEnvironmentVariables(s);
                if (Directory.Exists(s))
                {
                    _backupDirectory = s;
                }
                else
                {
                    // A missing folder is created only when CreateBackupDirectory is true. If
                    // creation fails or is not allowed, _backupDirectory stays unset and the
                    // getter falls back to the user config value.
                    var createBackupDirectory = bool.TryParse(OrganizationConfigFile.GetValue("AutoSaveService", "CreateBackupDirectory"), out b) && b;
                    if (createBackupDirectory)
                    {
                        try
                        {
                            Directory.CreateDirectory(s);
                            _backupDirectory = s;
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never attached has no effect on a .NET event, so this is
        /// called unconditionally before every re-subscription.
        /// </summary>
        private void UnsubscribeAll()
        {
            _application.Idling -= OnIdling;
            _application.ViewActivated -= OnViewActivated;
            _application.DialogBoxShowing -= ApplicationOnDialogBoxShowing;
            _application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
            _application.ControlledApplication.DocumentCreated -= OnDocumentCreated;
            _application.ControlledApplication.DocumentClosing -= OnDocumentClosing;
            _application.ControlledApplication.DocumentClosed -= OnDocumentClosed;
            _application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
            _application.ControlledApplication.DocumentSaved -= OnDocumentSaved;
            _application.ControlledApplication.DocumentSavedAs -= OnDocumentSavedAs;
            _application.ControlledApplication.DocumentSynchronizingWithCentral -= OnDocumentSynchronizingWithCentral;
            _application.ControlledApplication.DocumentSynchronizedWithCentral -= OnDocumentSynchronizedWithCentral;
            _thread?.Abort();
            _thread = null;
        }

        /// <summary>
        /// Polls once a second for the whole life of the thread. When an entry's JobTime has passed
        /// and it is modified, a saved document is flagged NeedSave for the idle handlers, and a
        /// document that has never been saved is flagged Prompt for a reminder.
        /// </summary>
        private void ThreadLoop()
        {
            while (true)
            {
                if (_documents.Count > 0)
                    foreach (var docInfo in _documents.Values)
                        if ((docInfo.JobTime - DateTime.Now).TotalSeconds <= 0 &&
                            docInfo.Modified)
                        {
                            // Example: with Interval 5, a change at 10:00 sets JobTime to 10:05;
                            // the first pass at or after 10:05 sets NeedSave and logs it once.
                            // Entries already flagged are left alone until a save clears the flag.
                            if (!docInfo.NeedSave && !docInfo.Created)
                            {
                                docInfo.NeedSave = true;
                                AddLogInfo(string.Format(Language.GetItem(LangItem, "s36"), docInfo.Name));
                            }
                            else if (docInfo.Created && !docInfo.Prompt)
                            {
                                // Documents created in this session have no file to save to, so
                                // they only get a reminder.
                                docInfo.Prompt = true;
                            }
                        }

                // With a one-second sleep, a due entry is flagged up to about a second after its
                // JobTime.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Performs the automatic save for the active document only. ThreadLoop sets NeedSave, and
        /// this handler acts on it on the next idle pass, so the save runs on Revit's idle call
        /// rather than on the polling thread.
        /// </summary>
        private void OnIdling(object sender, IdlingEventArgs e)
        {
            try
            {
                if (sender is UIApplication app && !app.Application.Documents.IsEmpty)
                {
                    // Keeps the latest UIApplication for later ChangeState calls.
                    UiApplication = app;
                    var uiDoc = app.ActiveUIDocument;
                    if (uiDoc != null)
                    {
                        var document = uiDoc.Document;
                        var hash = document.GetHashCode();
                        if (_documents.TryGetValue(hash, out var docInfo) && docInfo != null)
                        {
                            if (docInfo.NeedSave && docInfo.Modified && !docInfo.Created)
                                _event.Run(() =>
                                {
                                    try
                                    {
                                        // Set before Save so that OnDocumentSaved, which follows
                                        // this save, can tell it apart from a save made by the
                                        // user and leave the open-state copy unchanged.
                                        docInfo.IsSavedByService = true;
                                        document.Save();
                                        docInfo.Modified = false;
                                        docInfo.NeedSave = false;
                                        var message = Language.GetItem(LangItem, "sl12");
                                        _revitStatusBar.Set(message);
                                        AddLogSuccess(message, docInfo.Name);
                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the entry stays modified, NeedSave is
                                        // cleared, and JobTime moves one minute ahead, so
                                        // ThreadLoop flags it again and the save is retried about
                                        // a minute later.
                                        docInfo.Modified = true;
                                        docInfo.NeedSave = false;
                                        docInfo.JobTime = DateTime.Now.AddMinutes(1);
                                        AddLogWarning(
                                            string.Format(
                                                Language.GetItem(LangItem, "sl14"),
                                                "OnIdling", ex.Message),
                                            document.Title);
                                        docInfo.IsSavedByService = false;
                                    }
                                });
                            // Reminder for an unsaved new document. The next reminder is pushed
                            // back 15 minutes.
                            if (docInfo.Modified && docInfo.Created && docInfo.Prompt)
                            {
                                PromptNotSaved();
                                docInfo.Prompt = false;
                                docInfo.JobTime = DateTime.Now.AddMinutes(15);
                            }
                        }
                        else
                            AddLogError(Language.GetItem(LangItem, "s37"), document.Title);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception in the handler is logged, and none reaches Revit.
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnIdling), exception);
            }
        }

        /// <summary>
        /// Gives a pending save a second chance when the user switches views, using the same flags
        /// as OnIdling. Unlike OnIdling, a failure here leaves NeedSave set, so the next idle pass
        /// tries again.
        /// </summary>
        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            try
            {
                // Linked and read-only documents, and documents that are not tracked, are ignored.
                if (e.Document == null ||
                    e.Document.IsLinked ||
                    e.Document.IsReadOnly ||
                    e.Document.IsReadOnlyFile ||
                    !_documents.TryGetValue(e.Document.GetHashCode(), out var docInfo) ||
                    docInfo == null)
                    return;
                if (docInfo.Modified && docInfo.NeedSave && !docInfo.Created)
                    _event.Run(() =>
                    {
                        try
                        {
                            docInfo.IsSavedByService = true;
                            e.Document.Save();
                            docInfo.NeedSave = false;
                            docInfo.Modified = false;
                            var message = Language.GetItem(LangItem, "sl12");
                            _revitStatusBar.Set(message);
                            AddLogSuccess(message, docInfo.Name);
                        }
                        catch (Exception ex)
                        {
                            docInfo.Modified = true;
                            docInfo.JobTime = DateTime.Now.AddMinutes(1);
                            AddLogWarning(string.Format(Language.GetItem(LangItem, "sl14"), "OnViewActivated", ex.Message), e.Document.Title);
                            docInfo.IsSavedByService = false;
                        }
                    });
                else if (docInfo.Modified && docInfo.Created && docInfo.Prompt) // document new
                {
                    // Same 15-minute reminder cycle as in OnIdling.
                    PromptNotSaved();
                    docInfo.Prompt = false;
                    docInfo.JobTime = DateTime.Now.AddMinutes(15);
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnViewActivated), exception);
            }
        }

        /// <summary>
        /// Replaces Revit's save-on-close question with this class's own task dialog showing the
        /// same message, and passes the user's Yes, No or Cancel back through OverrideResult. Other
        /// dialogs, and documents that are not tracked, get Revit's normal handling.
        /// </summary>
        private void ApplicationOnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            if (e is TaskDialogShowingEventArgs a &&
                e.DialogId == "TaskDialog_Save_File" &&
                sender is UIApplication app &&
                _documents.TryGetValue(app.ActiveUIDocument.Document.GetHashCode(), out var docInfo))
            {
                var taskDialog = new TaskDialog(Language.GetItem(LangItem, "s7"))
                {
                    TitleAutoPrefix = false,
                    MainInstruction = a.Message,
                    CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel
                };
                var result = taskDialog.Show();

                if (result == TaskDialogResult.Cancel)
                    e.OverrideResult((int)TaskDialogResult.Cancel);
                else if (result == TaskDialogResult.Yes)
                    e.OverrideResult((int)TaskDialogResult.Yes);
                else if (result == TaskDialogResult.No)
                {
                    e.OverrideResult((int)TaskDialogResult.No);
                    // Automatic saves may already have written edits into the file. Answering No
                    // marks the entry so that OnDocumentClosed copies the ".os$" file back over
                    // it, returning the file to the state of its last open or user save.
                    docInfo.NeedRestoreFromOpenState = true;
                }
            }
        }

        /// <summary>
        /// Only the first change after a clean state starts the timer, because later changes find
        /// Modified already true. Documents never saved get 15 minutes before a reminder; saved
        /// documents get Interval minutes before a save.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            try
            {
                if (_documents.TryGetValue(e.GetDocument().GetHashCode(), out var docInfo) && !docInfo.Modified)
                {
                    docInfo.Modified = true;
                    docInfo.JobTime = docInfo.Created ? DateTime.Now.AddMinutes(15) : DateTime.Now.AddMinutes(Interval);
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentChanged), exception);
            }
        }

        /// <summary>
        /// New documents are tracked with Created true, so they are reminded about rather than
        /// saved until a first save or save-as clears the flag.
        /// </summary>
        private void OnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            try
            {
                if (!IsApplicableDocument(e.Document)) return;
                var docInfo = new DocInfo(e.Document.Title, e.Document.PathName)
                {
                    Created = true
                };
                // TryAdd fails if the hash is already a key, and that case is logged.
                if (!_documents.TryAdd(e.Document.GetHashCode(), docInfo))
                    AddLogError(Language.GetItem(LangItem, "sl11"), e.Document.Title);
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentCreated), exception);
            }
        }

        /// <summary>
        /// Only successful opens of applicable documents are tracked. The open-state copy is taken
        /// before any automatic save can change the file, and existing backups are moved right
        /// away.
        /// </summary>
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            try
            {
                if (e.Status != RevitAPIEventStatus.Succeeded || !IsApplicableDocument(e.Document)) return;
                if (!_documents.TryAdd(e.Document.GetHashCode(), new DocInfo(e.Document.Title, e.Document.PathName)))
                    AddLogError(Language.GetItem(LangItem, "sl10"), e.Document.Title);
                Task.Factory.StartNew(() =>
                {
                    SaveOpenStateFile(e.Document.PathName);
                    MoveBackupFile(e.Document.PathName);
                }).Wait();
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentOpened), exception);
            }
        }

        /// <summary>
        /// The document now lives at a new path, so name and path are refreshed and all pending
        /// flags are cleared. Created becomes false, so later edits are saved automatically. A new
        /// open-state copy is then taken from the new file.
        /// </summary>
        private void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            try
            {
                if (e.Status != RevitAPIEventStatus.Succeeded) return;
                if (_documents.TryGetValue(e.Document.GetHashCode(), out var docInfo))
                {
                    docInfo.Name = e.Document.Title;
                    docInfo.PathName = e.Document.PathName;
                    docInfo.JobTime = DateTime.Now;
                    docInfo.Modified = false;
                    docInfo.NeedSave = false;
                    docInfo.Created = false;
                    Task.Factory.StartNew(() =>
                    {
                        SaveOpenStateFile(e.Document.PathName);
                        MoveBackupFile(e.Document.PathName);
                    }).Wait();
                }
                else
                    AddLogError(Language.GetItem(LangItem, "sl9"), e.Document.Title);
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentSavedAs), exception);
            }
        }

        /// <summary>
        /// Called after both user saves and automatic ones. Only saves not made by this service
        /// refresh the open-state copy, so the ".os$" file always holds a state the user chose to
        /// save. IsSavedByService is reset afterwards for the next save.
        /// </summary>
        private void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
        {
            try
            {
                if (e.Status != RevitAPIEventStatus.Succeeded) return;
                if (_documents.TryGetValue(e.Document.GetHashCode(), out var docInfo))
                {
                    if (docInfo.Created)
                        Task.Factory.StartNew(() => SaveOpenStateFile(e.Document.PathName)).Wait();
                    docInfo.Modified = false;
                    docInfo.Created = false;
                    docInfo.PathName = e.Document.PathName;
                    if (!docInfo.IsSavedByService)
                        Task.Factory.StartNew(() => SaveOpenStateFile(e.Document.PathName)).Wait();
                    docInfo.IsSavedByService = false;
                }
                else if (IsApplicableDocument(e.Document))
                {
                    // A document saved while untracked, for example after settings changed, starts
                    // being tracked here if it qualifies.
                    docInfo = new DocInfo(e.Document.Title, e.Document.PathName);
                    if (_documents.TryAdd(e.Document.GetHashCode(), docInfo))
                    {
                        docInfo.Modified = false;
                        docInfo.Created = false;
                    }
                }

                // Runs for every successful save; MoveBackupFile itself checks whether moving is
                // on.
                Task.Factory.StartNew(() => MoveBackupFile(e.Document.PathName)).Wait();
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentSaved), exception);
            }
        }

        /// <summary>
        /// Records the closing document's hash for OnDocumentClosed. When folder moving is on, it
        /// also collects the paths of loaded links, so their "_backup" folders can be moved after
        /// the document has closed.
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            try
            {
                if (e.IsCancelled()) return;
                var doc = e.Document;
                _closingDocumentHash = doc.GetHashCode();
                if (MoveBackupFolders && _documents.TryGetValue(_closingDocumentHash, out var docInfo))
                {
                    // Link instances are grouped by type, so each linked file is read once through
                    // the first instance of its type. Types that are not loaded, and instances
                    // with no link document, are skipped, and a failing link is skipped silently.
                    foreach (var gr in new FilteredElementCollector(doc)
                        .OfClass(typeof(RevitLinkInstance))
                        .OfType<RevitLinkInstance>()
                        .GroupBy(i => i.GetTypeId()))
                        try
                        {
                            if (!(doc.GetElement(gr.Key) is RevitLinkType linkType) ||!RevitLinkType.IsLoaded(doc, linkType.Id))
                                continue;
                            var refDoc = gr.FirstOrDefault()?.GetLinkDocument();
                            if (refDoc == null)
                                continue;
                            docInfo.LinkFilePathNames.Add(refDoc.PathName);
                        }
                        catch
                        {
                            // ignore
                        }
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentClosing), exception);
            }
        }

        /// <summary>
        /// Runs only if the hash stored at closing is still tracked. The entry is removed first.
        /// Then the file is restored from its open-state copy if the user declined to save, and
        /// finally backup folders are moved.
        /// </summary>
        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                if (_documents.TryRemove(_closingDocumentHash, out var docInfo))
                {
                    _closingDocumentHash = 0;
                    if(docInfo.NeedRestoreFromOpenState)
                        Task.Factory.StartNew(() => RestoreFromOpenStateFile(docInfo.PathName)).Wait();
                    Task.Factory.StartNew(() => MoveBackupFolder(docInfo)).Wait();
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentClosed), exception);
            }
        }

        /// <summary>
        /// Raises the flag for the whole synchronize, so no backup file or folder is moved while it
        /// runs.
        /// </summary>
        private void OnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            _isAsyncInWork = true;
        }

        /// <summary>
        /// Clears the flag even when the synchronize was cancelled. A completed synchronize counts
        /// as a save, so the entry's modified and created state is cleared and its path refreshed.
        /// </summary>
        private void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            try
            {
                _isAsyncInWork = false;
                if (e.IsCancelled()) return;
                if (_documents.TryGetValue(e.Document.GetHashCode(), out var docInfo))
                {
                    docInfo.Modified = false;
                    docInfo.Created = false;
                    docInfo.PathName = e.Document.PathName;
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl13"), nameof(OnDocumentSynchronizedWithCentral), exception);
            }
        }

        /// <summary>
        /// Shows the reminder only when RemindIfNotSavedDocument is on and no other reminder is
        /// open. The flag is raised while the message box is open.
        /// </summary>
        private void PromptNotSaved()
        {
            if (_isPromptMessageShowing) return;
            if (RemindIfNotSavedDocument)
            {
                _isPromptMessageShowing = true;
                MessageBox.Show(Language.GetItem(LangItem, "s1"), Language.GetCommonItem("warning"), MessageBoxIcon.Warning);
                _isPromptMessageShowing = false;
            }
        }

        /// <summary>
        /// Copies the document file to "&lt;name&gt;.os$" in the backup directory, or in the
        /// document's own folder when none is usable. Example: C:\P\Tower.rvt becomes
        /// &lt;backup&gt;\Tower.os$. This runs only while autosave is on, and any older copy is
        /// replaced.
        /// </summary>
        private void SaveOpenStateFile(string revitFileFullPath)
        {
            try
            {
                if (!IsEnabledAutosave) return;
                var backupDirectory = GetBackupDirectory(revitFileFullPath);
                var fileName = Path.GetFileNameWithoutExtension(revitFileFullPath);
                if (!string.IsNullOrEmpty(backupDirectory))
                {
                    var newPathName = Path.Combine(backupDirectory, fileName + ".os$");
                    if (File.Exists(newPathName)) File.Delete(newPathName);
                    File.Copy(revitFileFullPath, newPathName);
                    // All three timestamps are set to now so the copy shows when it was taken, not
                    // the source file's times.
                    File.SetCreationTime(newPathName, DateTime.Now);
                    File.SetLastWriteTime(newPathName, DateTime.Now);
                    File.SetLastAccessTime(newPathName, DateTime.Now);
                    AddLogSuccess(Language.GetItem(LangItem, "sl3"), revitFileFullPath + " -> " + newPathName);
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl4"), revitFileFullPath, exception);
            }
        }

        /// <summary>
        /// Reverse of SaveOpenStateFile: looks in the same folder for "&lt;name&gt;.os$" and, if it
        /// exists, overwrites the document file with it. It does nothing when there is no copy.
        /// </summary>
        private void RestoreFromOpenStateFile(string revitFileFullPath)
        {
            try
            {
                var backupDirectory = GetBackupDirectory(revitFileFullPath);
                var fileName = Path.GetFileNameWithoutExtension(revitFileFullPath);
                if (!string.IsNullOrEmpty(backupDirectory))
                {
                    var osFile = Path.Combine(backupDirectory, fileName + ".os$");
                    if (File.Exists(osFile))
                    {
                        File.Copy(osFile, revitFileFullPath, true);
                        AddLogSuccess(Language.GetItem(LangItem, "sl15"), osFile + " -> " + revitFileFullPath);
                    }
                }
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl16"), revitFileFullPath, exception);
            }
        }

        /// <summary>
        /// Moves a file's numbered backups, such as Tower.0007.rvt beside Tower.rvt, into the
        /// backup directory. Older copies are trimmed so that at most BackupsCount remain, and the
        /// survivors are renumbered from .0001. It does nothing while moving is off, during a
        /// synchronize, or when no usable backup directory is set.
        /// </summary>
        private void MoveBackupFile(string pathName)
        {
            try
            {
                if (!MoveBackupFiles) return;
                if (_isAsyncInWork) return;
                var backupFolder = BackupDirectory;
                if (string.IsNullOrEmpty(backupFolder) ||
                    !Directory.Exists(backupFolder)) return;
                var fileName = Path.GetFileNameWithoutExtension(pathName);
                var extension = Path.GetExtension(pathName);
                var currentFolder = new FileInfo(pathName).DirectoryName;
                if (currentFolder == null) return;

                // current file backups
                var backupPattern = "^" + Regex.Escape(fileName) + @"\.[0-9]{4}" + Regex.Escape(extension) + "$";
                // The pattern matches the escaped file name, a dot, exactly four digits and the
                // same extension. For Tower.rvt it matches Tower.0003.rvt but not Tower.rvt or
                // Tower.12.rvt.
                var currentBackups = new List<string>();
                var allCurrentFiles = Directory.GetFiles(currentFolder, "*" + extension, SearchOption.TopDirectoryOnly);
                foreach (var f in allCurrentFiles)
                {
                    var name = Path.GetFileName(f);
                    if (Regex.IsMatch(name, backupPattern))
                        currentBackups.Add(f);
                }

                if (!currentBackups.Any()) return; // нет файлов бекапов - покидаем
                // All names share the same prefix and four-digit field, so sorting puts them in
                // numeric order, oldest number first.
                currentBackups.Sort();
                // Only the newest BackupsCount are kept. Example: .0001 to .0005 with BackupsCount
                // 3 walks from the end, keeps .0005, .0004 and .0003, and deletes .0002 and .0001.
                if (currentBackups.Count > BackupsCount)
                {
                    var c = 0;
                    for (var i = currentBackups.Count - 1; i >= 0; i--)
                    {
                        c++;
                        if (c > BackupsCount)
                        {
                            File.Delete(currentBackups[i]);
                            currentBackups.RemoveAt(i);
                        }
                    }
                }

                // Copies already in the backup directory are trimmed the same way, newest numbers
                // kept.
                var backupFiles = Directory.GetFiles(backupFolder, fileName + ".????" + extension, SearchOption.TopDirectoryOnly).ToList();
                backupFiles.Sort();
                if (backupFiles.Count > BackupsCount)
                {
                    var c = 0;
                    for (var i = backupFiles.Count - 1; i >= 0; i--)
                    {
                        c++;
                        if (c > BackupsCount)
                        {
                            File.Delete(backupFiles[i]);
                            backupFiles.RemoveAt(i);
                        }
                    }
                }

                // Room is made for the incoming files. Only the last delCount entries of the
                // backup directory are kept, where delCount is BackupsCount minus
                // currentBackups.Count. For example, with 3 already moved, 3 incoming and
                // BackupsCount 5, delCount is 2. Two old files stay and one is deleted, which
                // gives 2 + 3 = 5. When delCount is zero, every old file in the backup
                // directory is deleted.
                if (currentBackups.Count + backupFiles.Count > BackupsCount)
                {
                    var delCount = BackupsCount - currentBackups.Count;
                    var c = 0;
                    for (var i = backupFiles.Count - 1; i >= 0; i--)
                    {
                        c++;
                        if (c > delCount)
                        {
                            File.Delete(backupFiles[i]);
                            backupFiles.RemoveAt(i);
                        }
                    }
                }

                // добавляем
                var counter = 0;
                // Surviving old copies are renumbered from .0001 in their sorted order, so each
                // moves to a number no higher than its own.
                foreach (var backupFile in backupFiles)
                {
                    counter++;
                    var targetFileName = $"{fileName}.{counter:D4}{extension}";
                    File.Move(backupFile, Path.Combine(backupFolder, targetFileName));
                }

                // Incoming copies continue after the old ones and overwrite any file at the target
                // name. Example: two old and three incoming give .0001 and .0002, then .0003 to
                // .0005.
                counter = backupFiles.Count;
                foreach (var backupFile in currentBackups)
                {
                    counter++;
                    var targetFileName = $"{fileName}.{counter:D4}{extension}";
                    Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(backupFile, Path.Combine(backupFolder, targetFileName), true);
                }

                AddLogSuccess(Language.GetItem(LangItem, "sl2"), pathName);
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl1"), pathName, exception);
            }
        }

        /// <summary>
        /// Moves "&lt;name&gt;_backup" from currentDirectory into backupDirectory, first deleting
        /// any folder already at the target, so the newest folder replaces the earlier one. Returns
        /// false when the source folder does not exist. Example: C:\P\Tower_backup becomes
        /// &lt;backup&gt;\Tower_backup.
        /// </summary>
        internal static bool MoveBackupDirectory(string fileNameWithoutExtension, string currentDirectory, string backupDirectory)
        {
            var folderName = fileNameWithoutExtension + "_backup";
            var currentBackupFileFolder = Path.Combine(currentDirectory, folderName);
            if (!Directory.Exists(currentBackupFileFolder))
                return false;
            var targetFileFolder = Path.Combine(backupDirectory, folderName);
            if (Directory.Exists(targetFileFolder))
                Directory.Delete(targetFileFolder, true);
            Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(currentBackupFileFolder, targetFileFolder, true);
            return true;
        }

        /// <summary>
        /// Moves the "_backup" folder of the closed document and of every link collected at closing
        /// into the backup directory. The same checks as MoveBackupFile apply, and success is
        /// logged only if at least one folder moved.
        /// </summary>
        private void MoveBackupFolder(DocInfo docInfo)
        {
            var path = docInfo.PathName;
            try
            {
                if (!MoveBackupFolders) return;
                if (_isAsyncInWork) return;
                var backupFolder = BackupDirectory;
                if (string.IsNullOrEmpty(backupFolder) ||
                    !Directory.Exists(backupFolder)) return;
                var currentFolder = new FileInfo(path).DirectoryName;
                if (currentFolder == null) return;
                var movedCount = 0;
                var fileName = Path.GetFileNameWithoutExtension(path);
                if (MoveBackupDirectory(fileName, currentFolder, backupFolder))
                    movedCount++;
                foreach (var linkPath in docInfo.LinkFilePathNames)
                {
                    // Link paths with no folder part are skipped.
                    var linkFolder = new FileInfo(linkPath).DirectoryName;
                    if (string.IsNullOrEmpty(linkFolder))
                        continue;
                    if (MoveBackupDirectory(Path.GetFileNameWithoutExtension(linkPath), linkFolder, backupFolder))
                        movedCount++;
                }

                if (movedCount > 0)
                    AddLogSuccess(Language.GetItem(LangItem, "sl2"), path);
            }
            catch (Exception exception)
            {
                AddLogError(Language.GetItem(LangItem, "sl1"), path, exception);
            }
        }

        /// <summary>
        /// Every log helper prefixes the message with the time as HH:mm:ss, for example "14:03:27:
        /// message: error text".
        /// </summary>
        private void AddLogError(string message, string item, Exception exception)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}: {2}", DateTime.Now, message, exception.Message), item, ResultItemType.Error);
        }

        private void AddLogError(string message, string item)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, message), item, ResultItemType.Error);
        }

        private void AddLogSuccess(string message, string item)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, message), item, ResultItemType.Success);
        }

        private void AddLogWarning(string message, string item)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, message), item, ResultItemType.Warning);
        }

        /// <summary>
        /// Overloads without an item add an entry that is not tied to a document.
        /// </summary>
        private void AddLogWarning(string message)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, message), ResultItemType.Warning);
        }

        private void AddLogInfo(string message)
        {
            _resultService.Add(string.Format("{0:HH:mm:ss}: {1}", DateTime.Now, message), ResultItemType.Info);
        }

        /// <summary>
        /// Uses BackupDirectory when it is set and exists; otherwise it uses the folder of the
        /// given file, so open-state copies always have a target.
        /// </summary>
        private string GetBackupDirectory(string revitFileFullPath)
        {
            var backupDirectory = BackupDirectory;
            if (!string.IsNullOrEmpty(backupDirectory) && Directory.Exists(backupDirectory))
                return backupDirectory;
            return Path.GetDirectoryName(revitFileFullPath);
        }

        /// <summary>
        /// Rejects linked and read-only documents, then admits family documents only when
        /// AutosaveDocument is Family or ProjectAndFamily, and project documents only when it is
        /// Project or ProjectAndFamily. Both kinds of rejection log the same warning.
        /// </summary>
        private bool IsApplicableDocument(Document document)
        {
            if (document.IsLinked || document.IsReadOnly || document.IsReadOnlyFile)
            {
                AddLogWarning(string.Format(Language.GetItem(LangItem, "sl17"), document.Title));
                return false;
            }

            var result = (document.IsFamilyDocument &&
                     (AutosaveDocument == AutosaveDocument.Family ||
                      AutosaveDocument == AutosaveDocument.ProjectAndFamily)) ||
                     (!document.IsFamilyDocument &&
                      (AutosaveDocument == AutosaveDocument.Project || AutosaveDocument == AutosaveDocument.ProjectAndFamily));
            if (!result)
                AddLogWarning(string.Format(Language.GetItem(LangItem, "sl17"), document.Title));
            return result;
        }
    }
}
