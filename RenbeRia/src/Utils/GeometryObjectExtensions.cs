namespace RenbeRia.Utils
{
    using Autodesk.Revit.DB;

    /// <summary>Расширения для работы с твердыми телами</summary>
    public static class GeometryObjectExtensions
    {
        /// <summary>Объем больше нуля</summary>
        /// <param name="solid">Твердое тело</param>
        public static bool HasVolume(this Solid solid)
        {
            try
            {
                // Reading Volume can throw for some solids. That case, zero and negative volumes
                // all count as no volume.
                return solid.Volume > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Создание плоскости на основании нормали и точки</summary>
        /// <param name="planarFace">Грань</param>
        public static Plane GetPlane(this PlanarFace planarFace)
        {
            // The plane passes through the face origin, with the face normal as its normal.
            return Plane.CreateByNormalAndOrigin(planarFace.FaceNormal, planarFace.Origin);
        }
    }
}
