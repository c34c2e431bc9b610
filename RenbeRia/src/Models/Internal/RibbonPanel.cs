/*
 * A named list of ribbon commands; the list reference is fixed but its contents can change, and
 * IsEmpty is true when it holds none.
 */
using System.Collections.Generic;
using LanleTroAPI.Mvvm;

namespace RenbeRia.Models.Internal
{
    internal class RibbonPanel : ObservableObject
    {
        public RibbonPanel(string name)
        {
            Name = name;
            Commands = new List<RibbonCommand>();
        }

        public string Name { get; }

        public List<RibbonCommand> Commands { get; }

        public bool IsEmpty => Commands.Count == 0;
    }
}
