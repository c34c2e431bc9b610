// Stand-in for the host's dialogs (Autodesk.Revit.UI), written from this project's callers. It is not the host's
// API. No one can answer a dialog here: each one closes as a user would by dismissing it (Cancel), which the
// callers handle as such.
namespace Autodesk.Revit.UI
{
    using System;
    using Autodesk.Revit.DB;

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
    }

    public class TaskDialog
    {
        public TaskDialog(string title) => Title = title;

        public string Title { get; }

        public bool TitleAutoPrefix { get; set; } = true;

        public string MainInstruction { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; }

        public TaskDialogResult Show() =>
            CommonButtons.HasFlag(TaskDialogCommonButtons.Cancel) ? TaskDialogResult.Cancel : TaskDialogResult.Close;
    }

    public enum ItemSelectionDialogResult
    {
        Canceled,
        Confirmed,
    }

    public class ColorSelectionDialog
    {
        public Color OriginalColor { get; set; }

        public Color SelectedColor => OriginalColor;

        public ItemSelectionDialogResult Show() => ItemSelectionDialogResult.Canceled;
    }
}
