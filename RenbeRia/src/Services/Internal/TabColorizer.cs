namespace RenbeRia.Services.Internal
{
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Colours the document tabs so that the tabs of one document share a colour and each open document has
    /// its own
    /// </summary>
    internal class TabColorizer : BaseTabService
    {
        private static readonly string[] Palette = { "#FFDDE8F7", "#FFE2F2DC", "#FFF9EBD6", "#FFEEDFF4", "#FFF7DEDE", "#FFDDF2F1" };

        public TabColorizer(UIApplication uiApplication, UIControlledApplication uiControlledApplication)
            : base(uiApplication, uiControlledApplication)
        {
        }

        /// <summary>
        /// Colour every tab by the place of its document among the open documents
        /// </summary>
        public void Colorize()
        {
            var pointers = UiApplication.Application.Documents.OfType<Document>()
                .Where(d => !d.IsLinked)
                .Select(GetDocumentPointer)
                .ToList();
            foreach (var pane in GetDocumentPanes(GetDocumentPaneGroupControl(UiApplication)))
            {
                foreach (var tab in GetDocumentTabs(pane))
                {
                    var index = pointers.IndexOf(GetTabDocumentId(tab));
                    if (index < 0)
                        tab.ClearValue(Control.BackgroundProperty);
                    else
                        tab.Background = (Brush)new BrushConverter().ConvertFrom(Palette[index % Palette.Length]);
                }
            }
        }
    }
}
