/*
 * Edits a list of equality conditions and their match type, letting the user add simple or group
 * conditions up to a limit. Every change to the condition collection re-runs CheckIsEnabledAdd,
 * which turns off both add actions once the count reaches a positive maximum and otherwise enables
 * simple adds, plus group adds only when group conditions were enabled at construction. When the
 * dialog closes, group sub-conditions with neither a name nor values are pruned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using RenbeRia.Enums;
using RenbeRia.Models;
using LanleTroAPI;
using LanleTroAPI.Mvvm;

namespace RenbeRia.ViewModels
{
    /// <summary>
    /// Simple list edit view model
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class EqualityParametersEditViewModel : ObservableObject
    {
        private bool _isEnabledAddSimpleCondition;
        private bool _isEnabledAddGroupCondition;
        private readonly int _equalityParametersMaximumCount;
        private readonly bool _isEnabledGroupConditions;

        /// <summary>
        /// Initializes a new instance of the <see cref="EqualityParametersEditViewModel"/> class.
        /// </summary>
        /// <param name="equalityParameterValues">Parameter values</param>
        /// <param name="equalityParametersMatchType">Math type (AND/OR/NOT)</param>
        /// <param name="categoryParameterNamesItems">List of the combination category parameter names</param>
        /// <param name="equalityParametersMaximumCount">Max count of equal</param>
        /// <param name="isEnabledGroupConditions">Is enabled group condition</param>
        public EqualityParametersEditViewModel(
            IEnumerable<EqualityParameterValue> equalityParameterValues,
            AllAny equalityParametersMatchType,
            List<CategoryParameterNamesItem> categoryParameterNamesItems,
            int equalityParametersMaximumCount,
            bool isEnabledGroupConditions)
        {
            EqualityParameterValues = new ObservableCollection<EqualityParameterValue>(equalityParameterValues);
            // The handler is attached to this collection instance only; a collection assigned
            // later through the setter is not watched.
            EqualityParameterValues.CollectionChanged += (_, _) =>
                CheckIsEnabledAdd();
            EqualityParametersMatchType = equalityParametersMatchType;
            CategoryParameterNamesItems = categoryParameterNamesItems;
            _equalityParametersMaximumCount = equalityParametersMaximumCount;
            _isEnabledGroupConditions = isEnabledGroupConditions;
            // Sets the add flags for the starting count before any collection change occurs.
            CheckIsEnabledAdd();
        }

        public ObservableCollection<EqualityParameterValue> EqualityParameterValues { get; set; }

        public AllAny EqualityParametersMatchType { get; set; }

        public List<CategoryParameterNamesItem> CategoryParameterNamesItems { get; }

        public bool IsEnabledAddSimpleCondition
        {
            get => _isEnabledAddSimpleCondition;
            set
            {
                if (_isEnabledAddSimpleCondition == value)
                    return;
                _isEnabledAddSimpleCondition = value;
                OnPropertyChanged();
            }
        }
        public bool IsEnabledAddGroupCondition
        {
            get => _isEnabledAddGroupCondition;
            set
            {
                if (_isEnabledAddGroupCondition == value)
                    return;
                _isEnabledAddGroupCondition = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddCommand =>
            new RelayCommand(() => EqualityParameterValues.Add(new EqualityParameterValue()));

        public ICommand AddGroupCommand =>
            new RelayCommand(() => EqualityParameterValues.Add(new EqualityParameterValue { IsGroup = true }));

        /// <summary>
        /// Removing raises CollectionChanged, which can re-enable the add actions.
        /// </summary>
        public ICommand RemoveCommand =>
            new RelayCommand<EqualityParameterValue>(value => EqualityParameterValues.Remove(value));

        public ICommand OnClosedCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {

                    // Only group entries are pruned; top-level conditions are left as they are.
                    foreach (EqualityParameterValue value in EqualityParameterValues.Where(p => p.IsGroup))
                    {
                        // The loop runs backwards so RemoveAt does not shift indices that are
                        // still to be visited.
                        for (int i = value.SubConditions.Count - 1; i >= 0; i--)
                        {
                            // A sub-condition is dropped only when both Name and StringValues are
                            // null or empty.
                            if (string.IsNullOrEmpty(value.SubConditions[i].Name) &&
                                string.IsNullOrEmpty(value.SubConditions[i].StringValues))
                                value.SubConditions.RemoveAt(i);
                        }
                    }
                }));

        private void CheckIsEnabledAdd()
        {
            // A maximum of zero or less means no limit. With a maximum of 3 and 3 conditions both
            // adds are off; removing one leaves 2, so simple adds come back and group adds follow
            // _isEnabledGroupConditions.
            if (_equalityParametersMaximumCount > 0 &&
                EqualityParameterValues.Count >= _equalityParametersMaximumCount)
            {
                IsEnabledAddSimpleCondition = false;
                IsEnabledAddGroupCondition = false;
            }
            else
            {
                IsEnabledAddSimpleCondition = true;
                IsEnabledAddGroupCondition = _isEnabledGroupConditions;
            }
        }
    }
}
