using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Enums;
using RenbeRia.Models.RebarShapeMap;
using RenbeRia.Services;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace RenbeRia.Utils
{
    [Obsolete]
    public abstract class BaseRebarShapeMap : ObservableObject
    {
        private const string FileName = "RebarShapeMap.xml";

        private readonly string _directory;
        private readonly RebarShapeSearchService _rebarShapeSearchService;


        /// <summary>
        /// Set auto values
        /// </summary>
        protected abstract void ResetToAutoValues();

        protected abstract void Save();

        protected abstract bool Load();

        protected BaseRebarShapeMap(string directory, Document doc)
        {
            _directory = directory;
            _rebarShapeSearchService = new RebarShapeSearchService(doc);
        }

        public ICommand ResetToAutoValuesCommand => new RelayCommand(ResetToAutoValues);

        public ICommand OnClosingCommand => new RelayCommand(Save);

        /// <summary>
        /// The first holder always wraps null and acts as the "none" default shape, before the
        /// shapes found for the named shape.
        /// </summary>
        protected List<RebarShapeHolder> GetRebarShapeHolders(RebarNamedShape rebarNamedShape)
        {
            var rebarShapes = new List<RebarShapeHolder> { new RebarShapeHolder(null) };
            rebarShapes.AddRange(_rebarShapeSearchService.GetRebarShapes(rebarNamedShape).Select(s => new RebarShapeHolder(s)));
            return rebarShapes;
        }

        /// <summary>
        /// A missing element or an unknown saved name falls back to the first entry, which requires
        /// the list to be non-empty.
        /// </summary>
        protected RebarShapeHolder GetSavedRebarShapeHolder(IList<RebarShapeHolder> rebarShapes, XElement el)
        {
            var result = rebarShapes.FirstOrDefault(s => s.Name == (el?.Value ?? string.Empty));
            if (result != null)
                return result;
            // по умолчанию
            return rebarShapes.First();
        }

        protected RebarHookTypeHolder GetSavedRebarHookTypeHolder(IList<RebarHookTypeHolder> rebarHookTypeHolders, XElement el)
        {
            var result = rebarHookTypeHolders.FirstOrDefault(h => h.Name == (el?.Value ?? string.Empty));
            if (result != null)
                return result;
            // по умолчанию
            return rebarHookTypeHolders.First();
        }

        /// <summary>
        /// Hooks are refilled only when the shape's rebar style changes or the list is empty; with
        /// no shape, hooks come from the given style. The first hook entry is always kept and
        /// chosen after a refill.
        /// </summary>
        protected void RefillHooks(
            RebarShapeHolder newShape,
            RebarShapeHolder oldShape,
            ObservableCollection<RebarHookTypeHolder> hooks,
            Action<RebarHookTypeHolder> setHookAction,
            Func<RebarStyle, IEnumerable<RebarHookType>> getHooksFunc,
            RebarStyle rebarStyle)
        {
            if (newShape?.RebarShape != null)
            {
                var styleChanged = true;
                if (oldShape?.RebarShape != null)
                    styleChanged = newShape.RebarShape.RebarStyle != oldShape.RebarShape.RebarStyle;

                if (styleChanged || hooks.Count == 0)
                {
                    ClearExceptFirst(hooks);
                    foreach (var rebarHookType in getHooksFunc(newShape.RebarShape.RebarStyle))
                    {
                        hooks.Add(new RebarHookTypeHolder(rebarHookType));
                    }

                    setHookAction(hooks.First());
                }
            }
            else
            {
                ClearExceptFirst(hooks);
                foreach (var rebarHookType in getHooksFunc(rebarStyle))
                {
                    hooks.Add(new RebarHookTypeHolder(rebarHookType));
                }

                setHookAction(hooks.First());
            }
        }

        protected void SaveAsXElement(Action<XElement> fillXElementAction)
        {
            try
            {
                string fileName = GetFileName();
                var xEl = new XElement("RebarShapeMap");
                fillXElementAction(xEl);
                // FileMode.Create truncates any existing file; other readers may still open it
                // while it is written.
                using (var fileStream = new FileStream(
                           fileName,
                           FileMode.Create,
                           FileAccess.Write,
                           FileShare.Read))
                {
                    xEl.Save(fileStream);
                }
            }
            catch (Exception exception)
            {
                // Save errors are shown to the user, not thrown.
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Returns null when no file has been saved yet; read or parse errors are not caught here.
        /// </summary>
        protected XElement LoadAsXElement()
        {
            string fileName = GetFileName();
            if (!File.Exists(fileName)) return null;
            using (var fileStream = new FileStream(
                       fileName,
                       FileMode.Open,
                       FileAccess.Read))
            {
                return XElement.Load(fileStream);
            }
        }

        private static void ClearExceptFirst(IList rebarHookTypeHolders)
        {
            // Stops at index 1 so the first item survives.
            for (int i = rebarHookTypeHolders.Count - 1; i >= 1; i--)
            {
                rebarHookTypeHolders.RemoveAt(i);
            }
        }

        private string GetFileName()
        {
            var dir = Path.Combine(
                Constants.UserDataDirectory,
                _directory);
            // The directory is created on each call so save never fails on a missing folder.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, FileName);
        }
    }
}
