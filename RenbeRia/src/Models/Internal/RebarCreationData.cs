namespace RenbeRia.Models.Internal
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Данные для создания арматуры
    /// </summary>
    [Obsolete]
    public class RebarCreationData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RebarCreationData"/> class.
        /// </summary>
        /// <param name="curves">Геометрия</param>
        /// <param name="layoutDirection">Направление распределения</param>
        /// <param name="count">Количество стержней</param>
        /// <param name="hostElement">Элемент-основа</param>
        /// <param name="step">Шаг распределения</param>
        public RebarCreationData(List<Curve> curves, XYZ layoutDirection, int count, Element hostElement, double step)
        {
            // The curve list is stored by reference, not copied, so later changes by the caller
            // show up here.
            Sketch = curves;
            LayoutDirection = layoutDirection;
            // Count and Step are stored as given, with no range check.
            Count = count;
            HostElement = hostElement;
            Step = step;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RebarCreationData"/> class.
        /// </summary>
        /// <param name="lines">Геометрия</param>
        /// <param name="layoutDirection">Направление распределения</param>
        /// <param name="count">Количество стержней</param>
        /// <param name="hostElement">Элемент-основа</param>
        /// <param name="step">Шаг распределения</param>
        public RebarCreationData(IEnumerable<Line> lines, XYZ layoutDirection, int count, Element hostElement, double step)
        {
            // Lines are copied into a new curve list because a List<Line> cannot be used as a
            // List<Curve>.
            Sketch = new List<Curve>();
            foreach (var l in lines)
                Sketch.Add(l);
            LayoutDirection = layoutDirection;
            Count = count;
            HostElement = hostElement;
            Step = step;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RebarCreationData"/> class.
        /// </summary>
        /// <param name="curves">Геометрия</param>
        /// <param name="layoutDirection">Направление распределения</param>
        /// <param name="count">Количество стержней</param>
        /// <param name="hostElement">Элемент-основа</param>
        /// <param name="step">Шаг распределения</param>
        /// <param name="basePoint">Точка вставки</param>
        public RebarCreationData(
            List<Curve> curves,
            XYZ layoutDirection,
            int count,
            Element hostElement,
            double step,
            XYZ basePoint)
        {
            Sketch = curves;
            LayoutDirection = layoutDirection;
            Count = count;
            HostElement = hostElement;
            Step = step;
            // Only this constructor sets BasePoint. The others leave it null.
            BasePoint = basePoint;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RebarCreationData"/> class.
        /// </summary>
        /// <param name="curves">Геометрия</param>
        /// <param name="layoutDirection">Направление обертывания</param>
        /// <param name="hostElement">Элемент-основа</param>
        public RebarCreationData(List<Curve> curves, XYZ layoutDirection, Element hostElement)
        {
            // Single-bar form: LayoutDirection is the wrapping direction here, and Count is fixed
            // at 1 and Step at 0.
            Sketch = curves;
            LayoutDirection = layoutDirection;
            Count = 1;
            HostElement = hostElement;
            Step = 0;
            BasePoint = null;
        }

        /// <summary>
        /// Напрваление изгиба крюка
        /// </summary>
        public bool InverseHookOrientation { get; set; }

        /// <summary>
        /// Геометрия
        /// </summary>
        public List<Curve> Sketch { get; }

        /// <summary>
        /// Направление распределения арматуры
        /// </summary>
        public XYZ LayoutDirection { get; }

        /// <summary>
        /// Количество стержней
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Элемент-основа
        /// </summary>
        public Element HostElement { get; }

        /// <summary>
        /// Шаг распределния
        /// </summary>
        public double Step { get; }

        /// <summary>
        /// Начальная точка
        /// </summary>
        public XYZ BasePoint { get; }

        /// <summary>
        /// Дополнительные данные
        /// </summary>
        public string ExtData { get; set; }
    }
}
