namespace RenbeRia.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;

    /// <summary>
    /// Работа с кстомными размерами
    /// </summary>
    public static class Dimensions
    {
        /// <summary>
        /// try-метод для удаления нулевых значений сегментов размера
        /// </summary>
        /// <param name="dimension">Исходный размер</param>
        /// <param name="referenceArray">Массив ссылок результирующего размера</param>
        public static bool TryRemoveZeroes(Dimension dimension, out ReferenceArray referenceArray)
        {
            referenceArray = new ReferenceArray();
            var doc = dimension.Document;
            if (dimension.Segments.IsEmpty)
                return false;

            // Флаг искомого сегмента размера
            bool isZeroSegment = false;
            for (int i = 0; i < dimension.NumberOfSegments; i++)
            {
                DimensionSegment segment = dimension.Segments.get_Item(i);
                if (segment.Value.HasValue && Math.Abs(segment.Value.Value) < 0.0001)
                {
                    isZeroSegment = true;
                    break;
                }
            }

            if (!isZeroSegment)
                return false;

            for (int i = 0; i < dimension.NumberOfSegments; i++)
            {
                DimensionSegment segment = dimension.Segments.get_Item(i);
                if (segment.Value.HasValue && Math.Abs(segment.Value.Value) < 0.0001)
                {
                    // Пропускаем сегмент размера, если он нулевой
                }
                else
                {
                    // Если имеем сегмента размера отличный от нулевого
                    // Мы должны добавить начальную ссылку
                    // Если ссылка в массиве пуста
                    if (referenceArray.IsEmpty)
                        referenceArray.Append(FixReference(dimension.References.get_Item(i), doc));
                    
                    // После этого добавляем конечную ссылку
                    referenceArray.Append(FixReference(dimension.References.get_Item(i + 1), doc));
                }
            }

            // Если длинна ссылки пуста - то не пересоздавать размер
            return !referenceArray.IsEmpty && referenceArray.Size < dimension.References.Size;

        }
        
        /// <summary>
        /// Возможное решение для обработки размеров
        /// </summary>
        public static Reference FixReference(this Reference reference, Document doc)
        {
            var sourceElem = doc.GetElement(reference);
            switch (sourceElem)
            {
                case Grid grid:
                    return new Reference(grid);
                case Level level:
                    return new Reference(level);
                case MEPCurve mepCurve:
                {
                    string representation = reference.ConvertToStableRepresentation(doc);

                    const string check = "LINEAR";

                    // Ссылки на линии трубопровода, которые появляются на чертежном виде.
                    // У меня получилось такое:
                    // Assert fail: unable to create a reference from representation string
                    // <e37fe9e2-6003-4ecf-b2da-698ccefd6764-00292e2a>/Document/Curve:Curve-8f2b:0:LINEAR/3
                    if (representation.Contains(check))
                    {
                        if (representation.Contains("/") && int.TryParse(representation.Split('/').Last(), out int endIndex))
                        {
                            return GetMepCurveEndReference(sourceElem, endIndex) ?? reference;
                        }
                        else
                        {
                            representation = representation.Replace(":0", string.Empty);
                        }
                    }

                    return Reference.ParseFromStableRepresentation(doc, representation);
                }
                default:
                    // Пока без обработки
                    return reference;
            }
        }
        
        /// <summary>
        /// Получить ссылку на конечную точку линии соединительного элемента систем
        /// </summary>
        /// <param name="mepCurve">Соединительный элемент систем</param>
        /// <param name="endIndex">Индекс конечной точки кривой</param>
        private static Reference GetMepCurveEndReference(Element mepCurve, int endIndex)
        {
            var doc = mepCurve.Document;

            ElementId categoryId = null;
            if (mepCurve is Pipe)
                categoryId = new ElementId(BuiltInCategory.OST_PipeCurves);
            else if (mepCurve is Duct)
                categoryId = new ElementId(BuiltInCategory.OST_DuctCurves);

            if (categoryId == null)
                return null;
            
            var curveLine = GetCurveLines(mepCurve, doc.ActiveView).FirstOrDefault(line => IsCurveOfCategory(doc, line, categoryId));
            return curveLine?.GetEndPointReference(endIndex);
        }

        private static IEnumerable<Line> GetCurveLines(Element element, View view)
        {
            var options = new Options
            {
                View = view,
                ComputeReferences = true,
                IncludeNonVisibleObjects = true
            };

            return element.get_Geometry(options).OfType<Line>();
        }

        private static bool IsCurveOfCategory(Document doc, GeometryObject line, ElementId curvesCategoryId)
        {
            if (line.GraphicsStyleId == ElementId.InvalidElementId)
                return false;
            var gs = (GraphicsStyle)doc.GetElement(line.GraphicsStyleId);
            return gs.GraphicsStyleCategory?.Id == curvesCategoryId;
        }
    }
}
