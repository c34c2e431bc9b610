// Stand-in for the host's API (Autodesk.Revit.DB): documents, transactions, collectors and worksets, written from
// this project's callers. It is not the host's API. Add, SaveLog, CentralModelPath and the settable flags are the
// stand-in's own, for building test documents.
namespace Autodesk.Revit.DB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB.Events;

    /// <summary>A project or family document: it holds its elements by id.</summary>
    public class Document
    {
        private readonly Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private readonly WorksetTable _worksetTable = new WorksetTable();
        private int _nextId = 1;

        public Document(string title = "Project1", string pathName = "") 
        {
            Title = title;
            PathName = pathName;
        }

        public Application Application { get; internal set; }

        public string Title { get; set; }

        public string PathName { get; set; }

        public bool IsLinked { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsReadOnlyFile { get; set; }

        public bool IsFamilyDocument { get; set; }

        public bool IsWorkshared { get; set; }

        public bool IsModifiable { get; internal set; }

        public View ActiveView { get; set; }

        public Settings Settings { get; } = new Settings();

        /// <summary>The stand-in's own: the central model path of a workshared document.</summary>
        public string CentralModelPath { get; set; }

        /// <summary>The stand-in's own: every save, with its path and time.</summary>
        public List<(string Path, DateTime Time)> SaveLog { get; } = new List<(string Path, DateTime Time)>();

        internal IEnumerable<Element> Elements => _elements.Values;

        /// <summary>The stand-in's own: adds an element, gives it the next id and returns it.</summary>
        public T Add<T>(T element)
            where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements[element.Id.IntegerValue] = element;
            return element;
        }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);

        public WorksetTable GetWorksetTable() => _worksetTable;

        public ModelPath GetWorksharingCentralModelPath() => IsWorkshared ? new ModelPath(CentralModelPath) : null;

        public ModelPath GetCloudModelPath() => new ModelPath(null);

        /// <summary>Saves to <see cref="PathName"/>, which must be set; raises DocumentSaved.</summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(PathName))
                throw new InvalidOperationException("The document has never been saved.");
            SaveLog.Add((PathName, DateTime.Now));
            Application?.Raise(new DocumentSavedEventArgs(this, RevitAPIEventStatus.Succeeded));
        }

        /// <summary>Closes the document (saving it first if asked); raises DocumentClosing and DocumentClosed.</summary>
        public bool Close(bool saveModified)
        {
            if (saveModified && !string.IsNullOrEmpty(PathName))
                Save();
            Application?.Raise(new DocumentClosingEventArgs(this));
            Application?.Documents.Erase(this);
            Application?.Raise(new DocumentClosedEventArgs(this));
            return true;
        }
    }

    /// <summary>The open documents of the application.</summary>
    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> _items = new List<Document>();

        public bool IsEmpty => _items.Count == 0;

        public int Size => _items.Count;

        public bool Insert(Document document)
        {
            if (_items.Contains(document))
                return false;
            _items.Add(document);
            return true;
        }

        public void Erase(Document document) => _items.Remove(document);

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
    }

    /// <summary>A transaction keeps its status; the document is modifiable while one is started.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status;

        public Transaction(Document document, string name)
        {
            _document = document;
            Name = name;
        }

        public string Name { get; }

        public TransactionStatus Start()
        {
            if (_document.IsModifiable)
                throw new InvalidOperationException("Another transaction is started.");
            _document.IsModifiable = true;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
                RollBack();
        }

        private TransactionStatus End(TransactionStatus status)
        {
            if (_status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction is not started.");
            _document.IsModifiable = false;
            return _status = status;
        }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;

        public ElementCategoryFilter(BuiltInCategory category) => _categoryId = new ElementId(category);

        internal override bool Passes(Element element) => element.Category?.Id == _categoryId;
    }

    /// <summary>Filters the elements a document holds (or those owned by or visible in one view).</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) => _elements = document.Elements.ToList();

        public FilteredElementCollector(Document document, ElementId viewId) =>
            _elements = document.Elements.Where(e => !(e is ElementType) && !(e is View) &&
                (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId)).ToList();

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);

        public Element FirstElement() => _elements.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            _elements = _elements.Where(predicate).ToList();
            return this;
        }
    }

    public class WorksetId
    {
        public WorksetId(int id) => IntegerValue = id;

        public int IntegerValue { get; }
    }

    public class Workset
    {
        internal Workset(WorksetId id, string name)
        {
            Id = id;
            Name = name;
        }

        public WorksetId Id { get; }

        public string Name { get; }

    }

    public class WorksetTable
    {
        internal List<Workset> Items { get; } = new List<Workset>();

        public Workset GetWorkset(WorksetId id) => Items.FirstOrDefault(w => w.Id.IntegerValue == id.IntegerValue);
    }

    public class ModelPath
    {
        internal ModelPath(string path) => UserVisiblePath = path ?? string.Empty;

        public bool Empty => UserVisiblePath.Length == 0;

        internal string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.UserVisiblePath;
    }

    /// <summary>A reference to an element (or a part of it), with a text form "id:part".</summary>
    public class Reference
    {
        private readonly string _representation;

        public Reference(Element element)
            : this(element.Id, element.Id.IntegerValue.ToString())
        {
        }

        private Reference(ElementId elementId, string representation)
        {
            ElementId = elementId;
            _representation = representation;
        }

        public ElementId ElementId { get; }

        /// <summary>The stand-in's own: a reference to a part of an element, e.g. "12:Curve:0:LINEAR/1".</summary>
        public static Reference ToPart(Element element, string part) => new Reference(element.Id, element.Id.IntegerValue + ":" + part);

        public string ConvertToStableRepresentation(Document document) => _representation;

        public static Reference ParseFromStableRepresentation(Document document, string representation)
        {
            var head = new string(representation.TakeWhile(char.IsDigit).ToArray());
            if (!int.TryParse(head, out var id) || document.GetElement(new ElementId(id)) == null)
                throw new ArgumentException("No reference can be made from " + representation);
            return new Reference(new ElementId(id), representation);
        }
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> _items = new List<Reference>();

        public bool IsEmpty => _items.Count == 0;

        public int Size => _items.Count;

        public void Append(Reference reference) => _items.Add(reference);

        public Reference get_Item(int index) => _items[index];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
