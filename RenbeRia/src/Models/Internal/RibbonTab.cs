/*
 * A named list of ribbon panels, the level above RibbonPanel.
 */
using System.Collections.Generic;
using System.Windows;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    internal class RibbonTab : ObservableObject
    {
        public RibbonTab(string name)
        {
            Name = name;
            Panels = new List<RibbonPanel>();
        }

        public string Name { get; }

        /// <summary>
        /// Only a name exactly equal to this literal (case-sensitive) is bold; every other name,
        /// null included, is normal.
        /// </summary>
        public FontWeight FontWeight => Name == "ModPlus" ? FontWeights.Bold : FontWeights.Normal;

        public List<RibbonPanel> Panels { get; }

        public bool IsEmpty => Panels.Count == 0;
    }
}
