using System.Collections.Generic;
using rensaRen.Updaters.UpdateItems;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Sample new plugins for trying the new plugins window (the tray menu's hidden test item)
    /// </summary>
    public class NewPluginsDemoContext
    {
        /// <summary>
        /// One sample plugin per product
        /// </summary>
        public List<PluginInstallItem> Plugins { get; } = new List<PluginInstallItem>
        {
            new PluginInstallItem { ProductFor = "AutoCAD", Name = "DemoAutocadPlugin", LocalName = "Demo AutoCAD plugin", AvailProductExternalVersion = "2021", Version = "1.0.0.0", Price = 0 },
            new PluginInstallItem { ProductFor = "Revit", Name = "DemoRevitPlugin", LocalName = "Demo Revit plugin", AvailProductExternalVersion = "2021", Version = "1.0.0.0", Price = 10 },
            new PluginInstallItem { ProductFor = "Renga", Name = "DemoRengaPlugin", LocalName = "Demo Renga plugin", AvailProductExternalVersion = string.Empty, Version = "1.0.0.0", Price = 0 }
        };
    }
}
