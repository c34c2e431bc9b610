namespace RenbeRia.Utils
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB.Structure;

    /// <summary>
    /// Helpers for reinforcement
    /// </summary>
    public static class RebarUtils
    {
        /// <summary>
        /// Nominal diameter of a bar type in millimetres
        /// </summary>
        public static double GetNominalDiameterInMm(RebarBarType rebarBarType) => Math.Round(rebarBarType.BarDiameter * 304.8, 3);
    }

    /// <summary>
    /// Values of reinforcement
    /// </summary>
    public static class ReinforcementConstants
    {
        /// <summary>
        /// Standard nominal bar diameters in millimetres
        /// </summary>
        public static List<double> ReinforcementDiameters { get; } =
            new List<double> { 6, 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 32, 36, 40 };
    }
}
