/*
 * Holds the state of a filter panel: seven category toggles and a property criterion chosen in
 * dependent steps, first the property set, then the property name, then the operator and value.
 * Choosing a set reloads the names from the current Building. Choosing a name loads its value
 * type, the operators for that type and its values, and each step clears what depends on it.
 * ApplyFilters packs the toggles, plus the criterion when it is complete, hands them to
 * DisplayManager, then raises FiltersApplied. RefreshPropertySets must run with a building before
 * any names or values can appear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types;
using Geometry;
using HelixToolkit.Wpf;

namespace BIMModule.ViewModels
{
    public class FilterViewModel : INotifyPropertyChanged
    {
        private bool _displayWalls = true;
        private bool _displaySlabs = true;
        private bool _displayColumns = true;
        private bool _displayBeams = true;
        /// <summary>
        /// Openings start hidden while every other category starts shown; ResetFilters restores
        /// these same defaults.
        /// </summary>
        private bool _displayOpenings;
        private bool _displayRebars = true;
        private bool _displayProxies = true;
        /// <summary>
        /// Source of set names, property names, value types and values. It is null before
        /// RefreshPropertySets and after ClearPropertySets, and while it is null the dependent
        /// lists stay empty.
        /// </summary>
        private Building _building;
        private string _selectedPropertySet;
        private string _selectedPropertyName;
        /// <summary>
        /// Raised by the Close and Open commands; this class only signals and holds no window
        /// itself.
        /// </summary>
        public event EventHandler RequestClose;
        public event EventHandler RequestOpen;
        public event EventHandler FiltersApplied;
        public bool DisplayWalls
        {
            get => _displayWalls;
            set => SetProperty(ref _displayWalls, value);
        }

        public bool DisplaySlabs
        {
            get => _displaySlabs;
            set => SetProperty(ref _displaySlabs, value);
        }

        public bool DisplayColumns
        {
            get => _displayColumns;
            set => SetProperty(ref _displayColumns, value);
        }

        public bool DisplayBeams
        {
            get => _displayBeams;
            set => SetProperty(ref _displayBeams, value);
        }

        public bool DisplayOpenings
        {
            get => _displayOpenings;
            set => SetProperty(ref _displayOpenings, value);
        }

        public bool DisplayRebars
        {
            get => _displayRebars;
            set => SetProperty(ref _displayRebars, value);
        }

        public bool DisplayProxies
        {
            get => _displayProxies;
            set => SetProperty(ref _displayProxies, value);
        }

        public ObservableCollection<string> PropertySetNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> PropertyNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> PropertyValues { get; } = new ObservableCollection<string>();

        public ObservableCollection<FilterOperatorOption> ComparisonOperators { get; } = new ObservableCollection<FilterOperatorOption>();

        /// <summary>
        /// SetProperty returns false when the value is unchanged, so reselecting the same set keeps
        /// the chosen property name and criteria.
        /// </summary>
        public string SelectedPropertySet
        {
            get => _selectedPropertySet;
            set
            {
                if (SetProperty(ref _selectedPropertySet, value))
                {
                    UpdatePropertyNames();
                }
            }
        }

        /// <summary>
        /// A new name reloads the type, operators and values. A null or blank name clears them
        /// through UpdateCriteriaOptions.
        /// </summary>
        public string SelectedPropertyName
        {
            get => _selectedPropertyName;
            set
            {
                if (SetProperty(ref _selectedPropertyName, value))
                {
                    UpdateCriteriaOptions();
                }
            }
        }

        /// <summary>
        /// Type of the chosen property, and Unknown whenever no property is chosen. It decides
        /// which operators are offered and is passed into the criterion.
        /// </summary>
        private FilterPropertyValueType _selectedPropertyValueType = FilterPropertyValueType.Unknown;

        public string SelectedPropertyTypeDisplay => _selectedPropertyValueType.ToDisplayName();

        private FilterOperatorOption _selectedComparisonOperator;

        public FilterOperatorOption SelectedComparisonOperator
        {
            get => _selectedComparisonOperator;
            set => SetProperty(ref _selectedComparisonOperator, value);
        }

        private string _filterValue = string.Empty;

        public string FilterValue
        {
            get => _filterValue;
            set => SetProperty(ref _filterValue, value);
        }

        /// <summary>
        /// Computed from the field, so bindings only see a change when UpdateCriteriaOptions or
        /// ClearCriteriaOptions raise its notification.
        /// </summary>
        public bool IsCriteriaEnabled => !string.IsNullOrWhiteSpace(_selectedPropertyName);

        public ICommand ApplyFiltersCommand { get; }
        public ICommand ResetFiltersCommand { get; }
        public ICommand SelectAllTypesCommand { get; }
        public ICommand SelectNoneTypesCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand OpenCommand { get; }

        public FilterViewModel()
        {
            ApplyFiltersCommand = new RelayCommand(ApplyFilters);
            ResetFiltersCommand = new RelayCommand(ResetFilters);
            SelectAllTypesCommand = new RelayCommand(() => SetAllTypeFilters(true));
            SelectNoneTypesCommand = new RelayCommand(() => SetAllTypeFilters(false));
            CloseCommand = new RelayCommand(Close);
            OpenCommand = new RelayCommand(Open);
        }

        private void Close()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void Open()
        {
            RequestOpen?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Snapshots the toggles and criterion at the moment the command runs. Changing a toggle
        /// afterwards has no effect until the next apply.
        /// </summary>
        private void ApplyFilters()
        {
            var categoryFilters = BuildCategoryFilters();
            var propertyFilter = BuildPropertyFilter();

            DisplayManager.ApplyDisplayFilters(categoryFilters, propertyFilter);
            FiltersApplied?.Invoke(this, EventArgs.Empty);
        }

        private void ResetFilters()
        {
            DisplayWalls = true;
            DisplaySlabs = true;
            DisplayColumns = true;
            DisplayBeams = true;
            DisplayOpenings = false;
            DisplayRebars = true;
            DisplayProxies = true;

            // Fields are set directly and notified by hand, so the setters' cascades do not run.
            // UpdatePropertyNames then reloads the names for the empty set itself.
            _selectedPropertySet = string.Empty;
            OnPropertyChanged(nameof(SelectedPropertySet));
            _selectedPropertyName = null;
            OnPropertyChanged(nameof(SelectedPropertyName));
            ClearCriteriaOptions();
            UpdatePropertyNames();

            // Resetting also applies, so the display returns to the default filter without a
            // separate apply.
            ApplyFilters();
        }

        private CategoryFilterSettings BuildCategoryFilters()
        {
            return new CategoryFilterSettings
            {
                DisplayWalls = DisplayWalls,
                DisplaySlabs = DisplaySlabs,
                DisplayColumns = DisplayColumns,
                DisplayBeams = DisplayBeams,
                DisplayOpenings = DisplayOpenings,
                DisplayRebars = DisplayRebars,
                DisplayProxies = DisplayProxies
            };
        }

        private PropertyFilterCriteria BuildPropertyFilter()
        {
            // An incomplete criterion yields null, so only the category toggles are passed on.
            // Example: a chosen name with a blank value gives null, while the value " C30 " with
            // an operator gives the ComparisonValue "C30".
            if (string.IsNullOrWhiteSpace(_selectedPropertyName)
                || string.IsNullOrWhiteSpace(_filterValue)
                || SelectedComparisonOperator is null)
            {
                return null;
            }

            return new PropertyFilterCriteria
            {
                PropertySetName = _selectedPropertySet ?? string.Empty,
                PropertyName = _selectedPropertyName,
                ValueType = _selectedPropertyValueType,
                Operator = SelectedComparisonOperator.Operator,
                ComparisonValue = _filterValue.Trim()
            };
        }

        private void SetAllTypeFilters(bool selected)
        {
            DisplayWalls = selected;
            DisplaySlabs = selected;
            DisplayColumns = selected;
            DisplayBeams = selected;
            DisplayOpenings = selected;
            DisplayRebars = selected;
            DisplayProxies = selected;
        }

        // Refresh the list of property set names for the given building
        public void RefreshPropertySets(Building building)
        {
            // The empty string added first gives the list an entry for no set, which is also what
            // gets selected below.
            _building = building;

            PropertySetNames.Clear();
            PropertySetNames.Add(string.Empty);

            foreach (var propertySetName in building.AvailablePropertySetNames)
            {
                PropertySetNames.Add(propertySetName);
            }

            // Assigned directly and notified by hand, so the names are loaded by the call that
            // follows even when the previous selection was already empty.
            _selectedPropertySet = string.Empty;
            OnPropertyChanged(nameof(SelectedPropertySet));
            UpdatePropertyNames();
        }
        public void ClearPropertySets()
        {
            _building = null;
            PropertySetNames.Clear();
            PropertyNames.Clear();
            PropertyValues.Clear();
            // With _building already null, these setters' cascades take the null-building branches
            // and clear the name and criteria.
            SelectedPropertySet = null;
            SelectedPropertyName = null;
            ClearCriteriaOptions();
        }

        // Updates the list of property names based on the currently selected property set
        private void UpdatePropertyNames()
        {
            // An earlier property name no longer applies to the new set, so both branches clear
            // the selected name and the criteria.
            PropertyNames.Clear();

            if (_building is null)
            {
                _selectedPropertyName = null;
                OnPropertyChanged(nameof(SelectedPropertyName));
                ClearCriteriaOptions();
                return;
            }

            var propertyNames = _building.GetPropertyNamesForPropertySet(SelectedPropertySet);

            foreach (var propertyName in propertyNames)
            {
                PropertyNames.Add(propertyName);
            }

            _selectedPropertyName = null;
            OnPropertyChanged(nameof(SelectedPropertyName));
            ClearCriteriaOptions();
        }

        /// <summary>
        /// Chooses the operators by the property's value type and then fills the values. Without a
        /// building or a name, everything falls back to the cleared state.
        /// </summary>
        private void UpdateCriteriaOptions()
        {
            if (_building is null || string.IsNullOrWhiteSpace(SelectedPropertyName))
            {
                ClearCriteriaOptions();
                return;
            }

            _selectedPropertyValueType = _building.GetPropertyValueType(SelectedPropertySet, SelectedPropertyName);
            OnPropertyChanged(nameof(SelectedPropertyTypeDisplay));
            OnPropertyChanged(nameof(IsCriteriaEnabled));

            ComparisonOperators.Clear();
            foreach (var operatorOption in FilterOperatorCatalog.GetOperators(_selectedPropertyValueType))
            {
                ComparisonOperators.Add(operatorOption);
            }

            // Preselects the first operator, or null when the type offers none.
            SelectedComparisonOperator = ComparisonOperators.FirstOrDefault();
            UpdatePropertyValues();
        }

        /// <summary>
        /// Fills PropertyValues from the building for the chosen property. FilterValue is cleared
        /// in both branches, so a value typed for the previous property is not kept.
        /// </summary>
        private void UpdatePropertyValues()
        {
            PropertyValues.Clear();

            if (_building is null || string.IsNullOrWhiteSpace(SelectedPropertyName))
            {
                FilterValue = string.Empty;
                return;
            }

            var propertyValues = _building.GetPropertyValuesForProperty(SelectedPropertySet, SelectedPropertyName);
            foreach (var propertyValue in propertyValues)
            {
                PropertyValues.Add(propertyValue);
            }

            FilterValue = string.Empty;
        }

        /// <summary>
        /// Returns the criterion to its empty state: Unknown type, no operators, no values, no
        /// selected operator and an empty value. In this state BuildPropertyFilter returns null.
        /// </summary>
        private void ClearCriteriaOptions()
        {
            _selectedPropertyValueType = FilterPropertyValueType.Unknown;
            OnPropertyChanged(nameof(SelectedPropertyTypeDisplay));
            OnPropertyChanged(nameof(IsCriteriaEnabled));

            ComparisonOperators.Clear();
            PropertyValues.Clear();
            SelectedComparisonOperator = null;
            FilterValue = string.Empty;
        }

        /// <summary>
        /// Uses the type's default equality, so assigning an equal value raises no PropertyChanged
        /// and returns false. Callers use the result to run their cascades only on real changes.
        /// </summary>
        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
