namespace RenbeRia.Models.Internal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB.Structure;
using RenbeRia.Services;
using RenbeRia.Utils;
using LanleTroAPI;
using LanleTroAPI.Abstractions;
using LanleTroAPI.Mvvm;

/// <summary>
/// Обертка для типа арматуры для окон и плагинов
/// </summary>
[Obsolete]
public class RebarBarTypeWrapper : ObservableObject, ICloneable<RebarBarTypeWrapper>
{
    /// <summary>
    /// The localized "create" text is a marker name meaning a new bar type is to be made. It is
    /// kept as the first entry of RebarBarTypeNames.
    /// </summary>
    private readonly string _create = Language.GetCommonItem("create");
    private string _rebarBarTypeName;
    private double _nominalDiameterMm;
    private RebarBarType _rebarBarType;
    private List<double> _creationNominalDiameters;
    private List<double> _nominalDiametersByRebarBarTypes;
    private double _modelDiameterFromBarType = double.NaN;

    /// <summary>
    /// Initializes a new instance of the <see cref="RebarBarTypeWrapper"/> class.
    /// </summary>
    public RebarBarTypeWrapper()
    {
        // Starts with only the create entry until SetRebarBarTypeNames supplies real names.
        RebarBarTypeNames = new List<string> { _create };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RebarBarTypeWrapper"/> class.
    /// </summary>
    /// <param name="rebarBarTypeName">Rebar bar type name</param>
    /// <param name="nominalDiameterMm">Nominal diameter in mm</param>
    public RebarBarTypeWrapper(string rebarBarTypeName, double nominalDiameterMm)
        : this()
    {
        // Fields are set directly: no events are raised and the name is not checked against the
        // service cache.
        _rebarBarTypeName = rebarBarTypeName;
        _nominalDiameterMm = nominalDiameterMm;
    }

    /// <summary>
    /// Событие, происходящее при изменении диаметра
    /// </summary>
    public event EventHandler<double> OnDiameterChanged;

    /// <summary>
    /// Тип арматуры
    /// </summary>
    public string RebarBarTypeName
    {
        get => _rebarBarTypeName;
        set
        {
            if (Equals(value, _rebarBarTypeName))
                return;

            // Only names known to the service cache or the create marker are accepted. Any other
            // value is ignored silently.
            if (!RebarTypeService.Instance.CachedRebarBarTypeNames.Contains(value) &&
                value != _create)
                return;

            _rebarBarTypeName = value;

            // An existing type brings its own diameter, set through the property so
            // OnDiameterChanged fires.
            if (RebarTypeService.Instance.HasRebarBarType(value, out double diameter))
                NominalDiameterMm = diameter;

            OnPropertyChanged(nameof(IsEnabledDiameterSelection));
            OnPropertyChanged(nameof(NominalDiameters));
            OnPropertyChanged();
            // The cached Revit type is dropped so GetRebarBarType resolves it again for the new
            // name.
            _rebarBarType = null;
            _modelDiameterFromBarType = double.NaN;
        }
    }

    /// <summary>
    /// Имена типов арматуры
    /// </summary>
    [XmlIgnore]
    public List<string> RebarBarTypeNames { get; private set; }

    /// <summary>
    /// Номинальный диаметр в мм
    /// </summary>
    public double NominalDiameterMm
    {
        get => _nominalDiameterMm;
        set
        {
            // Differences under 0.1 mm count as equal, so 12.05 after 12 changes nothing.
            if (Math.Abs(value - _nominalDiameterMm) < 0.1)
                return;

            _nominalDiameterMm = value;
            OnPropertyChanged();
            _rebarBarType = null;
            _modelDiameterFromBarType = double.NaN;
            // Raised after the cached type is cleared, so a handler calling GetRebarBarType gets a
            // type for the new diameter.
            OnDiameterChanged?.Invoke(this, value);
        }
    }

    /// <summary>
    /// Значения диаметров (selection)
    /// </summary>
    public List<double> NominalDiameters
    {
        // Create mode lists the creation diameters, otherwise the diameters of existing types.
        // Either list is null until its setter method has run.
        get => RebarBarTypeName == _create
            ? _creationNominalDiameters
            : _nominalDiametersByRebarBarTypes;
    }

    /// <summary>
    /// Включен выбор диаметра?
    /// </summary>
    public bool IsEnabledDiameterSelection => RebarBarTypeName == _create;

    /// <summary>
    /// Тип деформации арматуры для создания типа при необходимости
    /// </summary>
    public RebarDeformationType CreationDeformationType { get; set; }

    /// <inheritdoc />
    public RebarBarTypeWrapper Clone() =>
        new()
        {
            _nominalDiameterMm = _nominalDiameterMm,
            _rebarBarType = _rebarBarType,
            _modelDiameterFromBarType = _modelDiameterFromBarType,
            _rebarBarTypeName = _rebarBarTypeName,
            CreationDeformationType = CreationDeformationType,
            RebarBarTypeNames = RebarBarTypeNames,
            _creationNominalDiameters = _creationNominalDiameters,
            _nominalDiametersByRebarBarTypes = _nominalDiametersByRebarBarTypes,
        };

    /// <summary>
    /// Укажает для данного типа арматуры все соответствующие параметры из переданного <see cref="RebarBarType"/>
    /// </summary>
    /// <param name="rebarBarType">Тип арматуры</param>
    public void SetFrom(RebarBarType rebarBarType)
    {
        // The passed type is cached, but the NominalDiameterMm setter below clears it again if its
        // diameter differs from the current one by 0.1 mm or more.
        _rebarBarType = rebarBarType;
        _rebarBarTypeName = rebarBarType.Name;
        OnPropertyChanged(nameof(RebarBarTypeName));
        NominalDiameterMm = RebarUtils.GetNominalDiameterInMm(rebarBarType);
        CreationDeformationType = rebarBarType.DeformationType;
    }

    /// <summary>
    /// Указывает для текущего экземпляра все параметры из другого
    /// </summary>
    /// <param name="rebarBarTypeWrapper">Другой экземпляр</param>
    public void SetFrom(RebarBarTypeWrapper rebarBarTypeWrapper)
    {
        _rebarBarType = rebarBarTypeWrapper._rebarBarType;
        // Skip(1) drops the other wrapper's leading create entry, since SetRebarBarTypeNames adds
        // its own first.
        SetRebarBarTypeNames(rebarBarTypeWrapper.RebarBarTypeNames.Count > 1
            ? rebarBarTypeWrapper.RebarBarTypeNames.Skip(1)
            : new List<string>());
        // Creation diameters are taken only when the other wrapper has some. Otherwise the current
        // ones stay.
        if (rebarBarTypeWrapper._creationNominalDiameters != null && rebarBarTypeWrapper._creationNominalDiameters.Any())
            SetCreationNominalDiameters(rebarBarTypeWrapper._creationNominalDiameters);
        // Written after the names are replaced, because SetRebarBarTypeNames may have switched the
        // name to the create entry.
        _rebarBarTypeName = rebarBarTypeWrapper.RebarBarTypeName;
        OnPropertyChanged(nameof(RebarBarTypeName));
        NominalDiameterMm = rebarBarTypeWrapper.NominalDiameterMm;
        CreationDeformationType = rebarBarTypeWrapper.CreationDeformationType;
    }

    /// <summary>
    /// Установка данных из <see cref="XElement"/>
    /// </summary>
    /// <param name="xElement"></param>
    public void SetFromXElement(XElement xElement)
    {
        // Lookup order: the saved name if the service knows it; else the saved diameter matched to
        // an existing type; else a standard diameter with the first cached type name, or create
        // when none is cached. If nothing matches, the current values stay.
        string barTypeName = xElement.Element("RebarBarTypeName")?.Value ?? string.Empty;
        if (RebarTypeService.Instance.HasRebarBarType(barTypeName, out double diameter))
        {
            _rebarBarTypeName = barTypeName;
            _nominalDiameterMm = diameter;
        }
        else
        {
            // The diameter text is parsed with the current culture.
            if (double.TryParse(xElement.Element("NominalDiameterMm")?.Value ?? string.Empty, out double d))
            {
                if (RebarTypeService.Instance.HasRebarBarType(d, out string name))
                {
                    _rebarBarTypeName = name;
                    _nominalDiameterMm = d;
                }
                else if (ReinforcementConstants.ReinforcementDiameters.Contains(d))
                {
                    _nominalDiameterMm = d;
                    _rebarBarTypeName = RebarTypeService.Instance.CachedRebarBarTypeNames.FirstOrDefault() ?? _create;
                }
            }
        }

        // Fields were set directly, so the cache is reset and change notifications are raised by
        // hand.
        _rebarBarType = null;
        OnPropertyChanged(nameof(RebarBarTypeName));
        OnPropertyChanged(nameof(NominalDiameterMm));
        // Only this overload reads the deformation type. An unknown value keeps the current one.
        if (Enum.TryParse(xElement.Element("CreationDeformationType")?.Value ?? string.Empty,
                out RebarDeformationType defType))
            CreationDeformationType = defType;
    }

    /// <summary>
    /// Установка данных из <see cref="XElement"/>
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="nameProperty"></param>
    /// <param name="diameterProperty"></param>
    public void SetFromXElement(XElement xDoc, string nameProperty, string diameterProperty)
    {
        var nameElement = xDoc.Element(nameProperty);
        var diameterElement = xDoc.Element(diameterProperty);
        // Same lookup as above, with element names given by the caller. A missing element yields a
        // null value.
        if (RebarTypeService.Instance.HasRebarBarType(nameElement?.Value, out double diameter))
        {
            _rebarBarTypeName = nameElement?.Value;
            _nominalDiameterMm = diameter;
        }
        else
        {
            if (double.TryParse(diameterElement?.Value, out double d))
            {
                if (RebarTypeService.Instance.HasRebarBarType(d, out string name))
                {
                    _rebarBarTypeName = name;
                    _nominalDiameterMm = d;
                }
                else if (ReinforcementConstants.ReinforcementDiameters.Contains(d))
                {
                    _nominalDiameterMm = d;
                    _rebarBarTypeName = RebarTypeService.Instance.CachedRebarBarTypeNames.FirstOrDefault() ?? _create;
                }
            }
        }

        _rebarBarType = null;
        OnPropertyChanged(nameof(RebarBarTypeName));
        OnPropertyChanged(nameof(NominalDiameterMm));
    }

    /// <summary>
    /// Гарантированно возвращает тип арматуры. Если нету такого в документе - создает
    /// </summary>
    /// <returns></returns>
    public RebarBarType GetRebarBarType()
    {
        // Resolved once and then cached. A change of name or diameter clears the cache.
        if (_rebarBarType is null)
        {
            _rebarBarType =
                RebarTypeService.Instance.GetOrCreateRebarBarType(
                    RebarBarTypeName,
                    NominalDiameterMm,
                    CreationDeformationType);
        }

        return _rebarBarType;
    }

    /// <summary>
    /// Пытается установить тип арматуры, а при его отсутствии - диаметр для создания типа
    /// </summary>
    /// <param name="rebarBarTypeName">Имя типа арматуры</param>
    /// <param name="nominalDiameter">Номинальный диаметр в мм</param>
    public void TrySet(string rebarBarTypeName, double nominalDiameter)
    {
        // An unknown name falls back to the first entry, the create marker. It uses the requested
        // diameter when it is a creation diameter, else the first creation diameter. Creation
        // diameters must already be set and non-empty.
        if (RebarBarTypeNames.Contains(rebarBarTypeName))
        {
            RebarBarTypeName = rebarBarTypeName;
        }
        else
        {
            RebarBarTypeName = RebarBarTypeNames.First();
            NominalDiameterMm = _creationNominalDiameters.Contains(nominalDiameter)
                ? nominalDiameter
                : _creationNominalDiameters.First();
        }
    }

    /// <summary>
    /// Гарантированно заполняет список типов арматуры
    /// </summary>
    /// <param name="names">Enumerable всех имеющихся типов</param>
    public void SetRebarBarTypeNames(IEnumerable<string> names)
    {
        // A new list with create first: bound views take it up, and a clone sharing the old one keeps
        // its names. Diameters are refilled before the current name is checked, so NominalDiameters
        // is ready when it is announced.
        RebarBarTypeNames = new List<string> { _create };
        RebarBarTypeNames.AddRange(names);
        OnPropertyChanged(nameof(RebarBarTypeNames));
        FillDiametersByTypes();
        // A name missing from the new list falls back to create.
        if (!RebarBarTypeNames.Contains(RebarBarTypeName))
            RebarBarTypeName = RebarBarTypeNames.First();
        OnPropertyChanged(nameof(NominalDiameters));
    }

    /// <summary>
    /// Заполняет доступные диаметры для создания типа
    /// </summary>
    /// <param name="diameters"></param>
    public void SetCreationNominalDiameters(IEnumerable<double> diameters)
    {
        // Copied, so later changes to the source do not reach this list.
        _creationNominalDiameters = diameters.ToList();
    }

    /// <summary>
    /// Одинаковые номинальные диаметры
    /// </summary>
    /// <param name="otherBarTypeWrapper">Другой дтиип</param>
    /// <returns></returns>
    public bool SameNominalDiameter(RebarBarTypeWrapper otherBarTypeWrapper)
    {
        // Uses the same 0.1 mm tolerance as the NominalDiameterMm setter.
        return Math.Abs(NominalDiameterMm - otherBarTypeWrapper.NominalDiameterMm) < 0.1;
    }

    /// <summary>
    /// Одинаковые модельные диаметры
    /// </summary>
    /// <param name="otherBarTypeWrapper">Другой дтиип</param>
    /// <returns></returns>
    public bool SameModelDiameter(RebarBarTypeWrapper otherBarTypeWrapper)
    {
        // 0.001 ft is about 0.3 mm, looser than the 0.1 mm nominal check.
        return Math.Abs(ModelDiameterFt - otherBarTypeWrapper.ModelDiameterFt) < 0.001;
    }

    /// <summary>
    /// Одинаковые модельные диаметры
    /// </summary>
    /// <param name="modelDiameterFt">Модельный диаметр</param>
    /// <returns></returns>
    public bool SameModelDiameter(double modelDiameterFt)
    {
        return Math.Abs(ModelDiameterFt - modelDiameterFt) < 0.001;
    }

    /// <summary>
    /// Одинаковые диаметры
    /// </summary>
    /// <param name="otherBarTypeWrapper">Другой дтиип</param>
    /// <returns></returns>
    public bool SameDiameters(RebarBarTypeWrapper otherBarTypeWrapper)
    {
        return SameModelDiameter(otherBarTypeWrapper) && SameNominalDiameter(otherBarTypeWrapper);
    }

    /// <summary>
    /// Метрический диаметр в футах
    /// </summary>
    public double ModelDiameterFt
    {
        get
        {
            // Derived from the nominal diameter, not read from a Revit type.
            return NominalDiameterMm.MmToFt();
        }
    }

    /// <summary>
    /// Заполняет доступные диаметры по типам арматуры
    /// </summary>
    private void FillDiametersByTypes()
    {
        var list = new List<double>();
        foreach (string s in RebarBarTypeNames)
        {
            // Names without a cached diameter, including the create marker, are skipped.
            if (RebarTypeService.Instance.CachedRebarBarTypeNominalMmDiameters.TryGetValue(s, out double d))
                list.Add(d);
        }

        // Two types with the same diameter show that diameter once.
        _nominalDiametersByRebarBarTypes = list.Distinct().ToList();
    }
}
