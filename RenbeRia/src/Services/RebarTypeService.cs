namespace RenbeRia.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Utils;

    /// <summary>
    /// The bar types of the active document, with their nominal diameters in millimetres. The cache is read
    /// again when another document becomes active or a type is created.
    /// </summary>
    public class RebarTypeService
    {
        private static RebarTypeService _instance;
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, double> _diameters = new Dictionary<string, double>();
        private Document _cachedDocument;

        private RebarTypeService()
        {
        }

        /// <summary>
        /// The service
        /// </summary>
        public static RebarTypeService Instance => _instance ??= new RebarTypeService();

        /// <summary>
        /// Names of the bar types, sorted by diameter
        /// </summary>
        public List<string> CachedRebarBarTypeNames
        {
            get
            {
                Update();
                return _names;
            }
        }

        /// <summary>
        /// Nominal diameters in millimetres by bar type name
        /// </summary>
        public Dictionary<string, double> CachedRebarBarTypeNominalMmDiameters
        {
            get
            {
                Update();
                return _diameters;
            }
        }

        /// <summary>
        /// The document has a bar type of this name
        /// </summary>
        /// <param name="name">Bar type name</param>
        /// <param name="nominalDiameterMm">Its nominal diameter in millimetres</param>
        public bool HasRebarBarType(string name, out double nominalDiameterMm) =>
            CachedRebarBarTypeNominalMmDiameters.TryGetValue(name ?? string.Empty, out nominalDiameterMm);

        /// <summary>
        /// The document has a bar type of this nominal diameter (within 0.1 mm)
        /// </summary>
        /// <param name="nominalDiameterMm">Nominal diameter in millimetres</param>
        /// <param name="name">Name of the first such type</param>
        public bool HasRebarBarType(double nominalDiameterMm, out string name)
        {
            name = CachedRebarBarTypeNames.FirstOrDefault(n => Math.Abs(_diameters[n] - nominalDiameterMm) < 0.1);
            return name != null;
        }

        /// <summary>
        /// The bar type of this name, else the first one of this diameter, else a new type of this diameter
        /// and deformation (which needs an open transaction)
        /// </summary>
        public RebarBarType GetOrCreateRebarBarType(string name, double nominalDiameterMm, RebarDeformationType deformationType)
        {
            var document = ModPlus.UiApplication.ActiveUIDocument.Document;
            var types = new FilteredElementCollector(document).OfClass(typeof(RebarBarType)).Cast<RebarBarType>().ToList();
            var rebarBarType = types.FirstOrDefault(t => t.Name == name) ??
                               types.FirstOrDefault(t => Math.Abs(RebarUtils.GetNominalDiameterInMm(t) - nominalDiameterMm) < 0.1);
            if (rebarBarType != null)
                return rebarBarType;

            rebarBarType = RebarBarType.Create(document);
            rebarBarType.BarDiameter = nominalDiameterMm.MmToFt();
            rebarBarType.DeformationType = deformationType;
            rebarBarType.Name = "Ø" + nominalDiameterMm;
            _cachedDocument = null;
            return rebarBarType;
        }

        private void Update()
        {
            var document = ModPlus.UiApplication?.ActiveUIDocument?.Document;
            if (document == _cachedDocument)
                return;
            _cachedDocument = document;
            _names.Clear();
            _diameters.Clear();
            if (document == null)
                return;
            foreach (var rebarBarType in new FilteredElementCollector(document).OfClass(typeof(RebarBarType)).Cast<RebarBarType>()
                         .OrderBy(RebarUtils.GetNominalDiameterInMm))
            {
                if (_diameters.ContainsKey(rebarBarType.Name))
                    continue;
                _names.Add(rebarBarType.Name);
                _diameters.Add(rebarBarType.Name, RebarUtils.GetNominalDiameterInMm(rebarBarType));
            }
        }
    }
}
