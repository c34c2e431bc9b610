namespace RenbeRia.Utils
{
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
    using Enums;
    using Models.RebarShapeMap;
    using LanleTroAPI;
    using LanleTroAPI.Mvvm;
    using LanleTroAPI.Windows;
    using Services;

    /// <summary>
    /// Базовый класс для назначения формы стержня по-умолчанию для вариантов распознавания формы стержня по элементам модели
    /// </summary>
    [Obsolete]
    public abstract class BaseRebarShapeMap : ObservableObject
    {
        /// <summary>
        /// Имя XML-файла
        /// </summary>
        private const string FileName = "RebarShapeMap.xml";
        private readonly string _directory;
        private readonly RebarShapeSearchService _rebarShapeSearchService;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRebarShapeMap"/> class
        /// </summary>
        /// <param name="directory">Каталог, где будет сохранён файл</param>
        /// <param name="doc">Документ Revit</param>
        protected BaseRebarShapeMap(string directory, Document doc)
        {
            _directory = directory;
            _rebarShapeSearchService = new RebarShapeSearchService(doc);
        }

        /// <summary>
        /// Установить значения по-умолчанию
        /// </summary>
        protected abstract void ResetToAutoValues();

        /// <summary>
        /// Сохранить
        /// </summary>
        protected abstract void Save();

        /// <summary>
        /// Загрузить
        /// </summary>
        /// <returns>Возвращает true, если удалось загрузить данные из файла</returns>
        protected abstract bool Load();

        /// <summary>
        /// Команда для установки значений по-умолчанию
        /// </summary>
        public ICommand ResetToAutoValuesCommand
        {
            get
            {
                return new RelayCommand(ResetToAutoValues);
            }
        }

        /// <summary>
        /// Команда для создания события передачи операции в подходящий метод
        /// </summary>
        public ICommand OnClosingCommand
        {
            get
            {
                return new RelayCommand(Save);
            }
        }

        /// <summary>
        /// Получение всех типов формы стержней по заданному имени
        /// </summary>
        /// <param name="rebarNamedShape">Имя формы</param>
        /// <returns>Коллекция форм с заданным именем</returns>
        protected List<RebarShapeHolder> GetRebarShapeHolders(RebarNamedShape rebarNamedShape)
        {
            var rebarShapes = new List<RebarShapeHolder>
            {
                // Используем поведение по-умолчанию
                new RebarShapeHolder(null)
            };
            rebarShapes.AddRange(_rebarShapeSearchService.GetRebarShapes(rebarNamedShape).Select(s => new RebarShapeHolder(s)));
            return rebarShapes;
        }

        /// <summary>
        /// Получить <see cref="RebarShapeHolder"/> при загрузке из XML-файла
        /// </summary>
        /// <param name="rebarShapes">Коллекция существующих <see cref="RebarShapeHolder"/></param>
        /// <param name="el">Элемент XML</param>
        /// <returns>Возвращает <see cref="RebarShapeHolder"/>, сохранённый в файле ИЛИ заглушку,
        /// если данных сохранённых данных в файле либо нет, либо они не совпадают с текущими</returns>
        protected RebarShapeHolder GetSavedRebarShapeHolder(IList<RebarShapeHolder> rebarShapes, XElement el)
        {
            var shape = rebarShapes.FirstOrDefault(s => s.Name == (el?.Value ?? string.Empty));
            if (shape != null)
                return shape;
            return rebarShapes.First();
        }

        /// <summary>
        /// Получить <see cref="RebarHookTypeHolder"/> при загрузке из XML-файла
        /// </summary>
        /// <param name="rebarHookTypeHolders">Коллекция формы загиба, полученная для текущей формы формы арматуры</param>
        /// <param name="el">Элемент XML</param>
        /// <returns>Возвращает <see cref="RebarHookTypeHolder"/>, сохранённый в файле ИЛИ заглушку,
        /// если данных сохранённых данных в файле либо нет, либо они не совпадают с текущими</returns>
        protected RebarHookTypeHolder GetSavedRebarHookTypeHolder(IList<RebarHookTypeHolder> rebarHookTypeHolders, XElement el)
        {
            var hook = rebarHookTypeHolders.FirstOrDefault(h => h.Name == (el?.Value ?? string.Empty));
            
            if (hook != null)
                return hook;
            return rebarHookTypeHolders.First();
        }

        /// <summary>
        /// Обновить коллекцию формы загибов, при выборе новой формы стержня 
        /// </summary>
        /// <param name="newShape">Новый выбранный тип формы стержня</param>
        /// <param name="oldShape">Ранее выбранный тип формы стержня</param>
        /// <param name="hooks">Коллекция формы загибов</param>
        /// <param name="setHookAction">Способ установки значения формы загиба</param>
        /// <param name="getHooksFunc">Способ получения коллекции форм загибов, если они будут изменены</param>
        /// <param name="rebarStyle">Стиль вида арматуры</param>
        protected void RefillHooks(RebarShapeHolder newShape, RebarShapeHolder oldShape, ObservableCollection<RebarHookTypeHolder> hooks, Action<RebarHookTypeHolder> setHookAction, Func<RebarStyle, IEnumerable<RebarHookType>> getHooksFunc, RebarStyle rebarStyle)
        {
            if (newShape?.RebarShape != null)
            {
                bool changed = true;
                if (oldShape?.RebarShape != null)
                    changed = newShape.RebarShape.RebarStyle != oldShape.RebarShape.RebarStyle;
                if (changed || hooks.Count == 0)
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

        /// <summary>
        /// Сохранить файл в формате XML
        /// </summary>
        /// <param name="fillXElementAction">Способ заполнения XML-элемента <see cref="XElement"/></param>
        protected void SaveAsXElement(Action<XElement> fillXElementAction)
        {
            try
            {
                var fileName = GetFileName();
                var document = new XElement("RebarShapeMap");
                fillXElementAction(document);
                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    document.Save(stream);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Загрузить XML-документ
        /// </summary>
        protected XElement LoadAsXElement()
        {
            var fileName = GetFileName();
            if (!File.Exists(fileName))
                return null;

            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return XElement.Load(stream);
        }

        /// <summary>
        /// Удаление всех значений кроме первого (первое это по-умолчанию - то есть null)
        /// </summary>
        /// <param name="rebarHookTypeHolders">Коллекция форм арматурного стержня</param>
        private static void ClearExceptFirst(IList rebarHookTypeHolders)
        {
            for (int i = rebarHookTypeHolders.Count - 1; i >= 1; i--)
            {
                rebarHookTypeHolders.RemoveAt(i);
            }
        }

        /// <summary>
        /// Получить имя файла
        /// </summary>
        /// <returns>Возвращает полный путь к файлу</returns>
        private string GetFileName()
        {
            var directory = Path.Combine(Constants.UserDataDirectory, _directory);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, FileName);
        }
    }
}
