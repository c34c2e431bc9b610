// Stand-in for the host's API (Autodesk.Revit.ApplicationServices, Autodesk.Revit.DB.Events): the application, its
// open documents and its document events. It is not the host's API. Open, Create and Raise are the stand-in's own:
// they stand for what the user does, and raise the events the host would.
namespace Autodesk.Revit.ApplicationServices
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;

    /// <summary>The application seen at start-up: its document events.</summary>
    public class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;

        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;

        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;

        /// <summary>The stand-in's own: raises the event that matches the arguments' type.</summary>
        public void Raise(EventArgs args)
        {
            switch (args)
            {
                case ApplicationInitializedEventArgs a: ApplicationInitialized?.Invoke(this, a); break;
                case DocumentChangedEventArgs a: DocumentChanged?.Invoke(this, a); break;
                case DocumentCreatedEventArgs a: DocumentCreated?.Invoke(this, a); break;
                case DocumentOpenedEventArgs a: DocumentOpened?.Invoke(this, a); break;
                case DocumentSavedEventArgs a: DocumentSaved?.Invoke(this, a); break;
                case DocumentSavedAsEventArgs a: DocumentSavedAs?.Invoke(this, a); break;
                case DocumentClosingEventArgs a: DocumentClosing?.Invoke(this, a); break;
                case DocumentClosedEventArgs a: DocumentClosed?.Invoke(this, a); break;
                case DocumentSynchronizingWithCentralEventArgs a: DocumentSynchronizingWithCentral?.Invoke(this, a); break;
                case DocumentSynchronizedWithCentralEventArgs a: DocumentSynchronizedWithCentral?.Invoke(this, a); break;
                default: throw new ArgumentException("No event takes " + args.GetType().Name);
            }
        }
    }

    /// <summary>The running application and its open documents.</summary>
    public class Application : ControlledApplication
    {
        /// <summary>The stand-in's own: true while the host runs the add-in's handlers in its API context.</summary>
        public static bool InApiContext { get; set; }

        public DocumentSet Documents { get; } = new DocumentSet();

        /// <summary>The stand-in's own: opens a document (as the user would) and raises DocumentOpened.</summary>
        public Document Open(Document document)
        {
            document.Application = this;
            Documents.Insert(document);
            Raise(new DocumentOpenedEventArgs(document, RevitAPIEventStatus.Succeeded));
            return document;
        }

        /// <summary>The stand-in's own: creates a new document (never saved) and raises DocumentCreated.</summary>
        public Document Create(Document document)
        {
            document.Application = this;
            Documents.Insert(document);
            Raise(new DocumentCreatedEventArgs(document));
            return document;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    using System;

    public enum RevitAPIEventStatus
    {
        Cancelled = -1,
        Succeeded = 0,
        Failed = 1,
    }

    /// <summary>Arguments of a document event: the document and how the operation ended.</summary>
    public abstract class RevitAPIEventArgs : EventArgs
    {
        protected RevitAPIEventArgs(Document document, RevitAPIEventStatus status)
        {
            Document = document;
            Status = status;
        }

        public Document Document { get; }

        public RevitAPIEventStatus Status { get; }

        public bool IsCancelled() => Status == RevitAPIEventStatus.Cancelled;
    }

    public class ApplicationInitializedEventArgs : RevitAPIEventArgs
    {
        public ApplicationInitializedEventArgs()
            : base(null, RevitAPIEventStatus.Succeeded)
        {
        }
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        public DocumentChangedEventArgs(Document document)
            : base(document, RevitAPIEventStatus.Succeeded)
        {
        }

        public Document GetDocument() => Document;
    }

    public class DocumentCreatedEventArgs : RevitAPIEventArgs
    {
        public DocumentCreatedEventArgs(Document document)
            : base(document, RevitAPIEventStatus.Succeeded)
        {
        }
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        public DocumentOpenedEventArgs(Document document, RevitAPIEventStatus status)
            : base(document, status)
        {
        }
    }

    public class DocumentSavedEventArgs : RevitAPIEventArgs
    {
        public DocumentSavedEventArgs(Document document, RevitAPIEventStatus status)
            : base(document, status)
        {
        }
    }

    public class DocumentSavedAsEventArgs : RevitAPIEventArgs
    {
        public DocumentSavedAsEventArgs(Document document, RevitAPIEventStatus status)
            : base(document, status)
        {
        }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        public DocumentClosingEventArgs(Document document)
            : base(document, RevitAPIEventStatus.Succeeded)
        {
        }
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        public DocumentClosedEventArgs(Document document)
            : base(document, RevitAPIEventStatus.Succeeded)
        {
        }
    }

    public class DocumentSynchronizingWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizingWithCentralEventArgs(Document document)
            : base(document, RevitAPIEventStatus.Succeeded)
        {
        }
    }

    public class DocumentSynchronizedWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizedWithCentralEventArgs(Document document, RevitAPIEventStatus status)
            : base(document, status)
        {
        }
    }
}
