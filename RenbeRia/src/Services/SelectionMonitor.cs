/*
 * Polls the active document's selection on each Revit Idling event and raises OnSelectionChanged
 * whenever the selected element ids differ from those last reported. The constructor subscribes to
 * Idling and Dispose unsubscribes. Between passes the monitor keeps copies of the last reported
 * ids, so each idle pass compares against them.
 */
namespace RenbeRia.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using RenbeRia.Models;

    /// <summary>
    /// Отслеживание выбранных в модели элементов
    /// </summary>
    public class SelectionMonitor : IDisposable
    {
        private readonly UIControlledApplication _uiControlledApplication;

        /// <summary>
        /// Rebuilt together with _selectedElementIds and always holds the same ids; it is the set
        /// compared when the count is unchanged.
        /// </summary>
        private ISet<Autodesk.Revit.DB.ElementId> _lastSelectedElementIds;

        /// <summary>
        /// Null until the first non-empty selection is reported; this is the set handed out with
        /// the event.
        /// </summary>
        private ISet<Autodesk.Revit.DB.ElementId> _selectedElementIds;

        /// <summary>
        /// Создает новый экземпляр класса <see cref="SelectionMonitor"/>. <br/>
        /// Автоматически запускает мониторинг выбранных элементов
        /// </summary>
        /// <param name="uiControlledApplication">Контроль пользовательского интерфейса Revit</param>
        public SelectionMonitor(UIControlledApplication uiControlledApplication)
        {
            _uiControlledApplication = uiControlledApplication;
            _uiControlledApplication.Idling += OnIdlingEvent;
        }

        /// <summary>
        /// Наблюдает за выбранными в модели элементами
        /// </summary>
        public event EventHandler<ElementSelectionChangedEventArgs> OnSelectionChanged;

        /// <summary>
        /// Прекращает мониторинг выбранных элементов
        /// </summary>
        public void Dispose()
        {
            if (_uiControlledApplication is not null)
                _uiControlledApplication.Idling -= OnIdlingEvent;
        }

        private void OnIdlingEvent(object sender, IdlingEventArgs e)
        {
            // With no active document there is nothing to read, and the stored sets are left as
            // they were.
            if (ModPlus.UiApplication.ActiveUIDocument is null)
                return;

            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            var curSelElementIds = ModPlus.UiApplication.ActiveUIDocument.Selection.GetElementIds();

            // An empty selection is reported only if something was selected before, so repeated
            // idle passes with nothing selected raise no event.
            if (curSelElementIds.Count == 0)
            {
                // Сняли выбор со всех ранее выбранных элементов
                if (_selectedElementIds is { Count: > 0 })
                {
                    HandleSelectionChange(doc, curSelElementIds);
                }
            }
            else if (_selectedElementIds is null)
            {
                HandleSelectionChange(doc, curSelElementIds);
            }
            else if (_selectedElementIds.Count == curSelElementIds.Count)
            {
                // Теоретически мы можем получить одинаковые списки, но с разными ElementId
                if (SelectionHasChanged(curSelElementIds))
                    HandleSelectionChange(doc, curSelElementIds);
            }
            else
            {
                // A different count means the selection changed, with no need to compare contents,
                // e.g. 3 ids before and 2 now.
                HandleSelectionChange(doc, curSelElementIds);
            }
        }

        private void HandleSelectionChange(Autodesk.Revit.DB.Document doc, IEnumerable<Autodesk.Revit.DB.ElementId> elementIds)
        {
            // New sets are created each time, so a handler keeping the previous event's set never
            // sees it change later.
            _selectedElementIds = new HashSet<Autodesk.Revit.DB.ElementId>();
            _lastSelectedElementIds = new HashSet<Autodesk.Revit.DB.ElementId>();
            foreach (var id in elementIds)
            {
                _selectedElementIds.Add(id);
                _lastSelectedElementIds.Add(id);
            }

            OnSelectionChanged?.Invoke(this, new ElementSelectionChangedEventArgs(doc, _selectedElementIds));
        }

        private bool SelectionHasChanged(IEnumerable<Autodesk.Revit.DB.ElementId> elementIds)
        {
            // SetEquals ignores order, so {A,B} then {B,A} counts as unchanged.
            return _lastSelectedElementIds.SetEquals(elementIds) == false;
        }
    }
}
