using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Tests.Revit
{
    /// <summary>
    /// The host stand-in running with one open document, set as the library's shared state. The Revit tests
    /// share that state, so they run one at a time (one collection).
    /// </summary>
    internal sealed class Host
    {
        public const string Collection = "Revit";

        public Host(string pathName = "", Application application = null)
        {
            Application = application ?? new Application();
            UiApplication = new UIApplication(Application);
            Document = Application.Open(new Document("Model", pathName));
            UiApplication.ActiveUIDocument = new UIDocument(Document);
            RenbeRia.ModPlus.UiApplication = UiApplication;
        }

        public Application Application { get; }

        public UIApplication UiApplication { get; }

        public Document Document { get; }

        public T Add<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID)
            where T : Element
        {
            element.Category = Category.GetCategory(Document, category);
            return Document.Add(element);
        }
    }
}
