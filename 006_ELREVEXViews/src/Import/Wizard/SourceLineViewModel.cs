/*
 * Holds one source file line's text, number and header and data-start flags; the toolkit generates
 * a change-notifying property for each field.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELREVEX.Views.Import.Wizard.MappingDetail;

namespace ELREVEX.Views.Import.Wizard;

/// <summary>
/// A line from the source file
/// </summary>
public partial class SourceLineViewModel : ObservableObject
{
    [ObservableProperty] private bool _isDataStart;
    [ObservableProperty] private bool _isHeader;
    [ObservableProperty] private string _lineData = string.Empty;
    [ObservableProperty] private int _lineNumber;
}
