/*
 * Holds an importer preset as observable, validatable properties, loads them from an
 * ImporterSettings value and writes them back as indented JSON. Any property change other than
 * IsDirty marks the preset dirty; Load and InitializeColumns clear the flag when they finish, so
 * freshly loaded state counts as clean. The column view model collection is watched at two levels:
 * adding or removing items hooks or unhooks each item's PropertyChanged, and both collection and
 * item changes raise MappingColumnsChangedEvent plus a property notification that sets IsDirty.
 * Load creates an empty column collection, and InitializeColumns later fills it and sets
 * IsImportColumnCollectionInitialized.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELREVEX.Infrastructure.VO;
using ELREVEX.Views.Import.Columns;
using ELREVEX.Views.Import.TypeConverters.LatLon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Policy;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ELREVEX.Views.Import.Presets;

public partial class ImporterSettingsViewModel : ObservableValidator
{
    public event EventHandler HeaderInformationChangedEvent;
    public event EventHandler MappingColumnsChangedEvent;
    
    /// <summary>
    /// Replaced by the argument in Load; the parameterless constructor keeps this empty instance.
    /// </summary>
    private ImporterSettings _importerSetting = new();

    [ObservableProperty] private bool _isDirty;
    [ObservableProperty] private string _name;
    [ObservableProperty] private TimeSpan _timeOffset;
    [ObservableProperty] private TimeZoneInfo _timeZone = TimeZoneInfo.Utc;
    /// <summary>
    /// Defaults of 40,000 and 60,000 for the field range apply whenever Load is not called, as in
    /// subclasses that only use the parameterless constructor.
    /// </summary>
    [ObservableProperty] private double _minField = 40_000;
    [ObservableProperty] private double _maxField = 60_000;
    [ObservableProperty] private double _minSignal;
    [ObservableProperty] protected List<ImportColumnPreset> _columns = new();
    [ObservableProperty] private DistinctImportColumnViewModelCollection _columnsViewModelCollection = new();

    public ImporterSettingsViewModel()
    {
    }

    public ImporterSettingsViewModel(ImporterSettings importSetting)
    {
        _importerSetting = importSetting;
        Load(importSetting);
    }

    public bool IsImportColumnCollectionInitialized { get; private set; } = false;

    /// <summary>
    /// Runs from the generated ColumnsViewModelCollection setter and moves the CollectionChanged
    /// subscription from the old collection to the new one; Load and InitializeColumns assign the
    /// field directly, so they subscribe by hand.
    /// </summary>
    partial void OnColumnsViewModelCollectionChanging(DistinctImportColumnViewModelCollection value)
    {
        if (_columnsViewModelCollection != null)
        {
            _columnsViewModelCollection.CollectionChanged -= OnColumnsViewModelCollection_CollectionChanged;
        }

        if (value != null)
        {
            value.CollectionChanged += OnColumnsViewModelCollection_CollectionChanged;
        }
    }

    private void OnColumnsViewModelCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Only Add and Remove change item subscriptions; any other action still raises the events
        // below without rewiring items.
        switch (e.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (var importColumnViewModel in e.NewItems.OfType<ImportColumnViewModel>())
                    {
                        importColumnViewModel.PropertyChanged += ImportColumnViewModel_PropertyChanged;
                    }
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var importColumnViewModel in e.OldItems.OfType<ImportColumnViewModel>())
                    {
                        importColumnViewModel.PropertyChanged -= ImportColumnViewModel_PropertyChanged;
                    }
                }
                break;
        }
        MappingColumnsChangedEvent?.Invoke(this, EventArgs.Empty);
        // The handler's own name is used as the property name; passing through the
        // OnPropertyChanged override sets IsDirty to true.
        OnPropertyChanged(nameof(OnColumnsViewModelCollection_CollectionChanged));
    }

    private void ImportColumnViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        MappingColumnsChangedEvent?.Invoke(this, EventArgs.Empty);
        // Same as for collection changes: any property change on a column marks the whole preset
        // dirty.
        OnPropertyChanged(nameof(ImportColumnViewModel_PropertyChanged));
    }

    public void Load(ImporterSettings preset)
    {
        _importerSetting = preset;

        // Writing backing fields instead of properties raises no change notifications here, so
        // loading does not trip the dirty flag field by field.
        _name = _importerSetting.Name;
        _timeOffset = _importerSetting.TimeOffset;
        // A null or empty stored string falls back to UTC; otherwise the string must be in the
        // format TimeZoneInfo.ToSerializedString produces, as Serialize writes it.
        _timeZone = string.IsNullOrEmpty(_importerSetting.SelectedTimeZoneInfoString) ? TimeZoneInfo.Utc : TimeZoneInfo.FromSerializedString(_importerSetting.SelectedTimeZoneInfoString);
        _minField = _importerSetting.MinField;
        _maxField = _importerSetting.MaxField;
        _minSignal = _importerSetting.MinSignal;

        // The list is shared by reference with the preset, so edits through Columns also show up
        // in preset.Columns.
        _columns = preset.Columns;

        // A new empty collection is created; assigning the field skips
        // OnColumnsViewModelCollectionChanging, so the handler is attached on the next line
        // instead.
        _columnsViewModelCollection = new();
        _columnsViewModelCollection.CollectionChanged += OnColumnsViewModelCollection_CollectionChanged;

        // Set last, after all fields are in place, so the loaded state is treated as unchanged.
        IsDirty = false;
    }

    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Without this check, setting IsDirty to false would raise a notification that immediately
        // sets it back to true.
        if (e.PropertyName != nameof(IsDirty))
        {
            IsDirty = true;
        }

        base.OnPropertyChanged(e);
    }

    public string Serialize()
    {
        // Builds a fresh ImporterSettings from the current property values rather than reusing the
        // loaded instance; the time zone is stored as its serialized string to match what Load
        // reads back.
        ImporterSettings importerSettingsToSerialize = new()
        {
            Name = Name,
            MinField = MinField,
            MaxField = MaxField,
            MinSignal = MinSignal,
            TimeOffset = TimeOffset,
            SelectedTimeZoneInfoString = TimeZone.ToSerializedString(),
            Columns = Columns
        };
        
        return JsonSerializer.Serialize(importerSettingsToSerialize, new JsonSerializerOptions() { WriteIndented = true });
    }

    public void InitializeColumns(IEnumerable<ImportColumnViewModel> columnVMs)
    {
        // Unhooks the old collection first so it stops reporting changes after it is replaced.
        _columnsViewModelCollection.CollectionChanged -= OnColumnsViewModelCollection_CollectionChanged;

        _columnsViewModelCollection = new DistinctImportColumnViewModelCollection(columnVMs);

        // Items passed in at construction are subscribed here one by one, because the handler is
        // attached to the new collection only afterwards.
        foreach (var importColumnViewModel in _columnsViewModelCollection.OfType<ImportColumnViewModel>())
        {
            // Removing before adding keeps each item at exactly one subscription, even if the same
            // item was already hooked.
            importColumnViewModel.PropertyChanged -= ImportColumnViewModel_PropertyChanged;
            importColumnViewModel.PropertyChanged += ImportColumnViewModel_PropertyChanged;
        }

        _columnsViewModelCollection.CollectionChanged += OnColumnsViewModelCollection_CollectionChanged;
        
        // Cleared after the subscriptions are in place so setting up the columns leaves the preset
        // clean.
        IsDirty = false;
        IsImportColumnCollectionInitialized = true;
    }
}
