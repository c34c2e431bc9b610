// Stand-in for the host's user interface API (Autodesk.Revit.UI, .UI.Events, .UI.Selection), written from this
// project's callers. It is not the host's API. Every UIApplication and UIControlledApplication made for one
// Application shares its events, active document and queued external events, as the host's do. Raise and the
// settable ActiveUIDocument are the stand-in's own: they stand for what the user does.
namespace Autodesk.Revit.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Events;

    public enum Result
    {
        Cancelled = -1,
        Succeeded = 0,
        Failed = 1,
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>The running application as the user interface sees it.</summary>
    public class UIApplication
    {
        private static readonly ConditionalWeakTable<Application, Shared> AllShared = new ConditionalWeakTable<Application, Shared>();
        private readonly Shared _shared;

        public UIApplication(Application application)
        {
            Application = application;
            _shared = AllShared.GetValue(application, _ => new Shared());
        }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _shared.Idling += value;
            remove => _shared.Idling -= value;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _shared.ViewActivated += value;
            remove => _shared.ViewActivated -= value;
        }

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add => _shared.DialogBoxShowing += value;
            remove => _shared.DialogBoxShowing -= value;
        }

        public Application Application { get; }

        public UIDocument ActiveUIDocument
        {
            get => _shared.ActiveUIDocument;
            set => _shared.ActiveUIDocument = value;
        }

        /// <summary>
        /// This is always zero here, whereas the host gives the handle of its main window, so a
        /// window parented on it has no owner.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;

        /// <summary>The host runs a posted command after the add-in's call; the stand-in has none of its commands.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
        }

        /// <summary>
        /// The stand-in's own: raises the event that matches the arguments' type. Idling first runs the external
        /// events raised since the last idle time, as the host does in its API context.
        /// </summary>
        public void Raise(EventArgs args)
        {
            switch (args)
            {
                case IdlingEventArgs a:
                    Application.InApiContext = true;
                    try
                    {
                        foreach (var externalEvent in ExternalEvent.TakePending())
                            externalEvent.Handler.Execute(this);
                        _shared.Idling?.Invoke(this, a);
                    }
                    finally
                    {
                        Application.InApiContext = false;
                    }

                    break;
                case ViewActivatedEventArgs a:
                    _shared.ViewActivated?.Invoke(this, a);
                    break;
                case DialogBoxShowingEventArgs a:
                    _shared.DialogBoxShowing?.Invoke(this, a);
                    break;
                default:
                    throw new ArgumentException("No event takes " + args.GetType().Name);
            }
        }

        private class Shared
        {
            public EventHandler<IdlingEventArgs> Idling;
            public EventHandler<ViewActivatedEventArgs> ViewActivated;
            public EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
            public UIDocument ActiveUIDocument;
        }
    }

    /// <summary>The application as an add-in sees it at start-up.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication _uiApplication;

        public UIControlledApplication(Application application) => _uiApplication = new UIApplication(application);

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _uiApplication.Idling += value;
            remove => _uiApplication.Idling -= value;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => _uiApplication.ViewActivated += value;
            remove => _uiApplication.ViewActivated -= value;
        }

        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing
        {
            add => _uiApplication.DialogBoxShowing += value;
            remove => _uiApplication.DialogBoxShowing -= value;
        }

        public ControlledApplication ControlledApplication => _uiApplication.Application;
    }

    /// <summary>An open document in the user interface: its selection, active view and open views.</summary>
    public class UIDocument
    {
        private readonly List<UIView> _openViews = new List<UIView>();

        public UIDocument(Document document) => Document = document;

        public Document Document { get; }

        public Selection.Selection Selection { get; } = new Selection.Selection();

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                Document.ActiveView = value;
                if (value != null && _openViews.All(v => v.ViewId != value.Id))
                    _openViews.Add(new UIView(value.Id, _openViews));
            }
        }

        public View ActiveGraphicalView => Document.ActiveView?.ViewType == ViewType.Schedule ? null : Document.ActiveView;

        public IList<UIView> GetOpenUIViews() => _openViews.ToList();

        public bool SaveAndClose() => Document.Close(true);
    }

    public class UIView
    {
        private readonly List<UIView> _openViews;

        internal UIView(ElementId viewId, List<UIView> openViews)
        {
            ViewId = viewId;
            _openViews = openViews;
        }

        public ElementId ViewId { get; }

        public void Close() => _openViews.Remove(this);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    /// <summary>An event whose handler runs at the next idle time (see <see cref="UIApplication.Raise"/>).</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Pending = new List<ExternalEvent>();

        private ExternalEvent(IExternalEventHandler handler) => Handler = handler;

        internal IExternalEventHandler Handler { get; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// This returns nothing, where the host reports whether the request was accepted, and the
        /// handler waits for the next Idling raised through UIApplication.Raise rather than for the
        /// host's idle time.
        /// </summary>
        public void Raise()
        {
            lock (Pending)
            {
                if (!Pending.Contains(this))
                    Pending.Add(this);
            }
        }

        internal static List<ExternalEvent> TakePending()
        {
            lock (Pending)
            {
                var events = Pending.ToList();
                Pending.Clear();
                return events;
            }
        }
    }

    public enum PostableCommand
    {
        Modify,
        Close,
    }

    public class RevitCommandId
    {
        private RevitCommandId(string name) => Name = name;

        public string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId("ID_" + command.ToString().ToUpperInvariant());
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>The ids of the selected elements.</summary>
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(_ids);

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = new List<ElementId>(elementIds);
    }
}

namespace Autodesk.Revit.UI.Events
{
    using System;
    using Autodesk.Revit.DB;

    public class IdlingEventArgs : EventArgs
    {
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document) => Document = document;

        public Document Document { get; }
    }

    public class DialogBoxShowingEventArgs : EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) => DialogId = dialogId;

        public string DialogId { get; }

        /// <summary>
        /// The code is ignored and success is always reported; in the host the dialog is dismissed
        /// and the code becomes its result.
        /// </summary>
        public bool OverrideResult(int resultCode) => true;
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        public TaskDialogShowingEventArgs(string dialogId, string message)
            : base(dialogId) => Message = message;

        public string Message { get; }
    }
}
